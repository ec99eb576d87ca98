/*
 * Adds delete operations to DataMaster, with TableName as another name for DataName. Deletes go
 * through the inherited ExecuteCommand helpers, so a null transaction runs them on a separate
 * connection.
 */
using System;
using System.Data;
using System.Linq;

namespace Ixleren.CG.Data
{
    public class TableMaster : DataMaster
    {
        /// <summary>
        /// 表名
        /// </summary>
        public string TableName
        {
            get
            {
                return DataName;
            }
            set
            {
                DataName = value;
            }
        }

        /// <summary>
        /// 指明连接字符串
        /// </summary>
        /// <param name="connectionString"></param>
        public TableMaster(string connectionString)
            : this()
        {
            // Assigning the string here skips DataMaster's lazy lookup from settings; passing null
            // leaves that lookup to happen on first use.
            ConnectionString = connectionString;
        }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public TableMaster()
            : base()
        {
        }

        /// <summary>
        /// 清空记录。
        /// </summary>
        public virtual int Clear()
        {
            if (string.IsNullOrEmpty(TableName))
            {
                throw new ArgumentException("表名不能为空。");
            }

            // Unlike the inherited queries, the table name is not bracketed here, so a name with
            // spaces needs its own quoting. With no where clause, every row is removed and the
            // number of deleted rows is returned.
            string commandText = string.Format("delete from {0}", TableName);
            return ExecuteCommand(commandText);
        }

        /// <summary>
        /// 清空记录。
        /// </summary>
        public virtual int Clear(IDbTransaction transaction)
        {
            if (string.IsNullOrEmpty(TableName))
            {
                throw new ArgumentException("表名不能为空。");
            }

            string commandText = string.Format("delete from {0}", TableName);
            return ExecuteCommand(transaction, commandText);
        }

        /// <summary>
        /// 删除记录。
        /// </summary>
        public virtual int DeleteWithCondition(string condition)
        {
            // Unlike Clear, this method makes no empty-name check. An empty condition deletes
            // every row; for example, condition Id = 3 gives delete from Orders where Id = 3.
            string commandText = string.Format("delete from {0}{1}", TableName, string.IsNullOrEmpty(condition) ? "" : " where " + condition);
            return ExecuteCommand(commandText);
        }

        /// <summary>
        /// 删除记录。
        /// </summary>
        public virtual int DeleteWithCondition(IDbTransaction transaction, string condition)
        {
            string commandText = string.Format("delete from {0}{1}", TableName, string.IsNullOrEmpty(condition) ? "" : " where " + condition);
            return ExecuteCommand(transaction, commandText);
        }

    }

}
