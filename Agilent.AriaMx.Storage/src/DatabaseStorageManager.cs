namespace Agilent.AriaMx.Storage
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Data.Common;
	using System.Data.Objects;
	using System.Data.SqlClient;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Xml;
	using System.Xml.Linq;
	using Agilent.AriaMx.Configuration;
	using Agilent.AriaMx.Database;
	using Agilent.AriaMx.Infrastructure;
	using Agilent.AriaMx.Util;
	using Agilent.AriaMx.Localization;
	using Microsoft.Practices.Prism.Events;
	using Microsoft.Practices.ServiceLocation;

	/// <summary>
	/// Class for accessing database stuff.
	/// </summary>
	internal partial class DatabaseStorageManager
	{
		#region Constants

		private const string MODIFIABLE_DATA = "ModifiableData";
		private const string EXTENDED_PROP_DB_KEY = "DatabaseType";
		private const string EXTD_PROP_PRIMARY_DB_VALUE = "AgilentQPCRPrimary";
		private const string EXTD_PROP_ARCHIVE_DB_VALUE = "AgilentQPCRArchive";
		private const string EXTENDED_PROP_SCHEMAVERSION_KEY = "SchemaVersion";
		private const string PRIMARY_SCHEMAVERSION_APPKEY = "PrimarySchemaVersion";
		private const string MOST_RECENTLY_USED_FILES_MAXCOUNT = "MostRecentlyUsedFilesMaxCount";
		private const string ARCHIVE_SCHEMAVERSION_APPKEY = "ArchiveSchemaVersion";
		private const string TARGET = "Target";
		private const string PLATESETUP = "PlateSetup";
		private const string ANALYSIS = "Analysis";
		private const string NOTES = "notes";
		private const string PROTOCOL_INFO = "Protocolinfo";
		private const string NON_MODIFIABLE_DATA = "NonModifiableData";
		private const string FILEVERSION = "FileVersion";
		private const string THERMAL_PROFILE = "ThermalProfile";
		private const string INSTRUMENT_DATA = "InstrumentData";
		private const string MULTI_PLATE_SETUP = "MultiPlateSetup";
		private const string EXPERIMENT_INFO = "ExperimentInfo";
		private const string REGULAR_EXPRESSION_NAME = "\\([0-9]+\\)$";
		private const string HRM_CALIBRATION_DATA = "HRMCalibrationData";
		private const bool ARCHIVE_OPERATION = true;
		private const bool RESTORE_OPERATION = false;

		#endregion Constants

		#region Fields

		private IPackage m_package;
		private IPasswordEncryptor m_passwordEncryptor;

		/// <summary>
		/// The compliance entity, acts as a proxy for the primary database.
		/// </summary>
		private ComplianceEntity m_complianceEntity;

		/// <summary>
		/// The archive db entity, acts as a proxy for the archive database.
		/// </summary>
		private ArchiveEntities m_archiveEntities;

		/// <summary>
		/// The temporary archive database name.
		/// </summary>
		private string m_tmpArchiveDbName;

		/// <summary>
		/// The primary database schema version that is used in application.
		/// </summary>
		private readonly string r_primarySchemaVersion;

		/// <summary>
		/// The maximum files allowed in MRU List.
		/// </summary>
		private readonly int r_maxFiles;

		/// <summary>
		/// The primary database schema version which is connected last time.
		/// </summary>
		private string m_connectedPrimarySchemaVersion;

		/// <summary>
		/// The archive database schema version that is used in application.
		/// </summary>
		private readonly string r_archiveSchemaVersion;

		/// <summary>
		/// The event aggregator, for publishing message to all other modules.
		/// </summary>
		private IEventAggregator m_eventAggregator;

		/// <summary>
		/// Returns true if the database connection is broken.
		/// </summary>
		private bool m_isDBConnectionBroken;

		/// <summary>
		/// The primary database server name to establish connection after failure.
		/// </summary>
		private string m_primaryDbServerName;

		/// <summary>
		/// The primary database name to establish connection.
		/// </summary>
		private string m_primaryDbName;

		/// <summary>
		/// The primary database user name.
		/// </summary>
		private string m_primaryDbUsername;

		/// <summary>
		/// The primary database password.
		/// </summary>
		private string m_primaryDbPassword;

		/// <summary>
		/// Not modifiable XmlDocument for saving and retriving data from database.
		/// </summary>
		private XmlDocument m_nonModifiableXml;

		/// <summary>
		/// Modifiable XmlDocument for saving and retriving data from database.
		/// </summary>
		private XmlDocument m_modifiableXml;

		#endregion Fields

		#region Public Properties

		/// <summary>
		/// Gets a value indicating whether this instance is connection broken.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is connection broken; otherwise, <c>false</c>.
		/// </value>
		private bool IsConnectionBroken
		{
			get
			{
				return this.m_isDBConnectionBroken;
			}
		}

		/// <summary>
		/// Gets/sets the package property.
		/// </summary>
		internal IPackage Package
		{
			get { return this.m_package; }
			set { this.m_package = value; }
		}

		#endregion Public Properties

		#region Private Members

		private string m_latestFileVersion = "1.4.0";

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseStorageManager"/> class.
		/// </summary>
		internal DatabaseStorageManager()
		{
			// Schema versions fall back to "1.0" when their app settings are absent.
			this.m_passwordEncryptor = new PasswordEncryptor();
			this.m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
			// If the setting exists but is not an integer, TryParse leaves r_maxFiles at 0. The
			// fallback of 23 applies only when the setting is missing entirely.
			int.TryParse(
				AriaMxConfigurationManager.Current.GetAppSetting(MOST_RECENTLY_USED_FILES_MAXCOUNT) ?? "23",
				out this.r_maxFiles);
			this.r_primarySchemaVersion = AriaMxConfigurationManager.Current.GetAppSetting(PRIMARY_SCHEMAVERSION_APPKEY)
									   ?? "1.0";
			this.r_archiveSchemaVersion = AriaMxConfigurationManager.Current.GetAppSetting(ARCHIVE_SCHEMAVERSION_APPKEY)
									   ?? "1.0";
		}
		#endregion Constructor

		/// <summary>
		/// Establish primary database connection
		/// </summary>
		/// <param name="serverName">The server name to connect to</param>
		/// <param name="userName">The user name</param>
		/// <param name="password">The password</param>
		/// <param name="databaseName">The primary database name</param>
		/// <returns>A value indicating whether connection is established or not.</returns>
		public bool EstablishPrimaryDatabaseConnection(string serverName, string userName, string password, string databaseName)
		{
			return this.ConnectDatabase(serverName, userName, password, databaseName);
		}
		
		/// <summary>
		/// Method to get the list of databases whose extended property of DatabaseType
		/// is equal to AgilentQPCRPrimary.
		/// </summary>
		/// <param name="databaseType">The database type either Primary or Archive.</param>
		/// <param name="serverName">The server name to get list of databases.</param>
		/// <param name="userName">The user name.</param>
		/// <param name="password">The password.</param>
		/// <param name="databaseList">The list of database names.</param>
		/// <returns>A value indicating result of method execution.</returns>
		public bool GetSQLServerDatabases(object databaseType, string serverName, string userName, string password, out List<string> databaseList)
		{
			// sqlCon is declared outside the try block so that finally can close and dispose it on
			// every exit path.
			SqlConnection sqlCon = null;
			try
			{
				DatabaseType dbType = (DatabaseType)databaseType;
				databaseList = new List<string>();
				// MultipleActiveResultSets is required because IsPrimaryDatabase and
				// IsArchiveDatabase run on sqlCon while the sp_databases reader is still open on
				// it. Without it, those calls fail on the first row.
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
												{
													DataSource = serverName ?? string.Empty,
													UserID = userName ?? string.Empty,
													Password = password ?? string.Empty,
													MultipleActiveResultSets = true
												};
				string consString = builder.ConnectionString;
				sqlCon = new SqlConnection(consString);
				sqlCon.Open();
				if (sqlCon.State == ConnectionState.Open)
				{
					SqlCommand sqlCommand = new SqlCommand
												{
													Connection = sqlCon,
													CommandType = CommandType.StoredProcedure,
													CommandText = "sp_databases"
												};
					SqlDataReader reader = sqlCommand.ExecuteReader();
					if (reader.HasRows)
					{
						while (reader.Read())
						{
							// The first column of sp_databases is the database name.
							string dbName = reader.GetValue(0).ToString();
							// Database types other than Primary and Archive add nothing to the
							// list.
							switch (dbType)
							{
								case DatabaseType.Primary:
									if (this.IsPrimaryDatabase(sqlCon, dbName))
									{
										databaseList.Add(dbName);
									}
									break;
								case DatabaseType.Archive:
									if (this.IsArchiveDatabase(sqlCon, dbName))
									{
										databaseList.Add(dbName);
									}
									break;
							}
						}
					}
					// This returns true even when sp_databases yields no rows; databaseList is
					// then empty. False is reached only if Open returns without the state being
					// Open.
					return true;
				}
			}
			catch (InvalidOperationException ex)
			{
				Logger.Log(ex);
				throw;
			}
			catch (Exception ex)
			{
				Logger.Log(ex);
				throw;
			}
			finally
			{
				if (sqlCon != null)
				{
					// Close only an open connection, but always dispose it.
					if (sqlCon.State == ConnectionState.Open)
					{
						sqlCon.Close();
					}

					sqlCon.Dispose();
				}
			}

			return false;
		}

		/// <summary>
		/// Gets the all template information from database.
		/// </summary>
		/// <returns>A list of XDocument formatted as template.</returns>
		internal object GetAllTemplateInformationFromDatabase()
		{
			List<XDocument> templateDetails = new List<XDocument>();
			// The connection is checked and retried before m_complianceEntity is queried.
			if (this.IsConnectionBroken
				|| !this.IsPrimaryConnectionAlive())
			{
				this.RetryDatabaseConnection();
			}

			try
			{
				var resultSet = from entry in this.m_complianceEntity.Template_Master
								select entry;

				foreach (var entry in resultSet)
				{
					XDocument node = new XDocument();
					XElement nameElement = new XElement(TemplateTag.Template.ToString(),
											new XAttribute(TemplateTag.Name.ToString(), entry.Name),
											new XAttribute(TemplateTag.CreatedDate.ToString(), entry.CreationDateTime),
											new XAttribute(TemplateTag.User.ToString(), entry.UserName),
											new XAttribute(TemplateTag.Id.ToString(), entry.Id.ToString()));
					node.Add(nameElement);
					using (MemoryStream mem = new MemoryStream())
					{
						mem.Write(entry.Data, 0, entry.Data.Length);
						// Write leaves the position at the end of the data. Without rewinding,
						// Decrypt would read nothing.
						mem.Position = 0;
						using (MemoryStream stream = new MemoryStream())
						{
							Stream input = mem;
							Stream output = stream;
							this.m_package.Decrypt(ref input, ref output);
							// An empty decrypted result adds no child element. The template is
							// still returned with only its attributes.
							if (stream.Length > 0)
							{
								// Rewind the decrypted output before parsing, since Decrypt leaves
								// the position after the last written byte.
								stream.Position = 0;
								XElement modifiableData = XElement.Load(stream);
								nameElement.Add(modifiableData);
							}
						}
					}

					// Non-modifiable data is appended after the modifiable data, so a template
					// element holds at most two children, in that order.
					using (MemoryStream mem = new MemoryStream())
					{
						mem.Write(entry.NonModifiableData, 0, entry.NonModifiableData.Length);
						mem.Position = 0;
						using (MemoryStream stream = new MemoryStream())
						{
							Stream input = mem;
							Stream output = stream;
							this.m_package.Decrypt(ref input, ref output);
							if (stream.Length > 0)
							{
								stream.Position = 0;
								XElement nonModifiedData = XElement.Load(stream);
								nameElement.Add(nonModifiedData);
							}
						}
					}

					templateDetails.Add(node);
				}
			}
			catch (Exception ex)
			{
				// When the handler accepts the exception, it is swallowed. Templates read before
				// the failure are still returned.
				if (!this.HandleDBConnectionException(ex, false))
				{
					Logger.Log(ex);
					throw;
				}
			}

			return templateDetails;
		}

		/// <summary>
		/// Closes the database connection.
		/// </summary>
		/// <returns>A value indicating whether connection is closed or not.</returns>
		/// <exception cref="DbException">Any exception, while closing connection.</exception>
		public bool ClosePrimaryDatabaseConnection()
		{
			try
			{
				// Only an open connection gets closed. The stored server, database and credentials
				// are cleared, and the broken flag reset, only on this path.
				if (this.m_complianceEntity != null
					&& this.m_complianceEntity.Connection != null
					&& this.m_complianceEntity.Connection.State == ConnectionState.Open)
				{
					// The underlying connection is closed and disposed before the entity itself is
					// disposed and released.
					this.m_complianceEntity.Connection.Close();
					this.m_complianceEntity.Connection.Dispose();
					this.m_complianceEntity.Dispose();
					this.m_complianceEntity = null;
					this.m_isDBConnectionBroken = false;
					this.m_primaryDbName = string.Empty;
					this.m_primaryDbServerName = string.Empty;
					this.m_primaryDbUsername = string.Empty;
					this.m_primaryDbPassword = string.Empty;
				}
			}
			catch (DbException ex)
			{
				Logger.Log(ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the list of all users available.
		/// </summary>
		/// <returns>All users list.</returns>
		internal object GetAllUsers()
		{	
			ObservableCollection<UserDetails> usersList = new ObservableCollection<UserDetails>();
			if (this.IsConnectionBroken || !this.IsPrimaryConnectionAlive())
			{
				this.RetryDatabaseConnection();
			}

			try
			{
				var resultSet = from user in this.m_complianceEntity.Users
								select user;

				if (resultSet == null)
				{
					return null;
				}

				foreach (var entry in resultSet)
				{
					// Only a trimmed "U" maps to User. Any other code, including "u", maps to
					// Admin. A null RoleID throws here and goes to HandleDBConnectionException.
					Role role = entry.RoleID.Trim().Equals("U") ? Role.User : Role.Admin;
					// A null IsEnabled is treated as disabled.
					bool isEnabled = entry.IsEnabled.HasValue ? entry.IsEnabled.Value : false;
					usersList.Add(new UserDetails(entry.UserName, entry.FullName, isEnabled,
					 role, entry.ApplicationVersion, entry.Password));
				}
			}
			catch (Exception ex)
			{
				if (!this.HandleDBConnectionException(ex, false))
				{
					Logger.Log(ex);
					throw;
				}
			}

			return usersList;
		}

		/// <summary>
		/// Adds a new user.
		/// </summary>
		/// <param name="newUser">The new user.</param>
		/// <returns>Indicates whether new user added or not.</returns>
		internal bool AddNewUser(object newUser)
		{
			if (this.IsConnectionBroken || !this.IsPrimaryConnectionAlive())
			{
				this.RetryDatabaseConnection();
			}

			try
			{
				if (newUser == null)
				{
					return false;
				}

				UserDetails userDetails = newUser as UserDetails;
				Users user = new Users();

				user.UserName = userDetails.UserName;
				user.FullName = userDetails.FullName;
				// This is the reverse of the mapping in GetAllUsers: Admin is stored as "A", and
				// every other role as "U".
				user.RoleID = userDetails.Role == Role.Admin ? "A" : "U";
				// New users always start enabled, with the password set date taken from local
				// time.
				user.IsEnabled = true;
				user.PasswordSetDate = DateTime.Now;
				user.Password = this.m_passwordEncryptor.GetPasswordHashValue(userDetails.PasswordHash);
				user.ApplicationVersion = userDetails.ApplicationVersion;
				this.m_complianceEntity.AddToUsers(user);
				// Change tracking entries are accepted once the save succeeds, so the added user
				// is no longer pending.
				this.m_complianceEntity.SaveChanges(System.Data.Objects.SaveOptions.AcceptAllChangesAfterSave);
			}
			catch (Exception ex)
			{
				if (!this.HandleDBConnectionException(ex, false))
				{
					Logger.Log(ex);
					throw;
				}

				return false;
			}

			// Returns true only when the user was saved.
			return true;
		}

		/// <summary>
		/// Enable or disable the user provided.
		/// </summary>
		/// <param name="userName">User name of user.</param>
		/// <param name="isEnable">value indicating enable/disable</param>
		internal void EnableDisableUser(string userName, bool isEnable)
		{
			// A null or empty name returns before any connection check or retry.
			if (string.IsNullOrEmpty(userName))
			{
				return;
			}

			if (this.IsConnectionBroken || !this.IsPrimaryConnectionAlive())
			{
				this.RetryDatabaseConnection();
			}

			try
			{
				var operation = from var in this.m_complianceEntity.Users
								where var.UserName == userName
								select var;

				// The comparison runs in SQL Server, so case sensitivity of the user name follows
				// the database collation.
				var data = operation.FirstOrDefault();
				if (data == null)
				{
					// An unknown user name is ignored without error.
					return;
				}

				data.IsEnabled = isEnable;
				this.m_complianceEntity.SaveChanges();
			}
			catch (Exception ex)
			{
				if (!this.HandleDBConnectionException(ex, false))
				{
					Logger.Log(ex);
					throw ex;
				}
			}
		}

		/// <summary>
		/// Gets a single user.
		/// </summary>
		/// <param name="userId">User name of the user.</param>
		/// <returns>UserDetail object</returns>
		internal object GetUser(string userId)
		{
			UserDetails user = null;
			// A null or empty id returns null without touching the database.
			if (string.IsNullOrEmpty(userId))
			{
				return null;
			}

			if (this.IsConnectionBroken || !this.IsPrimaryConnectionAlive())
			{
				this.RetryDatabaseConnection();
			}

			try
			{
				var userRow = from var in this.m_complianceEntity.Users
							  where var.UserName == userId
							  select var;

				var data = userRow.FirstOrDefault();
				if (data == null)
				{
					return null;
				}

				var roleRow = from var in this.m_complianceEntity.UserRoles
							  where var.RoleID == data.RoleID
							  select var;

				var role = roleRow.FirstOrDefault();
				user = new UserDetails(data.UserName, data.FullName,
					data.PasswordSetDate, data.ApplicationVersion, data.Password);
				// A null IsEnabled counts as disabled, the same as in GetAllUsers.
				user.IsEnabled = data.IsEnabled.HasValue && data.IsEnabled.Value;
				// Enum.Parse without ignoreCase needs the stored role text to match a Role member
				// name exactly. If no UserRoles row matches data.RoleID, role is null, and this
				// line throws into the catch below.
				user.Role = (Role)Enum.Parse(typeof(Role), role.Role);
			}
			catch (Exception ex)
			{
				if (!this.HandleDBConnectionException(ex, false))
				{
					Logger.Log(ex);
					throw ex;
				}
			}

			// Null when the user is not found, or when an exception was swallowed by the handler.
			return user;
		}

		/// <summary>
		/// Validates the password of the given user.
		/// </summary>
		/// <param name="userInfo">User information.</param>
		/// <param name="password">The password to be comapred.</param>
		/// <returns>
		/// Indicates whether password is valid or not.
		/// </returns>
		internal bool ValidatePassword(object userInfo, string password)
		{
			UserDetails userDetails = userInfo as UserDetails;
			// A missing user object, an object of another type, or an empty password is rejected
			// without hashing.
			if (userDetails == null || string.IsNullOrEmpty(password))
			{
				return false;
			}

			// The given plain password is checked against the hash held in the UserDetails object,
			// not re-read from the database.
			return this.m_passwordEncryptor.VerifyPasswordHashValue(password, userDetails.PasswordHash);
		}
	}
}
