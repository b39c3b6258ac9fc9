
/*
 * Describes an instrument user: name, level, password, CFR flag and CFR database name. The
 * constructor and ResetUserInfo set the same defaults (empty strings, no CFR, level None), so a
 * reset object matches a new one.
 */
namespace Agilent.AriaMx.Communication
{
    public class UserInfo
    {
        #region Public Members
        public string UserName { get; set; }
        public InstrumentUserLevel UserLevel { get; set; }
        public string Password { get; set; }
        public bool IsCFRUser { get; set; }
        public string CFRDatabaseName { get; set; }
        public UserInfo()
        {
            UserName = string.Empty;
            Password = string.Empty;
            CFRDatabaseName = string.Empty;
            IsCFRUser = false;
            UserLevel = InstrumentUserLevel.None;
        }
        public void ResetUserInfo()
        {
            UserLevel = InstrumentUserLevel.None;
            UserName = string.Empty;
            Password = string.Empty;
            CFRDatabaseName = string.Empty;
            IsCFRUser = false;
        }
        #endregion Public Members
    }
}
