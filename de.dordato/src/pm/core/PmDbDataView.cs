using System;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.ServiceProcess;

using de.dordato.util;

namespace de.dordato.pm.core
{
	/// <summary>
	/// A PmDataView whose values live in an MSDE/SQL Server database instead of the FileDB. It
	/// owns its own PmDataManager with its own model file (MsdeDb/DbViewModel) and presets, and
	/// that manager stores through PmDataStorageType.Odbc in the table "tabvalues"
	/// (QualifiedPmId, Category, Type, ValueArray). Order of use (MF, FormMain): set the
	/// properties, StartService, InitForOdbc, LoadAll; on failure RestoreDatabase or
	/// CreateDatabases, then LoadAll again.
	/// </summary>
	public class PmDbDataView : PmDataView
	{
		private const string sBackupFileSuffix = "_MsdeDb.bak";

		private PmDataManager pmDataManager;

		private string _MsdeInstance = "";
		private string _PmDataModelFilePath = "";
		private string _ConnectionString = "";
		private int _ConnectionTimeout = 60;
		private string _DatabaseName = "";
		private string _DbFilePath = "";

		public PmDbDataView()
		{
			pmDataManager = new PmDataManager();
			// "MSDE" gives the manager its OdbcConnection and selects the SQL Server dialect for
			// DbTable nodes of the model.
			pmDataManager.DbType = "MSDE";
		}

		#region Properties

		/// <summary>
		/// Name of the SQL Server (MSDE) instance, e.g. "MATRIX". "MSSQLSERVER" is the default
		/// instance.
		/// </summary>
		public string MsdeInstance
		{
			get { return _MsdeInstance; }
			set { _MsdeInstance = value == null ? "" : value; }
		}

		/// <summary>
		/// Windows service of the instance: "MSSQLSERVER" for the default instance, otherwise
		/// "MSSQL$" followed by the instance name.
		/// </summary>
		public string MsdeServiceName
		{
			get
			{
				if (IsDefaultInstance)
				{
					return "MSSQLSERVER";
				}
				return "MSSQL$" + _MsdeInstance;
			}
		}

		public string PmDataModelFilePath
		{
			get { return _PmDataModelFilePath; }
			set { _PmDataModelFilePath = value; }
		}

		/// <summary>
		/// ODBC connection string. When empty, the SQL Server driver on this machine's instance
		/// with Windows authentication is used. A DatabaseName that is set replaces the database
		/// named in it.
		/// </summary>
		public string ConnectionString
		{
			get { return _ConnectionString; }
			set { _ConnectionString = value == null ? "" : value; }
		}

		/// <summary>
		/// Seconds to wait for a connection, and for the service to reach the running state.
		/// </summary>
		public int ConnectionTimeout
		{
			get { return _ConnectionTimeout; }
			set { _ConnectionTimeout = value; }
		}

		public string DatabaseName
		{
			get { return _DatabaseName; }
			set { _DatabaseName = value == null ? "" : value; }
		}

		/// <summary>
		/// Directory that holds the database files; CreateDatabases puts new files there.
		/// </summary>
		public string DbFilePath
		{
			get { return _DbFilePath; }
			set { _DbFilePath = value == null ? "" : value; }
		}

		private bool IsDefaultInstance
		{
			get
			{
				return _MsdeInstance == "" || string.Compare(_MsdeInstance, "MSSQLSERVER", true) == 0;
			}
		}

		#endregion Properties

		#region Methods

		public void AddPresetXmlFile(string sPresetXmlFile)
		{
			pmDataManager.AddPresetXmlFile(sPresetXmlFile);
		}

		/// <summary>
		/// Starts the instance's service if it is stopped and waits up to ConnectionTimeout
		/// seconds for it to run. Returns whether it runs. An unknown service throws.
		/// </summary>
		public bool StartService()
		{
			ServiceController serviceController = new ServiceController(MsdeServiceName);
			try
			{
				if (serviceController.Status == ServiceControllerStatus.Running)
				{
					return true;
				}
				if (serviceController.Status == ServiceControllerStatus.Stopped)
				{
					serviceController.Start();
				}
				// Returns once the service runs (the status is then up to date) and throws the
				// TimeoutException when it does not within the time.
				serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(_ConnectionTimeout));
				return serviceController.Status == ServiceControllerStatus.Running;
			}
			catch (System.ServiceProcess.TimeoutException)
			{
				return false;
			}
			finally
			{
				serviceController.Close();
			}
		}

