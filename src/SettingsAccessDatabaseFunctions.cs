using System;
using System.IO;
using System.Collections.Generic;

using System.Data;
using System.Data.OleDb;

using System.Diagnostics;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Calranex.UnityConnection.ClientWebRedirector
{
    /// <summary>
    /// Wraps a single shared connection to settings.mdb. Every query method needs OpenDatabase to
    /// have succeeded and returns an empty, false or default result when the connection is closed.
    /// Some writes are serialized on _lockObject with a 5-second wait.
    /// </summary>
    public class SettingsAccessDatabaseFunctions: ISettingsAccessDatabaseFunctions
    {
        private readonly OleDbConnection _settingsMdbConnection = new OleDbConnection();
        private readonly object _lockObject = new object();
        /// <summary>
        /// Encrypt and Decrypt both use this seed and password. Changing either makes every stored
        /// PWHash and HTTPProxyPWHash value undecryptable.
        /// </summary>
        private const string EncryptSeed = "ENCRYPTION_SEED_PLACEHOLDER";
        private const string EncryptPw = "ENCRYPTION_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Returns a settings mdb connection object
        /// </summary>
        public OleDbConnection OleDbConnection
        {
            get { return _settingsMdbConnection; }
        }

        /// <summary>
        /// Opens the local settings.mdb database.
        /// </summary>
        public bool OpenDatabase(string pPathToMdbFolder = "")
        {
            // see if already open
            if (_settingsMdbConnection.State == ConnectionState.Open)
                return true;

            // The folder is the argument when given, otherwise the executable's folder. It always
            // ends with a separator before file names are appended, e.g. C:\App becomes C:\App\.
            string lPathToMdbFile;

            // get the start up app path
            // if parameter passed in use it
            if (!string.IsNullOrEmpty(pPathToMdbFolder))
                lPathToMdbFile = pPathToMdbFolder;
            else
                lPathToMdbFile = Directory.GetParent(Application.ExecutablePath).ToString();

            // if last character not a "\" add one
            if (!lPathToMdbFile.EndsWith(Path.DirectorySeparatorChar.ToString()))
                lPathToMdbFile = lPathToMdbFile + Path.DirectorySeparatorChar;

            Log.Info("Looking for MDB file at:" + lPathToMdbFile + "settings.mdb");
                
            // if the settings.mdb file doesn't exist then
            // see if we can copy the settings_clean.mdb file to settings.mdb
            if (!File.Exists(lPathToMdbFile + "settings.mdb"))
            {
                // if have a clean file copy it across
                if (!File.Exists(lPathToMdbFile + "settings_clean.mdb"))
                {
                    Log.Error("(error) Could not find the settings_clean.mdb file in the install folder for this application - try reinstalling.");
                    return false;
                }

                try
                {
                    // Only reached when settings.mdb is absent, so the overwrite flag never
                    // replaces an existing settings file.
                    File.Copy(lPathToMdbFile + "settings_clean.mdb", lPathToMdbFile + "settings.mdb", true);
                }

                catch (Exception eError)
                {
                    Log.Error("(error) copying empty MDB file template from the installation folder:" + eError.Message);
                    return false;
                }
            }

            // The Jet 4.0 provider is available only to 32-bit processes.
            string lConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + lPathToMdbFile + "settings.mdb";

            _settingsMdbConnection.ConnectionString = lConnectionString;

            try
            {
                // When the connection is already open, this code is never reached, because
                // OpenDatabase returns early. A second call is therefore harmless.
                _settingsMdbConnection.Open();
            }

            catch (InvalidOperationException eInvalidOperation)
            {
                Log.Error("(error) Failed to open local settings MDB file in OpenDatabase with an InvalidOperatonException:" + eInvalidOperation.Message);
                return false;
            }

            catch (OleDbException eOleDbException)
            {
                Log.Error("(error) Failed to open local settings MDB file in OpenDatabase with an InvalidOperatonException:" + eOleDbException.Message);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Ensure the settings mdb file is closed.
        /// </summary>
        public void CloseDatabase()
        {
            // Safe to call repeatedly. A closed connection is left alone.
            if (_settingsMdbConnection == null)
                return;

            if (_settingsMdbConnection.State != ConnectionState.Open)
                return;

            _settingsMdbConnection.Close();
        }

        /// <summary>
        /// Used to add new sub domain mappings to the settings file
        /// </summary>
        /// <param name="pOldSubDomain"></param>
        /// <param name="pNewSubDomain"></param>
        public bool AddSubDomainMapping(string pOldSubDomain, string pNewSubDomain)
        {
            // The old subdomain must be non-empty. The new one may be empty.
            if (string.IsNullOrEmpty(pOldSubDomain))
            {
                Log.Error("Empty old subdomain passed to AddSubDomainMapping");
                return false;
            }

            // return false if sub domain already exists
            string lNewDomain;
            if (DoesSubDomainMapExist(pOldSubDomain, out lNewDomain))
            {
                Log.Error("Old domain already exists in AddSubDomainMapping. Old=" + pOldSubDomain + ", Existing=" + lNewDomain);
                return false;
            }

            // get the lock to edit MDB settings file
            if (!Monitor.TryEnter(_lockObject, 5000))
            {
                Log.Error("Could not get lock to update settings.mdb file in AddSubDomainMapping");
                return false;
            }

            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // create the new command.
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;

                // OleDb binds '?' parameters by position and ignores their names. The Add order
                // must match the order of the '?' marks in the command text.
                lCmd.Parameters.AddWithValue("@SubDomain", pOldSubDomain);
                lCmd.Parameters.AddWithValue("@NewSubDomain", pNewSubDomain);

                lCmd.CommandText = "INSERT INTO SubDomainRemap (SubDomain, NewSubDomain) VALUES (?,?)";

                // execute the insert command
                try
                {
                    // ExecuteNonQuery returns the affected row count, which is only echoed to the
                    // console.
                    Console.WriteLine(lCmd.ExecuteNonQuery());
                }
                catch (Exception eError)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    Log.Error("(error) adding new sub domain map in Access database in AddSubDomainMapping on SettingsAccessDatabaseFunctions:" + eError.Message);
                    // There is no finally block. Every exit inside the locked region must call
                    // Monitor.Exit itself, or the next writer waits 5 seconds and fails.
                    Monitor.Exit(_lockObject);
                    return false;

                }

                // in case exception not triggered
                Monitor.Exit(_lockObject);
                return true;
            }
        }

        /// <summary>
        /// used to remove a sub domain mapping form the config file
        /// </summary>
        /// <param name="pOldSubDomain"></param>
        public bool RemoveSubDomainMapping(string pOldSubDomain)
        {
            // get the lock to edit MDB settings file
            if (!Monitor.TryEnter(_lockObject, 5000))
            {
                Log.Error("Could not get lock to update settings.mdb file in RemoveSubDomainMapping");
                return false;
            }

            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // create the new command.
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;

                // A null argument is sent as "". Deleting a row that does not exist affects 0 rows
                // and still returns true.
                lCmd.Parameters.AddWithValue("@SubDomain", pOldSubDomain ?? "");

                lCmd.CommandText = "DELETE FROM SubDomainRemap WHERE SubDomain=?";

                // execute the delete command
                try
                {
                    Console.WriteLine(lCmd.ExecuteNonQuery());
                }
                catch (Exception eError)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    Log.Error("(error) adding new sub domain map in Access database in AddSubDomainMapping on SettingsAccessDatabaseFunctions:" + eError.Message);
                    Monitor.Exit(_lockObject);
                    return false;

                }

                // all ok return
                Monitor.Exit(_lockObject);
                return true;
            }
        }

        /// <summary>
        /// Pass in a url and returns same url with subdomain string replaced with updated subdomain mapping
        /// </summary>
        /// <param name="pUrl"></param>
        public string ReplaceSubDomainMappingsInUrl(string pUrl)
        {
            // return empty if passed empty
            if (string.IsNullOrEmpty(pUrl))
                return "";

            // get the sub domain mappings to process
            Dictionary<string, string> lSubDomainMappings = GetSubDomainMappings();

            // return passed in string if not mappings exist
            if (lSubDomainMappings.Count == 0)
            {
                return pUrl;
            }
                

            // look for matches
            foreach (string lOldDomain in lSubDomainMappings.Keys)
            {
                // got match - replace and return
                if (pUrl.Contains(lOldDomain + "/"))
                {
                    // Only the first old subdomain found, in dictionary order, is replaced, and
                    // Replace changes every occurrence of it. Matching is a substring test that
                    // needs a trailing '/'. With a mapping old -> new, host/old/page becomes
                    // host/new/page, host/bold/page is also changed, and host/old is left alone.
                    string lNewDomain;
                    lSubDomainMappings.TryGetValue(lOldDomain, out lNewDomain);
                    return pUrl.Replace(lOldDomain + "/", lNewDomain + "/");
                }
            }

            // all existing URL mappings dont match pURL
            // just return original PATH we were passed in
            return pUrl;
        }

        /// <summary>
        /// checks to see if a sub domain security mapping already exists in the mdb file
        /// </summary>
        /// <param name="pOldSubDomain"></param>
        /// <param name="pNewSubDomain"></param>
        public bool DoesSubDomainMapExist(string pOldSubDomain, out string pNewSubDomain)
        {
            // Reads the whole table on every call. pOldSubDomain must be non-null, because
            // Dictionary.ContainsKey throws on null. Matching is case-sensitive.
            pNewSubDomain = "";
            Dictionary<string, string> lSubDomainMappings = GetSubDomainMappings();
            if (lSubDomainMappings.ContainsKey(pOldSubDomain))
                pNewSubDomain = lSubDomainMappings[pOldSubDomain];
            return lSubDomainMappings.ContainsKey(pOldSubDomain);
        }

        /// <summary>
        /// used to fetch all the sub doamin mappings returned as a dictionary 
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetSubDomainMappings()
        {
            // A closed connection or a failed query returns an empty dictionary, which looks the
            // same as an empty table.
            Dictionary<string, string> lSubDomainMappings = new Dictionary<string, string>();

            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("(error) MDB settings database is not open - GetSubDomainMappings call aborted in SettingsAccessDatabaseFunctions");
                return lSubDomainMappings;
            }

            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // create the command to get the settings from the database
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;
                lCmd.CommandText = "SELECT * FROM SubDomainRemap";

                OleDbDataReader lReader;
                try
                {
                    // execute the query to settings list
                    lReader = lCmd.ExecuteReader();
                }

                catch (InvalidOperationException eError)
                {
                    Log.Error("(error) in GetSubDomainMappings on SettingsAccessDatabaseFunctions:" + eError.Message);
                    return lSubDomainMappings;
                }


                // has data
                if (lReader != null && lReader.HasRows)
                {
                    // get all the rows from the settings DB
                    while (lReader.Read())
                    {
                        // Column 0 is the old subdomain and column 1 the new one, in table column
                        // order. Two rows with the same old subdomain make Add throw
                        // ArgumentException.
                        lSubDomainMappings.Add(lReader[0].ToString(), lReader[1].ToString());
                    }
                }
                if (lReader != null)
                    lReader.Close();
            }

            return lSubDomainMappings;
        }

        /// <summary>
        /// Function used to add server login information to the local saved database.  If a
        /// login name or port number aren't passed in we don't overwrite.  This gives 
        /// the ability to just use the function to update a password or to add a new server.
        /// </summary>
        /// <param name="pConnectionServerName"></param>
        /// <param name="pConnectionLoginName"></param>
        /// <param name="pConnectionPort"></param>
        /// <param name="pConnectionPassword"></param>
        /// <param name="pIsRootLogin"></param>
        /// <param name="pHttpProxyLoginName"></param>
        /// <param name="pHttpProxyLoginPw"></param>
        /// <param name="pIncludeProxyInfo"></param>
        public void AddServerLoginInfo(string pConnectionServerName,
                                       string pConnectionLoginName,
                                       long pConnectionPort,
                                       string pConnectionPassword,
                                       bool pIsRootLogin = false,
                                       string pHttpProxyLoginName = "",
                                       string pHttpProxyLoginPw = "",
                                       bool pIncludeProxyInfo = false)
        {
            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                // Returns without error on a closed connection or an empty server name. The method
                // is void, so callers cannot detect either case.
                Log.Error("(error) MDB settings database is not open - AddServerLoginInfo call aborted in SettingsAccessDatabaseFunctions");
                return;
            }

            // we need to pass something in 
            if (string.IsNullOrEmpty(pConnectionServerName))
                return;

            // get the lock - wait max 5 seconds
            if (!Monitor.TryEnter(_lockObject, 5000))
            {
                Log.Error("Could not get lock to update settings.mdb file in AddServerLoginInfo");
                return;
            }

            // if the server already exists in the database then update it 
            // rather then inserting a new one
            if (!DoesServerExistInSettingDatabase(pConnectionServerName.Trim(), pIsRootLogin))
            {
                // if error release the lock and return - we can not add info to file
                if (!AddTopLevelServerData(pConnectionServerName, pIsRootLogin))
                {
                    // The lock is already held here, so this early return must release it.
                    Monitor.Exit(_lockObject);
                    return;
                }
            }

            // ok - server now exists in database - just need to update it
            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // create the command.
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;

                // The login name must be non-null because Trim is called on it. Login name,
                // password and port are always overwritten. The proxy columns are written only
                // when pIncludeProxyInfo is true.
                lCmd.Parameters.AddWithValue("@LoginName", pConnectionLoginName.Trim());
                // Encrypt returns "" for an empty password, so an empty password is stored as "".
                lCmd.Parameters.AddWithValue("@PWHash", Encrypt(pConnectionPassword));
                lCmd.Parameters.Add("@Port", OleDbType.Integer).Value = pConnectionPort;
                // Stored as a short date/time string in the current culture's format, and the
                // server list is ordered by this column.
                lCmd.Parameters.AddWithValue("@LastConnectTime", DateTime.Now.ToString("g"));

                lCmd.CommandText = "UPDATE SERVERS Set LoginName = ?, PWHash = ?, Port = ?, LastConnectTime = ?";

                if (pIncludeProxyInfo)
                {
                    lCmd.Parameters.AddWithValue("@HTTPProxyLogin", pHttpProxyLoginName.Trim());
                    lCmd.Parameters.AddWithValue("@HTTPProxyPWHash", Encrypt(pHttpProxyLoginPw));

                    lCmd.CommandText += ", HTTPProxyLogin = ?, HTTPProxyPWHash = ?";
                }

                // add unique where clause
                lCmd.Parameters.AddWithValue("@ServerName", pConnectionServerName.Trim());
                // The WHERE parameters are added after the optional proxy parameters, so
                // positional binding follows the SET list and then the WHERE clause.
                lCmd.Parameters.AddWithValue("@WindowsLoginName", Environment.UserName);
                // RootLogin is passed as 0 or 1.
                lCmd.Parameters.AddWithValue("@RootLogin", Convert.ToInt32(pIsRootLogin));

                lCmd.CommandText += " WHERE ServerName = ? and WindowsLoginName = ? and RootLogin = ?";

                // need to update login name and password - so would use update instead
                try
                {
                    // A failed update is only logged. The row inserted above stays with just its
                    // key columns filled.
                    Console.WriteLine(lCmd.ExecuteNonQuery());
                }

                catch (Exception eError)
                {
                    Log.Error("(error) updating existing server in Access database in AddServerLoginInfo on SettingsAccessDatabaseFunctions:" + eError.Message);

                }
            }       // using lCmd

            // having made changes release the lock
            try
            {
                // Releases the lock taken before the existence check. This is the only exit that
                // follows a completed update attempt.
                Monitor.Exit(_lockObject);
            }
            catch (Exception eError)
            {
                Log.Error("(error) releasing monitor lock in AddServerLoginInfo on SettingsAccessDatabaseFunctions:" + eError);
            }
        }

        /// <summary>
        /// removes an existing server for the local user from the mdb file.
        /// </summary>
        /// <param name="pConnectionServerName"></param>
        public bool RemoveServerByName(string pConnectionServerName)
        {
            // Returns true when the delete ran without error. The affected row count is not
            // checked.
            bool lWasFound = false;

            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("(error) MDB settings database is not open - RemoveServerByName call aborted in SettingsAccessDatabaseFunctions");
                return false;
            }

            // we need to pass something in 
            if (string.IsNullOrEmpty(pConnectionServerName))
                return false;

            // if the server doesn't exist in the settings file just return false
            if (!DoesServerExistInSettingDatabase(pConnectionServerName.Trim()) && !DoesServerExistInSettingDatabase(pConnectionServerName.Trim(), true))
                return false;

            // A row is removed only if a root or a non-root entry exists. The delete ignores
            // RootLogin, so both entries for this name and Windows user go.
            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // create the command.
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;

                lCmd.Parameters.Add("@ServerName", OleDbType.BSTR, 64).Value = pConnectionServerName.Trim();
                lCmd.Parameters.Add("@WindowsLoginName", OleDbType.BSTR, 255).Value = Environment.UserName;
                lCmd.CommandText = "DELETE FROM Servers WHERE ServerName=@ServerName AND WindowsLoginName=@WindowsLoginName";

                // execute the delete command
                try
                {
                    Console.WriteLine(lCmd.ExecuteNonQuery());
                    lWasFound = true;
                }

                catch (Exception eError)
                {
                    Log.Error("(error) removing existing server in Access database in RemoveServerByName on SettingsAccessDatabaseFunctions:" + eError.Message);

                }
            }

            return lWasFound;
        }

        /// <summary>
        /// If the server already exists in the settings DB we don't add it again
        /// </summary>
        /// <param name="pServerName"></param>
        /// <param name="pRootLogin"></param>
        private bool AddTopLevelServerData(string pServerName, bool pRootLogin)
        {
            // Inserts only the key columns and does not check for an existing row.
            // AddServerLoginInfo checks first, while holding the lock, and then fills the rest
            // with an update.
            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // create the insert command.
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;

                // Parameter order matches the column list in the INSERT.
                lCmd.Parameters.AddWithValue("@WindowsLoginName", Environment.UserName);
                lCmd.Parameters.AddWithValue("@RootLogin", Convert.ToInt32(pRootLogin));

                lCmd.Parameters.AddWithValue("@ServerName", pServerName.Trim());

                lCmd.CommandText = "INSERT INTO Servers (WindowsLoginName, RootLogin, ServerName) VALUES (?,?,?)";

                // execute the insert command
                try
                {
                    Console.WriteLine(lCmd.ExecuteNonQuery());
                }
                catch (Exception eError)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    Log.Error("(error) adding new server in Access database in AddTopLevelServerData on SettingsAccessDatabaseFunctions:" + eError.Message);
                    return false;

                }

                // in case we didn't hit an exception
                return true;
            }
        }

        /// <summary>
        /// retrieves the server login info from the database
        /// </summary>
        /// <param name="pConnectionServerName"></param>
        /// <param name="pIsRootLogin"></param>
        /// <param name="pConnectionLoginName"></param>
        /// <param name="pConnectionPort"></param>
        /// <param name="pConnectionPassword"></param>
        /// <returns></returns>
        public bool GetServerLoginInfo(string pConnectionServerName, bool pIsRootLogin, out string pConnectionLoginName, out long pConnectionPort, out string pConnectionPassword)
        {
            bool lWasFound = false;

            // initialize passed by reference variables
            pConnectionLoginName = "";
            pConnectionPort = 0;
            pConnectionPassword = "";


            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("connection not open in GetServerLoginInfo on SettingsAccessDatabaseFunctions.cs");
                return false;
            }

            // check for empty input
            if (string.IsNullOrEmpty(pConnectionServerName))
                return false;

            // houston we have are server info
            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // create the command to look up the server.
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;

                lCmd.Parameters.Add("@ServerName", OleDbType.BSTR, 64).Value = pConnectionServerName.Trim();
                lCmd.Parameters.Add("@WindowsLoginName", OleDbType.BSTR, 255).Value = Environment.UserName;
                // RootLogin is sent as 0 or 1 under a Boolean parameter type.
                lCmd.Parameters.Add("@RootLogin", OleDbType.Boolean).Value = Convert.ToInt32(pIsRootLogin);

                lCmd.CommandText = "SELECT * FROM Servers WHERE ServerName=@ServerName AND WindowsLoginName=@WindowsLoginName AND RootLogin = @RootLogin";

                OleDbDataReader lReader;
                // execute the query to see if the server exists
                try
                {
                    lReader = lCmd.ExecuteReader();
                }
                catch (InvalidOperationException eError)
                {
                    Log.Error("Error executing data reader in GetServerLoginInfo on SettingsAccessDatabaseFunctions:"+eError);
                    return false;
                }


                // check we found a match
                if (lReader != null && lReader.HasRows)
                {
                    // read the first row - only want one
                    lReader.Read();
                    // Only the first matching row is used.
                    lWasFound = true;

                    pConnectionLoginName = lReader["LoginName"].ToString();
                    // Decrypt returns "" for an empty or undecryptable hash.
                    pConnectionPassword = Decrypt(lReader["PWHash"].ToString());
                    // Port must hold an integer. An empty Port, as left by a bare insert, makes
                    // Convert.ToInt32 throw FormatException here.
                    pConnectionPort = Convert.ToInt32(lReader["Port"].ToString());
                }

                // close the reader
                if (lReader != null)
                    lReader.Dispose();


            }       // end using data command

            // had at least one matching result, maybe all info wiped clean
            return lWasFound;
        }

        /// <summary>
        /// retrieves the server login info from the database
        /// </summary>
        /// <param name="pConnectionServerName"></param>
        /// <param name="pIsRootLogin"></param>
        /// <param name="pConnectionLoginName"></param>
        /// <param name="pConnectionPort"></param>
        /// <param name="pConnectionPassword"></param>
        /// <param name="pHttpProxyLogin"></param>
        /// <param name="pHttpProxyPw"></param>
        /// <returns></returns>
        public bool GetServerLoginInfo(string pConnectionServerName,
                                       bool pIsRootLogin,
                                       out string pConnectionLoginName,
                                       out long pConnectionPort,
                                       out string pConnectionPassword,
                                       out string pHttpProxyLogin,
                                       out string pHttpProxyPw)
        {
            // Same lookup as the overload above, plus the proxy columns, which must exist in the
            // Servers table or the column lookup throws.
            bool lWasFound = false;

            // initialize passed by reference variables
            pConnectionLoginName = "";
            pConnectionPort = 0;
            pConnectionPassword = "";
            pHttpProxyLogin = "";
            pHttpProxyPw = "";


            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("connection not open to the MDBSettings object in GetServerLoginInfo on SettingsAccessDatabaseFunctions.cs");
                return false;
            }

            // check for empty input
            if (string.IsNullOrEmpty(pConnectionServerName))
                return false;

            // houston we have our server info
            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // create the command to look up the server.
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;

                lCmd.Parameters.Add("@ServerName", OleDbType.BSTR, 64).Value = pConnectionServerName.Trim();
                lCmd.Parameters.Add("@WindowsLoginName", OleDbType.BSTR, 255).Value = Environment.UserName;
                lCmd.Parameters.Add("@RootLogin", OleDbType.Boolean).Value = Convert.ToInt32(pIsRootLogin);

                lCmd.CommandText = "SELECT * FROM Servers WHERE ServerName=@ServerName AND WindowsLoginName=@WindowsLoginName AND RootLogin = @RootLogin";

                OleDbDataReader lReader;
                // execute the query to see if the server exists
                try
                {
                    lReader = lCmd.ExecuteReader();
                }
                catch (InvalidOperationException eError)
                {
                    Log.Error("Error executing reader in GetServerLoginInfo:" + eError);
                    return false;
                }


                // check we found a match
                if (lReader != null && lReader.HasRows)
                {
                    // read the first row - only want one
                    lReader.Read();
                    lWasFound = true;

                    pConnectionLoginName = lReader["LoginName"].ToString();
                    pConnectionPassword = Decrypt(lReader["PWHash"].ToString());
                    pConnectionPort = Convert.ToInt32(lReader["Port"].ToString());
                    pHttpProxyLogin = lReader["HTTPProxyLogin"].ToString();
                    pHttpProxyPw = Decrypt(lReader["HTTPProxyPWHash"].ToString());
                }

                // close the reader
                if (lReader != null)
                    lReader.Dispose();
            }       // end using data command

            // had at least one matching result, maybe all info wiped clean
            return lWasFound;
        }

        /// <summary>
        /// Function used to return a list of settings.mdb servers info for use in the server login
        /// combo box on the login form
        /// </summary>
        /// <returns></returns>
        public List<CxnServer> GetAllServers()
        {
            // Returns every row in Servers, for all Windows users and both root and non-root. The
            // port is not copied.
            List<CxnServer> lServers = new List<CxnServer>();

            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("connection not open to the MDBSettings object in GetAllServers on SettingsAccessDataseFunctions");
                return lServers;
            }

            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // create the command to read all servers.
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;

                lCmd.CommandText = "SELECT * FROM Servers";

                OleDbDataReader lReader;
                // execute the query to get the servers
                try
                {
                    lReader = lCmd.ExecuteReader();
                }
                catch (InvalidOperationException eError)
                {
                    Log.Error("Error executing reader in GetAllServers in SetingsAccessDatabaseFunctions.cs:"+eError);
                    return lServers;
                }


                // check we found a match
                if (lReader != null && lReader.HasRows)
                {

                    // read all the rows
                    while (lReader.Read())
                    {
                        // create our local server object
                        CxnServer lServer = new CxnServer();

                        // set the login information
                        lServer.LoginName = lReader["LoginName"].ToString();
                        lServer.ServerName = lReader["ServerName"].ToString();
                        lServer.Password = Decrypt(lReader["PWHash"].ToString());  

                        // add to the list
                        lServers.Add(lServer);
                    }

                }

                // close the reader
                if (lReader != null)
                    lReader.Dispose();
            }       // end using data command

            // return the value to the caller
            return lServers;
        }

        /// <summary>
        /// Used to check to see if a server already exists in the database
        /// </summary>
        /// <param name="pConnectionServerName"></param>
        /// <param name="pIsRootLogin"></param>
        /// <returns></returns>
        public bool DoesServerExistInSettingDatabase(string pConnectionServerName, bool pIsRootLogin = false)
        {
            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("connection not open to the MDBSettings object in DoesServerExistInSettingsDatabase on SettingsAccessDatabaseFunctions.cs");
                return false;
            }


            // check for empty input
            if (string.IsNullOrEmpty(pConnectionServerName))
                return false;


            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // create the command to see if the server already exists.
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;

                // The name is used as given, while callers trim it first. An untrimmed name does
                // not match trimmed stored names.
                lCmd.Parameters.AddWithValue("@ServerName", pConnectionServerName);
                lCmd.Parameters.AddWithValue("@WindowsLoginName", Environment.UserName);
                lCmd.Parameters.Add("@RootLogin", OleDbType.Boolean).Value = Convert.ToInt32(pIsRootLogin);

                lCmd.CommandText = "SELECT * FROM Servers WHERE ServerName=@ServerName AND WindowsLoginName=@WindowsLoginName AND RootLogin = @RootLogin";

                OleDbDataReader lReader;
                // execute the query to see if the setting exits
                try
                {
                    lReader = lCmd.ExecuteReader();
                }
                catch (InvalidOperationException eError)
                {
                    Log.Error("Error executing reader in DoesServerExistInSettingsDatabase on SettingsAccessDatabaseFunctions.cs:"+eError);
                    return false;
                }

                // check we found a match, then close the reader
                bool lFound = lReader != null && lReader.HasRows;
                if (lReader != null)
                    lReader.Dispose();
                return lFound;
            }
        }

        /// <summary>
        /// Used to populate a comppbox control with the server list from the setting database.
        /// We default it to the last one use so when you log in its there
        /// </summary>
        /// <param name="pComboBoxControl"></param>
        public void FillInDropDownServerList(ComboBox pComboBoxControl, bool pIsRootLogin = false)
        {
            // make sure callers combo box control exists.
            if (pComboBoxControl == null)
            {
                Log.Error("(error) null parameter passed for pComboBoxControl in FillInDropDownServerList on SettingsAccessDatabaseFunctions");
                return;
            }

            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("(error) MDB settings database is not open - FillInDropDownServerList call aborted in SettingsAccessDatabaseFunctions");
                return;
            }

            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // create the command to list the servers.
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;

                lCmd.Parameters.Add("@WindowsLoginName", OleDbType.BSTR, 255).Value = Environment.UserName;
                lCmd.Parameters.Add("@RootLogin", OleDbType.Boolean).Value = Convert.ToInt32(pIsRootLogin);

                lCmd.CommandText = "SELECT ServerName FROM Servers WHERE WindowsLoginName=@WindowsLoginName and RootLogin = @RootLogin ORDER BY LastConnectTime DESC";

                // query the database for the list
                OleDbDataReader lReader;
                try
                {
                    lReader = lCmd.ExecuteReader();
                }
                catch (InvalidOperationException eError)
                {
                    Log.Error("(error) in FillInDropDownServerList on SettingsAccessDatabaseFunctions:" + eError.Message);
                    return;
                }

                // The list is cleared only after the query succeeds, so a failed query leaves the
                // previous items in place.
                pComboBoxControl.Items.Clear();

                // check if we have a matching settings
                if (lReader != null && lReader.HasRows)
                {
                    while (lReader.Read())
                    {
                        pComboBoxControl.Items.Add(lReader[0]);
                    }


                    if (pComboBoxControl.Items.Count > 0)
                    {
                        try
                        {
                            // Rows are ordered by LastConnectTime descending, so index 0 is the
                            // most recently used server.
                            pComboBoxControl.SelectedIndex = 0;
                        }
                        catch (Exception eError)
                        {
                            Console.WriteLine(eError);
                        }
                    }

                }

                // close the reader since we are done with it
                if (lReader != null)
                    lReader.Dispose();

            }
        }                      

        /// <summary>
        /// confirms whether a given access column exists in a given table
        /// </summary>
        /// <param name="pTableName"></param>
        /// <param name="pColumnName"></param>
        public bool DoesColumnExists(string pTableName, string pColumnName)
        {
            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("(error) MDB settings database is not open - DoesColumnExists call aborted in SettingsAccessDatabaseFunctions");
                return false;
            }

            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // setup the command to retrieve the data
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;
                // One row is enough because only the schema is read. An empty table still returns
                // its column layout.
                lCmd.CommandText = "SELECT TOP 1 * FROM " + pTableName;

                bool lFound = false;

                // execute the command and get all the data
                OleDbDataReader lReader;
                try
                {
                    lReader = lCmd.ExecuteReader();
                }
                catch (Exception eError)
                {
                    Log.Error("(error) retrieving data from table:" + pTableName + " in bFieldExists:" + eError.Message);
                    return false;
                }

                if (lReader == null)
                {
                    Log.Error("(error) null data reader returned retrieving data from table:" + pTableName + " in bFieldExists");
                    return false;
                }


                // get the schema table - must pass it to the reader to get the structure information for
                // some reason in the 4 beta .NET documentation it says you only need to pass the
                // connection - but this generates an exception    
                DataTable lTableSchema;
                try
                {
                    lTableSchema = lReader.GetSchemaTable();
                }
                catch (EntryPointNotFoundException eError)
                {
                    Log.Error("(error) retrieving schema table in bFieldExists:" + eError.Message);
                    return false;
                }


                if (lTableSchema == null)
                {
                    Log.Error("(error) no schema found in table:" + pTableName + " in bFieldExists:");
                    return false;
                }

                // loop through each column in the schema and check the field name with what was passed in
                // if we find a match return true - means the field already exists
                for (int lCol = 0; lCol <= lTableSchema.Rows.Count - 1; lCol++)
                {
                    // Column names are compared case-insensitively.
                    if (lTableSchema.Rows[lCol]["ColumnName"].ToString().Equals(pColumnName, StringComparison.OrdinalIgnoreCase))
                    {
                        lFound = true;
                    }
                }

                // close the reader since we are done with it
                lReader.Close();
                lReader.Dispose();
                lTableSchema.Dispose();

                // return our final result
                return lFound;

            }
        }

        /// <summary>
        /// Used to confirm whether a given table exist in the mdb database
        /// </summary>
        /// <param name="pTableName"></param>
        public bool DoesTableExist(string pTableName)
        {

            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("(error) MDB settings database is not open - DoesTableExists call aborted in SettingsAccessDatabaseFunctions");
                return false;
            }

            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // setup the command to retrieve the data
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;
                // Any failure counts as table absent, not only a missing table.
                lCmd.CommandText = "SELECT COUNT(*) FROM " + pTableName;
                // execute the command and get all the data
                try
                {
                    lCmd.ExecuteScalar();
                    return true;
                }
                catch
                {
                    return false;
                }


            }
        }

        /// <summary>
        /// Used to add a new column to an MDB database
        /// </summary>
        /// <param name="pTableName"></param>
        /// <param name="pNewColumnName"></param>
        /// <param name="pNewColumnTypeDefinition"></param>
        /// <returns></returns>
        public bool AddColumnToAccessTable(string pTableName, string pNewColumnName, string pNewColumnTypeDefinition)
        {
            bool lDidSucceed = false;


            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("(error) MDB settings database is not open - AddColumnToAccessTable call aborted in SettingsAccessDatabaseFunctions");
                return false;
            }

            using (OleDbCommand lCommand = new OleDbCommand())
            {
                // setup the new command
                lCommand.Connection = _settingsMdbConnection;
                lCommand.CommandType = CommandType.Text;
                // For example, ("Servers", "HTTPProxyLogin", "TEXT(255)") gives ALTER TABLE
                // Servers ADD COLUMN HTTPProxyLogin TEXT(255). Adding a column that already exists
                // fails and returns false.
                lCommand.CommandText = string.Format("ALTER TABLE {0} ADD COLUMN {1} {2}", pTableName, pNewColumnName, pNewColumnTypeDefinition);

                try
                {
                    lCommand.ExecuteNonQuery();
                    lDidSucceed = true;
                }
                catch (Exception eError)
                {
                    Log.Error("Error in AddColmnToAccessTable on modUnityDB:" + eError.Message);
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }


                return lDidSucceed;
            }
        }

        /// <summary>
        /// Used to add a table to the current MDB database connection passed in
        /// </summary>
        /// <param name="pTableName"></param>
        public bool AddTableToAccessDatabase(string pTableName)
        {
            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("(error) MDB settings database is not open - AddTableToAccessDatabase call aborted in SettingsAccessDatabaseFunctions");
                return false;
            }

            // declare a new instance of a base command object
            using (OleDbCommand lCommand = new OleDbCommand())
            {

                lCommand.Connection = _settingsMdbConnection;
                lCommand.CommandType = CommandType.Text;
                // An existing table makes the command fail, and the method returns false.
                lCommand.CommandText = string.Format("CREATE TABLE {0}", pTableName);
                try
                {
                    lCommand.ExecuteNonQuery();
                    return true;
                }
                catch (Exception eError)
                {
                    Log.Error("Error in AddTableToAccessDatabase on modUnityDB:" + eError.Message);
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// encrypts a given input string using predefined seed and password
        /// </summary>
        /// <param name="pInputString"></param>
        /// <returns></returns>
        public string Encrypt(string pInputString)
        {
            // bail on blank input string
            if (string.IsNullOrEmpty(pInputString))
                return "";

            // encrypt the input string
            return CipherUtility.Encrypt<TripleDESCryptoServiceProvider>(pInputString, EncryptPw, EncryptSeed);
        }

        /// <summary>
        /// decrypts a given input string using predefined seed and password
        /// </summary>
        /// <param name="pInputString"></param>
        /// <returns></returns>
        public string Decrypt(string pInputString)
        {
            // bail on blank input string
            if (string.IsNullOrEmpty(pInputString))
                return "";


            // decrypt the string
            string lOutputString = CipherUtility.Decrypt<TripleDESCryptoServiceProvider>(pInputString, EncryptPw, EncryptSeed);
            // An empty result is taken as a failed decode or decrypt, e.g. a value written with a
            // different seed or password. It is logged and "" is returned.
            if (string.IsNullOrEmpty(lOutputString))
            {
                Log.Error("(error) converting input string from Base64 in Decrypt on SettingsAccessDatabaseFunctions");
                return "";
            }


            return lOutputString;
        }

        /// <summary>
        /// Low level command to get a property from a table in the settings.mdb file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pTableName">table, must exist</param>
        /// <param name="pColumnName">colum,  must exist</param>
        public T GetProperty<T>(string pTableName, string pColumnName)
        {
            Log.Debug("Entering GetProperty on SettingAccessDatabaseFunctions.cs");

            // default(T) is returned for every failure, so callers cannot tell a missing value
            // from a stored default.
            T lReturnObject = default(T);

            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("(error) MDB settings database is not open - GetProperty call aborted in SettingsAccessDatabaseFunctions");
                return lReturnObject;
            }

            if (string.IsNullOrEmpty(pTableName) | string.IsNullOrEmpty(pColumnName))
            {
                Log.Error("(error) empty table or column name passed to GetProperty on SettingsAccessDatabaseFunctions");
                return lReturnObject;
            }


            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // setup the command to read the data
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;

                // Only the first row's value is returned.
                lCmd.CommandText = string.Format("SELECT {0} FROM {1}", pColumnName, pTableName);
                string lQuery = lCmd.CommandText;

                // execute command
                OleDbDataReader lReader;
                try
                {
                    lReader = lCmd.ExecuteReader();
                }
                catch (Exception eError)
                {
                    Log.Error("(error) in GetProperty on SettingsAccessDatabaseFunctions:" + eError.Message);
                    return lReturnObject;
                }


                // position reader on first position and get the data
                if (lReader == null || !lReader.Read())
                {
                    if (lReader != null)
                        lReader.Dispose();
                    Log.Warn("(warning) no data returned in GetProperty: " + lQuery);
                    return lReturnObject;
                }
                else
                {

                    // The value is copied out before the reader is disposed, since it cannot be
                    // read afterwards.
                    object lObject = lReader[0];
                    lReader.Dispose();

                    // need to convert this back to its original value
                    if (lObject is T)
                    {
                        // return the output we got from the database
                        return (T)lObject;
                    }

                    try
                    {
                        // Converts types that do not match exactly, e.g. an Integer column read as
                        // long. Only InvalidCastException, such as from DBNull, is caught. A
                        // FormatException or OverflowException reaches the caller.
                        return (T)Convert.ChangeType(lObject, typeof(T));
                    }
                    catch (InvalidCastException)
                    {
                        Log.Warn("Could not convert to target type in GetProperty:" + lObject);
                        return default(T);
                    }
                }
            }
        }

        /// <summary>
        /// Low level command to set a property on a table in the settings.mdb file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pTableName">table, must exist</param>
        /// <param name="pColumnName">colum,  must exist</param>
        /// <param name="pValue">value of the table with the above column</param>
        public bool SetProperty<T>(string pTableName, string pColumnName, object pValue)
        {
            Log.Debug("Entering SetProperty on SettingAccessDatabseFunctions.cs");


            // see if settings DB is open - if not return
            if (_settingsMdbConnection.State != ConnectionState.Open)
            {
                Log.Error("(error) MDB settings database is not open - SetProperty call aborted in SettingsAccessDatabaseFunctions");
                return false;
            }

            if (string.IsNullOrEmpty(pTableName) | string.IsNullOrEmpty(pColumnName))
            {
                Log.Error("(error) empty table or column name passed to SetProperty on SettingsAccessDatabaseFunctions");
                return false;
            }

            using (OleDbCommand lCmd = new OleDbCommand())
            {
                // create the new command.
                lCmd.Connection = _settingsMdbConnection;
                lCmd.CommandType = CommandType.Text;

                // need special type casting for strings
                if (typeof(T) == typeof(string))
                {
                    // For string targets, a null value is stored as "".
                    lCmd.Parameters.AddWithValue("@Value", pValue != null ? pValue.ToString() : "");
                }
                else
                {
                    lCmd.Parameters.AddWithValue("@Value", pValue);
                }

                // There is no WHERE clause, so every row in the table receives the value.
                lCmd.CommandText = string.Format("UPDATE {0} SET {1}=?", pTableName, pColumnName);
                string lQuery = lCmd.CommandText;

                // execute the update command
                try
                {
                    lCmd.ExecuteNonQuery();
                }
                catch (Exception eError)
                {
                    Log.Error("(error) in SetProperty on SettingsAccessDatabaseFunctions, query=" + lQuery +", error="+ eError.Message);
                    return false;
                }

            }

            // if we got here must have worked
            return true;
        }
    }
}
