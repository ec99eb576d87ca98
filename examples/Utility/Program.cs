using System;
using System.Data;
using System.Drawing;
using System.IO;
using Ixleren.App.Utility;

// A few helpers of Ixleren.App.Utility on inputs made here.
class Program
{
    static void Main()
    {
        int pageSize = ConfigurationHelper.GetIntSetting("PageSize", 10);
        Console.WriteLine("PageSize from the config: " + pageSize);

        DataTable orders = new DataTable("Orders");
        orders.Columns.Add("Item", typeof(string));
        orders.Columns.Add("Amount", typeof(decimal));
        orders.Rows.Add("pen", 1.5m);
        orders.Rows.Add("book", 12m);
        orders.Rows.Add("lamp", 30.25m);
        Console.WriteLine("Second page:\n" + DataTableHelper.ToText(DataTableHelper.GetPagedTable(orders, 1, pageSize)));
        Console.WriteLine("Sum of Amount: " + DataTableHelper.SumDecimal(orders, "Amount"));

        foreach (var week in DateTimeHelper.GetWeekInfoList(new DateTime(2026, 12, 1), new DateTime(2026, 12, 31)))
        {
            Console.WriteLine("Week " + week.Index + ": " + week.StartDate.ToString("MM-dd") + " to " + week.EndDate.ToString("MM-dd"));
        }

        string secret = DESCryptoServiceHelper.Encrypt("密码 password");
        Console.WriteLine("DES: " + secret + " -> " + DESCryptoServiceHelper.Decrypt(secret));

        string picture = Path.Combine(Path.GetTempPath(), "utility-example.png");
        using (Bitmap bitmap = new Bitmap(300, 200))
        {
            Graphics.FromImage(bitmap).Clear(Color.SteelBlue);
            bitmap.Save(picture);
        }
        ImageHelper.ToSquare(picture, picture + ".square.png");
        ImageHelper.CutSquare(picture, picture + ".cut.png");
        foreach (string file in new[] { picture, picture + ".square.png", picture + ".cut.png" })
        {
            using (Image image = Image.FromFile(file))
            {
                Console.WriteLine(Path.GetFileName(file) + ": " + image.Width + "x" + image.Height);
            }
        }
    }
}
