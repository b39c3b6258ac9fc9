/*
 * Plain data pair of a state name and whether settings show.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public class InstrumentStates
    {
        public string Name { get; set; }

        public bool ShowSettings { get; set; }
    }
}
