/*
 * Builds and styles server-side HtmlTable controls in code. AddRow and AddEmptyRow append rows,
 * and AddCell appends a cell to a row with optional text and spans. AddStyle and AddCellsStyle set
 * a CSS property on one cell, every cell of a row, or every cell of a table. MergeCell turns a
 * rectangular block of existing cells into one spanning cell.
 */
using System.Web;
using System.Web.UI.HtmlControls;
namespace Ixleren.App.Utility
{
    public class HtmlTableHelper
    {
        public static HtmlTableCell AddCell(HtmlTableRow theHtmlTableRow, string innerText = null, int rowSpan = 1, int colSpan = 1)
        {
            HtmlTableCell theHtmlTableCell = new HtmlTableCell();
            theHtmlTableCell.RowSpan = rowSpan;
            theHtmlTableCell.ColSpan = colSpan;
            // Passing null leaves the cell without text rather than setting an empty string; text
            // that is set is HTML-encoded when rendered.
            if (innerText != null) { theHtmlTableCell.InnerText = innerText; }
            theHtmlTableRow.Cells.Add(theHtmlTableCell);
            return theHtmlTableCell;
        }
        public static HtmlTableRow AddRow(HtmlTable theHtmlTable)
        {
            HtmlTableRow theHtmlTableRow = new HtmlTableRow();
            theHtmlTable.Rows.Add(theHtmlTableRow);
            return theHtmlTableRow;
        }
        public static void AddStyle(HtmlTableCell theHtmlTableCell, string key, string value)
        {
            // A null cell is ignored, so the result of a lookup can be passed in without a check.
            if (theHtmlTableCell == null) { return; }
            theHtmlTableCell.Style.Add(key, value);
        }
        /// <summary>
        /// The cell at the start takes the spans; the cells that it now covers are removed from
        /// their rows, from the end so that the indexes still to visit stay valid.
        /// </summary>
        public static void MergeCell(HtmlTable theHtmlTable, int startRowIndex, int startColumnIndex, int rowSpan, int columnSpan)
        {
            HtmlTableCell theHtmlTableCell = theHtmlTable.Rows[startRowIndex].Cells[startColumnIndex];
            theHtmlTableCell.RowSpan = rowSpan;
            theHtmlTableCell.ColSpan = columnSpan;
            // Example: a start at (1,2) with rowSpan 2 and columnSpan 3 visits rows 2 then 1 and
            // columns 4, 3, 2. It removes five cells and keeps Rows[1].Cells[2]. Indexes refer to
            // the layout before removal, so the block must not overlap cells removed by an earlier
            // merge.
            for (int i = startRowIndex + rowSpan - 1; i >= startRowIndex; i--)
            {
                for (int j = startColumnIndex + columnSpan - 1; j >= startColumnIndex; j--)
                {
                    if (i != startRowIndex || j != startColumnIndex)
                    {
                        theHtmlTable.Rows[i].Cells.RemoveAt(j);
                    }
                }
            }
        }

        public static HtmlTableRow AddEmptyRow(HtmlTable theHtmlTable, int tdCount)
        {
            HtmlTableRow theHtmlTableRow = new HtmlTableRow();
            theHtmlTable.Rows.Add(theHtmlTableRow);
            for (int i = 0; i < tdCount; i++)
            {
                // Each cell is created with spans of 1 and no text, so MergeCell can later combine
                // a grid built this way.
                AddCell(theHtmlTableRow);
            }
            return theHtmlTableRow;
        }
        public static void AddCellsStyle(HtmlTableRow theHtmlTableRow, string key, string value)
        {
            foreach (HtmlTableCell theHtmlTableCell in theHtmlTableRow.Cells)
            {
                theHtmlTableCell.Style.Add(key, value);
            }
        }
        public static void AddCellsStyle(HtmlTable theHtmlTable, string key, string value)
        {
            foreach (HtmlTableRow theHtmlTableRow in theHtmlTable.Rows)
            {
                foreach (HtmlTableCell theHtmlTableCell in theHtmlTableRow.Cells)
                {
                    theHtmlTableCell.Style.Add(key, value);
                }
            }
        }
    }
}
