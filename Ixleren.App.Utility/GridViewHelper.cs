/*
 * Reads typed values from controls in GridView rows, writes totals and percentages into the
 * footer, and attaches client-side confirm dialogs to row link buttons. The typed Get*ControlValue
 * readers all go through GetControlValue, and each turns a null, empty or unparsable string into
 * null. The footer methods return early unless DataSource still holds a DataTable and FooterRow
 * exists, so they are meant to run after DataBind. SumColumn totals the DataTable, while
 * SumGridColumn totals the rendered cell text of the current rows. Columns are found by
 * BoundField.DataField, so other column kinds such as TemplateField are never matched.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

namespace Ixleren.App.Utility
{
    public class GridViewHelper
    {

        /// <summary>
        /// 获取GridViewRow控件值。
        /// </summary>
        public static string GetControlValue(GridViewRow row, string controlID)
        {
            // A null row gives null, while an unrecognised control type gives string.Empty; the
            // typed readers below treat both the same.
            if (row == null) return null;

            // FindControl searches the row's naming container, so controlID is the ID written in
            // the template, not the rendered client ID.
            Control ctrl = row.FindControl(controlID);
            if (ctrl == null) return null;

            // 根据不同控件类型，返回其Value
            if (ctrl is TextBox) return (ctrl as TextBox).Text;
            if (ctrl is Label) return (ctrl as Label).Text;
            if (ctrl is HiddenField) return (ctrl as HiddenField).Value;
            if (ctrl is Literal) return (ctrl as Literal).Text;
            if (ctrl is DropDownList) return (ctrl as DropDownList).SelectedValue;
            // A CheckBox yields "True" or "False" from bool.ToString(), which GetBoolControlValue
            // handles through its case-insensitive "true" test.
            if (ctrl is CheckBox) return (ctrl as CheckBox).Checked.ToString();

            // 控件类型无法识别
            return string.Empty;
        }

        public static decimal? GetDecimalControlValue(GridViewRow row, string controlID)
        {
            string value = GetControlValue(row, controlID);
            // Empty text and unrecognised control types both end up as null here.
            if (string.IsNullOrEmpty(value)) return null;
            try
            {
                // Parsing follows the current culture, and any conversion failure is swallowed and
                // returned as null.
                return Convert.ToDecimal(value);
            }
            catch
            {
                return null;
            }
        }

        public static int? GetIntControlValue(GridViewRow row, string controlID)
        {
            string value = GetControlValue(row, controlID);
            if (string.IsNullOrEmpty(value)) return null;
            try
            {
                // Going through double first lets text like "12.0" pass; Convert.ToInt32 then
                // rounds half to even, so "3.5" gives 4 and "2.5" gives 2, and values outside int
                // range return null.
                return Convert.ToInt32(Convert.ToDouble(value));
            }
            catch
            {
                return null;
            }
        }

        public static bool? GetBoolControlValue(GridViewRow row, string controlID)
        {
            string value = GetControlValue(row, controlID);
            if (string.IsNullOrEmpty(value)) return null;
            // True for "1", the character 男, and case-insensitive "true", "yes" or "on"; any other
            // non-empty text, including "0", gives false.
            if (value == "1" || value.ToLower() == "true" || value == "男" || value.ToLower() == "yes" || value.ToLower() == "on") return true;
            return false;    // 其它的情况都为false
        }

        public static DateTime? GetDateTimeControlValue(GridViewRow row, string controlID)
        {
            string value = GetControlValue(row, controlID);
            if (string.IsNullOrEmpty(value)) return null;
            try
            {
                // Accepted date formats follow the current culture; unparsable text returns null.
                return Convert.ToDateTime(value);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 给GridView的删除按钮添加确认脚本
        /// </summary>
        public static void AddLinkConfirm(GridViewRow gridViewRow, string lnkID, string confirmText)
        {
            // A missing control gives null and is skipped below, but a found control that is not a
            // LinkButton makes this cast throw InvalidCastException.
            LinkButton Lnk = (LinkButton)gridViewRow.FindControl(lnkID);

            if (Lnk != null)
            {
                // confirmText goes as is into a single-quoted JavaScript string, so it must not
                // contain a single quote; when the user cancels, confirm returns false and the
                // click does not post back.
                Lnk.Attributes.Add("onclick", string.Format("javascript:return confirm('{0}')", confirmText));
            }
        }

        /// <summary>
        /// 给GridView的控件赋值。
        /// </summary>
        public static void SetControlValue(GridViewRow gridViewRow, string controlID, decimal value)
        {
            if (gridViewRow == null) return;

            Control ctrl = gridViewRow.FindControl(controlID);
            if (ctrl == null) return;

            if (ctrl is Label)
            {
                Label lbl = (ctrl as Label);
                // Only Label targets are written and other types are left unchanged; for example
                // 1234.5 shows as "1234.50" and 0.456 as "0.46".
                lbl.Text = value.ToString("#0.00");
            }
        }

        /// <summary>
        /// 列求和，支持int和decimal列。
        /// </summary>
        public static void SumColumn(GridView gridView, string columnName)
        {
            SumColumn(gridView, columnName, null);
        }
        public static void SumColumn(GridView gridView, string columnName, string formatString)
        {
            // A DataView, DataSet or list as DataSource fails this cast, so nothing is written.
            DataTable dtb = gridView.DataSource as DataTable;
            if (dtb == null) return;

            // FooterRow is null unless the grid has been bound with ShowFooter enabled.
            if (gridView.FooterRow == null) return;

            // 列存在
            if (!dtb.Columns.Contains(columnName)) return;

            // 获取列的index
            for (int i = 0; i < gridView.Columns.Count; i++)
            {
                // Every BoundField bound to columnName gets the total, so a field shown twice has
                // its footer written twice.
                BoundField column = gridView.Columns[i] as BoundField;
                if (column == null)
                    continue;
                if (column.DataField != columnName)
                    continue;

                // Only exact int and decimal column types are totalled; long, double and other
                // types leave the footer cell unchanged.
                if (dtb.Columns[columnName].DataType == typeof(int))
                {
                    // The total comes from the DataTable rows rather than the rendered cells,
                    // which is how this differs from SumGridColumn.
                    int sumInt = DataTableHelper.SumInt(dtb, columnName);
                    gridView.FooterRow.Cells[i].Text = sumInt.ToString();
                }
                else if (dtb.Columns[columnName].DataType == typeof(decimal))
                {
                    decimal sumDec = DataTableHelper.SumDecimal(dtb, columnName);
                    string format = formatString;
                    if (string.IsNullOrEmpty(formatString))
                        format = "#0.00";
                    gridView.FooterRow.Cells[i].Text = sumDec.ToString(format);
                }
            }
        }

        /// <summary>
        /// 求百分比，只支持 columnName列
        /// </summary>
        /// <param name="gridView"></param>
        /// <param name="columnName">数据库结果列名</param>
        /// <param name="firstColumnName">第一个参与运算的数据库结果列名</param>
        /// <param name="secondColumnName">第二个参与运算的数据列名</param>
        public static void PercentColumn(GridView gridView, string columnName, string firstColumnName, string secondColumnName)
        {
            PercentColumn(gridView, columnName, firstColumnName, secondColumnName, null);
        }
        public static void PercentColumn(GridView gridView, string columnName, string firstColumnName, string secondColumnName, string formatString)
        {
            DataTable dtb = gridView.DataSource as DataTable;
            if (dtb == null) return;

            if (gridView.FooterRow == null) return;

            // 列存在
            if (!dtb.Columns.Contains(columnName)) return; // DataTable的结果列

            // 获取列的index
            if (!dtb.Columns.Contains(columnName)) return;
            if (!dtb.Columns.Contains(columnName)) return;
            // This is the GridView column position, which can differ from the DataTable column
            // position.
            int index = GetColumnIndex(gridView, columnName); // GridView的列Index
            if (index < 0) return; // 未找到列

            // The percentage is taken from the two column totals, not averaged from per-row
            // percentages.
            double firstSum = DataTableHelper.Sum(dtb, firstColumnName);
            double secondSum = DataTableHelper.Sum(dtb, secondColumnName);
            double percent = 0;
            // Totals within 1e-10 of zero count as zero, leaving percent at 0 instead of producing
            // infinity or NaN.
            if (Math.Abs(secondSum) > 1e-10) // 除数不能为0
            {
                // Example: totals 45 and 60 give 100 * 45 / 60 = 75, written as "75.00" with the
                // default format and no percent sign.
                percent = 100 * firstSum / secondSum;
            }

            if (string.IsNullOrEmpty(formatString))
                formatString = "#0.00";

            gridView.FooterRow.Cells[index].Text = percent.ToString(formatString);
        }

        /// <summary>
        /// 获取某个列的Index。如果返回-1，说明列未找到。
        /// </summary>
        private static int GetColumnIndex(GridView gridView, string columnName)
        {
            // Returns the first matching BoundField only, whereas the SumColumn loops write every
            // match.
            for (int i = 0; i < gridView.Columns.Count; i++)
            {
                BoundField column = gridView.Columns[i] as BoundField;
                if (column == null)
                    continue;
                if (column.DataField == columnName)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// 给GridView的控件添加确认脚本
        /// </summary>
        public static void AddConfirm(GridViewRow gridViewRow, string controlID, string message)
        {
            // 获取按钮控件
            Control ctrl = gridViewRow.FindControl(controlID);
            // A missing control is ignored, and controls other than LinkButton get no script.
            if (ctrl == null) return;

            // 根据不同控件类型，添加脚本确认
            if (ctrl is LinkButton)
            {
                LinkButton lnk = (ctrl as LinkButton);
                // The same single-quote precondition as in AddLinkConfirm applies to message.
                lnk.Attributes.Add("onclick", string.Format("javascript:return confirm('{0}')", message));
            }
        }

        /// <summary>
        /// 添加删除确认对话框。默认控件ID是"lnkDelete"。
        /// </summary>
        public static void AddDeleteConfirm(GridViewRow gridViewRow, string controlID)
        {
            AddConfirm(gridViewRow, controlID, "确定要删除该记录？");
        }
        // 使用默认名称
        public static void AddDeleteConfirm(GridViewRow gridViewRow)
        {
            // For this overload, the row's delete LinkButton must have the ID lnkDelete.
            AddDeleteConfirm(gridViewRow, "lnkDelete");
        }

        /// <summary>
        /// 取指定列的总和
        /// </summary>  
        /// <param name="gridView">要计算的GridView控件</param>  
        /// <param name="columnIndex">指定列的索引值，从0开始</param>  
        /// <returns>返回总和</returns>  
        public static int SumInt(GridView gridView, int columnIndex)
        {
            int intSum = 0;
            foreach (GridViewRow item in gridView.Rows)
            {
                // Rows holds only the data rows of the current page, and text that is not an
                // integer, such as a blank cell, throws a FormatException out of this method.
                intSum += System.Convert.ToInt32(item.Cells[columnIndex].Text);
            }

            return intSum;
        }
        public static decimal SumDecimal(GridView gridView, int columnIndex)
        {
            decimal decSum = 0;
            foreach (GridViewRow item in gridView.Rows)
            {
                try
                {
                    // Cells that fail to parse are skipped and count as 0, so cells "1.5", "" and
                    // "2" total 3.5.
                    decSum += System.Convert.ToDecimal(item.Cells[columnIndex].Text);
                }
                catch (Exception)
                {
                }
            }
            return decSum;
        }

        public static void SumGridColumn(GridView gridView, string columnName, string formatString)
        {
            // GridView与DataTable的两种数据获取模式
            DataTable dtb = gridView.DataSource as DataTable;
            if (dtb == null) return; // gridView.DataSource未绑定或者不是DataTable对象


            if (gridView.FooterRow == null) return;

            // 列存在
            if (!dtb.Columns.Contains(columnName)) return;

            // 获取列的index
            for (int i = 0; i < gridView.Columns.Count; i++)
            {
                BoundField column = gridView.Columns[i] as BoundField;
                if (column == null)
                    continue;
                if (column.DataField != columnName)
                    continue;

                // The DataTable only decides the column type here; the total comes from the cells
                // in gridView.Rows, so with paging only the visible page is summed.
                if (dtb.Columns[columnName].DataType == typeof(int))
                {
                    int sumInt = GridViewHelper.SumInt(gridView, i);
                    gridView.FooterRow.Cells[i].Text = sumInt.ToString();
                }
                else if (dtb.Columns[columnName].DataType == typeof(decimal))
                {
                    decimal sumDec = GridViewHelper.SumDecimal(gridView, i);
                    string format = formatString;
                    if (string.IsNullOrEmpty(formatString))
                        format = "#0.00";
                    gridView.FooterRow.Cells[i].Text = sumDec.ToString(format);
                }
            }
        }
    }
}
