/*
 * Base class for reading one named table or view, DataName, through CGDBHelper. It composes select
 * and count statements from DataName plus caller-supplied where and order-by text. It routes each
 * statement to CGDBHelper with either this instance's connection string or a caller's transaction,
 * and a null transaction means a separate connection. The connection string is resolved on first
 * use from the ConnectionString app setting, or from settings for the SQLite database name and
 * Base64-encoded password, then cached per instance. Subclasses such as TableMaster build their
 * own commands through the protected Execute helpers.
 */
using System;
using System.Data;
using System.Linq;

namespace Ixleren.CG.Data
{
    public class DataMaster
    {
        #region 数据属性
        /// <summary>
        /// Null means not yet resolved; the ConnectionString getter fills it on first read.
        /// </summary>
        private string _connectionString;
        private string _dataName;

        /// <summary>
        /// 连接字符串。
        /// </summary>
        public virtual string ConnectionString
        {
            get
            {
                // Only null triggers resolution, so an assigned empty string is kept. CGDBHelper
                // then treats that empty string as a request for its own default ConnectionString.
                // A resolved value is cached for this instance.
                if (null == _connectionString)
                {
                    _connectionString = CGConfigurationHelper.GetSetting("ConnectionString");
                    if (string.IsNullOrEmpty(_connectionString))
                    {
                        // Used when there is no ConnectionString app setting. It builds a SQLite
                        // string from DatabaseName, resolved against the executable's folder, and
                        // the decoded DatabasePassword.
                        _connectionString = CGDBHelper.GetConnectionString(DatabaseName, DatabasePassword);
                    }
                }
                return _connectionString;
            }
            set
            {
                _connectionString = value;
            }
        }

        public string DatabaseName
        {
            get
            {
                // Read from settings on every access; the literal is the default used when
                // databaseName is missing.
                return CGConfigurationHelper.GetSetting("databaseName", "LanraDor");
            }
        }

        public string DatabaseServer
        {
            get
            {
                // Like the other database properties, this is read on every access and falls back
                // to the literal when the setting is missing.
                return CGConfigurationHelper.GetSetting("databaseServer", ".");
            }
        }

        public string DatabaseUser
        {
            get
            {
                return CGConfigurationHelper.GetSetting("databaseUser", "sa");
            }
        }

        public string DatabasePassword
        {
            get
            {
                // The setting holds the password Base64-encoded and is decoded on each read. An
                // empty setting decodes to null, which GetConnectionString treats as no password.
                // Text that is not Base64 throws FormatException.
                string encodedValue = CGConfigurationHelper.GetSetting("databasePassword", "c2E=");
                return CGBase64Encoder.Decode(encodedValue);
            }
        }

        public bool SSPIEnabled
        {
            get
            {
                // Defaults to true when SSPIEnabled is missing or not a boolean.
                return CGConfigurationHelper.GetBoolSetting("SSPIEnabled", true);
            }
        }

        /// <summary>
        /// 数据名称。
        /// </summary>
        public string DataName
        {
            get
            {
                // Must be set before any query; it is placed inside square brackets in each
                // statement this class builds.
                return _dataName;
            }
            set
            {
                _dataName = value;
            }
        }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public DataMaster()
        {
        }

        #endregion

        #region 获取数据

        /// <summary>
        /// 获取数据表。
        /// </summary>
        /// <returns>数据表</returns>
        public virtual DataTable GetDataTable()
        {
            // Each GetDataTable overload passes null for the parts it lacks and ends in the
            // five-argument version.
            return GetDataTable(null, null, null, null, null);
        }

        /// <summary>
        /// 获取数据表。
        /// </summary>
        /// <returns>数据表</returns>
        public virtual DataTable GetDataTable(int? pageSize, int? pageIndex)
        {
            return GetDataTable(null, null, null, pageSize, pageIndex);
        }

        /// <summary>
        /// 获取数据表。
        /// </summary>
        /// <returns>数据表</returns>
        public virtual DataTable GetDataTable(string condition)
        {
            return GetDataTable(null, condition, null, null, null);
        }

