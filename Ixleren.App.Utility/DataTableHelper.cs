/*
 * Static helpers for System.Data tables. They turn a table into comma-separated text, read one
 * column into a list or a total, drop columns, swap rows, and page, split or merge tables. The
 * class holds no state. SumInt and SumDecimal both go through Sum, and the one-argument list
 * overloads pass the first column's name to the two-argument ones. Every copying method clones the
 * source schema and then adds each row's ItemArray, so the new tables share no DataRow objects
 * with the source.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace Ixleren.App.Utility
{
	public class DataTableHelper
	{
		#region public static string ToText(DataTable dt)
		/// <summary>
		/// 数据集转化为文本,列与列之间用逗号分隔,分别在不同行里。
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static string ToText(DataTable dt)
		{
			if (dt == null)
				return null;

			// Writes a header line of column names and then one line per row. Lines are separated,
			// not terminated, so the last row has no trailing newline, while a table with no rows
			// still ends in a newline after its header.
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < dt.Columns.Count; i++)
			{
				if (i > 0)
					sb.Append(",");

				sb.Append(dt.Columns[i].ColumnName);
			}

			sb.AppendLine();

			for (int i = 0; i < dt.Rows.Count; i++)
			{
				if (i > 0)
					sb.AppendLine();

				for (int j = 0; j < dt.Columns.Count; j++)
				{
					if (j > 0)
						sb.Append(",");

					sb.Append(Convert.ToString(dt.Rows[i][j]));
				}
			}

			return sb.ToString();
		}
		#endregion
		#region public static string ToText(DataTable dt, string columnName)
		/// <summary>
		/// 数据集转化为文本,各行之间用逗号分开。
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static string ToText(DataTable dt, string columnName)
		{
			if (dt == null)
				return null;

			// A missing column gives null rather than an empty string, so callers can tell it
			// apart from a table with no rows.
			if (!dt.Columns.Contains(columnName))
				return null;

			StringBuilder sb = new StringBuilder();
			
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				if (i > 0)
					sb.Append(",");

				// Append(object) writes a DBNull as an empty string, so a null cell still takes a
				// slot: values 1, DBNull, 3 give "1,,3".
				sb.Append(dt.Rows[i][columnName]);
				
			}

			return sb.ToString();
		}
		#endregion
		#region public static void RemoveColumns(DataTable dt, List<string> columnsToRemove)
		/// <summary>
		/// 删除指定的字段。
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="columnsToRemove"></param>
		public static void RemoveColumns(DataTable dt, List<string> columnsToRemove)
		{
			if (dt == null)
				return;

			if (columnsToRemove == null || columnsToRemove.Count == 0)
				return;


			// The loop runs from the last column to the first, so RemoveAt never shifts a column
			// that has not been checked yet. Names must match exactly, because
			// List<string>.Contains compares them case-sensitively.
			for (int i = dt.Columns.Count - 1; i >= 0; i--)
			{
				if (columnsToRemove.Contains(dt.Columns[i].ColumnName))
					dt.Columns.RemoveAt(i);

			}
		}
		#endregion
		#region public static List<T> ToList<T>(DataTable dt, string columnName)
		/// <summary>
		/// 取指定列的所有值。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static List<T> ToList<T>(DataTable dt, string columnName)
		{
			if (dt == null)
				return null;

			// An empty or null name falls back to the first column.
			if (string.IsNullOrEmpty(columnName))
				columnName = dt.Columns[0].ColumnName;

			if (!dt.Columns.Contains(columnName))
				return null;

			List<T> list = new List<T>();

			foreach (DataRow row in dt.Rows)
			{
				// Rows holding DBNull are skipped, so the list can be shorter than the row count.
				if (row[columnName] != DBNull.Value)
				{
					// This is an unboxing cast, so T must match the stored type exactly. An Int32
					// column read as long throws InvalidCastException. ToIntList uses Convert
					// instead.
					list.Add((T)row[columnName]);
				}
			}

			return list;
		}
		#endregion
		#region public static List<T> ToList<T>(DataTable dt)
		/// <summary>
		/// 取组第一列的所有值。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static List<T> ToList<T>(DataTable dt)
		{
			return ToList<T>(dt, dt.Columns[0].ColumnName);

		}
		#endregion
		#region public static List<int> ToIntList(DataTable dt)
		/// <summary>
		/// 取组第一列的所有值。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static List<int> ToIntList(DataTable dt)
		{
			return ToIntList(dt, dt.Columns[0].ColumnName);

		}
		#endregion
		#region public static List<int> ToIntList(DataTable dt, string columnName)
		/// <summary>
		/// 取指定列的所有值。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static List<int> ToIntList(DataTable dt, string columnName)
		{
			if (dt == null)
				return null;

			if (string.IsNullOrEmpty(columnName))
				columnName = dt.Columns[0].ColumnName;

			if (!dt.Columns.Contains(columnName))
				return null;

			List<int> list = new List<int>();

			foreach (DataRow row in dt.Rows)
			{
				if (row[columnName] != DBNull.Value)
				{
					// Convert accepts any convertible type and rounds. A decimal 3.6 gives 4.
					list.Add(Convert.ToInt32(row[columnName]));
				}
			}

			return list;
		}
		#endregion
		#region public static int SumInt(DataTable dtData, string columnName)
		/// <summary>
		/// 返回数据集中某字段的总和
		/// </summary>
		/// <param name="dtData">原DataTable数据</param>
		/// <param name="columnName"></param>
		/// <returns></returns>
		public static int SumInt(DataTable dtData, string columnName)
		{
			// Convert.ToInt32(double) rounds half to even, so a total of 2.5 gives 2 and 3.5 gives
			// 4.
			double sum = Sum(dtData, columnName);

			return Convert.ToInt32(sum);
		}
		#endregion

		#region public static decimal SumDecimal(DataTable dtData, string columnName)
		/// <summary>
		/// 返回数据集中某字段的总和
		/// </summary>
		/// <param name="dtData">原DataTable数据</param>
		/// <param name="columnName"></param>
		/// <returns></returns>
		public static decimal SumDecimal(DataTable dtData, string columnName)
		{
			double sum = Sum(dtData, columnName);

			// The total is built as a double, so the decimal has only the precision of a double.
			return Convert.ToDecimal(sum);
		}
		#endregion
		#region public static double Sum(DataTable dtData, string columnName)
		/// <summary>
		/// 返回数据集中某字段的总和
		/// </summary>
		/// <param name="dtData">原DataTable数据</param>
		/// <param name="columnName"></param>
		/// <returns></returns>
		public static double Sum(DataTable dtData, string columnName)
		{
			if (dtData == null)
				return 0.00d;

			// A null table or a missing column gives 0, the same as a column whose cells are all
			// DBNull.
			if (dtData.Columns[columnName] == null)
				return 0.00d;

			double sum = 0.0;

			foreach (DataRow row in dtData.Rows)
			{
				if (row[columnName] != DBNull.Value)
				{
					sum += Convert.ToDouble(row[columnName]);
				}
			}

			return sum;
		}
		#endregion
		#region public static void SwapDataRow(DataTable dtData, int i, int j)
		/// <summary>
		/// 交换数据集中某两行
		/// </summary>
		/// <param name="dtData">原DataTable</param>
		/// <param name="i">行索引</param>
		/// <param name="j">行索引</param>
		/// <returns></returns>
		public static void SwapDataRow(DataTable dtData, int i, int j)
		{
			// The new row is never added to the table. It is only scratch space that holds row i's
			// value while the two rows trade values column by column.
			DataRow dr = dtData.NewRow();

			foreach (DataColumn column in dtData.Columns)
			{
				dr[column] = dtData.Rows[i][column];
				dtData.Rows[i][column] = dtData.Rows[j][column];
				dtData.Rows[j][column] = dr[column];
			}
		}
		#endregion
		#region public static DataTable GetPagedTable(DataTable dtData, int pageIndex, int pageSize)
		/// <summary>
		/// 获取指定的页数。
		/// </summary>
		/// <param name="dtData"></param>
		/// <param name="pageIndex"></param>
		/// <param name="pageSize"></param>
		/// <returns></returns>
		public static DataTable GetPagedTable(DataTable dtData, int pageIndex, int pageSize)
		{
			if (dtData == null)
				return null;

			DataTable tmp = dtData.Clone();

			// pageIndex is zero-based. With pageIndex 2 and pageSize 10, rows 20 to 29 are copied.
			// A page that starts past the end gives an empty table with the same schema.
			for (int i = pageIndex * pageSize, j = 0; i < dtData.Rows.Count && j < pageSize; i++, j++)
			{
				// Passing ItemArray adds a new row with copied values, because a DataRow can
				// belong to only one table.
				tmp.Rows.Add(dtData.Rows[i].ItemArray);
			}

			return tmp;
		}
		#endregion
		#region public static DataSet ToDataSet(DataTable dtData, int pageSize)
		/// <summary>
		/// 将表格按指定大小分组, 放在数据集的各个表格里。
		/// </summary>
		/// <param name="dtData">原DataTable数据</param>
		/// <param name="pageSize">分组的大小</param>
		/// <returns></returns>
		public static DataSet ToDataSet(DataTable dtData, int pageSize)
		{
			DataSet ds = new DataSet();

			DataTable newTable = null;

			for (int i = 0; i < dtData.Rows.Count; i++)
			{
				// A new table starts at every multiple of pageSize. Row 0 always starts one, so
				// newTable is set before any row is added. With TableName "Orders", pageSize 3 and
				// 7 rows, the result is Orders1 (rows 0 to 2), Orders2 (rows 3 to 5) and Orders3
				// (row 6).
				if (i % pageSize == 0)
				{
					newTable = dtData.Clone();
					newTable.TableName = dtData.TableName + (i / pageSize + 1);

					ds.Tables.Add(newTable);
				}

				newTable.Rows.Add(dtData.Rows[i].ItemArray);
			}

			return ds;

		}
		#endregion
		#region public static DataTable Merge(params DataTable[] arrDataTable)
		public static DataTable Merge(params DataTable[] arrDataTable)
		{
			if (arrDataTable.Length < 2)
				throw new Exception("数据表数量不足");
			
			//克隆一个表, 有相同的表结构
			DataTable tmp = arrDataTable[0].Clone();

			// The loop starts at 0, so the first table's rows are included too. Rows are added by
			// position into the first table's schema, so each table needs compatible column order
			// and types.
			for (int i = 0; i < arrDataTable.Length; i++)
			{
				DataTable table = arrDataTable[i];

				foreach (DataRow row in table.Rows)
				{
					tmp.Rows.Add(row.ItemArray);
				}
			}

			return tmp;
		}
		#endregion
	}
}
