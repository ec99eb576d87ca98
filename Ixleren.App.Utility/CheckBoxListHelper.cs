/*
 * Three helpers walk a CheckBoxList's items in display order and collect the checked ones as the
 * ListItem objects themselves, as their Value strings or as their Text strings.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace Ixleren.App.Utility
{
    /// <summary>
    /// CheckBoxList辅助类
    /// </summary>
    public class CheckBoxListHelper
    {
        #region 获取选中的项
        /// <summary>
        /// 获取所有选中的项
        /// </summary>
        public static List<ListItem> GetSelectedItems(CheckBoxList checkBoxList)
        {
            // Always returns a list, which is empty when nothing is checked, so callers need no
            // null check.
            List<ListItem> selectedItems = new List<ListItem>();
            foreach (ListItem item in checkBoxList.Items)
            {
                // Selected is each item's checked state, and items with the same value are each
                // added, so duplicates are kept.
                if (item.Selected)
                {
                    selectedItems.Add(item);
                }
            }
            return selectedItems;
        }

        /// <summary>
        /// 获取所有选中项的值
        /// </summary>
        public static List<string> GetSelectedValues(CheckBoxList checkBoxList)
        {
            List<string> selectedValues = new List<string>();
            foreach (ListItem item in checkBoxList.Items)
            {
                if (item.Selected)
                {
                    // Values keep list order, so index i here matches the i-th checked item from
                    // GetSelectedItems.
                    selectedValues.Add(item.Value);
                }
            }
            return selectedValues;
        }

        /// <summary>
        /// 获取所有选中项的文本
        /// </summary>
        public static List<string> GetSelectedTexts(CheckBoxList checkBoxList)
        {
            List<string> selectedTexts = new List<string>();
            foreach (ListItem item in checkBoxList.Items)
            {
                if (item.Selected)
                {
                    selectedTexts.Add(item.Text);
                }
            }
            return selectedTexts;
        }
        #endregion
    }
}
