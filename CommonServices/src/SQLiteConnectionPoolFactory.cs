/*
 * Creates pooled SQLite database-manager factories for the agent's databases, which live in a
 * "policy" folder under the application base. It also manages the database password. The password
 * is encrypted with the DBInfoSymmetricKey through the security layer and a fixed IV, stored in
 * the registry and in a db.key file, and read lazily into a cache. FirstTimeInit decides whether
 * setup is needed. In client mode it creates or reuses the password; otherwise it turns the single
 * .scc file into the policy database, applies the password and builds the policy data source.
 * SetKeysInSecureStorage moves server-supplied keys out of the data repository into secure
 * storage.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Caltavex.Common.Agent;
using Caltavex.Utils;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;


namespace Caltavex
{
	#region Enums

	/// <summary>
	/// AgentConfiguration and SecureStorage share the values of AgentConfig and DataStorage, so
	/// ConvertDSToString maps them to the same database files.
	/// </summary>
	public enum AgentDataSources
	{
		Policy,
		DataStorage,
		AgentConfig,
		Applications,
		AutoWhitelists,
		AgentConfiguration = AgentConfig,
		SecureStorage = DataStorage
	}

	#endregion

	public class SQLiteConnectionPoolFactory : IConnectionPoolFactory
	{
		#region Constants

		public static class AgentDBNames
		{
			public const string PolicyDB = "policydb.db";
			public const string AgentConfigDB = "agentconfig.db";
			public const string DataStorageDB = "datastorage.db";
			public const string ApplicationsDB = "applications.db";
			public const string AutoWhitelistsDB = "autowhitelist.db";
		}



		readonly Caltavex.Utils.Trace.Tracer tracer_;
		/// <summary>
		/// Holds the decrypted password; null until GetDbPassword_ first succeeds.
		/// </summary>
		string dbPassword_;
		const string DB_KEY_FILE_NAME = "db.key";
		/// <summary>
		/// Length handed to GenerateRandomPassword when a new password is made.
		/// </summary>
		const int DB_PASSWORD_LENGTH = 24;
		static readonly string KEY_FILE_DIRECTORY = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "policy");
		readonly string keyLocation_;
		/// <summary>
		/// The same IV is set for encrypting in SaveDbPassword_ and decrypting in GetDBPassword;
		/// the two must match or the stored password cannot be read back.
		/// </summary>
		static readonly byte[] DB_INFO_IV = { 0xe3, 0x6f, 0x9b, 0xec, 0xe7, 0x8d, 0xb5, 0x53 };

		#endregion


		public SQLiteConnectionPoolFactory()
		{
			this.tracer_ = TracerFactory.GetTracer(typeof(SQLiteConnectionPoolFactory));
			this.keyLocation_ = KEY_FILE_DIRECTORY;
			this.dbPassword_ = null;
		}

		/// <summary>
		/// Builds the provider directly with the password, so it throws when no password can be
		/// loaded; IsFirstRun_ relies on that throw.
		/// </summary>
		public Utils.DB.IDBManagerFactory CreateDataStorageDBFactory_()
		{
			string dbPath = Path.Combine(this.keyLocation_, AgentDBNames.DataStorageDB);
			return PooledDBManagerFactory.Instance(new SQLiteDBProvider(
				this.tracer_.Clone("DataStorageDB"),
				new DBInfo(this.GetDbPassword_(), dbPath, DBProviders.SQLLite)));
		}


		#region Public Functions

		/// <summary>
		/// Returns null when initialization is not needed. In client mode the password is created
		/// or reused first, so the data storage factory can then read it back.
		/// </summary>
		public IDataRepository FirstTimeInit(AgentWorkMode workMode)
		{
			if (!IsFirstRun_(workMode))
			{
				return null;
			}

			IDataRepository repository;
			if (workMode == AgentWorkMode.Client)
			{
				this.tracer_.Info("Running GenerateInitialDBPassword");
				this.GenerateInitialDBPassword_();
				repository = new DBDataRepository(this.GetDBManagerFactory(AgentDataSources.DataStorage), this.tracer_.Clone("DBDataRepository"));
			}
			else
			{
				this.tracer_.Info("Running PrepareInitialPolicyDB");
				this.PrepareInitialPolicyDB_();

				this.tracer_.Info("Setting initial DB password to policy DB.");
				// The policy database, just moved from the SCC file, is opened without a password
				// (null old password) and given the generated one.
				SQLiteDBProvider.SetDBPassword(Path.Combine(keyLocation_, AgentDBNames.PolicyDB), null, this.GenerateInitialDBPassword_());

				this.tracer_.Info("Running CreatePolicyDataSourceDB");
				repository = this.CreatePolicyDataSourceDB_().DataStorage;
			}

			return repository;
		}

		/// <summary>
		/// Looks in the registry first. If nothing is there, it reads db.key and copies its bytes
		/// into the registry, and throws FileNotFoundException when neither source exists. The
		/// bytes are decrypted and decoded as UTF-16, and the key handle is closed even if
		/// decryption fails.
		/// </summary>
		public static string GetDBPassword(string keyFileLocation)
		{
			byte[] fileContent = AgentUtils.GetDbPasswordFromRegistry();

			// if no password in registry, load it from the file and store it in registry.
			if (fileContent == null)
			{
				string decryptedPasswordFilePath = Path.Combine(keyFileLocation, DB_KEY_FILE_NAME);
				if (!File.Exists(decryptedPasswordFilePath))
				{
					throw new FileNotFoundException("Couldn't find DB password file");
				}

				fileContent = File.ReadAllBytes(decryptedPasswordFilePath);
				AgentUtils.SetDbPasswordToRegistry(fileContent);
			}

			// from here: fileContent != null
			ISecurityLayer securityLayer = SecurityLayerFactory.GetInstance();
			int keyHandle = securityLayer.OpenKey(EncryptionKeyIndexes.DBInfoSymmetricKey, ClientConstants.SSLEncryptionAlgorithms.AES128);
			try
			{
				securityLayer.SetIV(keyHandle, DB_INFO_IV);
				byte[] decryptedConfig = securityLayer.Decrypt(keyHandle, fileContent);

				return Encoding.Unicode.GetString(decryptedConfig);
			}
			finally
			{
				securityLayer.CloseKeyHandle(keyHandle);
			}
		}

		string GetDbPassword_()
		{
			// A failed load leaves the cache null, so the next call tries the registry and file
			// again.
			return this.dbPassword_ ?? (this.dbPassword_ = GetDBPassword(this.keyLocation_));
		}

		/// <summary>
		/// A new password first gets a freshly generated DBInfoSymmetricKey. The ciphertext is
		/// written to both the registry and db.key, so GetDBPassword can fall back to the file.
		/// </summary>
		void SaveDbPassword_(string password, bool isNewPassword)
		{
			ISecurityLayer securityLayer = SecurityLayerFactory.GetInstance();

			if (isNewPassword)
			{
				securityLayer.GenerateKey(ClientConstants.SSLKeyTypes.LocalEncryptionKey,
				                          EncryptionKeyIndexes.DBInfoSymmetricKey);
			}

			int keyHandle = securityLayer.OpenKey(EncryptionKeyIndexes.DBInfoSymmetricKey,
			                                      ClientConstants.SSLEncryptionAlgorithms.AES128);
			try
			{
				securityLayer.SetIV(keyHandle, DB_INFO_IV);
				byte[] encryptedDBPassword = securityLayer.Encrypt(keyHandle, Encoding.Unicode.GetBytes(password));

				AgentUtils.SetDbPasswordToRegistry(encryptedDBPassword);
				File.WriteAllBytes(Path.Combine(this.keyLocation_, DB_KEY_FILE_NAME), encryptedDBPassword);
			}
			finally
			{
				securityLayer.CloseKeyHandle(keyHandle);
			}
		}

		/// <summary>
		/// The data storage repository is built with the policy-DB repository as an extra argument,
		/// and only then is all data in that policy-DB repository deleted.
		/// </summary>
		DLPPolicyDataSourceDB CreatePolicyDataSourceDB_()
		{
			Caltavex.Utils.DB.IDBManagerFactory policyDbFactory = this.GetDBManagerFactory(AgentDataSources.Policy);
			DBDataRepository initialDataStore = new DBDataRepository(policyDbFactory, this.tracer_.Clone("initialDataStore"));
			IDataRepository repository = new DBDataRepository(this.GetDBManagerFactory(AgentDataSources.DataStorage),
			                                                  this.tracer_.Clone("DBDataRepository"),
			                                                  initialDataStore);

			// delete initial data
			initialDataStore.DeleteAllData();

			return new DLPPolicyDataSourceDB(policyDbFactory, repository,
			                                 this.tracer_.Clone(typeof(DLPPolicyDataSourceDB).Name));
		}

		/// <summary>
		/// Does nothing when no events public key is stored. If secure storage already holds the
		/// key, the warning is logged and the stored value is still removed. Any other
		/// security-layer error propagates and leaves the value in the repository.
		/// </summary>
		void SetEventsKeyInStorage_(IDataRepository repository, ISecurityLayer secureStorage)
		{
			string eventsPublicKey = repository.GetData("eventDispatcherRsaConfig", false);
			if (string.IsNullOrEmpty(eventsPublicKey))
			{
				return;
			}

			this.tracer_.Info("Setting server's event public key in secure storage");
			try
			{
				secureStorage.SetKey(eventsPublicKey, ClientConstants.SSLKeyTypes.PublicKey,
				                                                   EncryptionKeyIndexes.EventsPublicKey);
			}
			catch (SecurityLayerException ex)
			{
				if (ex.ErrorCode == ClientConstants.SSLErrorCodes.KeyAlreadyExists)
				{
					this.tracer_.Warning("Key already in secured storage! Skipping.");
				}
				else
				{
					throw;
				}
			}

			// remove key from data store
			repository.DeleteData("eventDispatcherRsaConfig");
		}

		/// <summary>
		/// Same flow as SetEventsKeyInStorage_, for the policy symmetric key stored as a local
		/// encryption key.
		/// </summary>
		void SetPolicyKeyInStorage_(IDataRepository repository, ISecurityLayer secureStorage)
		{
			string policyKey = repository.GetData("policySymmetricKey", false);
			if (string.IsNullOrEmpty(policyKey))
			{
				return;
			}

			this.tracer_.Info("Setting server's policy symmetric key in secure storage");
			try
			{
				secureStorage.SetKey(policyKey, ClientConstants.SSLKeyTypes.LocalEncryptionKey,
				                                                      EncryptionKeyIndexes.PolicyServerSymmetricKey);
			}
			catch (SecurityLayerException ex)
			{
				if (ex.ErrorCode == ClientConstants.SSLErrorCodes.KeyAlreadyExists)
				{
					this.tracer_.Warning("Key already in secured storage! Skipping.");
				}
				else
				{
					throw;
				}
			}

			// remove key from data store
			repository.DeleteData("policySymmetricKey");
		}

		public void SetKeysInSecureStorage(IDataRepository repository)
		{
			ISecurityLayer secureStorage = SecurityLayerFactory.GetInstance();

			// verify crypto keys in secured storage
			this.tracer_.Info("Verify policy crypto keys in secure storage");
			using (SecuredPolicyCryptoService tempCryptoService = new SecuredPolicyCryptoService(this.tracer_, secureStorage))
			{
				tempCryptoService.SetEncryptionKey(null);
				tempCryptoService.SetSignatureKey(null);
			}

			// verify service keys in secured storage
			this.tracer_.Info("Verify server keys in secure storage");

			SetEventsKeyInStorage_(repository, secureStorage);
			SetPolicyKeyInStorage_(repository, secureStorage);

			// If there is still no FileRepositoryMetadataSymmetricKey we generate one
			this.tracer_.Info("Verify FileRepositoryMetadataSymmetricKey in secure storage");
			// The key is only created when it is not in secure storage.
			try
			{
				// Opening and immediately closing the handle only tests that the key exists;
				// errors other than key-not-found propagate.
				secureStorage.CloseKeyHandle(secureStorage.OpenKey(EncryptionKeyIndexes.FileRepositoryMetadataSymmetricKey,
				                                                   ClientConstants.SSLEncryptionAlgorithms.AES128));
			}
			catch (SecurityLayerException ex) when (ex.ErrorCode == ClientConstants.SSLErrorCodes.ERROR_CODE_SSL_KEY_NOT_FOUND)
			{
				secureStorage.GenerateKey(ClientConstants.SSLKeyTypes.LocalEncryptionKey, EncryptionKeyIndexes.FileRepositoryMetadataSymmetricKey);
			}
		}

		public IDBManagerFactory GetDBManagerFactory(AgentDataSources dsType)
		{
			// The empty password here is not used; GetDBManagerFactory(DBInfo) takes only the file
			// name and always gets the password from GetDbPassword_.
			return GetDBManagerFactory(new DBInfo(string.Empty, Path.Combine(keyLocation_, ConvertDSToString(dsType)), DBProviders.SQLLite));
		}

		public IDBManagerFactory GetDBManagerFactory(DBInfo dbInfo)
		{
			// Only SQLite is accepted; any other provider throws NotImplementedException.
			if (dbInfo.DBProvider != DBProviders.SQLLite)
			{
				throw new NotImplementedException("DBProvider is not SQLite");
			}

			return PooledDBManagerFactory.Instance(GetSQLiteDBProvider_(dbInfo.DBName));
		}

		#endregion


		#region Internal Functions

		IDBProvider GetSQLiteDBProvider_(string dbPath)
		{
			return new SQLiteDBProvider(tracer_, new DBInfo(GetDbPassword_(), dbPath, DBProviders.SQLLite));
		}

		/// <summary>
		/// In server mode it is the first run unless the data storage database opens and its
		/// version matches. Any exception, such as a missing password, is logged and also counts as
		/// a first run.
		/// </summary>
		bool IsFirstRun_(AgentWorkMode workMode)
		{
			if (workMode == AgentWorkMode.Server)
			{
				try
				{
					using (DBDataRepository repository = new DBDataRepository(CreateDataStorageDBFactory_(), this.tracer_))
					{
						if (VerifyDbVersion_(repository))
						{
							return false;
						}
					}
				}
				catch (Exception ex)
				{
					this.tracer_.Warning(ex, "Failed to retrieve DB password - this might be a first time run");
				}


				return true;
			}

			// Client code DB is copied as part of the setup, so we can only test for its existence
			if (File.Exists(Path.Combine(this.keyLocation_, AgentDBNames.DataStorageDB)))
			{
				this.tracer_.Info("Data storage already exists, skipping server DB initialization");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Checks the single SCC file's version with an empty password, then renames it to
		/// policydb.db. For example, policy/x.scc becomes policy/policydb.db. It refuses to run
		/// when policydb.db already exists.
		/// </summary>
		void PrepareInitialPolicyDB_()
		{
			string sccPath = GetSccPath_();

			using (DBDataRepository repository = new DBDataRepository(
				PooledDBManagerFactory.Instance(new SQLiteDBProvider(tracer_.Clone("ClientConfigSCC"), new DBInfo(string.Empty, sccPath, DBProviders.SQLLite))), tracer_))
			{
				if (VerifyDbVersion_(repository) == false)
				{
					throw new NotSupportedException("SCC version is not supported!");
				}
			}

			// Rename the database file
			string policyDatabaseFile = Path.Combine(keyLocation_, this.ConvertDSToString(AgentDataSources.Policy));

			if (File.Exists(policyDatabaseFile))
			{
				throw new SOperationAbortedException(Errors.E_GENERAL_ERROR, "Existing policydb.db file already exists - SCC processing aborted!");
			}
			File.Move(sccPath, policyDatabaseFile);
		}

		/// <summary>
		/// Reuses a readable existing password, saving it again without generating a new key.
		/// Otherwise the password is empty on Mono and 24 random characters elsewhere, and a new
		/// key is generated for it. Any failure is wrapped in OperationCanceledException.
		/// </summary>
		string GenerateInitialDBPassword_()
		{
			try
			{
				string password;
				bool isNewPassword = true;
				try
				{
					password = this.GetDbPassword_();
					isNewPassword = false;
					this.tracer_.Info("Using existing DB password");
				}
				catch
				{
					if (EnvironmentUtils.IsMonoRuntime())
					{
						// do not encrypt DB on Mono
						password = string.Empty;
					}
					else
					{
						this.tracer_.Info("Generating new DB password");
						password = BasicCryptoUtils.GenerateRandomPassword(DB_PASSWORD_LENGTH);
					}

				}

				this.SaveDbPassword_(password, isNewPassword);

				return password;
			}
			catch (Exception ex)
			{
				throw new OperationCanceledException("Error while generating DB password", ex);
			}
		}

		/// <summary>
		/// Exactly one *.scc file must exist: none throws E_COULD_NOT_LOAD_SCC, and more than one
		/// or a missing folder throws E_GENERAL_ERROR.
		/// </summary>
		string GetSccPath_()
		{
			if (!Directory.Exists(this.keyLocation_))
			{
				throw new SOperationAbortedException(Errors.E_GENERAL_ERROR, "The folder {0} does not exist, SCC file will not be generated!", this.keyLocation_);
			}

			string[] filesFound = Directory.GetFiles(this.keyLocation_, "*.scc");

			if (filesFound.Length == 0)
			{
				throw new SOperationAbortedException(Errors.E_COULD_NOT_LOAD_SCC, "Could not find initial SCC file, SCC file will not be generated!");
			}

			if (filesFound.Length > 1)
			{
				throw new SOperationAbortedException(Errors.E_GENERAL_ERROR, "Found more than one SCC file, SCC file will not be generated!");
			}

			return filesFound[0];
		}

		/// <summary>
		/// The "version" entry must parse as an integer equal to DataRepositoryConsts.SccVersion. A
		/// missing or non-numeric value fails, and so does "3" when the supported version is 4.
		/// </summary>
		bool VerifyDbVersion_(IDataRepository repository)
		{
			string sccDbVersion = repository.GetData("version", false);
			int localSccVersion;
			if (int.TryParse(sccDbVersion, out localSccVersion) == false)
			{
				this.tracer_.Warning("SCC/DB version does not exist or is invalid: '{0}'", sccDbVersion);
				return false;
			}

			if (localSccVersion != DataRepositoryConsts.SccVersion)
			{
				this.tracer_.Warning("SCC/DB version {0} is different than the supported version, {1}",
					localSccVersion, DataRepositoryConsts.SccVersion);
				return false;
			}

			return true;
		}

		#endregion


		/// <summary>
		/// Values without a case, such as a cast integer outside the enum, throw
		/// NotImplementedException.
		/// </summary>
		public string ConvertDSToString(AgentDataSources agentDS)
		{
			switch (agentDS)
			{
				case AgentDataSources.Policy:
					return AgentDBNames.PolicyDB;
				case AgentDataSources.DataStorage:
					return AgentDBNames.DataStorageDB;
				case AgentDataSources.AgentConfig:
					return AgentDBNames.AgentConfigDB;
				case AgentDataSources.Applications:
					return AgentDBNames.ApplicationsDB;
				case AgentDataSources.AutoWhitelists:
					return AgentDBNames.AutoWhitelistsDB;
				default:
					throw new NotImplementedException();
			}
		}
	}
}
