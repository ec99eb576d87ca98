/*
 * Converts between System.Drawing.Color and "#RRGGBB" strings; FromHtmlColor also accepts any
 * other form ColorTranslator.FromHtml accepts.
 */
using System.Drawing;

namespace Ixleren.App.Utility
{
    public class ColorHelper
    {
        /// <summary>
        /// 将Color转换为html颜色
        /// </summary>
        public static string ToHtmlColor(Color color)
        {
            // Alpha is not written, so R=255, G=8, B=0 gives "#FF0800" whatever its transparency.
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// 将html颜色换为Color
        /// </summary>
        public static Color FromHtmlColor(string htmlColor)
        {
            return ColorTranslator.FromHtml(htmlColor);
        }
    }
}
