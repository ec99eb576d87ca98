/*
 * Moves data between workbook files and DataTables through OLE DB, treating each worksheet as a
 * table whose name ends in $. GetConnectionString picks the provider from the file extension.
 * GetTableNames reads the sheet list from the connection schema and strips the $, so each import
 * lists the sheets first and then queries "[name$]" on a separate connection. Export opens one
 * connection, runs a CREATE TABLE built from the DataTable's columns, and then runs one INSERT per
 * row, with values written into the SQL text according to column type. GetColumnsTable reports the
 * first sheet's column names along with a coarse type name for each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace Ixleren.App.Utility
{
    public static class ExcelHelper
    {
        /// <summary>
        /// excel默认表名
        /// </summary>
        private static string DefaultTableName = "T1";

        #region 导入导出 DataSet

        /// <summary>
        /// 导入excel表格为一个DataTable
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static DataTable ImportDataTable(string filePath)
        {
            // Reads the first sheet; a file with no sheets gives null, because index 0 is then not
            // below the sheet count.
            return ImportDataTable(filePath, 0);
        }

        /// <summary>
        /// 导入excel表格为一个DataTable
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="tableIndex">表格索引,0表示第一个sheet</param>
        /// <returns></returns>
        public static DataTable ImportDataTable(string filePath, int tableIndex)
        {
            //构造连接字符串
            string connectionString = GetConnectionString(filePath);

            //读取excel中的表名
            List<string> tableNames = GetTableNames(filePath);

            //判断excel中表的数量
            if (tableIndex >= tableNames.Count) { return null; }

            //构造查询字符串
            string tableName = tableNames[tableIndex];
            // GetTableNames returns sheet names without their trailing $, so it is added back
            // here; the brackets let names containing spaces through.
            string commandString = string.Format("select * from [{0}$]", tableName);

            using (OleDbConnection con = new OleDbConnection(connectionString))
            {
                con.Open();
                OleDbCommand com = new OleDbCommand(commandString, con);
                OleDbDataAdapter adapter = new OleDbDataAdapter(com);
                DataTable dtData = new DataTable();
                // HDR=YES in the connection string makes the first sheet row supply the column
                // names, so data rows start at the second sheet row.
                adapter.Fill(dtData);
                dtData.TableName = tableName;
                con.Close();

                return dtData;
            }
        }

        /// <summary>
        /// 读取Excel中的表名称列表
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static DataTable GetSchemaTable(string filePath)
        {
            //构造连接字符串
            string connectionString = GetConnectionString(filePath);

            using (OleDbConnection con = new OleDbConnection(connectionString))
            {
                con.Open();
                // The restriction array keeps only schema rows whose TABLE_TYPE is TABLE;
                // GetTableNames then drops any name that lacks a trailing $.
                DataTable dtSheetName = con.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables,
                    new object[] { null, null, null, "TABLE" });
                con.Close();

                return dtSheetName;
            }
        }
        /// <summary>
        /// 构造连接字符串
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static string GetConnectionString(string filePath)
        {
            // An empty path, or an extension other than .xls or .xlsx, yields an empty string, so
            // no provider is chosen for that file. A null path is not caught here, because the
            // FileInfo constructor throws ArgumentNullException.
            if (filePath == string.Empty) { return string.Empty; }

            //构造连接字符串
            string connString = "Provider=Microsoft.{0}.OLEDB.{1};Data Source={2};Extended Properties=\"Excel {3};HDR=YES\"";
            FileInfo theFileInfo = new FileInfo(filePath);
            // The extension test ignores case, so Report.XLSX takes the second branch. The four
            // placeholders receive the provider name, the provider version, the path and the Excel
            // version for the extended properties.
            if (theFileInfo.Extension.Equals(".xls", StringComparison.OrdinalIgnoreCase))
            {
                return string.Format(connString, "Jet", "4.0", filePath, "8.0");
            }
            else if (theFileInfo.Extension.Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                return string.Format(connString, "Ace", "12.0", filePath, "12.0");
            }
            else { return string.Empty; }
        }
        public static List<string> GetTableNames(string filePath)
        {
            DataTable schemaTable = GetSchemaTable(filePath);

            //读取所有的表名
            List<string> tableNames = new List<string>();
            foreach (DataRow row in schemaTable.Rows)
            {
                string name = row["TABLE_NAME"].ToString();
                // Names with spaces come back quoted, as in 'My Sheet$'. Trimming the quotes and
                // then the final $ gives My Sheet, which ImportDataTable wraps again as [My
                // Sheet$].
                name = name.Trim('\'');

                //Sheet1$或’Sheet1$’
                if (name.EndsWith("$"))
                {
                    tableNames.Add(name.Substring(0, name.Length - 1));
                }
            }

            return tableNames;
        }


        /// <summary>
        /// 导出dataTable到excel表格
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="dtData"></param>
        public static void ExportDataTable(string filePath, DataTable dtData)
        {
            //如果行数超出65535，则使用分页导出
            if (dtData.Rows.Count > 65535)
            {
                // Tables over 65535 rows are passed to DataTableHelper.ToDataSet with 65535, and
                // the resulting DataSet is exported table by table on one connection. A table of
                // exactly 65535 rows takes the single-table path.
                DataSet ds = DataTableHelper.ToDataSet(dtData, 65535);
                ExportDataSet(filePath, ds);
            }
            else
            {
                //构造连接字符串
                string connectionString = GetConnectionString(filePath);

                using (OleDbConnection con = new OleDbConnection(connectionString))
                {
                    con.Open();
                    // The private overload works on an already open connection, so ExportDataSet
                    // can reuse it for several tables.
                    ExportDataTable(con, dtData);
                    con.Close();
                }
            }
        }

        /// <summary>
        /// 导出一个DataTable
        /// </summary>
        /// <param name="con"></param>
        /// <param name="dtData"></param>
        private static void ExportDataTable(OleDbConnection con, DataTable dtData)
        {
            //创建表结构
            string createTableCommandText = GetCreateTableCommandText(dtData);
            OleDbCommand createTableCommand = new OleDbCommand(createTableCommandText, con);
            // The CREATE TABLE runs before any INSERT, so the sheet exists before rows are written
            // to it.
            createTableCommand.ExecuteNonQuery();

            //添加数据
            foreach (DataRow dr in dtData.Rows)
            {
                // Each row becomes its own INSERT with its values written into the text, so a
                // 1000-row table runs 1001 statements, counting the CREATE TABLE.
                string insertCommandText = GetInsertCommandText(dr);
                OleDbCommand insertCommand = new OleDbCommand(insertCommandText, con);
                insertCommand.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// 导出一个Dataset
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="dsData"></param>
        public static void ExportDataSet(string filePath, DataSet dsData)
        {
            //构造连接字符串
            string connectionString = GetConnectionString(filePath);

            using (OleDbConnection con = new OleDbConnection(connectionString))
            {
                con.Open();
                // Every table shares this one connection and becomes a sheet named by
                // GetTableName.
                foreach (DataTable dtData in dsData.Tables)
                {
                    ExportDataTable(con, dtData);
                }
                con.Close();
            }
        }

        /// <summary>
        /// 构造“创建表”句柄
        /// </summary>
        /// <param name="dtData"></param>
        /// <returns></returns>
        private static string GetCreateTableCommandText(DataTable dtData)
        {
            StringBuilder sb = new StringBuilder();
            string tableName = GetTableName(dtData);
            // Example: a table named Orders with Id (int) and Name (string) builds CREATE TABLE
            // [Orders]([Id] int,[Name] memo).
            sb.AppendFormat("CREATE TABLE [{0}](", tableName);
            bool isFirstColumn = true;
            foreach (DataColumn dcColumn in dtData.Columns)
            {
                //添加逗号分隔符
                if (!isFirstColumn)
                {
                    sb.Append(",");
                }
                isFirstColumn = false;

                //添加列表
                string excelDataType = GetExcelDataType(dcColumn.DataType);
                // Column names are bracketed, so names with spaces or reserved words are kept.
                sb.AppendFormat("[{0}] {1}", dcColumn.ColumnName, excelDataType);
            }
            sb.Append(")");

            return sb.ToString();
        }
        /// <summary>
        /// 获取Excel表格名称
        /// </summary>
        /// <param name="dtData"></param>
        /// <returns></returns>
        private static string GetTableName(DataTable dtData)
        {
            string tableName = dtData.TableName;
            // Names longer than 30 characters are cut to their first 30, so a 35-character name
            // keeps characters 0 through 29. The empty check runs after the cut, and an empty name
            // falls back to DefaultTableName.
            if (dtData.TableName.Length > 30)
            {
                //Excel数据表名称的长度不允许超过31个字符
                tableName = dtData.TableName.Substring(0, 30);
            }
            if (string.IsNullOrEmpty(tableName))
            {
                tableName = DefaultTableName;
            }
            return tableName;
        }
        /// <summary>
        /// 读取数据类型Excel数据类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static string GetExcelDataType(Type type)
        {
            // Only exact types match. DateTime maps to time, the four integer types to int and the
            // three fractional types to double. Every other type, including string, bool and Guid,
            // maps to memo.
            if (type == typeof(DateTime)) { return "time"; }
            if (type == typeof(int) || type == typeof(long) || type == typeof(byte) || type == typeof(short)) { return "int"; }
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal)) { return "double"; }

            return "memo";
        }
        /// <summary>
        /// 构造“插入数据行”句柄
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private static string GetInsertCommandText(DataRow dr)
        {
            //INSERT INTO [worksheet$] (Col1, Col2, Col3 ) VALUES (‘MyValue1′, 18, ’31/07/2008′).

            StringBuilder sb = new StringBuilder();
            string tableName = GetTableName(dr.Table);
            // Continuing the Orders example, a row (5, O'Brien) becomes INSERT INTO
            // [Orders$]([Id],[Name]) VALUES(5,'O''Brien'). The $ suffix addresses the sheet that
            // was created as [Orders].
            sb.AppendFormat("INSERT INTO [{0}$](", tableName);
            bool isFirstColumn = true;
            foreach (DataColumn dcColumn in dr.Table.Columns)
            {
                //添加逗号分隔符
                if (!isFirstColumn)
                {
                    sb.Append(",");
                }
                isFirstColumn = false;

                //添加列表
                sb.AppendFormat("[{0}]", dcColumn.ColumnName);
            }
            sb.Append(") VALUES(");
            isFirstColumn = true;
            for (var i = 0; i <= dr.Table.Columns.Count - 1; i++)
            {
                if (i > 0) { sb.Append(","); }

                // DBNull is written as an unquoted null, whatever the column type.
                if (dr[i] == DBNull.Value)
                {
                    sb.Append("null");
                }
                else
                {
                    DataColumn dcColumn = dr.Table.Columns[i];

                    if (dcColumn.DataType == typeof(DateTime))
                    {
                        sb.Append("'");
                        // Dates are written as quoted text in yyyy-MM-dd HH:mm:ss form, using
                        // 24-hour time and dropping fractions of a second.
                        sb.Append(Convert.ToDateTime(dr[i]).ToString("yyyy-MM-dd HH:mm:ss").Replace("'", "''"));
                        sb.Append("'");
                    }
                    else if (dcColumn.DataType == typeof(int) || dcColumn.DataType == typeof(long) ||
                             dcColumn.DataType == typeof(short) || dcColumn.DataType == typeof(byte))
                    {
                        // Integer columns are the only values written unquoted.
                        sb.Append(dr[i].ToString().Replace("'", "''"));
                    }
                    else
                    {
                        // Every other type falls through to quoted ToString text with single
                        // quotes doubled. This includes double, float and decimal columns, even
                        // though CREATE TABLE declared them as double.
                        sb.Append("'");
                        sb.Append(dr[i].ToString().Replace("'", "''"));
                        sb.Append("'");
                    }
                }
            }

            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// 导入excel表格为一个Dataset
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static DataSet ImportDataSet(string filePath)
        {
            //构造连接字符串
            string connectionString = GetConnectionString(filePath);

            //读取excel中的表名
            List<string> tableNames = GetTableNames(filePath);

            //判断excel中表的数量
            if (tableNames.Count == 0) { return null; }

            // Each sheet is read into its own DataTable named after the sheet, all over one
            // connection. A file with no sheets gives null rather than an empty DataSet.
            DataSet ds = new DataSet();
            using (OleDbConnection con = new OleDbConnection(connectionString))
            {
                con.Open();
                foreach (string tableName in tableNames)
                {
                    //构造查询字符串
                    string commandString = string.Format("select * from [{0}$]", tableName);

                    OleDbCommand com = new OleDbCommand(commandString, con);
                    OleDbDataAdapter adapter = new OleDbDataAdapter(com);
                    DataTable dtData = new DataTable();
                    adapter.Fill(dtData);
                    dtData.TableName = tableName;
                    ds.Tables.Add(dtData);
                }
                con.Close();
            }

            return ds;
        }
        #endregion

        #region 导入导出 ColumnTable

        /// <summary>
        /// 导入excel的列信息
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static DataTable GetColumnsTable(string filePath)
        {
            // A missing file returns null before any connection string is built; a file with no
            // sheets also returns null, further down.
            if (!File.Exists(filePath)) { return null; }

            DataTable dtColumns = new DataTable();
            DataColumn dcColumnName = new DataColumn("ColumnName");
            dtColumns.Columns.Add(dcColumnName);
            DataColumn dcDataType = new DataColumn("DataType");
            dtColumns.Columns.Add(dcDataType);

            //构造连接字符串
            string connectionString = GetConnectionString(filePath);

            //读取excel中的表名
            List<string> tableNames = GetTableNames(filePath);

            //判断excel中表的数量
            if (tableNames.Count == 0) { return null; }

            string tableName = tableNames[0];
            // The condition 1=0 matches no rows, so Fill creates only the columns, with the types
            // the provider inferred. Only the first sheet is inspected.
            string commandString = string.Format("select * from [{0}$] where 1=0", tableName);

            using (OleDbConnection con = new OleDbConnection(connectionString))
            {
                con.Open();
                OleDbCommand com = new OleDbCommand(commandString, con);
                OleDbDataAdapter adapter = new OleDbDataAdapter(com);
                DataTable schemaTable = new DataTable();
                adapter.Fill(schemaTable);

                foreach (DataColumn dcData in schemaTable.Columns)
                {
                    DataRow dr = dtColumns.NewRow();
                    dr["ColumnName"] = dcData.ColumnName;

                    //读取列的类型
                    string typeName = GetTypeName(dcData.DataType);
                    dr["DataType"] = typeName;
                    dtColumns.Rows.Add(dr);
                }

                con.Close();
            }

            return dtColumns;
        }
        private static string GetTypeName(Type type)
        {
            // Only int, string and DateTime are told apart; double, bool and every other type
            // report "string".
            if (type == typeof(int)) { return "int"; }
            if (type == typeof(string)) { return "string"; }
            if (type == typeof(DateTime)) { return "datetime"; }

            return "string";
        }

        #endregion
    }
}