        /// <summary>
        /// 获取数据表。
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public virtual DataTable GetDataTable(string condition, string orderBy)
        {
            return GetDataTable(null, condition, orderBy, null, null);
        }

        /// <summary>
        /// 获取数据表。
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="condition"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public virtual DataTable GetDataTable(IDbTransaction transaction, string condition, string orderBy)
        {
            return GetDataTable(transaction, condition, orderBy, null, null);
        }

        /// <summary>
        /// 获取数据表。
        /// </summary>
        /// <returns>数据表</returns>
        public virtual DataTable GetDataTable(IDbTransaction transaction, string condition)
        {
            return GetDataTable(transaction, condition, null, null, null);
        }

        /// <summary>
        /// 获取数据表。
        /// </summary>
        /// <returns>数据表</returns>
        public virtual DataTable GetDataTable(IDbTransaction transaction)
        {
            return GetDataTable(transaction, null, null, null, null);
        }

        /// <summary>
        /// 获取数据表。
        /// </summary>
        /// <returns>数据表</returns>
        public virtual DataTable GetDataTable(IDbTransaction transaction, string condition, string orderBy, int? pageSize, int? pageIndex)
        {
            // condition and orderBy are appended as raw SQL text. Example: DataName Orders,
            // condition Id > 5 and orderBy Name give select * from [Orders] where Id > 5 order by
            // Name.
            string commandText = string.Format("select * from [{0}]{1}{2}", DataName,
                string.IsNullOrEmpty(condition) ? "" : " where " + condition,
                string.IsNullOrEmpty(orderBy) ? "" : " order by " + orderBy);
            DataTable table = null;

            if (transaction == null)
            {
                // Reading ConnectionString resolves this instance's string. The paging values go
                // through to CGDBHelper, which pages only when both are set.
                table = CGDBHelper.ExecuteDataTable(ConnectionString, commandText, pageSize, pageIndex);
            }
            else
            {
                table = CGDBHelper.ExecuteDataTable(transaction, commandText, pageSize, pageIndex);
            }

            // The returned table is named after DataName instead of the adapter's default name.
            table.TableName = DataName;
            return table;
        }

        public virtual DataSet GetDataSet()
        {
            return GetDataSet(null, null);
        }

        public virtual DataSet GetDataSet(string condition, string orderBy)
        {
            return GetDataSet(null, condition, orderBy);
        }

        public virtual DataSet GetDataSet(IDbTransaction transaction, string condition, string orderBy)
        {
            // Same statement as GetDataTable but without paging. Only DataSetName is set to
            // DataName; the table inside keeps the adapter's default name.
            string commandText = string.Format("select * from [{0}]{1}{2}", DataName,
                string.IsNullOrEmpty(condition) ? "" : " where " + condition,
                string.IsNullOrEmpty(orderBy) ? "" : " order by " + orderBy);
            DataSet ds = null;

            if (transaction == null)
            {
                ds = CGDBHelper.ExecuteDataSet(ConnectionString, commandText);
            }
            else
            {
                ds = CGDBHelper.ExecuteDataSet(transaction, commandText);
            }

            ds.DataSetName = DataName;
            return ds;
        }

        #endregion

        #region ExecuteNonQuery

        /// <summary>
        /// 执行非查询操作。
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        protected int ExecuteCommand(string commandText)
        {
            return CGDBHelper.ExecuteNonQuery(ConnectionString, commandText);
        }

        protected int ExecuteCommand(IDbTransaction transaction, string commandText)
        {
            // A null transaction runs the command on its own connection, so it is not part of any
            // transaction the caller holds.
            if (transaction != null)
            {
                return CGDBHelper.ExecuteNonQuery(transaction, commandText);
            }
            else
            {
                return CGDBHelper.ExecuteNonQuery(ConnectionString, commandText);
            }
        }

        #endregion

        #region ExecuteDataTable

        protected DataTable ExecuteDataTable(string commandText)
        {
            return CGDBHelper.ExecuteDataTable(ConnectionString, commandText);
        }