		/// <summary>
		/// On the first call the model file is loaded and the view is initialised on its own
		/// viewport, whether or not the database can be reached, so that LoadAll works after a
		/// later restore or create. bSuccess tells whether the database connection opened.
		/// </summary>
		public void InitForOdbc(out bool bSuccess)
		{
			bSuccess = false;
			try
			{
				if (RootPmNode == null)
				{
					// The storage type is set first, so LoadDataModel does not copy the model
					// into a FileDB directory.
					pmDataManager.PmDataStorageType = PmDataStorageType.Odbc;
					pmDataManager.AddModelXmlFile(_PmDataModelFilePath);
					pmDataManager.LoadDataModel();
					InitLocalOnly(pmDataManager);
				}
				CloseConnection();
				((OdbcConnection)pmDataManager.DbConnection).ConnectionTimeout = _ConnectionTimeout;
				pmDataManager.InitForOdbc(GetConnectionString(GetDatabaseName()));
				bSuccess = true;
			}
			catch (Exception e)
			{
				PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDbDataView.InitForOdbc.Exception: " + e.Message);
			}
		}

		/// <summary>
		/// Writes a full backup of the database into the directory (one file per database,
		/// overwritten each time). Blocks until the server is done; errors are thrown.
		/// </summary>
		public void BackupDatabase(string sBackupDir)
		{
			string sDatabaseName = GetDatabaseName();
			if (!Directory.Exists(sBackupDir))
			{
				Directory.CreateDirectory(sBackupDir);
			}
			ExecuteOnMaster("BACKUP DATABASE ? TO DISK = ? WITH INIT",
				sDatabaseName, GetBackupFilePath(sBackupDir, sDatabaseName));
		}

		/// <summary>
		/// Replaces the database by the backup in the directory. The view's own connection is
		/// closed first, as the server needs the database to itself. Errors are thrown.
		/// </summary>
		public void RestoreDatabase(string sBackupDir)
		{
			string sDatabaseName = GetDatabaseName();
			CloseConnection();
			ExecuteOnMaster("RESTORE DATABASE ? FROM DISK = ? WITH REPLACE",
				sDatabaseName, GetBackupFilePath(sBackupDir, sDatabaseName));
		}

		public bool GetBackupsExist(string sBackupDir)
		{
			return File.Exists(GetBackupFilePath(sBackupDir, GetDatabaseName()));
		}

		/// <summary>
		/// Drops the database if it exists, creates it empty (its files in DbFilePath when set)
		/// with the table "tabvalues", and checks the connection of the view's manager.
		/// </summary>
		public void CreateDatabases(out bool bSuccess)
		{
			bSuccess = false;
			try
			{
				string sDatabaseName = GetDatabaseName();
				CloseConnection();

				ExecuteOnMaster(
					"DECLARE @db sysname, @sql nvarchar(4000)\n" +
					"SET @db = ?\n" +
					"IF DB_ID(@db) IS NOT NULL\n" +
					"BEGIN\n" +
					"  SET @sql = N'DROP DATABASE ' + QUOTENAME(@db)\n" +
					"  EXEC (@sql)\n" +
					"END",
					sDatabaseName);

				if (_DbFilePath != "")
				{
					if (!Directory.Exists(_DbFilePath))
					{
						Directory.CreateDirectory(_DbFilePath);
					}
					ExecuteOnMaster(
						"DECLARE @db sysname, @data nvarchar(260), @log nvarchar(260), @sql nvarchar(4000)\n" +
						"SET @db = ?\n" +
						"SET @data = ?\n" +
						"SET @log = ?\n" +
						"SET @sql = N'CREATE DATABASE ' + QUOTENAME(@db)" +
						" + N' ON (NAME = ' + QUOTENAME(@db + N'_Data') + N', FILENAME = N''' + REPLACE(@data, N'''', N'''''') + N''')'" +
						" + N' LOG ON (NAME = ' + QUOTENAME(@db + N'_Log') + N', FILENAME = N''' + REPLACE(@log, N'''', N'''''') + N''')'\n" +
						"EXEC (@sql)",
						sDatabaseName,
						Path.Combine(_DbFilePath, sDatabaseName + ".mdf"),
						Path.Combine(_DbFilePath, sDatabaseName + "_Log.ldf"));
				}
				else
				{
					ExecuteOnMaster(
						"DECLARE @db sysname, @sql nvarchar(4000)\n" +
						"SET @db = ?\n" +
						"SET @sql = N'CREATE DATABASE ' + QUOTENAME(@db)\n" +
						"EXEC (@sql)",
						sDatabaseName);
				}

				OdbcConnection odbcConnection = new OdbcConnection(GetConnectionString(sDatabaseName));
				try
				{
					odbcConnection.ConnectionTimeout = _ConnectionTimeout;
					odbcConnection.Open();
					OdbcCommand odbcCommand = odbcConnection.CreateCommand();
					odbcCommand.CommandText =
						"CREATE TABLE tabvalues (" +
						"QualifiedPmId NVARCHAR(255) NOT NULL," +
						"Category NVARCHAR(50) NOT NULL," +
						"Type NVARCHAR(100) NOT NULL," +
						"ValueArray NTEXT NULL," +
						"PRIMARY KEY (QualifiedPmId,Category,Type))";
					odbcCommand.ExecuteNonQuery();
				}
				finally
				{
					odbcConnection.Close();
				}

				bSuccess = pmDataManager.ConnectionIsOK();
			}
			catch (Exception e)
			{
				PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDbDataView.CreateDatabases.Exception: " + e.Message);
			}
		}

