    namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Stores User's Role.
    /// </summary>
    public enum Role
    {
        /// <summary>
        /// Admin is 0, so default(Role) and any unset Role field read as Admin.
        /// </summary>
        Admin,
        User
    }
}
