using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Ixleren.App.Utility;
using Microsoft.Win32;
using WebServer;
using Xunit;

/// <summary>
/// Ixleren.App.Utility, but for the WebForms and image helpers.
/// </summary>
public class UtilityTests
{
    readonly string directory = TestSupport.NewDirectory();

    [Fact]
    public void EncodersRoundTripAndAnswerNullOrEmpty()
    {
        Assert.Equal("5a+G56CBIHBhc3M=", Base64Encoder.Encode("密码 pass"));
        Assert.Equal("密码 pass", Base64Encoder.Decode("5a+G56CBIHBhc3M="));
        Assert.Null(Base64Encoder.Encode(""));
        Assert.Null(Base64Encoder.Decode(null));

        string cipher = DESCryptoServiceHelper.Encrypt("密码 pass");
        Assert.Matches("^([0-9A-F]{2})+$", cipher);
        Assert.Equal("密码 pass", DESCryptoServiceHelper.Decrypt(cipher));
        Assert.Null(DESCryptoServiceHelper.Encrypt(null));
        Assert.Equal("", DESCryptoServiceHelper.Decrypt(""));

        Assert.Equal("#FF0080", ColorHelper.ToHtmlColor(Color.FromArgb(10, 255, 0, 128)));
        Assert.Equal(Color.FromArgb(255, 0, 128).ToArgb(), ColorHelper.FromHtmlColor("#FF0080").ToArgb());
    }

    [Fact]
    public void ConfigurationGivesDefaultsForAbsentAndUnparsableValues()
    {
        Assert.Equal(42, ConfigurationHelper.GetIntSetting("intValue", 7));
        Assert.Equal(7, ConfigurationHelper.GetIntSetting("badInt", 7));
        Assert.Equal(7, ConfigurationHelper.GetIntSetting("absent", 7));
        Assert.True(ConfigurationHelper.GetBoolSetting("boolValue"));
        Assert.True(ConfigurationHelper.GetBoolSetting("badBool", true));
        Assert.Equal(1.5, ConfigurationHelper.GetDoubleSetting("doubleValue"));
        Assert.Equal("", ConfigurationHelper.GetSetting("emptyValue", "default"));
        Assert.Equal("default", ConfigurationHelper.GetSetting("absent", "default"));

        string file = Path.Combine(directory, "app.config");
        File.WriteAllText(file, "<configuration><appSettings><add key=\"count\" value=\"x\" /></appSettings></configuration>");
        var map = new ExeConfigurationFileMap { ExeConfigFilename = file };
        Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        Assert.Equal(3, ConfigurationHelper.GetIntSetting(config, "count", 3));
        ConfigurationHelper.SetSetting(config, "count", "5");
        ConfigurationHelper.SetSetting(config, "rate", "2.5");
        config.Save();

        config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        Assert.Equal(5, ConfigurationHelper.GetIntSetting(config, "count", 3));
        Assert.Equal(2.5m, ConfigurationHelper.GetDecimalSetting(config, "rate"));
        Assert.False(ConfigurationHelper.GetBoolSetting(config, "rate", false));
    }

    static DataTable Orders()
    {
        DataTable table = new DataTable("Orders");
        table.Columns.Add("Id", typeof(int));
        table.Columns.Add("Amount", typeof(decimal));
        for (int i = 1; i <= 5; i++)
        {
            table.Rows.Add(i, i == 3 ? (object)DBNull.Value : i * 1.5m);
        }
        return table;
    }

