using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using Xunit;

// The parts keep singletons and read one configuration, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSupport
{
    /// <summary>
    /// Sets (or, with null, removes) a setting of the running configuration in memory; Mono's
    /// RefreshSection does not reload a saved file.
    /// </summary>
    public static void SetAppSetting(string key, string value)
    {
        NameValueCollection settings = ConfigurationManager.AppSettings;
        typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false, null);
        if (value == null)
        {
            settings.Remove(key);
        }
        else
        {
            settings.Set(key, value);
        }
    }

    public static string NewDirectory()
    {
        string directory = Path.Combine(Path.GetTempPath(), "proofs-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        return directory;
    }
}
