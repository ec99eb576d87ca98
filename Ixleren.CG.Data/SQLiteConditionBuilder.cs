/*
 * Collects SQL WHERE fragments in a list and joins them with "and" in ToString, each fragment
 * wrapped in parentheses. The Add… methods turn typed inputs into fragments: equality, like,
 * in-lists, numeric ranges, and date ranges rounded to second, minute, hour, day, month or year.
 * Every method funnels into Add, which drops null or empty text, so the list only holds non-empty
 * fragments. The tree methods load the tree table through CGDBHelper.GetDataTable and walk it
 * recursively in memory. They expand a parent key into itself plus all of its descendants and emit
 * an "ifnull(field,'x') in (...)" fragment.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Data.SQLite;

namespace Ixleren.CG.Data
{
    /// <summary>
    /// SQL条件构造类
    /// </summary>
    public class SQLiteConditionBuilder
    {
        /// <summary>
        /// 条件集合
        /// </summary>
        private List<string> lstCondition = new List<string>();

        /// <summary>
        /// 新增条件
        /// </summary>
        /// <param name="condition"></param>
        public void Add(string condition)
        {
            // Null or empty fragments are dropped here, so ToString never emits an empty "()"
            // group.
            if(!string.IsNullOrEmpty(condition))
            {
                lstCondition.Add(condition);
            }
        }

        /// <summary>
        /// 新增格式化的条件
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="args"></param>
        public void AddFormat(string condition, params object[] args)
        {
            //替换特殊字符
            for (int i = 0; i < args.Length; i++) 
            {
                // Only string arguments are escaped; ints, bools and boxed nullable values are
                // formatted as they are.
                if(args[i] is string)
                {
                    string value = Convert.ToString(args[i]);
                    // An empty string has no quotes to double, so it is left untouched.
                    if(string.IsNullOrEmpty(value)) {
                        continue;
                    }
                    // Doubling single quotes keeps the value inside a quoted SQL literal. The
                    // escaped value is written back into args, and with params that is the
                    // caller's array when one is passed in directly.
                    args[i] = value.Replace("'", "''");
                }
            }

            // The template itself is not escaped, so any quotes around {n} placeholders must come
            // from the caller's template.
            if (!string.IsNullOrEmpty(condition))
            {
                // For example, AddFormat("{0} = '{1}'", "Name", "it's") adds "Name = 'it''s'".
                lstCondition.Add(string.Format(condition,args));
            }
        }

        /// <summary>
        /// 条件字段包含字段内容
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="keyword"></param>
        public void AddFieldCondition(string fieldName,string keyword)
        {
            //用户输入了条件才进行查询
            if (!string.IsNullOrEmpty(keyword))
            {
                //根据条件查询与名称相关的基础数据
                string condition = string.Format("{0} like '%{1}%'", (fieldName.Contains("[") ? fieldName.Replace("'", "''") : "[" + fieldName.Replace("'", "''") + "]"), keyword.Replace("'", "''"));
                //加入查询条件
                this.Add(condition);
            }
        }

        /// <summary>
        /// 添加时间跨度
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="timeFieldName">时间字段名称</param>
        public void AddTimeSpanCondition(DateTime? beginDate, DateTime? endDate,string timeFieldName)
        {
            // Begin is kept to the second, and the end bound is pushed to the next midnight so the
            // whole end day is included. Either bound may be null, in which case that side is left
            // open.
            string condition;
            //开始时间
            if (beginDate != null)
            {
                // Begin is used as given; formatting to "yyyy-MM-dd HH:mm:ss" drops milliseconds.
                // The fixed-width, zero-padded format sorts as text in time order.
                condition = string.Format("{0} >='{1}' ", timeFieldName, beginDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                this.Add(condition);
            }
            //结束时间
            if (endDate != null)
            {
                // Exclusive upper bound at midnight after the end date: an end of 15:30 on day D
                // becomes "< D+1 00:00:00", so every row on day D matches whatever its time.
                condition = string.Format("{0} <'{1}' ", timeFieldName, endDate.Value.Date.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"));
                this.Add(condition);
            }
        }

        /// <summary>
        /// 添加时间跨度,精确到秒
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="timeFieldName">时间字段名称</param>
        public void AddTimeSpanSecondCondition(DateTime? beginDate, DateTime? endDate, string timeFieldName)
        {
            // Same shape as AddTimeSpanCondition, but the end bound is rounded to the second
            // instead of to the day.
            string condition;
            //开始时间
            if (beginDate != null)
            {
                // Begin is not truncated here; the output format simply stops at whole seconds.
                condition = string.Format("{0} >='{1}' ", timeFieldName, beginDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                this.Add(condition);
            }
            //结束时间
            if (endDate != null)
            {
                // Rebuilding the DateTime from its parts drops the milliseconds, so that adding
                // one second lands on a whole second.
                DateTime maxSecondTime = new DateTime(endDate.Value.Year, endDate.Value.Month, endDate.Value.Day, endDate.Value.Hour, endDate.Value.Minute, endDate.Value.Second);
                // An end of 10:42:17.600 becomes "< 10:42:18", which includes every row stamped
                // within second 10:42:17.
                condition = string.Format("{0} <'{1}' ", timeFieldName, maxSecondTime.AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss"));
                this.Add(condition);
            }
        }

        /// <summary>
        /// 添加时间跨度,精确到分
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endDate"></param>
        /// <param name="timeFieldName">时间字段名称</param>
        public void AddTimeSpanMinuteCondition(DateTime? beginTime, DateTime? endDate, string timeFieldName)
        {
            // Both bounds are rounded to the minute: begin down to its start, end up to the start
            // of the following minute.
            DateTime minMinuteTime;
            string condition;
            //开始时间
            if (beginTime != null)
            {
                // Seconds are zeroed, so a begin of 10:42:17 gives ">= 10:42:00".
                minMinuteTime = new DateTime(beginTime.Value.Year, beginTime.Value.Month, beginTime.Value.Day, beginTime.Value.Hour, beginTime.Value.Minute, 0);
                condition = string.Format("{0} >='{1}' ", timeFieldName, minMinuteTime.ToString("yyyy-MM-dd HH:mm:ss"));
                this.Add(condition);
            }
            //结束时间
            if (endDate != null)
            {
                // The end is truncated to its minute before one minute is added.
                DateTime maxMinuteTime = new DateTime(endDate.Value.Year, endDate.Value.Month, endDate.Value.Day, endDate.Value.Hour, endDate.Value.Minute, 0);
                // An end of 10:42:17 becomes "< 10:43:00", which covers the whole end minute.
                condition = string.Format("{0} <'{1}' ", timeFieldName, maxMinuteTime.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss"));
                this.Add(condition);
            }
        }

        /// <summary>
        /// 添加时间跨度,精确到小时
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endDate"></param>
        /// <param name="timeFieldName">时间字段名称</param>
        public void AddTimeSpanHourCondition(DateTime? beginTime, DateTime? endDate, string timeFieldName)
        {
            // Hour granularity works the same way as the minute version, with minutes and seconds
            // zeroed.
            DateTime minHourTime;
            string condition;
            //开始时间
            if (beginTime != null)
            {
                // A begin of 10:42:17 gives ">= 10:00:00".
                minHourTime = new DateTime(beginTime.Value.Year, beginTime.Value.Month, beginTime.Value.Day, beginTime.Value.Hour, 0, 0);
                condition = string.Format("{0} >='{1}' ", timeFieldName, minHourTime.ToString("yyyy-MM-dd HH:mm:ss"));
                this.Add(condition);
            }
            //结束时间
            if (endDate != null)
            {
                // The end is truncated to the start of its hour.
                DateTime maxHourTime = new DateTime(endDate.Value.Year, endDate.Value.Month, endDate.Value.Day, endDate.Value.Hour, 0, 0);
                // An end of 10:42:17 becomes "< 11:00:00", so the entire end hour is included.
                condition = string.Format("{0} <'{1}' ", timeFieldName, maxHourTime.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"));
                this.Add(condition);
            }
        }

        /// <summary>
        /// 添加时间跨度,精确到月
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="timeFieldName">时间字段名称</param>
        public void AddTimeSpanMonthCondition(DateTime? beginDate, DateTime? endDate, string timeFieldName)
        {
            // Month granularity: begin drops to the first day of its month, and the end moves to
            // the first day of the following month.
            DateTime minMonthTime;
            string condition;
            //开始时间
            if (beginDate != null)
            {
                // Day 1 at 00:00:00 of the begin month, so any begin date in a month selects that
                // whole month.
                minMonthTime = new DateTime(beginDate.Value.Year, beginDate.Value.Month, 1, 0, 0, 0);
                condition = string.Format("{0} >='{1}' ", timeFieldName, minMonthTime.ToString("yyyy-MM-dd HH:mm:ss"));
                this.Add(condition);
            }
            //结束时间
            if (endDate != null)
            {
                // The end is truncated to the first of its month before AddMonths.
                DateTime maxMonthTime = new DateTime(endDate.Value.Year, endDate.Value.Month, 1, 0, 0, 0);
                // AddMonths(1) rolls December over to January of the next year. Any end date in
                // month M gives "< first day of M+1 00:00:00".
                condition = string.Format("{0} <'{1}' ", timeFieldName, maxMonthTime.AddMonths(1).ToString("yyyy-MM-dd HH:mm:ss"));
                this.Add(condition);
            }
        }

        /// <summary>
        /// 添加时间跨度,精确到年
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="timeFieldName">时间字段名称</param>
        public void AddTimeSpanYearCondition(DateTime? beginDate, DateTime? endDate, string timeFieldName)
        {
            // For the year range, only the end bound is rounded; begin is used exactly as passed.
            string condition;
            //开始时间
            if (beginDate != null)
            {
                // Unlike the month, hour and minute versions, begin is not moved to the start of
                // its year here.
                condition = string.Format("{0} >='{1}' ", timeFieldName, beginDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                this.Add(condition);
            }
            //结束时间
            if (endDate != null)
            {
                // Any end date in year Y maps to January 1 of Y.
                DateTime maxYearTime = new DateTime(endDate.Value.Year, 1, 1, 0, 0, 0);
                // AddYears(1) gives "< January 1 of Y+1 00:00:00", which includes all of year Y.
                condition = string.Format("{0} <'{1}' ", timeFieldName, maxYearTime.AddYears(1).ToString("yyyy-MM-dd HH:mm:ss"));
                this.Add(condition);
            }
        }

        /// <summary>
        /// decimal数值范围验证
        /// ifnull(，)
        /// </summary>
        /// <param name="beginValue"></param>
        /// <param name="endValue"></param>
        /// <param name="fieldName"></param>
        public void AddDecimalSpanCondition(decimal? beginValue, decimal? endValue, string fieldName)
        {
            // Both bounds are inclusive, and NULL fields are compared as 0.
            string condition;
            //下限
            if (beginValue != null)
            {
                // Through ifnull, a NULL row counts as 0: with bounds 0 to 10, NULL rows match;
                // with a lower bound of 1, they are excluded.
                condition = string.Format("ifnull({0}, 0) >={1} ", fieldName, beginValue.Value);
                this.Add(condition);
            }
            //上限
            if (endValue != null)
            {
                // The decimal is written with its default string form, directly into the SQL text.
                condition = string.Format("ifnull({0}, 0) <={1} ", fieldName, endValue.Value);
                this.Add(condition);
            }
        }

        /// <summary>
        /// int数值范围验证
        /// ifnull(，)
        /// </summary>
        /// <param name="beginValue"></param>
        /// <param name="endValue"></param>
        /// <param name="fieldName"></param>
        public void AddIntSpanCondition(int? beginValue, int? endValue, string fieldName)
        {
            // Same inclusive, NULL-as-0 range as the decimal version, for int bounds.
            string condition;
            //下限
            if (beginValue != null)
            {
                // With a lower bound of -5 and an upper bound of 5, a NULL value passes both
                // checks as 0.
                condition = string.Format("ifnull({0}, 0) >={1} ", fieldName, beginValue.Value);
                this.Add(condition);
            }
            //上限
            if (endValue != null)
            {
                // The upper bound uses <=, unlike the date ranges, which use an exclusive < on a
                // rounded end.
                condition = string.Format("ifnull({0}, 0) <={1} ", fieldName, endValue.Value);
                this.Add(condition);
            }
        }

        /// <summary>
        /// 添加创建时间跨度, 见AddTimeSpanCondition(DateTime? beginDate, DateTime? endDate,string timeFieldName)
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        public void AddTimeSpanCondition(DateTime? beginDate, DateTime? endDate)
        {
            // Shortcut that applies the day-granular range to a column named CreateTime.
            AddTimeSpanCondition(beginDate, endDate, "CreateTime");
        }

        /// <summary>
        /// 获取条件
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Joins the fragments in insertion order; for example, "A=1" and "B like '%x%'" give
            // "(A=1) and (B like '%x%')".
            StringBuilder sbBuilder = new StringBuilder();
            foreach (var item in lstCondition)
            {
                // The separator is only added once something has been written, so there is no
                // leading " and ".
                if (sbBuilder.Length > 0)
                {
                    sbBuilder.Append(" and ");
                }
                // Wrapping each fragment in parentheses keeps an "or" inside one fragment from
                // binding across the "and".
                sbBuilder.AppendFormat("({0})", item);
            }
            // With no conditions, the result is an empty string rather than null.
            return sbBuilder.ToString();
        }

        #region 封装查询条件

        /// <summary>
        /// 添加相等数值类型的条件
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        public void AddEqualCondition(string fieldName, int? value)
        {
            // A null value adds nothing; 0 is a real value and produces "field = 0".
            if (value.HasValue)
            {
                // The int goes through AddFormat, whose escaping only touches strings, so it is
                // written as a bare number.
                AddFormat("{0} = {1}", fieldName, value);
            }
        }
        /// <summary>
        /// 添加相等逻辑类型的条件
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        public void AddEqualCondition(string fieldName, bool? value)
        {
            // Booleans are compared as 1/0, and NULL counts as false through ifnull.
            if (value.HasValue)
            {
                // For value false, "ifnull(field, 0) = 0" also matches rows where the field is
                // NULL.
                AddFormat("ifnull({0}, 0) = {1}", fieldName, value.Value ? 1 : 0);
            }
        }
        /// <summary>
        /// 添加相等字符类型的条件
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        public void AddEqualCondition(string fieldName, string value)
        {
            // Only null is skipped; an empty string adds "field = ''".
            if (value != null)
            {
                // AddFormat doubles quotes in the value; the field name is a string too, so quotes
                // in it are doubled as well.
                AddFormat("{0} = '{1}'", fieldName, value);
            }
        }

        /// <summary>
        /// 添加不等数值类型的条件
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        public void AddNotEqualCondition(string fieldName, int? value)
        {
            // Null skips the filter; any other value, including 0, adds "<>".
            if (value.HasValue)
            {
                // In SQL, "<>" against a NULL field is not true, so NULL rows are excluded here.
                AddFormat("{0} <> {1}", fieldName, value);
            }
        }
        /// <summary>
        /// 添加不等逻辑类型的条件
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        public void AddNotEqualCondition(string fieldName, bool? value)
        {
            // Unlike the int version, ifnull makes NULL rows behave as 0 in the comparison.
            if (value.HasValue)
            {
                // For value true, "ifnull(field, 0) <> 1" keeps both false and NULL rows.
                AddFormat("ifnull({0}, 0) <> {1}", fieldName, value.Value ? 1 : 0);
            }
        }
        /// <summary>
        /// 添加不等字符类型的条件
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        public void AddNotEqualCondition(string fieldName, string value)
        {
            // Empty string is allowed and gives "field <> ''".
            if (value != null)
            {
                // Single quotes in the value are doubled by AddFormat.
                AddFormat("{0} <> '{1}'", fieldName, value);
            }
        }

        /// <summary>
        /// 添加字符包含的条件
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        public void AddLikeCondition(string fieldName, string value)
        {
            // Unlike AddEqualCondition(string), an empty value is skipped, since "like '%%'" would
            // match every non-NULL row.
            if (!string.IsNullOrEmpty(value))
            {
                // The value is wrapped in % on both sides for a contains match; only quotes are
                // escaped.
                AddFormat("{0} like '%{1}%'", fieldName, value);
            }
        }
        
        /// <summary>
        /// 添加包含数值类型条件
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="lstValue"></param>
        public void AddInCondition(string fieldName, List<int> lstValue)
        {
            // A null or empty list adds nothing, so the query is left unfiltered rather than
            // matching nothing.
            if (lstValue == null || lstValue.Count == 0)
            {
                return;
            }
            //获取看看呗
            string values = GetValuesString(lstValue);
            //添加条件
            string condition = string.Format("{0} in ({1})", fieldName, values);
            // For example, [1,2,3] gives "field in (1,2,3)".
            this.Add(condition);
        }

        public void AddInCondition(string fieldName, string values)
        {
            // Null or empty text adds no condition.
            if (values == null || values == "")
                return;
            // Splits on commas only, with no trimming: "a, b" gives 'a' and ' b' with the leading
            // space kept.
            string[] arrValues = values.Split(new char[] { ',' });
            List<string> lstValue = new List<string>();
            lstValue.AddRange(arrValues);
            // Hands over to the List<string> overload, which quotes and escapes each item.
            AddInCondition(fieldName, lstValue);
        }

        /// <summary>
        /// 不等逻辑判断字符类型
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="lstValue"></param>
        public void AddNotInCondition(string fieldName, List<string> lstValue)
        {
            // A null or empty list adds no condition at all.
            if (lstValue == null || lstValue.Count == 0)
            {
                return;
            }
            //获取看看呗
            string values = GetValuesString(lstValue);
            //添加条件
            string condition = string.Format("{0} not in ({1})", fieldName, values);
            // Items are quoted and escaped; for example, ["x","y"] gives "field not in ('x','y')".
            this.Add(condition);
        }

        public void AddNotInCondition(string fieldName, List<int> lstValue)
        {
            // An empty list is skipped.
            if (lstValue == null || lstValue.Count == 0)
            {
                return;
            }
            //获取看看呗
            string values = GetValuesString(lstValue);
            //添加条件
            AddFormat("{0} not in ({1})", fieldName, values);
        }

        /// <summary>
        /// Comma-split text is turned into a list and routed to the List&lt;string&gt; overload.
        /// </summary>
        public void AddNotInCondition(string fieldName, string values)
        {
            if (values == null || values == "")
                return;
            string[] arrValues = values.Split(new char[] { ',' });
            List<string> lstValue = new List<string>();
            lstValue.AddRange(arrValues);
            // Split pieces are quoted, so "1,2" becomes "not in ('1','2')".
            AddNotInCondition(fieldName, lstValue);
        }

        /// <summary>
        /// 添加包含字符类型的条件
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="lstValue"></param>
        public void AddInCondition(string fieldName, List<string> lstValue)
        {
            // Same as the int-list version, but each value becomes a quoted string literal.
            if (lstValue == null || lstValue.Count == 0)
            {
                return;
            }
            //获取看看呗
            string values = GetValuesString(lstValue);
            //添加条件
            string condition = string.Format("{0} in ({1})", fieldName, values);
            // ["a","it's"] gives "field in ('a','it''s')".
            this.Add(condition);
        }

        /// <summary>
        /// 添加包含字符类型的条件
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="arrValue"></param>
        public void AddInCondition(string fieldName, string[] arrValue)
        {
            // A null or zero-length array is skipped.
            if (arrValue == null || arrValue.Length == 0)
            {
                return;
            }
            //获取看看呗
            string values = GetValuesString(arrValue);
            //添加条件
            string condition = string.Format("{0} in ({1})", fieldName, values);
            // Built the same way as the List<string> overload.
            this.Add(condition);
        }

        /// <summary>
        /// 获取,分隔的集合
        /// </summary>
        /// <param name="lstValue"></param>
        /// <returns></returns>
        private string GetValuesString(List<int> lstValue)
        {
            // Numbers are joined without quotes, for example "1,2,3".
            StringBuilder sbValue = new StringBuilder();
            for (int i = 0; i < lstValue.Count; i++)
            {
                if (i > 0)
                {
                    sbValue.Append(",");
                }
                // Each int is appended in its default string form.
                sbValue.Append(lstValue[i]);
            }
            return  sbValue.ToString();
        }

        /// <summary>
        /// 获取,分隔的集合
        /// </summary>
        /// <param name="lstValue"></param>
        /// <returns></returns>
        private string GetValuesString(List<string> lstValue)
        {
            // Each string is quoted with single quotes doubled; a null item would throw on
            // Replace.
            StringBuilder sbValue = new StringBuilder();
            for (int i = 0; i < lstValue.Count; i++)
            {
                if (i > 0)
                {
                    sbValue.Append(",");
                }
                // "it's" becomes 'it''s'.
                sbValue.AppendFormat("'{0}'", lstValue[i].Replace("'", "''"));
            }
            return sbValue.ToString();
        }

        /// <summary>
        /// 获取,分隔的集合
        /// </summary>
        /// <param name="arrValue"></param>
        /// <returns></returns>
        private string GetValuesString(string[] arrValue)
        {
            // Array counterpart of the List<string> joiner, with the same quoting.
            StringBuilder sbValue = new StringBuilder();
            for (int i = 0; i < arrValue.Length; i++)
            {
                if (i > 0)
                {
                    sbValue.Append(",");
                }
                // The comma goes before every item except the first.
                sbValue.AppendFormat("'{0}'", arrValue[i].Replace("'", "''"));
            }
            return sbValue.ToString();
        }

        #endregion

        #region 树相关的查询
        /// <summary>
        /// 根据编码添加tree的条件
        /// </summary>
        /// <param name="fieldName">判断的字段名称</param>
        /// <param name="treeTableName">tree表的名称</param>
        /// <param name="parentCode">父编码</param>
        public void AddCodeTreeCondition(string fieldName, string treeTableName, string parentCode)
        {
            // Code trees link rows through the Code and ParentCode columns, and a NULL field is
            // matched as ''.
            AddTreeCondition(fieldName, treeTableName, "Code", "ParentCode", parentCode);
        }

        /// <summary>
        /// 根据ID添加Tree的条件
        /// </summary>
        /// <param name="fieldName">判断的字段名称</param>
        /// <param name="treeTableName">tree表的名称</param>
        /// <param name="parentID">当前选中的父类ID</param>
        public void AddIDTreeCondition(string fieldName, string treeTableName, int? parentID)
        {
            //为空时返回
            if (!parentID.HasValue)
            {
                // A null ID adds no condition.
                return;
            }
            AddTreeCondition(fieldName, treeTableName, "ID", "ParentID", parentID.Value.ToString(), "0");
        }

        /// <summary>
        /// 根据编码添加tree的条件
        /// </summary>
        /// <param name="fieldName">判断的字段名称</param>
        /// <param name="treeTableName">tree表的名称</param>
        /// <param name="lstParentCode">父编码列表</param>
        public void AddCodeTreeCondition(string fieldName, string treeTableName, List<string> lstParentCode)
        {
            // For a list of codes, the union of each code's subtree is used, with NULL mapped to
            // ''.
            AddTreeCondition(fieldName, treeTableName, "Code", "ParentCode", lstParentCode);
        }

        /// <summary>
        /// 根据ID添加tree的条件
        /// </summary>
        /// <param name="fieldName">判断的字段名称</param>
        /// <param name="treeTableName">tree表的名称</param>
        /// <param name="lstParentID">父ID列表</param>
        public void AddIDTreeCondition(string fieldName, string treeTableName, List<int> lstParentID)
        {
            //为空时返回
            if (lstParentID == null || lstParentID.Count == 0)
            {
                // A null or empty list adds nothing.
                return;
            }
            // IDs are turned into strings because the tree walk compares keys as text.
            List<string> lstParentCode = new List<string>();
            foreach (var item in lstParentID)
            {
                lstParentCode.Add(item.ToString());
            }
            // The ID/ParentID columns are used, with NULL mapped to '0'.
            AddTreeCondition(fieldName, treeTableName, "ID", "ParentID", lstParentCode, "0");
        }

        /// <summary>
        /// 根据ID添加Tree的条件
        /// </summary>
        /// <param name="fieldName">判断的字段名称</param>
        /// <param name="treeTableName">tree表的名称</param>
        /// <param name="lstParentID">当前选中的父类IDLst</param>
        public void AddIDTreeCondition(string fieldName, string treeTableName, List<int?> lstParentID)
        {
            //为空时返回
            if (lstParentID == null || lstParentID.Count == 0)
            {
                // A null or empty list returns before any work.
                return;
            }
            List<string> lstParentCode = new List<string>();
            foreach (var item in lstParentID)
            {
                // Null entries are skipped; if every entry is null, the list is empty and
                // AddTreeCondition adds nothing.
                if (item == null)
                {
                    continue;
                }
                lstParentCode.Add(item.ToString());
            }
            // The remaining IDs are expanded to their subtrees with NULL mapped to '0'.
            AddTreeCondition(fieldName, treeTableName, "ID", "ParentID", lstParentCode, "0");
        }

        /// <summary>
        /// 添加Tree条件
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="treeTableName"></param>
        /// <param name="keyFieldName"></param>
        /// <param name="parentKeyFieldName"></param>
        /// <param name="lstParentValue"></param>
        public void AddTreeCondition(string fieldName, string treeTableName, string keyFieldName, string parentKeyFieldName, List<string> lstParentValue)
        {
            AddTreeCondition(fieldName, treeTableName, keyFieldName, parentKeyFieldName,
                                      lstParentValue,"");
        }

        /// <summary>
        /// 添加Tree条件
        /// </summary>
        /// <param name="fieldName">判断的字段名称</param>
        /// <param name="treeTableName">tree表的名称</param>
        /// <param name="keyFieldName">主键字段</param>
        /// <param name="parentKeyFieldName">父类键值</param>
        /// <param name="lstParentValue">父类值Lst</param>
        /// <param name="nullValue">为空时用指定的参数替代</param>
        public void AddTreeCondition(string fieldName, string treeTableName, string keyFieldName, string parentKeyFieldName, List<string> lstParentValue,string nullValue)
        {
            //为空时返回
            if (lstParentValue == null || lstParentValue.Count == 0)
            {
                // Nothing is added for a null or empty list, so GetTreeCondition never sees an
                // empty list from here.
                return;
            }
            // Builds the combined in-list for all parent values.
            string condition = GetTreeCondition(fieldName, treeTableName, keyFieldName, parentKeyFieldName,
                                      lstParentValue, nullValue);
            // Adds the finished fragment.
            this.Add(condition);
        }

        /// <summary>
        /// 根据ID添加Tree的条件
        /// </summary>
        /// <param name="fieldName">判断的字段名称</param>
        /// <param name="treeTableName">tree表的名称</param>
        /// <param name="lstParentID">当前选中的父类ID</param>
        public string GetIDTreeCondition(string fieldName, string treeTableName, List<int?> lstParentID)
        {
            //为空时返回
            if (lstParentID == null || lstParentID.Count == 0)
            {
                // Returns null instead of a fragment when there is nothing to filter on.
                return null;
            }
            List<string> lstParentCode = new List<string>();
            foreach (var item in lstParentID)
            {
                if (item == null)
                {
                    continue;
                }
                lstParentCode.Add(item.ToString());
            }
            // If every entry was null, the list passed on is empty and the result ends in "in ()".
            return GetTreeCondition(fieldName, treeTableName, "ID", "ParentID", lstParentCode, "0");
        }

        /// <summary>
        /// 根据ID添加Tree的条件
        /// </summary>
        /// <param name="fieldName">判断的字段名称</param>
        /// <param name="treeTableName">tree表的名称</param>
        /// <param name="lstParentID">当前选中的父类ID</param>
        public string GetIDTreeCondition(string fieldName, string treeTableName, List<int> lstParentID)
        {
            //为空时返回
            if (lstParentID == null || lstParentID.Count == 0)
            {
                // Returns null for a null or empty list.
                return null;
            }
            List<string> lstParentCode = new List<string>();
            foreach (var item in lstParentID)
            {
                lstParentCode.Add(item.ToString());
            }
            return GetTreeCondition(fieldName, treeTableName, "ID", "ParentID", lstParentCode, "0");
        }

        /// <summary>
        /// 添加Tree条件
        /// </summary>
        /// <param name="fieldName">判断的字段名称</param>
        /// <param name="treeTableName">tree表的名称</param>
        /// <param name="keyFieldName">主键字段</param>
        /// <param name="parentKeyFieldName">父类键值</param>
        /// <param name="lstParentValue">父类值Lst</param>
        /// <param name="nullValue">为空时用指定的参数替代</param>
        public string GetTreeCondition(string fieldName, string treeTableName, string keyFieldName, string parentKeyFieldName, List<string> lstParentValue, string nullValue)
        {
            // Each parent value adds itself plus its descendants; lists from different parents are
            // comma-joined.
            StringBuilder sbValue = new StringBuilder();
            foreach (var item in lstParentValue)
            {
                if (sbValue.Length > 0)
                {
                    sbValue.Append(",");
                }
                // Each call reads the tree table through CGDBHelper.GetDataTable again.
                string value = GetParentValuesConditionString(treeTableName, keyFieldName, parentKeyFieldName, item);
                sbValue.Append(value);
            }

            string values = sbValue.ToString();
            // For example, parents ["1"] in a table with 2 under 1 and 3 under 2 give
            // "ifnull(field,'0') in ('1','2','3')".
            return string.Format("ifnull({0},'{1}') in ({2})", fieldName, nullValue, values);
        }

        /// <summary>
        /// 添加Tree条件
        /// </summary>
        /// <param name="fieldName">判断的字段名称</param>
        /// <param name="treeTableName">tree表的名称</param>
        /// <param name="keyFieldName">主键字段</param>
        /// <param name="parentKeyFieldName">父类键值</param>
        /// <param name="parentValue">父类值</param>
        public void AddTreeCondition(string fieldName, string treeTableName, string keyFieldName, string parentKeyFieldName, string parentValue)
        {
            AddTreeCondition(fieldName, treeTableName, keyFieldName, parentKeyFieldName,
                                      parentValue,"");
        }

        /// <summary>
        /// 添加Tree条件
        /// </summary>
        /// <param name="fieldName">判断的字段名称</param>
        /// <param name="treeTableName">tree表的名称</param>
        /// <param name="keyFieldName">主键字段</param>
        /// <param name="parentKeyFieldName">父类键值</param>
        /// <param name="parentValue">父类值</param>
        /// <param name="nullValue">为空时用指定的参数替代</param>
        public void AddTreeCondition(string fieldName, string treeTableName, string keyFieldName, string parentKeyFieldName, string parentValue, string nullValue)
        {
            //为空时返回
            if (string.IsNullOrEmpty(parentValue))
            {
                // An empty parent value adds no condition.
                return;
            }
            // This is the parent plus every descendant key, already quoted.
            string values = GetParentValuesConditionString(treeTableName, keyFieldName, parentKeyFieldName, parentValue);
            // ifnull maps a NULL field to nullValue so it can match a listed value such as '0'.
            string condition = string.Format("ifnull({0},'{1}') in ({2})", fieldName, nullValue, values);
            // Added as a single fragment.
            this.Add(condition);
        }

        /// <summary>
        /// 获取子类与父类的对应值
        /// </summary>
        /// <param name="dtAll"></param>
        /// <param name="keyFieldName"></param>
        /// <param name="parentKeyFieldName"></param>
        /// <param name="parentValue"></param>
        /// <returns></returns>
        private string GetChildParentValuesConditionString(DataTable dtAll, string keyFieldName, string parentKeyFieldName, string parentValue)
        {
            //父类值
            StringBuilder sbParentValue = new StringBuilder();
            //循环查询对应的节点
            foreach (DataRow item in dtAll.Rows)
            {
                // Convert.ToString turns DBNull into "", which is handled next.
                string tmpParentValue = Convert.ToString(item[parentKeyFieldName]);
                if (string.IsNullOrEmpty(tmpParentValue)) 
                {
                    // A missing parent in an Int32 column is read as "0" (the root), so children
                    // of root "0" are found; other column types use "".
                    if(dtAll.Columns[parentKeyFieldName].DataType == typeof(Int32)) 
                    {
                        // Roots in an int tree thus compare equal to a parentValue of "0".
                        tmpParentValue = "0";
                    }
                    else
                    {
                        // In text trees, a NULL parent matches a parentValue of "".
                        tmpParentValue = "";
                    }
                }
                //不是直属的子节点
                if (tmpParentValue != parentValue)
                {
                    // Only direct children of parentValue are taken here; deeper levels come from
                    // the recursion.
                    continue;
                }
                //主键值
                string keyValue = Convert.ToString(item[keyFieldName]);
                // Convert.ToString does not return null for DBNull, so keyValue is normally ""
                // rather than null.
                if (keyValue == null)
                {
                    keyValue = "";
                }
                //添加分隔符
                if (sbParentValue.Length > 0)
                {
                    // The comma goes before every key except the first.
                    sbParentValue.Append(",");
                }
                //添加主键值
                sbParentValue.AppendFormat("'{0}'", keyValue.Replace("'", "''"));

                //获取子节点的值
                string childValues = GetChildParentValuesConditionString(dtAll, keyFieldName, parentKeyFieldName, keyValue);
                // Depth-first: each child is followed right away by its own descendants, so
                // 1→{2,4}, 2→{3} gives "'2','3','4'" for parent "1".
                if(!string.IsNullOrEmpty(childValues)) {
                    //添加分隔符
                    sbParentValue.Append(",");
                    //添加下级值
                    sbParentValue.Append(childValues);
                }
            }

            // Empty when parentValue has no children.
            return sbParentValue.ToString();
        }

        /// <summary>
        /// 获取满足父类条件的父类值
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="keyFieldName"></param>
        /// <param name="parentKeyFieldName"></param>
        /// <param name="parentValue"></param>
        /// <returns></returns>
        private string GetParentValuesConditionString(string tableName, string keyFieldName, string parentKeyFieldName, string parentValue)
        {
            //父节点值
            string parentValues = string.Format("'{0}'", (parentValue ?? "").Replace("'", "''"));
            //获取全部记录
            DataTable dtAll = CGDBHelper.GetDataTable(tableName);
            //获取子类树
            string childParentValues = GetChildParentValuesConditionString(dtAll, keyFieldName, parentKeyFieldName, parentValue);
            // A leaf parent yields only its own quoted value.
            if (!string.IsNullOrEmpty(childParentValues))
            {
                // Puts the parent first: "'1'" plus "'2','3','4'" gives "'1','2','3','4'".
                parentValues = parentValues +","+ childParentValues;
            }
            // Always holds at least the parent itself, so the in-list it feeds is never empty.
            return parentValues;
        }
        #endregion

    }
}
