using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// Interface which indicates the database connectivity and defines the DataBase initialization,
    /// Load and Save operations.
    /// </summary>
    public interface IDatabaseStorage
    {
        /// <summary>
        /// Establish primary database connection.
        /// </summary>
        /// <param name="serverName">Server name  to which the connection is establish</param>
        /// <param name="userName">User name with which the connection should be establish</param>
        /// <param name="password">Password with which the connection should be establish</param>
        /// <param name="dataBaseName">DataBase name with which the connection should be establish</param>
        /// <returns>Database connection successful or not</returns>
        bool EstablishPrimaryDatabaseConnection(string serverName, string userName, string password, string dataBaseName);

        /// <summary>
        /// Establish archive database connection.
        /// </summary>
        /// <param name="serverName">Server name  to which the connection is establish</param>
        /// <param name="userName">User name with which the connection should be establish</param>
        /// <param name="password">Password with which the connection should be establish</param>
        /// <param name="dataBaseName">DataBase name with which the connection should be establish</param>
        /// <returns>Database connection successful or not</returns>
        bool EstablishArchiveDatabaseConnection(string serverName, string userName, string password, string dataBaseName);

        /// <summary>
        /// Gets the user info based on user name.
        /// </summary>
        /// <param name="username">User name of requested user</param>
        /// <returns>Detail of given username</returns>
        object GetUser(string username);

        /// <summary>
        /// Gets all users information from the database for admin user.
        /// </summary>
        /// <returns>List of users</returns>
        object GetAllUsers();

        /// <summary>
        /// Adds the new user.
        /// </summary>
        /// <param name="newUser">Detail of new user to be added.</param>
        /// <returns>New user data added successful or not</returns>
        bool AddNewUser(object newUser);

        /// <summary>
        /// Enable/Disable users.
        /// </summary>
        /// <param name="userName">User name which needs to be enable/disable</param>
        /// <param name="isEnable">Enable/disable to set corresponding to the parameter; true: enable, false: disable</param>
        void EnableDisableUser(string userName, bool isEnable);

        /// <summary>
        /// Validates the password which is against the user name.
        /// </summary>
        /// <param name="userInfo">User Info containing username</param>
        /// <param name="password">Password that needs to be validated</param>
        /// <returns>True/False if password is valid then true else false</returns>
        bool ValidatePassword(object userInfo, string password);

        /// <summary>
        /// Loads the application info and instrument element model for the given experiment id.
        /// </summary>
        /// <param name="experimentId">Experiment Id against which the info need to be loaded.</param>
        /// <param name="experimentInfo">Experiment information which is to be loaded</param>
        /// <param name="objectModel">Model of the plate setup</param>
        /// <param name="currentUserDetails">The detail of user who has logged in.</param>
        /// <param name="showProgressBar">if set to <c>true</c> [show progress bar].</param>
        /// <param name="supressErrorEvent">if set to <c>true</c> [supress error event].</param>
        /// <returns>Boolean indicating whether the load operation is successful.</returns>
        bool Load(string experimentId, ref object experimentInfo, ref object objectModel, object currentUserDetails, bool showProgressBar = true, bool supressErrorEvent = false);

        /// <summary>
        /// Saves the given application info and instrument element model under the given experiment id.
        /// </summary>
        /// <param name="objectModel">Object model</param>
        /// <param name="experimentInformation">Application information object</param>
        /// <param name="userInformation">The information of user who has logged in.</param>
        /// <param name="supressErrorEvent">if set to <c>true</c> [supress error event].</param>
        /// <returns>Boolean indicating whether the Save is successful.</returns>
        bool Save(object objectModel, object experimentInformation, object userInformation, bool supressErrorEvent = false);

        /// <summary>
        /// Retrieves the instrument data based on experiment master id from the database.
        /// </summary>
        /// <param name="experimentId">Experiment master id.</param>
        /// <param name="experimentDataId">Experiment data id.</param>
        /// <returns>Instrument data</returns>
        object LoadInstrumentDataBasedOnExperimentId(string experimentId, string experimentDataId);

        /// <summary>
        /// Determines whether the experiment with given experiment id is present in the database.
        /// </summary>
        /// <param name="experimentId">Id of the experiment to be checked.</param>
        /// <param name="supressErrorEvent">if set to <c>true</c> [supress error event].</param>
        /// <returns>Boolean indicating whether the experimeint with given ID is present or not.</returns>
        bool IsExperimentPresent(string experimentId, bool supressErrorEvent = false);

        /// <summary>
        /// Retrieves all the experiments in the database.
        /// </summary>
        /// <returns>List of all ExperimentInformation</returns> 
        object GetAllExperimentInformationFromDatabase();

        /// <summary>
        /// Retrieves all the Hcp Type experiments in the database.
        /// </summary>
        /// <returns>List of all Hcp Type Experiment InformationInformation</returns>
        object GetHcpTypeExperimentsFromDatabase();

        /// <summary>
        /// Retrieves selected experiment HRM calibration information from database
        /// </summary>
        /// <param name="experimentId">Experiment master ID</param>
        /// <param name="experimentDataId">Experiment data ID</param>
        /// <param name="userDetails">User details object</param>
        object GetHRMCalibrationDataFromSelectedExperiment(string experimentId, string experimentDataId, object userDetails);

        /// <summary>
        /// Closes the connection to the database.
        /// </summary>
        /// <returns>True/False.</returns>
        bool ClosePrimaryDatabaseConnection();

        /// <summary>
        /// Closes the archive database connection.
        /// </summary>
        /// <returns>True/False.</returns>
        bool CloseArchiveDatabaseConnection();

        /// <summary>
        /// Updates the password of a given username.
        /// </summary>
        /// <param name="userName">User Name whose password needs to be changed</param>
        /// <param name="newPassword">The new password</param>
        /// <returns>Password update successful or not</returns>
        bool UpdatePassword(string userName, string newPassword);

        /// <summary>
        /// Gets the system logs.
        /// </summary>
        /// <returns>List of logs</returns>
        object GetSystemLogs();

        /// <summary>
        /// Writes the system log.
        /// </summary>
        /// <param name="UserDetails">Detail of user</param>
        /// <param name="description">Description of user action</param>
        /// <returns>True/False.</returns>
        bool WriteSystemLog(object UserDetails, string description);

        /// <summary>
        /// Gets the audit logs.
        /// </summary>
        /// <param name="experimentId">The experiment id.</param>
        /// <returns>List of audit logs</returns>
        object GetExperimentAuditLogs(string experimentId);

        /// <summary>
        /// Encrypts the string to a base 64 string.
        /// </summary>
        /// <param name="inputString">The input string.</param>
        /// <returns>Encrpted base 64 string</returns>
        string EncryptToBase64String(string inputString);

        /// <summary>
        /// Decrypts the string from a base 64 encrypted string.
        /// </summary>
        /// <param name="inputString">The input string.</param>
        /// <returns>decrpted string</returns>
        string DecryptFromBase64String(string inputString);

        /// <summary>
        /// Retrieves all the template stored in the database.
        /// </summary>
        /// <returns>List of all template related information</returns> 
        object GetAllTemplateInformationFromDatabase();

        /// <summary>
        /// Loads the application info and instrument element model for the given template Id.
        /// </summary>
        /// <param name="templateId">Experiment Id against which the info need to be loaded.</param>
        /// <param name="experimentInfo">Template information which is to be loaded</param>
        /// <param name="multiPlateModel">Model of the multiple plate models</param>
        void LoadTemplate(string templateId, ref object experimentInfo, ref object multiPlateModel);

        /// <summary>
        /// Determines whether the template with given template id is present in the database.
        /// </summary>
        /// <param name="templateId">Id of the tewmplate to be checked.</param>
        /// <returns>Boolean indicating whether the template with given ID is present or not.</returns>
        bool IsTemplatePresent(string templateId);

        /// <summary>
        /// Determines whether the template with given template name is present in the database.
        /// </summary>
        /// <param name="templateName">Name of the tewmplate to be checked.</param>
        /// <returns>Boolean indicating whether the template with given Name is present or not.</returns>
        bool IsSameNameTemplatePresent(string templateName);

        /// <summary>
        /// Saves the given application, automation info, Multi plate model high level information
        /// </summary>
        /// <param name="multiPlateModel">Multi plate model</param>
        /// <param name="experimentInfo">Application and Autimation information object</param>
        /// <param name="userDetails">The information of user who has logged in.</param>
        bool SaveTemplate(object multiPlateModel, object experimentInfo, object userDetails);

        /// <summary>
        /// /// Based on user details, loads recent type of experiments from the database.
        /// </summary> 
        /// <param name="currentUserDetails">Current user details object.</param>
        /// <returns>Information of selected experiments with headers.</returns>        
        object LoadRecentExperiments(object currentUserDetails);

        /// <summary>
        /// Gets the SQL server databases.
        /// </summary>
        /// <param name="databaseType">Ariamx type of selected database.</param>
        /// <param name="serverName">Name of the SQL server.</param>
        /// <param name="userName">The user name to connect to Sql server.</param>
        /// <param name="password">The password to connect to Sql server.</param>
        /// <param name="databaseList">The list of databases.</param>
        /// <returns>true if able to connect to database and get the list else false</returns>
        bool GetSQLServerDatabases(object databaseType, string serverName, string userName, string password, out List<string> databaseList);

        /// <summary>
        /// Updates the experiment status.
        /// </summary>
        /// <param name="experimentId">Experiment master Id</param>
        /// <param name="experimentStatus">Type of status to be updated</param>
        /// <param name="userDetails">The information of user who has logged in.</param>
        void UpdateExperimentStatus(string experimentId, object experimentStatus, object userDetails);

        /// <summary>
        /// Recalculates latest size for HCP archive database and updates.
        /// Creates new database if already created database exceeded max size.
        /// </summary>
        /// <param name="serverName">Name of the SQL server.</param>
        /// <param name="userName">The user name to connect to Sql server.</param>
        /// <param name="password">The password to connect to Sql server.</param>
        /// <param name="databaseName">Database name.</param>
        /// <param name="spRetVal">SP return value</param>
        /// <param name="databasePath">New database path</param>
        /// <returns>Success or failure.</returns>
        bool CreateArchiveDatabase(string serverName, string userName, string password, string databaseName, ref int spRetVal, out string databasePath);

        /// <summary>
        /// Retrieves all the experiments master information from the database.
        /// </summary>
        /// <returns>List of all ExperimentMasterInformation</returns>
        object GetAllExperimentMasterInformationFromDatabase();

        /// <summary>
        /// Archives the selected experiments to user selected database
        /// </summary>
        /// <param name="experimentList">List to be archived.</param>
        /// <param name="server">Database server name/IP address.</param>
        /// <param name="sqlUsername">Database server user name.</param>
        /// <param name="password">Database server password.</param>
        /// <param name="database">Database name.</param> 
        /// <param name="userDetails">The information of user who has logged in.</param>
        /// <returns>Failed experiment list of failed to archive.</returns>
        object ArchiveExperiments(object experimentList, string server, string sqlUsername, string password, string database, object userDetails);

        /// <summary>
        /// Restores the selected experiments from user selected database.
        /// </summary>
        /// <param name="experimentList">List to be archived.</param>
        /// <param name="server">Database server name/IP address.</param>
        /// <param name="sqlUsername">Database server user name.</param>
        /// <param name="password">Database server password.</param>
        /// <param name="database">Database name.</param> 
        /// <param name="userDetails">The information of user who has logged in.</param>
        object RestoreExperiments(object experimentList, string server, string sqlUsername, string password, string database, object userDetails);

        /// <summary>
        /// gets the archived experiment master info
        /// </summary>
        /// <param name="server">server address</param>
        /// <param name="sqlUsername">SQL user name</param>
        /// <param name="password">password</param>
        /// <param name="database">Database name</param>
        /// <returns>Experiment list</returns>
        object GetArchivedExperimentList(string server, string sqlUsername, string password, string database);

        /// <summary>
        /// Clears the locked experiments.
        /// </summary>
        void ClearLockedExperiments();

        /// <summary>
        /// Get Primary Database Transaction Logs
        /// </summary>
        /// <returns>Logs</returns>
        object GetAllPrimaryDatabaseTransactionLogs();

        /// <summary>
        /// Get Archive Database Transaction Logs
        /// </summary>
        /// <param name="server">Database server name/IP address.</param>
        /// <param name="dbUsername">Database server user name.</param>
        /// <param name="dbpassword">Database server password.</param>
        /// <param name="database">Database name.</param>
        /// <returns>Logs</returns>
        object GetAllArchiveDatabaseTransactionLogs(string server, string dbUsername, string dbpassword, string database);
    }
}