		#endregion Methods

		#region Helpers

		/// <summary>
		/// The configured ConnectionString (or the default one for the instance) with the given
		/// database; an empty name keeps what the string names.
		/// </summary>
		private string GetConnectionString(string sDatabaseName)
		{
			OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder(_ConnectionString);
			if (_ConnectionString == "")
			{
				builder.Driver = "SQL Server";
				builder["Server"] = IsDefaultInstance ? "(local)" : @"(local)\" + _MsdeInstance;
				builder["Trusted_Connection"] = "yes";
			}
			if (sDatabaseName != "")
			{
				builder["Database"] = sDatabaseName;
			}
			return builder.ConnectionString;
		}

		/// <summary>
		/// DatabaseName, or else the database named in the ConnectionString. Throws when neither
		/// names one.
		/// </summary>
		private string GetDatabaseName()
		{
			if (_DatabaseName != "")
			{
				return _DatabaseName;
			}
			OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder(_ConnectionString);
			object oDatabase;
			if (builder.TryGetValue("Database", out oDatabase) && oDatabase != null && oDatabase.ToString() != "")
			{
				return oDatabase.ToString();
			}
			throw new ApplicationException("PmDbDataView: no database name is configured (MsdeDb/DatabaseName).");
		}

		private static string GetBackupFilePath(string sBackupDir, string sDatabaseName)
		{
			return Path.Combine(sBackupDir, sDatabaseName + sBackupFileSuffix);
		}

		/// <summary>
		/// Closes the manager's connection, which a failed load may leave open, and drops the
		/// pooled connections, so that the server can take the database over.
		/// </summary>
		private void CloseConnection()
		{
			IDbConnection dbConnection = pmDataManager.DbConnection;
			if (dbConnection != null && dbConnection.State != ConnectionState.Closed)
			{
				dbConnection.Close();
			}
			OdbcConnection.ReleaseObjectPool();
		}

		/// <summary>
		/// Runs one statement on the instance's master database; the values are bound to the
		/// '?' markers in order. No command timeout, as backups and restores take their time.
		/// </summary>
		private void ExecuteOnMaster(string sCommandText, params string[] saValues)
		{
			OdbcConnection odbcConnection = new OdbcConnection(GetConnectionString("master"));
			try
			{
				odbcConnection.ConnectionTimeout = _ConnectionTimeout;
				odbcConnection.Open();
				OdbcCommand odbcCommand = odbcConnection.CreateCommand();
				odbcCommand.CommandText = sCommandText;
				odbcCommand.CommandTimeout = 0;
				foreach (string sValue in saValues)
				{
					OdbcParameter odbcParameter = odbcCommand.CreateParameter();
					odbcParameter.OdbcType = OdbcType.NVarChar;
					odbcParameter.Value = sValue;
					odbcCommand.Parameters.Add(odbcParameter);
				}
				odbcCommand.ExecuteNonQuery();
			}
			finally
			{
				odbcConnection.Close();
			}
		}

		#endregion Helpers
	}
}
