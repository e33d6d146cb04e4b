using System;
using System.EnterpriseServices;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using RegComPlus;
using Xunit;

// The test assembly is also the ServicedComponent that the install jobs install.
[assembly: ApplicationName("XRegComPlusTest")]
// The jobs share static state: the log, the exit code, the catalog setting and the registry.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XRegComPlus.Tests
{
    public class TestComponent : ServicedComponent
    {
    }

    /// <summary>
    /// Gives each test its own stand-in catalog and a copy of the component in a lower-case temporary
    /// folder (processCommandLine lowercases /assembly: and /logfilepath:), and resets what the jobs leave.
    /// </summary>
    public abstract class JobTest : IDisposable
    {
        protected const string AppName = "XRegComPlusTest";
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "xrcp" + Guid.NewGuid().ToString("N"));
        protected readonly string Catalog;
        protected readonly string Component;

        protected JobTest()
        {
            Directory.CreateDirectory(Dir);
            Catalog = Path.Combine(Dir, "catalog.xml");
            Component = Path.Combine(Dir, "component.dll");
            File.Copy(typeof(TestComponent).Assembly.Location, Component);
            Environment.SetEnvironmentVariable("COMADMIN_CATALOG", Catalog);
            Environment.ExitCode = 0;
        }

        public void Dispose()
        {
            XIN.Log.CloseStream();
            XIN.Log.LogEnabled = false;
            XIN.Log.LogTextBox = null;
            Environment.ExitCode = 0;
            Environment.SetEnvironmentVariable("COMADMIN_CATALOG", null);
            Directory.Delete(Dir, true);
            RegistryKey obrefen = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrefen");
            if (obrefen != null && obrefen.SubKeyCount == 0 && obrefen.ValueCount == 0)
            {
                Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Obrefen");
            }
        }

        protected static int Run(params string[] args)
        {
            Form1.processCommandLine(args);
            return Environment.ExitCode;
        }

        protected XElement App(string name)
        {
            return File.Exists(Catalog) ? XDocument.Load(Catalog).Root.Elements("Application").SingleOrDefault(a => (string)a.Attribute("Name") == name) : null;
        }

        protected string[] ProgIDs(string name)
        {
            return App(name).Elements("Component").Select(c => (string)c.Attribute("ProgID")).ToArray();
        }
    }
}
