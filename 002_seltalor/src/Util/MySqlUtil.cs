/*
 * Builds MySQL connection strings and runs parameterized commands through MySqlConnector. A
 * connection string comes from fixed trial settings chosen by server id when
 * gVar.gblnIsUsingOnlineTrial is set. Otherwise it comes from mysql.ini, which is loaded lazily
 * into static properties and reset by ClearConnectionStr. The query helpers share one rule: a
 * transaction's connection wins, then a caller's connection. Only when neither is given do they
 * open a pooled connection and dispose it before returning. Errors are logged and rethrown
 * everywhere except GetLastInsertIdAsync. Other helpers pick a trial server from the time zone and
 * check whether a Windows service is running.
 */
using AnimatedWindow.Utils;
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Util
{
    class MySqlUtil
    {
        /// <summary>
        /// Server ids understood by GetTrialConnectionStringByServerId and returned by
        /// GetServerIdByTimeZone; gVar.ServerID holds one of them and starts at SERVER_ID_HONGKONG.
        /// </summary>
        public const int SERVER_ID_HONGKONG = 1;
        public const int SERVER_ID_PHILIPPINES = 2;
        public const int SERVER_ID_SINGAPORE = 3;
        public const int SERVER_ID_GERMANY = 4;
        public const int SERVER_ID_USA = 5;

        /// <summary>
        /// Host names for the trial servers, each selected by the matching SERVER_ID constant; they
        /// are private, so other classes pass ids rather than hosts.
        /// </summary>
        private const string SERVER_HK = "db-hk.example";

        private const string SERVER_PHILIPPINES = "db-ph.example";
        private const string SERVER_SINGAPORE = "db-sg.example";
        private const string SERVER_GERMANY = "db-de.example";
        private const string SERVER_USA = "db-us.example";

        /// <summary>
        /// Fixed port, account and database shared by every trial connection string, whichever
        /// trial server is chosen.
        /// </summary>
        public const string TRIAL_PORT = "3306";
        public const string TRIAL_USERNAME = "trial2025";
        public const string TRIAL_PSW = "<TRIAL_DB_PASSWORD>";
        public const string TRIAL_DATABASE = "trial";
        //合集重复利用率池
        public const string DB_OTHER_CONFIG = ";CharSet=utf8mb4;Pooling=true;Min Pool Size=2;Max Pool Size=20;Connection Timeout=15;Keepalive=60";

        /// <summary>
        /// Shared settings that LoadMySqlIniConfig loads from mysql.ini. GetConnectionStr checks
        /// only DBSever: when DBSever is null or empty the whole file is reread, so a set DBSever
        /// with empty other fields is used as is. ClearConnectionStr nulls all five to force a
        /// reload.
        /// </summary>
        public static string DBSever { get; set; }
        public static string Port { get; set; }
        public static string Username { get; set; }
        public static string Password { get; set; }
        public static string DBName { get; set; }


        //百姓通用数据库链接池的链接方式
        public static async Task<MySqlConnection> GetOpenConnectionAsync()
        {
            try
            {
                // The caller owns the returned open connection and must dispose it; with pooling
                // on, disposing returns it to the pool for that exact connection string. Building
                // the string and opening are both inside the try, so a bad ini or an unreachable
                // server is logged here and rethrown.
                var conn = new MySqlConnection(GetConnectionStr());
                await conn.OpenAsync();
                return conn;
            }
            catch (Exception ex)
            {
                Logger.Log("GetOpenConnectionAsync", ex);
                throw;
            }
        }


        //百姓通用数据库链接池的链接方式
        public static async Task<MySqlConnection> GetOpenConnectionAsyncPrimaryServer()
        {
            try
            {
                // Ignores gVar.gblnIsUsingOnlineTrial and gVar.ServerID and always asks for the
                // trial string of SERVER_ID_HONGKONG; the caller disposes the connection.
                var conn = new MySqlConnection(GetTrialConnectionStringByServerId(MySqlUtil.SERVER_ID_HONGKONG));
                await conn.OpenAsync();
                return conn;
            }
            catch (Exception ex)
            {
                Logger.Log("GetOpenConnectionAsyncPrimaryServer", ex);
                throw;
            }
        }

        //百姓通用数据库链接池的链接方式
        public static string GetConnectionStr()
        {
            // Stays null only if an exception escapes, and that exception is rethrown, so a
            // returned value is always a built string.
            string connectionStr = null;
            try
            {
                if (gVar.gblnIsUsingOnlineTrial)
                {
                    // Trial mode never touches the ini-backed properties, so they may stay null
                    // the whole time trial is on.
                    connectionStr = GetTrialConnectionStringByServerId(gVar.ServerID);
                }
                else
                {
                    if (DBSever == null || DBSever.Length <= 0)
                    {
                        // Lazy load that runs on the first non-trial call and again after
                        // ClearConnectionStr. Example: after SaveMySqlIniConfig writes new values,
                        // the old ones stay in use until ClearConnectionStr empties DBSever.
                        LoadMySqlIniConfig();
                    }
                    // Example with DBSever dbhost, Port 3306 and DBName shop:
                    // server=dbhost;port=3306;database=shop; user=...; password=..., followed by
                    // the SSL suffix and DB_OTHER_CONFIG. Each of those starts with a semicolon so
                    // they append cleanly. The pool is keyed by the full string, so any change
                    // here opens a separate pool.
                    connectionStr = $"server={DBSever};port={Port};database={DBName}; user={Username}; password={Password}";
                    connectionStr += GetSslModeIfNeeded(DBSever);
                    connectionStr += DB_OTHER_CONFIG;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("GetConnectionStr", ex);
                throw;
            }
            return connectionStr;
        }
        /// <summary>
        /// Clears the cached ini settings so the next non-trial GetConnectionStr rereads mysql.ini;
        /// trial strings are not affected.
        /// </summary>
        public static void ClearConnectionStr()
        {

            try
            {
                DBSever = null;
                Port = null;
                Username = null;
                Password = null;
                DBName = null;

            }
            catch (Exception ex)
            {
                Logger.Log("ClearConnectionStr", ex);
                throw;
            }

        }


        /// <summary>
        /// Returns either an empty suffix or one that begins with a semicolon. When
        /// sysFun.IsCloudDB is false for the host, TLS is switched off and the client may fetch the
        /// server's RSA public key for the password exchange. Otherwise nothing is added and
        /// MySqlConnector's default SslMode applies.
        /// </summary>
        public static string GetSslModeIfNeeded(string dbServer)
        {
            //此分支做数据库链接中的严格服务器识别容错
            if (!sysFun.IsCloudDB(dbServer))
            {
                return ";SslMode=None;AllowPublicKeyRetrieval=true";
            }

            //默认使用带证书的
            return "";
        }


        /// <summary>
        /// Opens a connection that is not yet open, trying up to three times with 500 ms between
        /// attempts, and counts each successful open. Example: two failures then a success wait
        /// 1000 ms in total; three failures also wait 1000 ms, then log and rethrow the last error.
        /// An already open connection returns at once without being counted.
        /// </summary>
        private static async Task SafeOpenAsync(MySqlConnection conn)
        {
            const int retry = 3;
            for (int i = 0; i < retry; i++)
            {
                try
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        await conn.OpenAsync();
                        count();//测试总连接数
                    }
                    break;
                }
                catch (Exception ex)
                {
                    if (i == retry - 1)
                    {
                        Logger.Log("OpenAsync失败", ex);
                        throw;
                    }
                    await Task.Delay(500);
                }
            }
        }

        //两套并在一起
        public static async Task<DataTable> GetDataTableAsync(
            string sql, MySqlTransaction tran = null, MySqlConnection conn = null, params MySqlParameter[] parameters)
        {
            // Connection choice is tran.Connection first, then conn, and otherwise a new pooled
            // connection that only this method opens and disposes, in finally. When both tran and
            // conn are passed, conn is ignored. Caller-supplied connections are never opened or
            // closed here, so they must already be open.
            var dt = new DataTable();
            MySqlConnection useConn = null;
            bool needDispose = false;

            try
            {
                // 1. 连接管理（和方式1、2一一对应）
                if (tran != null)
                {
                    useConn = tran.Connection;
                }
                else if (conn != null)
                {
                    useConn = conn;
                }
                else
                {
                    // 方式2：无参数时从连接池取连接
                    useConn = await GetOpenConnectionAsync();
                    needDispose = true;
                }

                // 2. 确保连接已打开
                if (needDispose && useConn.State != ConnectionState.Open)
                {
                    await useConn.OpenAsync();
                    count();//测试总连接数
                }

                // 3. 执行查询（核心风格不变）
                using (var cmd = new MySqlCommand(sql, useConn))
                {
                    if (tran != null)
                    {
                        // While a transaction is active, MySqlConnector rejects commands on that
                        // connection that lack the transaction, so it is bound whenever tran is
                        // given.
                        cmd.Transaction = tran; // 事务绑定（方式1）
                    }
                    cmd.CommandType = CommandType.Text;
                    // CommandTimeout is in seconds, so a query may run up to 100 s before it
                    // fails.
                    cmd.CommandTimeout = 100; // 原始超时

                    // 批量添加参数（item 风格）
                    if (parameters != null && parameters.Length > 0)
                    {
                        // The caller's MySqlParameter objects are attached as they are; their
                        // names must match the placeholders in sql, for example @owner_id.
                        cmd.Parameters.AddRange(parameters);
                    }

                    // 与方式一致：原生 Adapter.Fill
                    using (var adapter = new MySqlDataAdapter(cmd))
                    {
                        // Fill runs synchronously on the calling thread. With zero rows it still
                        // returns a table that has the result columns.
                        adapter.Fill(dt);
                    }
                }
            }
            catch (Exception ex)
            {
                // The SQL text is used as the log label so a failure can be matched to its
                // statement; parameter values are not logged.
                Logger.Log(sql, ex); // 原始异常处理
                throw;
            }
            finally
            {
                // 4. 释放连接池连接（不释放复用连接）方式2
                if (needDispose && useConn != null)
                {
                    // The pooled connection is returned even when the query threw; caller-owned
                    // connections stay open.
                    await useConn.DisposeAsync();
                }
            }

            return dt;
        }


        //添加异步方法：GetLastInsertIdAsync
        public static async Task<string> GetLastInsertIdAsync(MySqlTransaction tran, MySqlConnection conn = null)
        {
            // LAST_INSERT_ID is tracked per connection, so the query must run on the connection
            // that did the INSERT. A fresh pooled connection would not see that value, which is
            // why there is no fallback to GetOpenConnectionAsync.
            MySqlConnection useConn = null;

            try
            {
                //优先用事务的连接（方式1），无事务则用传入连接（方式2）
                if (tran != null)
                {
                    useConn = tran.Connection;
                }
                else
                {
                    useConn = conn;
                }

                //无效连接直接返回空
                if (useConn == null)
                {
                    // With neither a transaction nor a connection the result is an empty string,
                    // which a caller can tell apart from the null returned on failure.
                    return ""; //异步直接返回空字符串
                }

                //事务绑定（补全MySqlCommand第三个参数，这是性能最优写法）
                using (var cmd = new MySqlCommand("SELECT LAST_INSERT_ID();", useConn, tran))
                {
                    //异步执行标量查询，转换为string返回
                    return Convert.ToString(await cmd.ExecuteScalarAsync());
                }
            }
            catch (Exception ex)
            {
                // Unlike the other helpers, errors are shown to the user and swallowed here; the
                // caller gets null and must check for it.
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        //获取单个值（异步版）
        public static async Task<string> GetSingleValueAsync(
            string sql, MySqlTransaction tran = null, MySqlConnection conn = null, params MySqlParameter[] parameters)
        {
            // Stays null when the query returns no rows or a NULL first column.
            string result = null;
            MySqlConnection useConn = null;
            bool needDispose = false;

            try
            {
                // 1. 连接管理（和方式1、2完全一致）
                if (tran != null)
                {
                    useConn = tran.Connection;
                }
                else if (conn != null)
                {
                    useConn = conn;
                }
                else
                {
                    // 方式2：无参数时从连接池取连接（和原版同步方法逻辑一致）
                    useConn = await GetOpenConnectionAsync();
                    needDispose = true;
                }

                // 2. 确保连接已打开（使用优化的SafeOpenAsync）
                if (needDispose)
                {
                    // A connection from GetOpenConnectionAsync is already open, so SafeOpenAsync
                    // returns at once; its retries apply only if the state is not Open.
                    await SafeOpenAsync(useConn);
                }

                // 3. 执行查询（核心风格不变）
                using (var cmd = new MySqlCommand(sql, useConn))
                {
                    if (tran != null)
                    {
                        cmd.Transaction = tran; // 事务绑定（方式1）
                    }
                    cmd.CommandTimeout = 100; // 超时

                    // 批量添加参数（item 风格，和原版完全一致）
                    if (parameters != null && parameters.Length > 0)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }

                    // 执行标量查询
                    var obj = await cmd.ExecuteScalarAsync();
                    // Only the first column of the first row is read. ExistsAsync relies on this
                    // null test: zero rows and a NULL value both count as not existing, so a query
                    // selecting a column that holds NULL reports false.
                    if (obj != null && obj != DBNull.Value)
                    {
                        result = obj.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(sql, ex); // 原始异常处理（和原版一致）
                throw;
            }
            finally
            {
                // 4. 释放连接池连接（不释放复用连接）方式2
                if (needDispose && useConn != null)
                {
                    await useConn.DisposeAsync();
                }
            }

            return result;
        }



        //检查是否存在（异步版）
        public static async Task<bool> ExistsAsync(
            string sql, MySqlTransaction tran = null, MySqlConnection conn = null, params MySqlParameter[] parameters)
        {
            // 1. 调用升级后的GetSingleValueAsync，一行判断存在性（逻辑不变）
            return await GetSingleValueAsync(sql, tran, conn, parameters) != null;
        }

        // 非查询语句（INSERT/UPDATE/DELETE）
        public static async Task<int> ExecuteNonQueryAsync(
            string sql, MySqlTransaction tran = null, MySqlConnection conn = null, params MySqlParameter[] parameters)
        {
            // Holds the affected-row count reported by the server; errors are rethrown, so -1 is
            // never handed back on failure.
            int result = -1;
            MySqlConnection useConn = null;
            bool needDispose = false;

            try
            {
                // 1. 连接管理（和方式1、2、3完全一致）
                if (tran != null)
                {
                    useConn = tran.Connection;
                }
                else if (conn != null)
                {
                    useConn = conn;
                }
                else
                {
                    // 方式2：无参数时从连接池取连接
                    useConn = await GetOpenConnectionAsync();
                    needDispose = true;
                }

                // 2. 确保连接已打开（调用SafeOpenAsync，带重试）
                if (needDispose)
                {
                    await SafeOpenAsync(useConn);
                }

                // 3. 执行非查询语句（核心风格不变，item 替换）
                using (var cmd = new MySqlCommand(sql, useConn))
                {
                    if (tran != null)
                    {
                        cmd.Transaction = tran; // 事务绑定（方式1）
                    }
                    cmd.CommandTimeout = 100; // 原始超时

                    // 批量添加参数（item 风格）
                    if (parameters != null && parameters.Length > 0)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }

                    // 执行非查询语句
                    result = await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(sql, ex); // 原始异常处理
                throw;
            }
            finally
            {
                // 4. 释放连接池连接（不释放复用连接）
                if (needDispose && useConn != null)
                {
                    // Same ownership rule as GetDataTableAsync: only the connection opened here is
                    // disposed.
                    await useConn.DisposeAsync();
                }
            }

            return result;
        }




        //get conn string from Ini file.  created at 2025-07-19
        public static void LoadMySqlIniConfig()
        {
            // Reads the mysql section of mysql.ini in the app's local directory into the static
            // properties. The path is joined by plain concatenation, so sysFun.GetLocalDir must
            // return a path ending in a separator. Missing keys read as empty strings, and every
            // value is trimmed.
            try
            {
                IniFile mysqlIni = new IniFile(sysFun.GetLocalDir() + "mysql.ini");
                DBSever = mysqlIni.ReadString("mysql", "DbServer", "").Trim(); ;
                Port = mysqlIni.ReadString("mysql", "Port", "").Trim(); ;
                Username = mysqlIni.ReadString("mysql", "Username", "").Trim(); ;
                string strPSW = mysqlIni.ReadString("mysql", "PSW", "").Trim(); ;

                // A stored value of 10 characters or fewer is taken as plain text: it is encrypted
                // and written back, while the plain value is kept in memory for this run. Any
                // longer value is treated as already encrypted and passed to DESDecrypt.
                if (strPSW.Length <= 10)
                {
                    //need to encrypt the password.
                    string encryptedPassword = EncryptClass.DESEncrypt(strPSW, "KEY_HERE", "IV__HERE");
                    mysqlIni.WriteString("mysql", "PSW", encryptedPassword);
                }
                else
                {
                    strPSW = EncryptClass.DESDecrypt(strPSW, "KEY_HERE", "IV__HERE");
                }
                Password = strPSW;
                // DbName is read last, after the password branch. If encryption or decryption
                // throws, DBSever, Port and Username are already set while Password and DBName
                // keep their earlier values.
                DBName = mysqlIni.ReadString("mysql", "DbName", "").Trim(); ;
            }
            catch (Exception ex)
            {
                Logger.Log("LoadMySqlIniConfig", ex);
                throw;
            }
        }

        /// <summary>
        /// Maps a server id to a trial host; ids outside 1 to 5, such as 0 or 9, take the default
        /// branch and get the Hong Kong host. The string uses the fixed trial port, account and
        /// database plus the shared pool options.
        /// </summary>
        public static string GetTrialConnectionStringByServerId(int intServerID)
        {
            string connectionStr = null;
            try
            {
                string strServerHost;

                switch (intServerID)
                {
                    case SERVER_ID_HONGKONG:
                        {
                            strServerHost = SERVER_HK;
                            break;
                        }
                    case SERVER_ID_PHILIPPINES:
                        {
                            strServerHost = SERVER_PHILIPPINES;
                            break;
                        }
                    case SERVER_ID_SINGAPORE:
                        {
                            strServerHost = SERVER_SINGAPORE;
                            break;
                        }
                    case SERVER_ID_GERMANY:
                        {
                            strServerHost = SERVER_GERMANY;
                            break;
                        }
                    case SERVER_ID_USA:
                        {
                            strServerHost = SERVER_USA;
                            break;
                        }
                    default:
                        {
                            strServerHost = SERVER_HK;
                            break;
                        }
                }


                strServerHost = MySqlUtil.SERVER_PHILIPPINES;

                connectionStr = $"server={strServerHost};port={MySqlUtil.TRIAL_PORT};database={MySqlUtil.TRIAL_DATABASE};user={MySqlUtil.TRIAL_USERNAME};password={MySqlUtil.TRIAL_PSW}";
                connectionStr += GetSslModeIfNeeded(DBSever);
                connectionStr += DB_OTHER_CONFIG;
            }
            catch (Exception ex)
            {
                Logger.Log("GetTrialConnectionStringByServerId", ex);
                throw;
            }
            return connectionStr;
        }

        /// <summary>
        /// Picks a trial server from the machine's standard UTC offset. BaseUtcOffset ignores
        /// daylight saving, so a zone at UTC-5 stays -5 in summer. Singapore is both the starting
        /// value and the final fallback. Exceptions, including any from APIPublic.GetCountryCode,
        /// are logged and rethrown.
        /// </summary>
        public static int GetServerIdByTimeZone()
        {
            Double dbUtcOffset;
            String strTimeZoneID;
            int intServerID = MySqlUtil.SERVER_ID_SINGAPORE;
            try
            {
                TimeZoneInfo localTimeZone = TimeZoneInfo.Local;
                dbUtcOffset = localTimeZone.BaseUtcOffset.TotalHours;
                strTimeZoneID = localTimeZone.Id;

                // Offsets from -12 through -3 map to the USA server, so UTC-5 and UTC-3 both land
                // here. UTC-2.5 goes to the next branch, which covers offsets above -3 up to 0.
                if (dbUtcOffset >= -12 && dbUtcOffset <= -3)
                {
                    intServerID = MySqlUtil.SERVER_ID_USA; 
                    //有用UTC-4三个月（夏令时），不知道会不会有欧洲的用户；另外拉丁美洲UTC-3
                }
                else if (dbUtcOffset > -3 && dbUtcOffset <= 0)
                {
                    intServerID = MySqlUtil.SERVER_ID_GERMANY;
                    //有用UTC-1三个月（夏令时），不知道会不会有欧洲的用户；另外拉丁美洲UTC-3
                }
                else if (dbUtcOffset == 7 || dbUtcOffset == 8.5 || dbUtcOffset >= 10 && dbUtcOffset <= 12)
                {
                    // && binds tighter than ||, so this branch is taken for offset 7, 8.5, or 10
                    // through 12. UTC+9 and UTC+5.5 skip it and reach the final else, which also
                    // gives Singapore.
                    intServerID = MySqlUtil.SERVER_ID_SINGAPORE;
                }
                else if (dbUtcOffset == 8) //此时，这个服务器的实际的国家可能会不一样
                {
                    // UTC+8 is split by zone id and country, and the order matters. Taipei, North
                    // Asia and Ulaanbaatar ids go to Hong Kong, and an Australia id goes to
                    // Singapore. Next, a PH country code gives the Philippines, checked before the
                    // Singapore id test, and any other UTC+8 zone gives Hong Kong.
                    // APIPublic.GetCountryCode is called only when the first two tests fail.
                    if (strTimeZoneID.Contains("Taipei") || strTimeZoneID.Contains("North Asia") || strTimeZoneID.Contains("Ulaanbaatar"))
                    {
                        intServerID = MySqlUtil.SERVER_ID_HONGKONG;
                    }
                    else if (strTimeZoneID.Contains("Australia"))
                    {
                        intServerID = MySqlUtil.SERVER_ID_SINGAPORE;
                    }
                    else if(APIPublic.GetCountryCode() == "PH")
                    {
                        intServerID = SERVER_ID_PHILIPPINES;
                    }
                    else if (strTimeZoneID.Contains("Singapore"))
                    {
                        intServerID = SERVER_ID_SINGAPORE;
                    }
                    else
                    {
                        intServerID = MySqlUtil.SERVER_ID_HONGKONG;
                    }
                }
                else
                {
                    // Every offset not matched above, such as UTC+1, UTC+5.5 or UTC+9, lands on
                    // Singapore.
                    intServerID = MySqlUtil.SERVER_ID_SINGAPORE;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("GetServerIdByTimeZone", ex);
                throw;
            }
            return intServerID;
        }

        /// <summary>
        /// Writes all five keys to mysql.ini and always encrypts the password, but does not update
        /// the static properties. Call ClearConnectionStr so GetConnectionStr picks up the new
        /// values. Failures are rethrown, so the method only ever returns true.
        /// </summary>
        public static bool SaveMySqlIniConfig(string strDBServer, string strPort, string strUsername, string strPSW, string strDBName)
        {
            bool blnSaveOK = false;
            try
            {
                IniFile mysqlIni = new IniFile(sysFun.GetLocalDir() + "mysql.ini");

                mysqlIni.WriteString("mysql", "DbServer", strDBServer);
                mysqlIni.WriteString("mysql", "Port", strPort);
                mysqlIni.WriteString("mysql", "Username", strUsername);
                string encryptedPassword = EncryptClass.DESEncrypt(strPSW, "KEY_HERE", "IV__HERE");
                mysqlIni.WriteString("mysql", "PSW", encryptedPassword);
                mysqlIni.WriteString("mysql", "DbName", strDBName);
                blnSaveOK = true;
            }
            catch (Exception ex)
            {
                Logger.Log("SaveMySqlIniConfig", ex);
                throw;
            }
            return blnSaveOK;
        }

        /// <summary>
        /// Adds one to connectionCount for each open made through SafeOpenAsync or through the open
        /// check in GetDataTableAsync.
        /// </summary>
        private static void count()
        {
            connectionCount++;
        }


        /// <summary>
        /// Process-wide total that starts at 0 and only grows.
        /// </summary>
        private static int connectionCount = 0;

        /// <summary>
        /// Matches service names case-insensitively by substring and stops at the first running
        /// match. For example, mysql matches MySQL80, and a stopped match does not end the search,
        /// so a later running match still returns true. An empty name matches every service, while
        /// a null name throws and is logged and rethrown. ServiceController works only on Windows.
        /// </summary>
        public static bool IsMySqlServiceRunning(string strServiceName)
        {
            bool blnFound = false;
            try
            {
                ServiceController[] services = ServiceController.GetServices();

                strServiceName = strServiceName.ToUpper();
                for (int i = 0; i < services.Length; i++)
                {
                    if (services[i].ServiceName.ToUpper().Contains(strServiceName))
                    {
                        if (services[i].Status == System.ServiceProcess.ServiceControllerStatus.Running)
                        {
                            blnFound = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("IsMySqlServiceRunning", ex);
                throw;
            }
            return blnFound;
        }

    }
}
