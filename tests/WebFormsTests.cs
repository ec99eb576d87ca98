/*
 * Exercises the WebForms helpers of Ixleren.App.Utility on rows, items, lists, tables and requests
 * that each test builds by hand, with no page or server. Each GridView and Repeater test fills its
 * container from AddValueControls, which sets up one control of each kind, and then checks the raw
 * string readers and the typed readers against them. Tests that bind a grid, style an HtmlTable or
 * touch cookies pass their body to TestSupport.InDomain, and the cookie test also installs its own
 * HttpContext built from the nested Request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Ixleren.App.Utility;
using Xunit;

/// <summary>
/// The WebForms helpers of Ixleren.App.Utility on controls and requests built here. Under Mono,
/// binding a GridView, styling an HtmlTable or making a cookie makes the web configuration the
/// domain's configuration for good, hiding the appSettings that other tests read: those tests
/// run in a domain of their own.
/// </summary>
public class WebFormsTests
{
    /// <summary>
    /// Wraps each control in a new TableCell, so the helpers must find it one level down, as
    /// happens in a real row. It returns the control so the caller can keep setting it up, as the
    /// DropDownList item is added below.
    /// </summary>
    static T Add<T>(Control container, T control) where T : Control
    {
        var cell = new TableCell();
        container.Controls.Add(cell);
        cell.Controls.Add(control);
        return control;
    }

    /// <summary>
    /// Gives one control per kind. "bad" holds text that is not a number, "empty" holds an empty
    /// string, and "panel" is a control with no value at all. Together they let one row test
    /// parsing, empty input and unsupported controls.
    /// </summary>
    static void AddValueControls(Control container)
    {
        Add(container, new TextBox { ID = "amount", Text = "2.5" });
        Add(container, new Label { ID = "date", Text = "2026-12-13" });
        Add(container, new HiddenField { ID = "bad", Value = "abc" });
        Add(container, new Literal { ID = "empty", Text = "" });
        Add(container, new CheckBox { ID = "check", Checked = true });
        Add(container, new Panel { ID = "panel" });
        var list = Add(container, new DropDownList { ID = "sex" });
        list.Items.Add(new ListItem("男", "男"));
    }

    [Fact]
    public void GridViewRowValuesAreReadAndTyped()
    {
        // The row is built directly, with no grid, so FindControl inside the helpers has only this
        // row as its naming container.
        var row = new GridViewRow(0, 0, DataControlRowType.DataRow, DataControlRowState.Normal);
        AddValueControls(row);
        Add(row, new LinkButton { ID = "lnkDelete" });
        Add(row, new Label { ID = "total" });

        Assert.Equal("2.5", GridViewHelper.GetControlValue(row, "amount"));
        // A control that is found but has no value gives "", while a missing ID gives null. The
        // typed readers rely on this difference.
        Assert.Equal("", GridViewHelper.GetControlValue(row, "panel"));
        Assert.Null(GridViewHelper.GetControlValue(row, "missing"));
        Assert.Equal(2.5m, GridViewHelper.GetDecimalControlValue(row, "amount"));
        Assert.Null(GridViewHelper.GetDecimalControlValue(row, "bad"));
        // The test expects the whole number 2 from the text "2.5", so the int reader does not
        // reject a decimal string.
        Assert.Equal(2, GridViewHelper.GetIntControlValue(row, "amount"));
        Assert.Null(GridViewHelper.GetIntControlValue(row, "empty"));
        Assert.True(GridViewHelper.GetBoolControlValue(row, "check"));
        // A DropDownList counts as true here because its one item, "男", is selected by default, so
        // the value is not empty.
        Assert.True(GridViewHelper.GetBoolControlValue(row, "sex"));
        Assert.False(GridViewHelper.GetBoolControlValue(row, "bad"));
        Assert.Null(GridViewHelper.GetBoolControlValue(row, "empty"));
        Assert.Equal(new DateTime(2026, 12, 13), GridViewHelper.GetDateTimeControlValue(row, "date"));
        Assert.Null(GridViewHelper.GetDateTimeControlValue(row, "bad"));

        // 3.456 is written as "3.46", so SetControlValue formats a decimal to two places.
        GridViewHelper.SetControlValue(row, "total", 3.456m);
        Assert.Equal("3.46", GridViewHelper.GetControlValue(row, "total"));
        // AddDeleteConfirm finds the control by the fixed ID "lnkDelete" and sets its onclick
        // attribute.
        GridViewHelper.AddDeleteConfirm(row);
        Assert.Equal("javascript:return confirm('确定要删除该记录？')", ((LinkButton)row.FindControl("lnkDelete")).Attributes["onclick"]);
    }

    [Fact]
    public void GridViewFooterGetsSumsAndPercent()
    {
        // The empty dictionary means the isolated domain gets no appSettings.
        TestSupport.InDomain(new Dictionary<string, string>(), FooterSumsAndPercent);
    }

    static void FooterSumsAndPercent()
    {
        var table = new DataTable();
        table.Columns.Add("Count", typeof(int));
        table.Columns.Add("Part", typeof(decimal));
        table.Columns.Add("Whole", typeof(decimal));
        table.Columns.Add("Rate", typeof(decimal));
        // The Count column sums to 2+3=5, Part to 10+20=30 and Whole to 40+80=120. Rate holds
        // zeros so that its footer can only come from PercentColumn.
        table.Rows.Add(2, 10m, 40m, 0m);
        table.Rows.Add(3, 20m, 80m, 0m);
        var grid = new GridView { AutoGenerateColumns = false, ShowFooter = true, DataSource = table };
        // BoundFields are added in table order, so footer cell i lines up with column i of the
        // table.
        foreach (DataColumn column in table.Columns)
        {
            grid.Columns.Add(new BoundField { DataField = column.ColumnName });
        }
        // ShowFooter makes DataBind create the FooterRow that the helpers write into.
        grid.DataBind();

        GridViewHelper.SumColumn(grid, "Count");
        GridViewHelper.SumColumn(grid, "Part", "#0.0");
        GridViewHelper.PercentColumn(grid, "Rate", "Part", "Whole");
        // The footer reads "5" with the default format and "30.0" with "#0.0". Whole was never
        // summed, so its cell keeps the "&nbsp;" that an empty cell renders as. The Rate cell gets
        // 30/120 shown as the percentage 25.00.
        Assert.Equal(new[] { "5", "30.0", "&nbsp;", "25.00" }, grid.FooterRow.Cells.Cast<TableCell>().Select(c => c.Text).ToArray());

        // The cell is cleared so that the value read back must come from SumGridColumn.
        grid.FooterRow.Cells[0].Text = "";
        GridViewHelper.SumGridColumn(grid, "Count", null);
        GridViewHelper.SumGridColumn(grid, "Whole", null);
        Assert.Equal("5", grid.FooterRow.Cells[0].Text);
        // With a null format, the sum of Whole, 120, is written as "120.00", while the int Count
        // column stays "5".
        Assert.Equal("120.00", grid.FooterRow.Cells[2].Text);
    }

    [Fact]
    public void RepeaterItemValuesAreReadAndTyped()
    {
        var item = new RepeaterItem(0, ListItemType.Item);
        AddValueControls(item);
        Add(item, new HyperLink { ID = "link", Text = "1" });

        Assert.Equal("1", RepeaterHelper.GetControlValue(item, "link"));
        Assert.Equal("", RepeaterHelper.GetControlValue(item, "panel"));
        // A null item gives null instead of throwing.
        Assert.Null(RepeaterHelper.GetControlValue(null, "link"));
        Assert.Equal(2.5m, RepeaterHelper.GetDecimalControlValue(item, "amount"));
        Assert.Null(RepeaterHelper.GetDecimalControlValue(item, "bad"));
        Assert.Equal(2, RepeaterHelper.GetIntControlValue(item, "amount"));
        Assert.Null(RepeaterHelper.GetIntControlValue(item, "bad"));
        // The link text "1" reads as true.
        Assert.True(RepeaterHelper.GetBoolControlValue(item, "link"));
        Assert.False(RepeaterHelper.GetBoolControlValue(item, "bad"));
        Assert.Null(RepeaterHelper.GetBoolControlValue(item, "missing"));
        Assert.Equal(new DateTime(2026, 12, 13), RepeaterHelper.GetDateTimeControlValue(item, "date"));
        Assert.Null(RepeaterHelper.GetDateTimeControlValue(item, "bad"));
    }

    [Fact]
    public void CheckBoxListGivesTheSelectedItems()
    {
        var list = new CheckBoxList();
        list.Items.Add(new ListItem("One", "1") { Selected = true });
        list.Items.Add(new ListItem("Two", "2"));
        list.Items.Add(new ListItem("Three", "3") { Selected = true });
        // Only the items marked Selected are returned, in list order.
        Assert.Equal(new[] { "1", "3" }, CheckBoxListHelper.GetSelectedValues(list).ToArray());
        Assert.Equal(new[] { "One", "Three" }, CheckBoxListHelper.GetSelectedTexts(list).ToArray());
        Assert.Equal(2, CheckBoxListHelper.GetSelectedItems(list).Count);
    }

    [Fact]
    public void HtmlTableRowsCellsStylesAndMergedCells()
    {
        TestSupport.InDomain(new Dictionary<string, string>(), HtmlTableRowsCellsStyles);
    }

    static void HtmlTableRowsCellsStyles()
    {
        var table = new HtmlTable();
        for (int i = 0; i < 3; i++)
        {
            HtmlTableRow row = HtmlTableHelper.AddRow(table);
            for (int j = 0; j < 3; j++)
            {
                // Each cell's text is its row and column index joined, so "12" is row 1, column 2.
                HtmlTableHelper.AddCell(row, i + "" + j);
            }
        }
        HtmlTableHelper.AddStyle(table.Rows[0].Cells[0], "color", "red");
        // A null cell is accepted without an exception.
        HtmlTableHelper.AddStyle(null, "color", "red");
        HtmlTableHelper.AddCellsStyle(table, "border", "1px");
        // AddEmptyRow appends a fourth row with the requested three cells.
        Assert.Equal(3, HtmlTableHelper.AddEmptyRow(table, 3).Cells.Count);

        // Cell (0,1) gets a span of 2 rows and 2 columns. The cells it covers, (0,2), (1,1) and
        // (1,2), are removed, leaving "00","01" in row 0 and "10" in row 1, while row 2 keeps all
        // three cells.
        HtmlTableHelper.MergeCell(table, 0, 1, 2, 2);
        Assert.Equal(new[] { "00", "01" }, table.Rows[0].Cells.Cast<HtmlTableCell>().Select(c => c.InnerText).ToArray());
        Assert.Equal(new[] { "10" }, table.Rows[1].Cells.Cast<HtmlTableCell>().Select(c => c.InnerText).ToArray());
        Assert.Equal(3, table.Rows[2].Cells.Count);
        Assert.Equal(2, table.Rows[0].Cells[1].RowSpan);
        Assert.Equal(2, table.Rows[0].Cells[1].ColSpan);
        Assert.Equal("red", table.Rows[0].Cells[0].Style["color"]);
        // AddCellsStyle reached even the last cell of the table.
        Assert.Equal("1px", table.Rows[2].Cells[2].Style["border"]);
    }

    /// <summary>
    /// A request with the given user agent and cookies.
    /// </summary>
    class Request : SimpleWorkerRequest
    {
        /// <summary>
        /// These are returned as the raw User-Agent and Cookie headers. A null cookie means the
        /// request has no Cookie header.
        /// </summary>
        readonly string userAgent, cookie;

        /// <summary>
        /// The application path is "/" and the physical path is the temp directory. Page output
        /// goes to a StringWriter that nothing reads.
        /// </summary>
        public Request(string userAgent, string cookie) : base("/", Path.GetTempPath(), "default.aspx", "", new StringWriter())
        {
            this.userAgent = userAgent;
            this.cookie = cookie;
        }

        /// <summary>
        /// Every virtual path maps to the temp directory, so any configuration lookup resolves
        /// there.
        /// </summary>
        public override string MapPath(string virtualPath) => Path.GetTempPath();

        /// <summary>
        /// Only these two known headers are overridden. Every other header falls back to the base
        /// request.
        /// </summary>
        public override string GetKnownRequestHeader(int index) =>
            index == HeaderUserAgent ? userAgent : index == HeaderCookie ? cookie : base.GetKnownRequestHeader(index);
    }

    [Fact]
    public void CookiesAndTheMobileCheckUseTheCurrentRequest()
    {
        TestSupport.InDomain(new Dictionary<string, string>(), CookiesAndMobileCheck);
    }

    static void CookiesAndMobileCheck()
    {
        // A new cookie reads the web configuration of the application that the domain plays.
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        // The iPhone Mobile user agent makes IsWap true. The "session=1" header gives the request
        // a cookie that Remove can expire.
        HttpContext.Current = new HttpContext(new Request("Mozilla/5.0 (iPhone) Mobile Safari", "session=1"));
        Assert.True(HttpRequestHelper.IsWap());
        HttpCookieHelper.Add("theme", "dark");
        HttpCookieHelper.Remove("session");
        // Removing a cookie the request does not carry adds nothing to the response, so only
        // "theme" and "session" appear, in the order they were written.
        HttpCookieHelper.Remove("absent");
        HttpCookieCollection cookies = HttpContext.Current.Response.Cookies;
        Assert.Equal(new[] { "theme", "session" }, cookies.AllKeys);
        // Add gives the cookie no expiry date short of DateTime.MaxValue, while Remove sets an
        // expiry at or before now.
        Assert.Equal(DateTime.MaxValue, cookies["theme"].Expires);
        Assert.True(cookies["session"].Expires <= DateTime.Now);

        // A desktop Firefox user agent with no cookies makes IsWap false.
        HttpContext.Current = new HttpContext(new Request("Mozilla/5.0 (X11; Linux x86_64) Firefox/128.0", null));
        Assert.False(HttpRequestHelper.IsWap());
    }
}
