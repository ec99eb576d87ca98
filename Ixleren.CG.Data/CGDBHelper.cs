/*
 * Static helpers that run SQL text against SQLite through System.Data.SQLite and return row
 * counts, scalars, DataTables or DataSets. A default connection string is resolved lazily from the
 * ConnectionString app setting or, failing that, from a database file beside the executable.
 * Overloads given an empty connection string fall back to that default. Calls without a
 * transaction each open and close their own connection. BeginTransaction opens a connection that
 * stays open while the returned transaction is passed to the transaction overloads, and
 * CommitTransaction or RollbackTransaction must be called to close it.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Ixleren.CG.Data
{
    /// <summary>
    /// SQLite数据辅助类
    /// 命令对象（SQLiteCommand）
    /// 执行非查询命令：ExecuteNonQuery
    /// 执行查询命令并返回标量值：ExecuteScalar
    /// 适配器对象对象（SQLiteDataAdapter）
    /// 执行查询命令返回DataTable对象：Fill
    /// 执行查询命令返回DataSet对象：Fill
    /// 执行查询命令返回指定行的指定数量的DataTable对象：Fill
    /// 事务：BeginTransaction、CommitTransaction、RollbackTransaction
    /// </summary>
    public class CGDBHelper
    {
        /// <summary>
        /// 连接字符串
        /// </summary>
        private static string _connectionString;

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public static string ConnectionString
        {
            // Assigning null or an empty string makes the next read resolve the string again from
            // settings.
            set
            {
                _connectionString = value;
            }
            get
            {
                // The cached field is filled in order of precedence: an assigned value, then the
                // ConnectionString app setting, then a path built from DbFilePath. For example,
                // with no settings the result is Data Source=<startup folder>\data.db;Version=3;.
                // Once filled, the value is kept for later reads even if settings change.
                if ((string.IsNullOrEmpty(_connectionString))) { _connectionString = System.Configuration.ConfigurationManager.AppSettings["ConnectionString"]; }
                if (string.IsNullOrEmpty(_connectionString))
                { _connectionString = string.Format("Data Source={0};Version=3;", DbFilePath); }
                return _connectionString;
            }
        }

        /// <summary>
        /// 数据库文件路径
        /// </summary>
        public static string DbFilePath
        {
            get
            {
                // Read on every access, not cached. A relative DbFilePath setting is joined to the
                // executable's folder, while Path.Combine returns an absolute setting unchanged.
                string dbName = ConfigurationManager.AppSettings["DbFilePath"];
                if (string.IsNullOrEmpty(dbName)) { dbName = "data.db"; }
                return Path.Combine(Application.StartupPath, dbName);
            }
        }

        /// <summary>
        /// 解码 Base64 字符串
        /// </summary>
        /// <param name="base64Text">Base64 字符串</param>
        /// <returns>解码后的字符串</returns>
        public static string DecodeBase64(string base64Text)
        {
            // Null or empty input returns null. Text that is not valid Base64 makes
            // Convert.FromBase64String throw FormatException.
            if (string.IsNullOrEmpty(base64Text)) return null;
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64Text));
        }

        /// <summary>
        /// 读取连接字符串
        /// </summary>
        /// <param name="SSPIEnabled">sso=true</param>
        /// <param name="server">Data Source=</param>
        /// <param name="databaseName">Initial catalog=</param>
        /// <param name="userName">User id=</param>
        /// <param name="password">Password=</param>
        /// <returns></returns>
        public static string GetConnectionString(bool SSPIEnabled, string server, string databaseName, string userName, string password)
        {
            string connectionString = "";
            int connectionTimeout = GetConnectionTimeout();
            if (!SSPIEnabled)
            {
                // Without integrated security, the server, user name and database name must each
                // be non-blank or the method returns null. The password is not checked, and a null
                // password formats as an empty value.
                if (server == null || server.Trim().Length == 0 ||
                    userName == null || userName.Trim().Length == 0 ||
                    databaseName == null || databaseName.Trim().Length == 0)
                {
                    return null;
                }
                // Example: server srv, database db, user u, password p and no timeout setting give
                // DATA SOURCE=srv;INITIAL CATALOG=db;user id=u;password=p;Connect Timeout=60.
                connectionString = string.Format("DATA SOURCE={0};INITIAL CATALOG={1};user id={2};password={3};Connect Timeout={4}",
                    server, databaseName, userName, password, connectionTimeout);
            }
            else
            {
                // With integrated security only the server and database name are required. The
                // user name and password are ignored.
                if (server == null || server.Trim().Length == 0 ||
                    databaseName == null || databaseName.Trim().Length == 0)
                {
                    return null;
                }
                connectionString = string.Format("DATA SOURCE={0}; INITIAL CATALOG={1};Integrated Security=SSPI;Connect Timeout={2}", server, databaseName, connectionTimeout);
            }

            return connectionString;
        }

        /// <summary>
        /// 读取SQLite数据库的连接字符串，相对路径以程序目录为准
        /// </summary>
        /// <param name="databaseName">数据库文件</param>
        /// <param name="password">数据库密码，为空时不加密</param>
        /// <returns></returns>
        public static string GetConnectionString(string databaseName, string password)
        {
            // Path.Combine keeps an absolute databaseName as given and resolves a relative one
            // against the executable's folder.
            string dataSource = Path.Combine(Application.StartupPath, databaseName);
            // A null or empty password omits the Password key. For example, data.db with password
            // abc gives Data Source=<startup folder>\data.db;Version=3;Password=abc;.
            if (string.IsNullOrEmpty(password))
            {
                return string.Format("Data Source={0};Version=3;", dataSource);
            }
            return string.Format("Data Source={0};Version=3;Password={1};", dataSource, password);
        }

        /// <summary>
        /// 取得数据库连接超时时间。
        /// </summary>
        /// <returns></returns>
        private static int GetConnectionTimeout()
        {
            // A missing setting gives 60. A connectionTimeout setting that is present but not an
            // integer makes Convert.ToInt32 throw, and that exception reaches the
            // GetConnectionString caller.
            if (ConfigurationManager.AppSettings["connectionTimeout"] != null)
            {
                return Convert.ToInt32(ConfigurationManager.AppSettings["connectionTimeout"]);
            }
            return 60;
        }

        #region 公用方法

        /// <summary>
        /// 执行SQL语句，返回影响的记录数
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>影响的记录数</returns>
        public static int ExecuteNonQuery(string commandText)
        {
            using (SQLiteConnection cn = new SQLiteConnection(ConnectionString))
            {
                SQLiteCommand cmd = new SQLiteCommand(commandText, cn);
                cn.Open();
                // The affected-row count is read before the using block disposes the connection,
                // so no connection state is kept between calls.
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行SQL语句，返回影响的记录数
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>影响的记录数</returns>
        public static int ExecuteNonQuery(string connectionString, string commandText)
        {
            // A null or empty connection string falls back to the default ConnectionString
            // property.
            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = ConnectionString;
            }
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                cn.Open();
                SQLiteCommand cmd = new SQLiteCommand(commandText, cn);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行SQL语句，返回影响的记录数
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>影响的记录数</returns>
        public static int ExecuteNonQuery(IDbTransaction transaction, string commandText)
        {
            // Only a SQLiteTransaction is used. A null transaction or any other IDbTransaction
            // makes the command run on a fresh default connection, outside any transaction. The
            // transaction's connection must still be open, as BeginTransaction leaves it.
            SQLiteTransaction sqlTransaction = transaction as SQLiteTransaction;
            if (null != sqlTransaction)
            {
                SQLiteCommand cmd = new SQLiteCommand(commandText, sqlTransaction.Connection, sqlTransaction);
                return cmd.ExecuteNonQuery();
            }
            else
            {
                return ExecuteNonQuery(commandText);
            }
        }

        /// <summary>
        /// return first column and first row of a resultset
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>object</returns>
        public static object ExecuteScalar(string commandText)
        {
            using (SQLiteConnection cn = new SQLiteConnection(ConnectionString))
            {
                SQLiteCommand cmd = new SQLiteCommand(commandText, cn);
                cn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// return first column and first row of a resultset
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>object</returns>
        public static object ExecuteScalar(string connectionString, string commandText)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = ConnectionString;
            }
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                cn.Open();
                SQLiteCommand cmd = new SQLiteCommand(commandText, cn);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// return first column and first row of a resultset
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>object</returns>
        public static object ExecuteScalar(IDbTransaction transaction, string commandText)
        {
            // Same fallback as the transaction overload of ExecuteNonQuery: a null or non-SQLite
            // transaction runs the query on its own default connection.
            SQLiteTransaction sqlTransaction = transaction as SQLiteTransaction;
            if (null != sqlTransaction)
            {
                SQLiteCommand cmd = new SQLiteCommand(commandText, sqlTransaction.Connection, sqlTransaction);
                return cmd.ExecuteScalar();
            }
            else
            {
                return ExecuteScalar(commandText);
            }
        }

        /// <summary>
        /// 使用默认连接字符串获取DataTable。
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(string commandText)
        {
            return ExecuteDataTable(ConnectionString, commandText);
        }

        /// <summary>
        /// 使用默认连接字符串获取表的全部记录。
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        public static DataTable GetDataTable(string tableName)
        {
            // The table name is placed in square brackets, which SQLite accepts as identifier
            // quotes, so a name such as Order Items gives select * from [Order Items].
            return ExecuteDataTable(string.Format("select * from [{0}]", tableName));
        }

        /// <summary>
        /// 获取DataTable。
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(string connectionString, string commandText)
        {
            return ExecuteDataTable(connectionString, commandText, null, null);
        }

        /// <summary>
        /// 获取DataTable。
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="commandText"></param>
        /// <param name="pageSize">查询记录数</param>
        /// <param name="pageIndex">查询页索引：从0开始计数</param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(string connectionString, string commandText, int? pageSize, int? pageIndex)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = ConnectionString;
            }
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(commandText, connectionString))
            {
                DataTable table = new DataTable();

                // Paging applies only when both values are given; if either is null, the whole
                // result is returned. Example: pageSize 20 and pageIndex 2 give startRecord 40, so
                // the adapter skips the first 40 rows of the result and fills at most 20.
                if (null != pageIndex && null != pageSize)
                {
                    int startRecord = pageIndex.Value * pageSize.Value;
                    adapter.Fill(startRecord, pageSize.Value, table);
                }
                else
                {
                    adapter.Fill(table);
                }

                return table;
            }
        }

        /// <summary>
        /// 获取DataTable。
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(IDbTransaction transaction, string commandText)
        {
            return ExecuteDataTable(transaction, commandText, null, null);
        }

        /// <summary>
        /// 获取DataTable。
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="pageSize">查询记录数</param>
        /// <param name="pageIndex">查询页索引：从0开始计数</param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(IDbTransaction transaction, string commandText, int? pageSize, int? pageIndex)
        {
            // The command starts without a connection and gets one in the branch below. The
            // adapter's Fill opens a closed connection and closes it again, but it leaves an
            // already open transaction connection open.
            SQLiteCommand cmd = new SQLiteCommand(commandText);

            if (null != transaction)
            {
                // transaction must be a SQLiteTransaction here, because the as cast gives null for
                // any other type and reading its Connection would then throw
                // NullReferenceException.
                cmd.Transaction = transaction as SQLiteTransaction;
                cmd.Connection = cmd.Transaction.Connection;
            }
            else
            {
                // Without a transaction, a new connection is built from the default
                // ConnectionString, and Fill opens and closes it.
                cmd.Connection = new SQLiteConnection(ConnectionString);
            }

            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
            {
                DataTable table = new DataTable();

                if (null != pageIndex && null != pageSize)
                {
                    int startRecord = pageIndex.Value * pageSize.Value;
                    adapter.Fill(startRecord, pageSize.Value, table);
                }
                else
                {
                    adapter.Fill(table);
                }

                return table;
            }
        }


        /// <summary>
        /// return DataSet
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>dataset</returns>
        public static DataSet ExecuteDataSet(string commandText)
        {
            // Fill creates one DataTable per result set, named Table, Table1 and so on, so a batch
            // of several select statements yields several tables.
            DataSet ds = new DataSet();
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(commandText, ConnectionString);
            adapter.Fill(ds);
            adapter.Dispose();
            return ds;
        }

        /// <summary>
        /// return DataSet
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>dataset</returns>
        public static DataSet ExecuteDataSet(string connectionString, string commandText)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = ConnectionString;
            }
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(commandText, connectionString))
            {
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// return DataSet
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>dataset</returns>
        public static DataSet ExecuteDataSet(IDbTransaction transaction, string commandText)
        {
            SQLiteTransaction sqlTransaction = transaction as SQLiteTransaction;
            if (null != sqlTransaction)
            {
                // The transaction's connection is already open, so Fill leaves it open for later
                // commands in the same transaction.
                SQLiteCommand cmd = new SQLiteCommand(commandText, sqlTransaction.Connection, sqlTransaction);
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
            else
            {
                return ExecuteDataSet(commandText);
            }
        }

        /// <summary>
        /// 开始事务。
        /// </summary>
        /// <returns>SQLiteTransaction 对象</returns>
        public static IDbTransaction BeginTransaction()
        {
            return BeginTransaction(ConnectionString);
        }

        /// <summary>
        /// 开始事务。
        /// </summary>
        /// <returns>SQLiteTransaction 对象</returns>
        public static IDbTransaction BeginTransaction(string connectionString)
        {
            // The connection is deliberately left open for the lifetime of the transaction. Only
            // CommitTransaction or RollbackTransaction close it, so callers need to end every
            // transaction through one of them.
            SQLiteConnection cn = new SQLiteConnection(connectionString);
            cn.Open();
            return cn.BeginTransaction();
        }

        /// <summary>
        /// 提交事务。
        /// </summary>
        /// <param name="transaction"></param>
        public static void CommitTransaction(IDbTransaction transaction)
        {
            //关闭 BeginTransaction 打开的连接
            IDbConnection connection = transaction.Connection;
            // The connection was captured before Commit because the transaction is finished
            // afterward. Closing it releases the connection BeginTransaction opened.
            transaction.Commit();
            connection.Close();
        }

        /// <summary>
        /// RollbackTransaction。
        /// </summary>
        /// <param name="transaction"></param>
        public static void RollbackTransaction(IDbTransaction transaction)
        {
            // The connection is read before Rollback for the same reason as in CommitTransaction,
            // then closed after the rollback.
            IDbConnection connection = transaction.Connection;
            transaction.Rollback();
            connection.Close();
        }

        /// <summary>
        /// 格式化值。
        /// </summary>
        /// <param name="objValue"></param>
        /// <returns></returns>
        public static string FormatValue(object objValue)
        {
            // Both null and DBNull return null, which string.Format later renders as an empty
            // string.
            if (objValue == null || objValue == DBNull.Value)
            {
                return null;
            }

            if (objValue is String)
            {
                string v = Convert.ToString(objValue);
                // Single quotes are doubled so the value can sit inside a quoted SQL literal; for
                // example, it's becomes it''s.
                return string.IsNullOrEmpty(v) ? "" : v.Replace("'", "''");
            }

            // Values that are not strings use ToString, so numbers and dates follow the current
            // culture's format.
            return objValue.ToString();
        }

        #endregion

    }
}
