/*
 * Reads the value of a named control in one Repeater row as a string, then converts that string to
 * a nullable decimal, int, bool or DateTime. Every typed getter goes through GetControlValue and
 * returns null when it gets null or empty text. Failed conversions are caught and also give null,
 * except in the bool getter, which maps unrecognised text to false.
 */
using System;
using System.Web.UI.WebControls;

namespace Ixleren.App.Utility
{
    /// <summary>
    /// Repeater辅助类
    /// </summary>
    public class RepeaterHelper
    {
        #region 获取控件值
        /// <summary>
        /// 获取Repeater控件的值
        /// </summary>
        public static string GetControlValue(RepeaterItem theRepeaterItem, string controlID)
        {
            if (theRepeaterItem == null)
            {
                return null;
            }

            // The ID is looked up within this row, so the same ID in other rows does not clash.
            var ctrl = theRepeaterItem.FindControl(controlID);

            if (ctrl == null)
            {
                return null;
            }

            if (ctrl is TextBox)
            {
                return (ctrl as TextBox).Text;
            }
            else if (ctrl is Label)
            {
                return (ctrl as Label).Text;
            }
            else if (ctrl is HyperLink)
            {
                return (ctrl as HyperLink).Text;
            }
            else if (ctrl is HiddenField)
            {
                return (ctrl as HiddenField).Value;
            }
            else if (ctrl is Literal)
            {
                return (ctrl as Literal).Text;
            }
            else if (ctrl is DropDownList)
            {
                return (ctrl as DropDownList).SelectedValue;
            }
            else if (ctrl is CheckBox)
            {
                // Gives "True" or "False", and GetBoolControlValue lowercases and matches "true",
                // so a checkbox comes back as the same bool. RadioButton derives from CheckBox and
                // also lands here.
                return (ctrl as CheckBox).Checked.ToString();
            }
            else
            {
                // Other control types give empty rather than null, but every typed getter treats
                // the two alike.
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取Repeater控件的decimal型的值
        /// </summary>
        public static decimal? GetDecimalControlValue(RepeaterItem theRepeaterItem, string controlID)
        {
            string value = GetControlValue(theRepeaterItem, controlID);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            else
            {
                try
                {
                    // Parses with the current culture, and any exception, such as FormatException
                    // or OverflowException, is swallowed and returned as null.
                    return Convert.ToDecimal(value);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 获取Repeater控件的int型的值
        /// </summary>
        public static int? GetIntControlValue(RepeaterItem theRepeaterItem, string controlID)
        {
            string value = GetControlValue(theRepeaterItem, controlID);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            else
            {
                try
                {
                    // Going through double accepts decimal text: "3.7" becomes 3.7 and then 4,
                    // since Convert.ToInt32 rounds to nearest with ties to even, so "2.5" gives 2.
                    // Values beyond the int range throw and return null.
                    return Convert.ToInt32(Convert.ToDouble(value));
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 获取Repeater控件的bool型的值
        /// </summary>
        public static bool? GetBoolControlValue(RepeaterItem theRepeaterItem, string controlID)
        {
            string value = GetControlValue(theRepeaterItem, controlID);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            else
            {
                // "1" and 男 match exactly, while "true", "yes" and "on" match in any case. Any
                // other non-empty text, including "0", returns false, not null.
                if (value == "1" || value.ToLower() == "true" || value == "男" || value.ToLower() == "yes" || value.ToLower() == "on")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 获取Repeater控件的DateTime型的值
        /// </summary>
        public static DateTime? GetDateTimeControlValue(RepeaterItem theRepeaterItem, string controlID)
        {
            string value = GetControlValue(theRepeaterItem, controlID);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            else
            {
                try
                {
                    // Uses the current culture's date formats, and unparseable text returns null.
                    return Convert.ToDateTime(value);
                }
                catch
                {
                    return null;
                }
            }
        }
        #endregion
    }
}