    [Fact]
    public void DataTableHelpersTurnTablesIntoTextListsSumsAndPages()
    {
        DataTable orders = Orders();
        Assert.Equal("Id,Amount\r\n1,1.5\r\n2,3.0".Replace("\r\n", Environment.NewLine), DataTableHelper.ToText(DataTableHelper.GetPagedTable(orders, 0, 2)));
        Assert.Equal("1,2,3,4,5", DataTableHelper.ToText(orders, "Id"));
        Assert.Null(DataTableHelper.ToText(orders, "Missing"));
        Assert.Equal(new List<decimal> { 1.5m, 3.0m, 6.0m, 7.5m }, DataTableHelper.ToList<decimal>(orders, "Amount"));
        Assert.Equal(new List<int> { 1, 2, 3, 4, 5 }, DataTableHelper.ToIntList(orders));
        Assert.Equal(18m, DataTableHelper.SumDecimal(orders, "Amount"));
        Assert.Equal(15, DataTableHelper.SumInt(orders, "Id"));
        Assert.Equal(0d, DataTableHelper.Sum(orders, "Missing"));

        Assert.Equal(new[] { 5 }, DataTableHelper.ToIntList(DataTableHelper.GetPagedTable(orders, 2, 2)).ToArray());
        Assert.Empty(DataTableHelper.GetPagedTable(orders, 3, 2).Rows);
        DataSet pages = DataTableHelper.ToDataSet(orders, 2);
        Assert.Equal(new[] { "Orders1", "Orders2", "Orders3" }, pages.Tables.Cast<DataTable>().Select(t => t.TableName).ToArray());
        Assert.Single(pages.Tables[2].Rows);

        DataTableHelper.SwapDataRow(orders, 0, 4);
        Assert.Equal("5,2,3,4,1", DataTableHelper.ToText(orders, "Id"));
        Assert.Equal(10, DataTableHelper.Merge(orders, Orders()).Rows.Count);
        Assert.Equal("数据表数量不足", Assert.Throws<Exception>(() => DataTableHelper.Merge(orders)).Message);
        DataTableHelper.RemoveColumns(orders, new List<string> { "Amount", "Other" });
        Assert.Equal(new[] { "Id" }, orders.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
    }

    [Fact]
    public void DateTimeBoundsWeeksAndWeekIndexes()
    {
        DateTime wednesday = new DateTime(2026, 12, 16, 15, 30, 0);
        Assert.Equal(new DateTime(2026, 12, 14), DateTimeHelper.GetFirstDayOfWeek(wednesday));
        Assert.Equal(new DateTime(2026, 12, 20), DateTimeHelper.GetLastDayOfWeek(wednesday));
        Assert.Equal(new DateTime(2026, 12, 14), DateTimeHelper.GetFirstDayOfWeek(new DateTime(2026, 12, 20)));
        Assert.Equal(new DateTime(2024, 2, 29), DateTimeHelper.GetLastDayOfMonth(new DateTime(2024, 2, 10)));
        Assert.Equal(new DateTime(2026, 12, 1), DateTimeHelper.GetFirstDayOfMonth(wednesday));
        Assert.Equal(new DateTime(2026, 1, 1), DateTimeHelper.GetFirstDayOfYear(wednesday));
        Assert.Equal(new DateTime(2026, 12, 31), DateTimeHelper.GetLastDayOfYear(2026));
        Assert.Equal("星期三", DateTimeHelper.GetWeekDayText(wednesday));
        Assert.Equal("日", DateTimeHelper.GetWeekDayShortText(new DateTime(2026, 12, 20)));
        Assert.Null(DateTimeHelper.StringToDateTime("not a date"));

        var weeks = DateTimeHelper.GetWeekInfoList(new DateTime(2026, 12, 1), new DateTime(2026, 12, 31));
        Assert.Equal(new[] { "0:1-6", "1:7-13", "2:14-20", "3:21-27", "4:28-31" },
            weeks.Select(w => w.Index + ":" + w.StartDate.Day + "-" + w.EndDate.Day).ToArray());

        // December 2026 starts on a Tuesday: its first Monday is the 7th.
        Assert.Equal(1, DateTimeHelper.GetWeekIndex(wednesday));
        Assert.Equal(2, DateTimeHelper.GetWeekIndex(wednesday, false));
        Assert.Equal("三", DateTimeHelper.GetWeekIndexName(wednesday, false));
        Assert.Equal("一", DateTimeHelper.GetWeekIndexName(new DateTime(2026, 12, 2), false));
        // Before the first Monday, the default counts the last week of November (Mondays 2 to 30).
        Assert.Equal("五", DateTimeHelper.GetWeekIndexName(new DateTime(2026, 12, 2)));
    }

    [Fact]
    public void DirectoriesAreCopiedDeletedAndCleared()
    {
        string source = Path.Combine(directory, "source"), target = Path.Combine(directory, "target");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        File.WriteAllText(Path.Combine(source, "a.txt"), "a");
        File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
        Directory.CreateDirectory(target);
        File.WriteAllText(Path.Combine(target, "old.txt"), "old");

        DirectoryHelper.Copy(source, target);
        Assert.True(File.Exists(Path.Combine(target, "old.txt")));
        Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
        File.SetAttributes(Path.Combine(target, "a.txt"), FileAttributes.ReadOnly);
        DirectoryHelper.Copy(source, target, true);
        Assert.False(File.Exists(Path.Combine(target, "old.txt")));
        Assert.Equal("a", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Throws<ArgumentException>(() => DirectoryHelper.Copy(Path.Combine(directory, "none"), target));

        DirectoryHelper.Clear(target);
        Assert.Empty(Directory.GetFileSystemEntries(target));
        DirectoryHelper.Delete(source);
        Assert.False(Directory.Exists(source));
    }

    [Fact]
    public void FileMd5AndInUseCheck()
    {
        string file = Path.Combine(directory, "abc.txt");
        File.WriteAllText(file, "abc");
        // Another reader holds the file open.
        using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", FileHelper.GetMD5HashFromFile(file));
        }
        Assert.False(FileHelper.IsOccupied(file));
        using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))
        {
            Assert.True(FileHelper.IsOccupied(file));
        }
        Assert.False(FileHelper.IsOccupied(Path.Combine(directory, "missing.txt")));
    }

    [Fact]
    public void ListsAreSlicedAndPaged()
    {
        Assert.Equal(new List<int> { 1, 2, 3 }, ListHelper<int>.GetIntList("1,2,3"));
        Assert.Throws<FormatException>(() => ListHelper<int>.GetIntList("1,,2"));
        var ten = Enumerable.Range(0, 10).ToList();
        Assert.Equal(new List<int> { 8, 9 }, ListHelper<int>.GetList(ten, 8, 5));
        Assert.Equal(new List<int> { 3, 4, 5, 6, 7, 8, 9 }, ListHelper<int>.GetList(ten, 3));
        Assert.Empty(ListHelper<int>.GetList(ten, 3, 0));
        Assert.Equal(new List<byte> { 2, 3 }, ListHelper<int>.GetList(new List<byte> { 1, 2, 3 }, 1));
        Assert.Equal(new List<float> { 1f }, ListHelper<int>.GetList(new List<float> { 1f, 2f }, 0, 1));
        var pages = ListHelper<int>.GetPagedList(Enumerable.Range(0, 250).ToList());
        Assert.Equal(new[] { 100, 100, 50 }, pages.Select(p => p.Count).ToArray());
        Assert.Equal(200, pages[2][0]);
    }

    [Fact]
    public void LoggerWritesItsDatedFileUnlessDisabled()
    {
        string message = "logged " + Guid.NewGuid();
        Logger.WriteLine(message);
        Logger.Write("tail");
        string file = "/tmp/proofs-tests/Log/log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
        Assert.Contains(message + Environment.NewLine + "tail", File.ReadAllText(file));

        string disabled = Path.Combine(directory, "off", "log.txt");
        TestSupport.InDomain(new Dictionary<string, string> { { "logEnabled", "false" }, { "logFilePath", disabled } }, () => Logger.WriteLine("not logged"));
        Assert.False(Directory.Exists(Path.GetDirectoryName(disabled)));
    }

    [Fact]
    public void KillProcessKillsOnlyYoungEnoughProcessesOfThatName()
    {
        string name = "pt" + Guid.NewGuid().ToString("N").Substring(0, 10);
        string program = Path.Combine(directory, name);
        File.Copy("/bin/sleep", program);
        Process.Start("chmod", "+x " + program).WaitForExit();
        using (Process child = Process.Start(program, "60"))
        {
            Thread.Sleep(2000);
            ProcessHelper.KillProcess(name, 1);
            Assert.False(child.WaitForExit(500));
            ProcessHelper.KillProcess(name);
            Assert.True(child.WaitForExit(5000));
        }
    }

    [Fact]
    public void RegistryValuesKeysAndAutoStart()
    {
        string key = @"Software\ProofsTests\" + Guid.NewGuid().ToString("N");
        RegistryHelper.WriteValue(key + @"\child", "name", "value");
        Assert.Equal("value", RegistryHelper.GetValue(key + @"\child", "name"));
        Assert.Null(RegistryHelper.GetValue(key + @"\child", "other"));
        Assert.Null(RegistryHelper.GetValue(key + @"\missing", "name"));
        Assert.False(RegistryHelper.ExistsValue(key + @"\missing", "name"));
        Assert.True(RegistryHelper.ExistsValue(key + @"\child", "name"));
        RegistryHelper.DeleteValue(key + @"\child", "name");
        RegistryHelper.DeleteValue(key + @"\child", "name");
        Assert.False(RegistryHelper.ExistsValue(key + @"\child", "name"));
        RegistryHelper.DeleteKey(key, "child");
        Assert.Null(Registry.CurrentUser.OpenSubKey(key + @"\child"));

        RegistryHelper.AddAutoStart("ProofsTests", "/usr/bin/true");
        Assert.Equal("/usr/bin/true", RegistryHelper.GetValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "ProofsTests"));
        RegistryHelper.DeleteAutoStart("ProofsTests");
        Assert.False(RegistryHelper.ExistsValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "ProofsTests"));
        Registry.CurrentUser.DeleteSubKeyTree(key);
    }

    [Fact]
    public void HttpHelperGetsPagesAndDownloadsIntoNewFoldersAndSslStreamReadWaitsForAllPieces()
    {
        var server = new ProductWebServer(38692, 1, directory, "token");
        server.Start();
        string pfx = Path.Combine(directory, "new", "folder", "server.pfx");
        try
        {
            Assert.Equal(server.CertPassword, HttpHelper.Get("http://127.0.0.1:38692/ssl/localhost/IIS.pfx_password"));
            HttpHelper.DownloadFile("http://127.0.0.1:38692/ssl/localhost/IIS.pfx", pfx);
            Assert.Throws<WebException>(() => HttpHelper.Get("http://127.0.0.1:38692/missing"));
        }
        finally
        {
            server.Stop();
        }

        var certificate = new X509Certificate2(pfx, server.CertPassword);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var serverSide = new Thread(() =>
        {
            using (var ssl = new SslStream(listener.AcceptTcpClient().GetStream()))
            {
                ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                foreach (string piece in new[] { "pie", "ces" })
                {
                    ssl.Write(Encoding.ASCII.GetBytes(piece));
                    ssl.Flush();
                    Thread.Sleep(300);
                }
            }
        });
        serverSide.Start();
        using (var client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
        using (var ssl = new SslStream(client.GetStream(), false, (sender, cert, chain, errors) => true))
        {
            ssl.AuthenticateAsClient("localhost", null, SslProtocols.Tls12, false);
            byte[] buffer = new byte[10];
            Assert.Equal(5, SslStreamHelper.Read(ssl, buffer, 0, 5));
            Assert.Equal(1, SslStreamHelper.Read(ssl, buffer, 5, 5));
            Assert.Equal("pieces", Encoding.ASCII.GetString(buffer, 0, 6));
        }
        serverSide.Join();
        listener.Stop();
    }

    public class Source
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public long Size { get; set; }
    }

    public class Target
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public int Size { get; set; }
    }

    [Fact]
    public void TypeHelperCreatesGetsCopiesAndConverts()
    {
        Assert.IsType<StringBuilder>(TypeHelper.CreateObject("System.Text.StringBuilder, mscorlib"));
        Assert.Same(Encoding.UTF8, TypeHelper.CreateObject("mscorlib", "System.Text.Encoding", "UTF8"));
        Assert.Null(TypeHelper.CreateObject("", "System.Text.StringBuilder"));
        Assert.Equal(typeof(DataTable), TypeHelper.GetType("System.Data.DataTable"));
        Assert.Equal("Ixleren.App.Utility", TypeHelper.GetAssemblyName("Ixleren.App.Utility.TypeHelper"));

        var copy = (Target)TypeHelper.CopyObject(typeof(Source), typeof(Target), new Source { Name = "n", Count = 3, Size = 9 });
        Assert.Equal("n", copy.Name);
        Assert.Equal(3, copy.Count);
        Assert.Equal(0, copy.Size);
        Assert.Equal(42, TypeHelper.Convert(typeof(int), "42"));
        Assert.Equal(new DateTime(2026, 12, 13), TypeHelper.Convert(typeof(DateTime), "2026-12-13"));
    }

    [Fact]
    public void ParameterizedEventHandlerHandsItsParameterOn()
    {
        object received = null;
        ParameterizedEventHandler handler = (sender, e) => received = e.Parameter;
        handler(this, new ParameterizedEventArgs(12));
        Assert.Equal(12, received);
    }
}
