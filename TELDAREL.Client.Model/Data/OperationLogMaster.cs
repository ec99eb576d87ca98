using Ixleren.CG.Data;
using System;
using System.Data.SQLite;
using System.Linq;

namespace TELDAREL.Client.Data
{
    /// <summary>
    /// 操作日志表 OperationLog 的访问类，值都以参数传入
    /// </summary>
    public class OperationLogMaster : TableMaster
    {
        /// <summary>
        /// These names serve as OperationLog property names and as SQL parameter names. Each one
        /// must match a string property, because GetEntity casts every value to string and
        /// reflection looks up the property by this name.
        /// </summary>
        private static readonly string[] Columns = { "FileNo", "FileName", "Version", "Md5", "Company", "CompanyName", "Operator", "OperatorName",
            "CreateTime", "DownloadTime", "CacheFilePath", "OpenTime", "UploadTime", "NewMd5", "ErrorMessage" };

        public OperationLogMaster()
        {
            TableName = "OperationLog";
        }

        /// <summary>
        /// 添加日志，返回新记录的ID
        /// </summary>
        public int Add(OperationLog entity)
        {
            // The insert and last_insert_rowid run in one command on one connection, so the scalar
            // is the ID of the row just inserted.
            string commandText = string.Format("insert into OperationLog ({0}) values ({1}); select last_insert_rowid();",
                string.Join(", ", Columns), string.Join(", ", Columns.Select(c => "@" + c)));
            // Convert.ToInt32 throws OverflowException once the row ID exceeds int.MaxValue.
            return Convert.ToInt32(Execute(commandText, entity, command => command.ExecuteScalar()));
        }

        /// <summary>
        /// 修改日志
        /// </summary>
        public void Update(OperationLog entity)
        {
            // Every column is overwritten, so pass a complete entity, such as one from GetEntity.
            // A null property writes NULL.
            string commandText = string.Format("update OperationLog set {0} where ID = @ID", string.Join(", ", Columns.Select(c => c + " = @" + c)));
            Execute(commandText, entity, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// 按ID读取日志，不存在时返回null
        /// </summary>
        public OperationLog GetEntity(long id)
        {
            // Only @ID is used by this query. The column parameters are bound but ignored.
            return (OperationLog)Execute("select * from OperationLog where ID = @ID", new OperationLog { ID = id }, command =>
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    OperationLog entity = new OperationLog { ID = id };
                    foreach (string column in Columns)
                    {
                        object value = reader[column];
                        // DBNull becomes null. A non-string stored value makes the cast throw
                        // InvalidCastException.
                        typeof(OperationLog).GetProperty(column).SetValue(entity, value == DBNull.Value ? null : (string)value, null);
                    }
                    return entity;
                }
            });
        }

        private object Execute(string commandText, OperationLog entity, Func<SQLiteCommand, object> run)
        {
            using (SQLiteConnection cn = new SQLiteConnection(ConnectionString))
            {
                cn.Open();
                SQLiteCommand command = new SQLiteCommand(commandText, cn);
                command.Parameters.AddWithValue("@ID", entity.ID);
                foreach (string column in Columns)
                {
                    command.Parameters.AddWithValue("@" + column, typeof(OperationLog).GetProperty(column).GetValue(entity, null));
                }
                return run(command);
            }
        }
    }
}
