using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

// The parts keep singletons and read one configuration, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSupport
{
    public static string NewDirectory()
    {
        string directory = Path.Combine(Path.GetTempPath(), "proofs-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        return directory;
    }

    /// <summary>
    /// Runs action in an application domain whose appSettings are the given ones, and returns
    /// what it left with AppDomain.CurrentDomain.SetData("result", ...).
    /// </summary>
    public static object InDomain(Dictionary<string, string> settings, CrossAppDomainDelegate action)
    {
        string config = Path.Combine(NewDirectory(), "domain.config");
        new XElement("configuration", new XElement("appSettings",
            settings.Select(s => new XElement("add", new XAttribute("key", s.Key), new XAttribute("value", s.Value))))).Save(config);
        AppDomain domain = AppDomain.CreateDomain("settings", null,
            new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
        try
        {
            domain.SetData("action", action);
            domain.DoCallBack(RunAction);
            string error = (string)domain.GetData("error");
            if (error != null)
            {
                throw new Exception(error);
            }
            return domain.GetData("result");
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    /// <summary>
    /// Runs the action handed to this domain and keeps what it throws as text, since assertion
    /// failures do not cross domains.
    /// </summary>
    static void RunAction()
    {
        try
        {
            ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("action"))();
        }
        catch (Exception e)
        {
            AppDomain.CurrentDomain.SetData("error", e.ToString());
        }
    }
}
