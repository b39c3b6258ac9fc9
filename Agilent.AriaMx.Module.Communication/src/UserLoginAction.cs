/*
 * Names the action a user login is for; None is the default.
 */
namespace Agilent.AriaMx.Module.Communication
{
    public enum UserLoginAction
    {
        None,
        SendConfiguration,
        MonitorRun,
        FileExplorer,
    }
}
