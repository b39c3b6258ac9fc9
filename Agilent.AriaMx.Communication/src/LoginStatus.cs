namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Login status codes of a user login reply; 1 (invalid user name) and 2 (invalid password)
    /// are read in RequestUserLogin.
    /// </summary>
    public static class LoginStatus
    {
        /// <summary>
        /// The user is logged in.
        /// </summary>
        public const int Success = 0;
    }
}
