/*
 * Holds two pause times as strings, both starting empty rather than null.
 */
namespace Agilent.AriaMx.ModelNew.PlateRun
{
    public class PauseTime
    {
        public PauseTime()
        {
            UserPauseTime = "";
            DoorOpenPauseTime = "";
        }

        public string UserPauseTime
        { get; set; }

        public string DoorOpenPauseTime
        { get; set; }

    }
}
