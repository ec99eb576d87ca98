using System;
using System.Data;
using System.IO;
using Ixleren.CG.Data;

// A TableMaster over a SQLite file made here: rows read with a condition, ordered and paged,
// counted, and a tree condition over a category tree (the builder compares the category as text).
class Program
{
    static void Main()
    {
        string file = Path.Combine(Path.GetTempPath(), "data-example.db");
        File.Delete(file);
        CGDBHelper.ConnectionString = "Data Source=" + file + ";Version=3;";
        CGDBHelper.ExecuteNonQuery(
            "create table Category (ID integer primary key, ParentID integer, Name text);" +
            "insert into Category values (1, null, 'Books'), (2, 1, 'Novels'), (3, 2, 'Crime'), (4, null, 'Tools');" +
            "create table Product (ID integer primary key, Name text, Price numeric, CategoryID text);" +
            "insert into Product values (1, 'Atlas', 30, 1), (2, 'Mystery', 12.5, 3), (3, 'Saga', 18, 2), (4, 'Hammer', 25, 4), (5, 'Poems', 9, 2);");

        TableMaster products = new TableMaster(CGDBHelper.ConnectionString) { TableName = "Product" };
        SQLiteConditionBuilder condition = new SQLiteConditionBuilder();
        condition.AddDecimalSpanCondition(10m, null, "Price");
        Console.WriteLine("Where " + condition);
        Console.WriteLine("Count: " + products.GetCount(condition.ToString()));
        Print("Page 0 of 2, by price", products.GetDataTable(null, condition.ToString(), "Price", 2, 0));

        SQLiteConditionBuilder books = new SQLiteConditionBuilder();
        books.AddIDTreeCondition("CategoryID", "Category", 1);
        Console.WriteLine("Where " + books);
        Print("Books and all below", products.GetDataTable(books.ToString(), "ID"));
    }

    static void Print(string title, DataTable table)
    {
        Console.WriteLine(title + ":");
        foreach (DataRow row in table.Rows)
        {
            Console.WriteLine("  " + row["ID"] + " " + row["Name"] + " " + row["Price"]);
        }
    }
}
