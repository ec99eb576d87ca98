/*
 * Tests the data library against a new SQLite file per test. The constructor points the static
 * CGDBHelper.ConnectionString at that file, creates Item, Category and the ActiveItem view with
 * fixed rows, and wraps Item in a TableMaster. Selected turns a SQLiteConditionBuilder into a
 * where clause and returns the matching Item IDs ordered by ID, so condition tests compare ID
 * arrays. Setting tests run code in another AppDomain through TestSupport.InDomain with given app
 * settings, and read back its "result" value. Because ConnectionString is static, each test relies
 * on its constructor having just set it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Ixleren.CG.Data;
using Xunit;

/// <summary>
/// Ixleren.CG.Data on a SQLite file made for each test: items, and a category tree
/// (1 A, 2 A1 under 1, 3 A1a under 2, 4 B).
/// </summary>
public class DataTests
{
    readonly string directory = TestSupport.NewDirectory();
    readonly string connectionString;
    readonly TableMaster items;

    public DataTests()
    {
        connectionString = "Data Source=" + Path.Combine(directory, "data.db") + ";Version=3;";
        // Static, so helper calls without a connection string or transaction use this file.
        CGDBHelper.ConnectionString = connectionString;
        CGDBHelper.ExecuteNonQuery(
            "create table Item (ID integer primary key, Name text, Amount integer, Price numeric, Active integer, Created text, CategoryID text, CategoryCode text);" +
            "insert into Item values (1, 'pen', 1, 1.5, 1, '2026-12-13 08:00:00', '2', 'A1');" +
            "insert into Item values (2, 'O''Brien book', 2, 12, 0, '2026-12-13 23:59:59', '3', 'A1a');" +
            "insert into Item values (3, 'lamp', 3, 30.25, null, '2026-12-14 00:00:00', '4', 'B');" +
            "insert into Item values (4, 'pencil', null, 0.5, 1, '2025-12-31 10:30:00', null, null);" +
            "insert into Item values (5, 'desk', 5, 99, 1, '2027-01-01 00:00:00', '1', 'A');" +
            "create table Category (ID integer primary key, ParentID integer, Code text, ParentCode text);" +
            "insert into Category values (1, null, 'A', null), (2, 1, 'A1', 'A'), (3, 2, 'A1a', 'A1'), (4, null, 'B', null);" +
            "create view ActiveItem as select ID, Name from Item where Active = 1;");
        items = new TableMaster(connectionString) { TableName = "Item" };
    }

    /// <summary>
    /// SQLite integer columns come back as long.
    /// </summary>
    static long[] Ids(DataTable table) => table.Rows.Cast<DataRow>().Select(r => (long)r["ID"]).ToArray();

    long[] Selected(Action<SQLiteConditionBuilder> build)
    {
        var builder = new SQLiteConditionBuilder();
        build(builder);
        return Ids(items.GetDataTable(builder.ToString(), "ID"));
    }

    [Fact]
    public void CommandsScalarsTablesDataSetsAndPages()
    {
        // Pencil's null Amount becomes 4, so the sum below is 1 + 2 + 3 + 4 + 5 = 15.
        Assert.Equal(1, CGDBHelper.ExecuteNonQuery((string)null, "update Item set Amount = 4 where ID = 4"));
        Assert.Equal(15L, CGDBHelper.ExecuteScalar("select sum(Amount) from Item"));
        Assert.Equal(5L, CGDBHelper.ExecuteScalar(connectionString, "select count(*) from Item"));
        // Page size 2 and zero-based page 1 give rows 3 and 4; page 2 gives only row 5.
        Assert.Equal(new long[] { 3, 4 }, Ids(CGDBHelper.ExecuteDataTable(connectionString, "select * from Item order by ID", 2, 1)));
        Assert.Equal(new long[] { 5 }, Ids(CGDBHelper.ExecuteDataTable((IDbTransaction)null, "select * from Item order by ID", 2, 2)));
        // Both statements become tables of one DataSet: 5 items and 4 categories.
        DataSet both = CGDBHelper.ExecuteDataSet("select * from Item; select * from Category");
        Assert.Equal(new[] { 5, 4 }, both.Tables.Cast<DataTable>().Select(t => t.Rows.Count).ToArray());

        Assert.Null(CGDBHelper.FormatValue(DBNull.Value));
        // A quote is doubled for use in SQL text; DBNull becomes null.
        Assert.Equal("O''Brien", CGDBHelper.FormatValue("O'Brien"));
        Assert.Equal("2.5", CGDBHelper.FormatValue(2.5));
    }

    [Fact]
    public void TransactionsCommitAndRollBack()
    {
        IDbTransaction rolledBack = CGDBHelper.BeginTransaction();
        CGDBHelper.ExecuteNonQuery(rolledBack, "insert into Item (ID, Name) values (6, 'six')");
        // Inside the transaction, the inserted row 6 is visible.
        Assert.Equal(6L, CGDBHelper.ExecuteScalar(rolledBack, "select count(*) from Item"));
        Assert.Single(CGDBHelper.ExecuteDataTable(rolledBack, "select * from Item where ID = 6").Rows);
        // IDs 4, 5 and 6 are deleted, leaving 3 rows.
        Assert.Equal(3, items.DeleteWithCondition(rolledBack, "ID > 3"));
        Assert.Equal(3, items.GetCount(rolledBack));
        IDbConnection connection = rolledBack.Connection;
        // Rollback restores the 5 rows and closes the transaction's connection.
        CGDBHelper.RollbackTransaction(rolledBack);
        Assert.Equal(5, items.GetCount());
        Assert.Equal(ConnectionState.Closed, connection.State);

        IDbTransaction committed = CGDBHelper.BeginTransaction(connectionString);
        Assert.Equal(2, CGDBHelper.ExecuteDataSet(committed, "select * from Category where ParentID is null").Tables[0].Rows.Count);
        // Clear returns the number of deleted rows, all 5.
        Assert.Equal(5, items.Clear(committed));
        connection = committed.Connection;
        CGDBHelper.CommitTransaction(committed);
        Assert.Equal(0, items.GetCount());
        Assert.Equal(ConnectionState.Closed, connection.State);
    }

    [Fact]
    public void ConnectionStringsForServersAndFromSettings()
    {
        Assert.Equal("DATA SOURCE=srv; INITIAL CATALOG=db;Integrated Security=SSPI;Connect Timeout=60", CGDBHelper.GetConnectionString(true, "srv", "db", null, null));
        Assert.Equal("DATA SOURCE=srv;INITIAL CATALOG=db;user id=sa;password=pw;Connect Timeout=60", CGDBHelper.GetConnectionString(false, "srv", "db", "sa", "pw"));
        // A blank user id or an empty database name gives null instead of a string.
        Assert.Null(CGDBHelper.GetConnectionString(false, "srv", "db", " ", "pw"));
        Assert.Null(CGDBHelper.GetConnectionString(true, "srv", "", null, null));

        // A DbFilePath setting becomes a SQLite connection string; a ConnectionString setting is
        // used as given by both the helper and a default TableMaster.
        Assert.Equal("Data Source=/data/app.db;Version=3;", TestSupport.InDomain(new Dictionary<string, string> { { "DbFilePath", "/data/app.db" } },
            () => AppDomain.CurrentDomain.SetData("result", CGDBHelper.ConnectionString)));
        Assert.Equal("Data Source=x.db|Data Source=x.db", TestSupport.InDomain(new Dictionary<string, string> { { "ConnectionString", "Data Source=x.db" } },
            () => AppDomain.CurrentDomain.SetData("result", new TableMaster().ConnectionString + "|" + CGDBHelper.ConnectionString)));
    }

    [Fact]
    public void DataMasterOpensTheConfiguredPasswordProtectedDatabase()
    {
        string file = Path.Combine(directory, "secret.db");
        // The password setting is stored Base64-encoded; the master decodes it into the connection
        // string.
        var settings = new Dictionary<string, string> { { "databaseName", file }, { "databasePassword", CGBase64Encoder.Encode("s3cret") } };
        string secured = (string)TestSupport.InDomain(settings, () =>
        {
            var master = new TableMaster { TableName = "T" };
            CGDBHelper.ExecuteNonQuery(master.ConnectionString, "create table T (A text); insert into T values ('a')");
            AppDomain.CurrentDomain.SetData("result", master.ConnectionString);
        });
        Assert.Contains("Password=s3cret", secured);
        Assert.Equal(1, new TableMaster(secured) { TableName = "T" }.GetCount());
        // The same file opened without the password fails.
        Assert.Throws<SQLiteException>(() => new TableMaster("Data Source=" + file + ";Version=3;") { TableName = "T" }.GetCount());
    }

    [Fact]
    public void TableAndViewMastersReadCountFindAndDelete()
    {
        // Prices above 10 are rows 2, 3 and 5; descending by price gives 5, 3, 2, and page 0 of
        // size 2 keeps 5 and 3.
        Assert.Equal(new long[] { 5, 3 }, Ids(items.GetDataTable(null, "Price > 10", "Price desc", 2, 0)));
        Assert.Equal(new long[] { 3, 4 }, Ids(items.GetDataTable(2, 1)));
        DataSet set = items.GetDataSet("Active = 1", "ID desc");
        Assert.Equal("Item", set.DataSetName);
        Assert.Equal(new long[] { 5, 4, 1 }, Ids(set.Tables[0]));
        Assert.Equal(3, items.GetCount("Active = 1"));
        // The apostrophe in the value is escaped, so the match works.
        Assert.True(items.Exists("Name", "O'Brien book"));
        Assert.False(items.Exists("Name", "nobody"));
        Assert.Equal(new long[] { 1, 4, 5 }, Ids(new ViewMaster(connectionString) { ViewName = "ActiveItem" }.GetDataTable()));

        Assert.Equal(2, items.DeleteWithCondition("ID > 3"));
        Assert.Equal(3, items.Clear());
        // A TableMaster without a TableName refuses to clear.
        Assert.Throws<ArgumentException>(() => new TableMaster(connectionString).Clear());
        Assert.Throws<ArgumentException>(() => new TableMaster(connectionString).Clear(null));
    }

    [Fact]
    public void ConditionsSelectTheirRows()
    {
        // An empty condition adds nothing; only ID > 3 applies.
        Assert.Equal(new long[] { 4, 5 }, Selected(b => { b.Add(""); b.Add("ID > 3"); }));
        // Like matches substrings, so "pen" also selects pencil.
        Assert.Equal(new long[] { 1, 4 }, Selected(b => b.AddLikeCondition("Name", "pen")));
        // Only row 2 matches "o'b", so the quote is escaped and the match ignores case.
        Assert.Equal(new long[] { 2 }, Selected(b => { b.AddFieldCondition("Name", "o'b"); b.AddLikeCondition("Name", ""); }));
        // A null value adds no condition; otherwise Price = null would match no row.
        Assert.Equal(new long[] { 2 }, Selected(b => { b.AddEqualCondition("Amount", (int?)2); b.AddEqualCondition("Price", (int?)null); }));
        // Row 3's null Active counts as false.
        Assert.Equal(new long[] { 2, 3 }, Selected(b => b.AddEqualCondition("Active", (bool?)false)));
        Assert.Equal(new long[] { 2 }, Selected(b => b.AddEqualCondition("Name", "O'Brien book")));
        // Row 4, whose Amount is null, is not in the result.
        Assert.Equal(new long[] { 1, 3, 5 }, Selected(b => b.AddNotEqualCondition("Amount", (int?)2)));
        // Here the null Active of row 3 is included.
        Assert.Equal(new long[] { 2, 3 }, Selected(b => b.AddNotEqualCondition("Active", (bool?)true)));
        Assert.Equal(new long[] { 2, 3, 4, 5 }, Selected(b => b.AddNotEqualCondition("Name", "pen")));

        Assert.Equal(new long[] { 1, 3 }, Selected(b => b.AddInCondition("ID", new List<int> { 1, 3 })));
        Assert.Equal(new long[] { 1, 5 }, Selected(b => b.AddInCondition("ID", "1,5")));
        Assert.Equal(new long[] { 3, 5 }, Selected(b => b.AddInCondition("CategoryCode", new[] { "A", "B" })));
        Assert.Equal(new long[] { 2, 4, 5 }, Selected(b => b.AddNotInCondition("Name", new List<string> { "pen", "lamp" })));
        Assert.Equal(new long[] { 4, 5 }, Selected(b => b.AddNotInCondition("ID", new List<int> { 1, 2, 3 })));
        // Row 4, with a null CategoryCode, is left out as well as A and B.
        Assert.Equal(new long[] { 1, 2 }, Selected(b => b.AddNotInCondition("CategoryCode", "A,B")));

        // Both bounds are inclusive.
        Assert.Equal(new long[] { 2, 3 }, Selected(b => b.AddIntSpanCondition(2, 3, "Amount")));
        // No lower bound; row 4, whose Amount is null, is selected too.
        Assert.Equal(new long[] { 1, 4 }, Selected(b => b.AddIntSpanCondition(null, 1, "Amount")));
        Assert.Equal(new long[] { 1, 2 }, Selected(b => b.AddDecimalSpanCondition(1m, 12m, "Price")));
    }

    [Fact]
    public void TimeSpansEndAfterTheirLastUnit()
    {
        // The start stays exact, so row 1 at 08:00 is excluded. The end runs to the end of 12-13,
        // so 23:59:59 is in and 12-14 00:00 is out.
        Assert.Equal(new long[] { 2 }, Selected(b => b.AddTimeSpanCondition(new DateTime(2026, 12, 13, 10, 0, 0), new DateTime(2026, 12, 13, 1, 0, 0), "Created")));
        // The end runs through 23:59:58.999, so row 2 at 23:59:59 is excluded.
        Assert.Equal(new long[] { 1, 4 }, Selected(b => b.AddTimeSpanSecondCondition(null, new DateTime(2026, 12, 13, 23, 59, 58, 500), "Created")));
        // The start is cut to 08:00:00, which includes row 1. The end runs through 23:59:59, which
        // includes row 2.
        Assert.Equal(new long[] { 1, 2 }, Selected(b => b.AddTimeSpanMinuteCondition(new DateTime(2026, 12, 13, 8, 0, 30), new DateTime(2026, 12, 13, 23, 59, 10), "Created")));
        // Start 10:59 becomes 10:00, which includes pencil at 10:30. End 08:30 runs through
        // 08:59:59, which includes row 1 at 08:00.
        Assert.Equal(new long[] { 1, 4 }, Selected(b => b.AddTimeSpanHourCondition(new DateTime(2025, 12, 31, 10, 59, 0), new DateTime(2026, 12, 13, 8, 30, 0), "Created")));
        // Both dates snap to December 2026 even though the start is later than the end; row 5 in
        // January 2027 falls outside.
        Assert.Equal(new long[] { 1, 2, 3 }, Selected(b => b.AddTimeSpanMonthCondition(new DateTime(2026, 12, 20), new DateTime(2026, 12, 1), "Created")));
        Assert.Equal(new long[] { 1, 2, 3 }, Selected(b => b.AddTimeSpanYearCondition(new DateTime(2026, 1, 1), new DateTime(2026, 6, 15), "Created")));
    }

    [Fact]
    public void TreeConditionsTakeEveryDescendant()
    {
        // Code A takes A1 and A1a below it, so rows 5, 1 and 2 are selected.
        Assert.Equal(new long[] { 1, 2, 5 }, Selected(b => b.AddCodeTreeCondition("CategoryCode", "Category", "A")));
        Assert.Equal(new long[] { 1, 2 }, Selected(b => b.AddIDTreeCondition("CategoryID", "Category", (int?)2)));
        // The null in the list adds nothing, and row 4 with a null CategoryID is not selected.
        Assert.Equal(new long[] { 1, 2, 3 }, Selected(b => b.AddIDTreeCondition("CategoryID", "Category", new List<int?> { 2, null, 4 })));
        // A single null ID adds no condition, so every row is selected.
        Assert.Equal(new long[] { 1, 2, 3, 4, 5 }, Selected(b => b.AddIDTreeCondition("CategoryID", "Category", (int?)null)));
        // Category 4 has no children, so its list holds only itself; a null column compares as
        // '0'.
        Assert.Equal("ifnull(CategoryID,'0') in ('4')", new SQLiteConditionBuilder().GetIDTreeCondition("CategoryID", "Category", new List<int> { 4 }));
    }

    [Fact]
    public void SettingsAndBase64AsTheMastersReadThem()
    {
        Assert.Equal("42", CGConfigurationHelper.GetSetting("intValue", "x"));
        Assert.Equal("x", CGConfigurationHelper.GetSetting("absent", "x"));
        // A value that cannot be parsed gives the default.
        Assert.True(CGConfigurationHelper.GetBoolSetting("badBool", true));
        Assert.Equal(7, CGConfigurationHelper.GetIntSetting("badInt", 7));
        Assert.Equal("sa", new TableMaster().DatabasePassword);
        Assert.Equal("LanraDor", new TableMaster().DatabaseName);
        Assert.Equal("c2E=", CGBase64Encoder.Encode("sa"));
        // An empty string decodes to null.
        Assert.Null(CGBase64Encoder.Decode(""));
        Assert.Equal("sa", CGDBHelper.DecodeBase64("c2E="));
    }
}
