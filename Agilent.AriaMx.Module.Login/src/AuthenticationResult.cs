/*
 * Outcomes a credential check can report, from failure to password expiry.
 */
namespace Agilent.AriaMx.Module.Login
{
    public enum AuthenticationResult
    {
        Failed = 0,
        Success = 1,
        UserDisabled = 2,
        DatabaseConnectionFailed = 3,
        PasswordExpired = 4
    }
}
