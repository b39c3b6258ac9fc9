/*
 * Contract for the login module's user and database operations. Credentials are checked against a
 * chosen database host and database, giving an AuthenticationResult. The other members look up a
 * user, check or change a password, disable a user and open a connection.
 */
using System.ComponentModel.Composition;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using System.Windows;
using Agilent.AriaMx.CommonControls;
using Microsoft.Practices.ServiceLocation;

using System.Data.Common;

namespace Agilent.AriaMx.Module.Login
{
    public interface ILoginOperations
    {
        AuthenticationResult ValidateUserCredentials(string userId, string password, DatabaseHost dbHost, DatabaseInfo dbInfo);
        bool ChangePassword(string userId, string newPassword);
        UserDetails GetUser(string userName);
        bool ValidatePassword(UserDetails userDetails, string clearPassword);
        bool EstablishConnection(DatabaseHost host, DatabaseInfo info); 
        void DisableUser(string userName);
    }
}