        protected DataTable ExecuteDataTable(IDbTransaction transaction, string commandText)
        {
            if (transaction != null)
            {
                return CGDBHelper.ExecuteDataTable(transaction, commandText);
            }
            else
            {
                return CGDBHelper.ExecuteDataTable(ConnectionString, commandText);
            }
        }

        #endregion

        #region ExecuteDataSet

        /// <summary>
        /// 获取数据集
        /// </summary>
        /// <returns></returns>
        protected DataSet ExecuteDataSet(string commandText)
        {
            return CGDBHelper.ExecuteDataSet(ConnectionString, commandText);
        }

        protected DataSet ExecuteDataSet(IDbTransaction transaction, string commandText)
        {
            if (transaction != null)
            {
                return CGDBHelper.ExecuteDataSet(transaction, commandText);
            }
            else
            {
                return CGDBHelper.ExecuteDataSet(ConnectionString, commandText);
            }
        }

        #endregion

        #region ExecuteScalar

        protected object ExecuteScalar(string commandText)
        {
            return CGDBHelper.ExecuteScalar(ConnectionString, commandText);
        }

        #endregion

        #region Exists

        public virtual bool Exists(string fieldName, object fieldValue)
        {
            if (string.IsNullOrEmpty(fieldName)) return false;

            // The formatted value is always wrapped in single quotes. For example, fieldName Code
            // and fieldValue 5 give where [Code] = '5'. A null value formats as an empty string,
            // so it matches rows holding '' rather than NULL.
            string fieldValueString = CGDBHelper.FormatValue(fieldValue);

            string commandText = string.Format("select count(*) from [{0}] where [{1}] = '{2}'", DataName, fieldName, fieldValueString);
            // count(*) comes back as a boxed integer that Convert.ToInt32 narrows; any count above
            // zero means found.
            int count = Convert.ToInt32(CGDBHelper.ExecuteScalar(ConnectionString, commandText));
            return count > 0;
        }

        public virtual bool Exists(IDbTransaction transaction, string fieldName, object fieldValue)
        {
            if (string.IsNullOrEmpty(fieldName)) return false;

            string fieldValueString = CGDBHelper.FormatValue(fieldValue);

            string commandText = string.Format("select count(*) from [{0}] where [{1}] = '{2}'", DataName, fieldName, fieldValueString);
            // Goes through the protected ExecuteScalar overload below, so a null transaction falls
            // back to this instance's own connection.
            int count = Convert.ToInt32(ExecuteScalar(transaction, commandText));
            return count > 0;
        }

        protected object ExecuteScalar(IDbTransaction transaction, string commandText)
        {
            if (transaction != null)
            {
                return CGDBHelper.ExecuteScalar(transaction, commandText);
            }
            else
            {
                return CGDBHelper.ExecuteScalar(ConnectionString, commandText);
            }
        }

        #endregion

        #region 针对数据表

        public int GetCount()
        {
            string commandText = string.Format("select count(*) from [{0}]", DataName);
            return Convert.ToInt32(ExecuteScalar(commandText));
        }

        public int GetCount(IDbTransaction transaction)
        {
            string commandText = string.Format("select count(*) from [{0}]", DataName);
            return Convert.ToInt32(ExecuteScalar(transaction, commandText));
        }

        public int GetCount(string condition)
        {
            // A null or empty condition counts all rows. Otherwise the condition is appended as
            // raw SQL; for example, Status = 1 on Orders gives select count(*) from [Orders] where
            // Status = 1.
            string commandText = string.Format("select count(*) from [{0}]", DataName);

            if (!string.IsNullOrEmpty(condition))
            {
                commandText += " where " + condition;
            }

            return Convert.ToInt32(ExecuteScalar(commandText));
        }

        public int GetCount(IDbTransaction transaction, string condition)
        {
            string commandText = string.Format("select count(*) from [{0}]", DataName);

            if (!string.IsNullOrEmpty(condition))
            {
                commandText += " where " + condition;
            }

            return Convert.ToInt32(ExecuteScalar(transaction, commandText));
        }

        #endregion

    }
}
