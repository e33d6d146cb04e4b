/*
 * Runs the program's jobs end to end against the file-backed COM+ catalog. Each test either passes
 * switches through Run or calls Form1 or RegComPlusLib directly, then reads the catalog file to
 * see which applications and components remain. Together the tests cover registering and
 * unregistering assemblies and legacy DLLs, reporting the service name, setting and checking an
 * application identity, and the one-argument start from parameters stored in the registry. They
 * also cover logging and exit codes on failure, and the refusal to delete an application that is
 * not deleteable.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Obrefen.CWW.CWWLib;
using RegComPlus;
using Xunit;

namespace XRegComPlus.Tests
{
    public class ComPlusJobsTests : JobTest
    {
        [Fact]
        public void RegisterInstallsTheAssemblyIntoItsApplication()
        {
            // Exit code 0 means the job succeeded; the ProgIDs are then read back from the
            // catalog, where each one is a class's full name.
            Assert.Equal(0, Run("/register", "/assembly:" + Component, "/throwexception"));
            Assert.Equal(new[] { typeof(TestComponent).FullName }, ProgIDs(AppName));
        }

        [Fact]
        public void UnregisterRemovesTheAssemblysComponents()
        {
            Run("/register", "/assembly:" + Component, "/throwexception");
            Assert.Equal(0, Run("/unregister", "/assembly:" + Component, "/throwexception"));
            Assert.Empty(ProgIDs(AppName));
        }

        [Fact]
        public void RetainLeavesNeitherTheComponentNorThePlaceholder()
        {
            // Installing with -i and then running -retain must remove the application and also
            // leave no component in ObrefenClearingCom.
            Form1.processComponent(Component, "-i");
            Form1.processComponent(Component, "-retain");
            Assert.Null(App(AppName));
            Assert.Empty(ProgIDs("ObrefenClearingCom"));
        }

        [Fact]
        public void LegacyRegisterInstallsTheDllIntoTheNamedApplication()
        {
            string legacy = Path.Combine(Dir, "legacy.dll");
            File.WriteAllText(legacy, "not an assembly");
            // The catalog is written first because a legacy DLL installs only into an application
            // that already exists; the DLL's file name becomes its ProgID.
            File.WriteAllText(Catalog, "<Catalog><Application ID='{0D1C6F38-2B7E-4E59-8F7A-5C3B9E21D4A6}' Name='Legacy' /></Catalog>");
            Assert.Equal(0, Run("/register", "/legacy", "/assembly:" + legacy, "/applicationname:Legacy", "/throwexception"));
            Assert.Equal(new[] { "legacy.dll" }, ProgIDs("Legacy"));
        }

        [Fact]
        public void UnInstallLegacyDllRemovesOnlyThatDllFromTheApplication()
        {
            string legacy = Path.Combine(Dir, "legacy.dll"), other = Path.Combine(Dir, "other.dll");
            File.WriteAllText(legacy, "not an assembly");
            File.WriteAllText(other, "not an assembly");
            File.WriteAllText(Catalog, "<Catalog><Application ID='{0D1C6F38-2B7E-4E59-8F7A-5C3B9E21D4A6}' Name='Legacy' /></Catalog>");
            Run("/register", "/legacy", "/assembly:" + legacy, "/applicationname:Legacy", "/throwexception");
            Run("/register", "/legacy", "/assembly:" + other, "/applicationname:Legacy", "/throwexception");
            // The DLL name is given as "Legacy.DLL", so the match must ignore case; only
            // legacy.dll is removed and other.dll stays.
            new RegComPlusLib().UnInstallLegacyDLL("Legacy", "Legacy.DLL");
            Assert.Equal(new[] { "other.dll" }, ProgIDs("Legacy"));
        }

        [Fact]
        public void LegacyRegisterWithoutApplicationNameDoesNothingAndSucceeds()
        {
            // Without /applicationname, a legacy register returns 0 and never creates the catalog
            // file.
            Assert.Equal(0, Run("/register", "/legacy", "/assembly:" + Component, "/throwexception"));
            Assert.False(File.Exists(Catalog));
        }

        [Fact]
        public void GetServiceNameWritesTheApplicationNameToTheRegistry()
        {
            Run("/getservicename", "/assembly:" + Component, "/retparmid:appname", @"/retparlocation:SOFTWARE\Obrefen\XRCPTest");
            // The value is read back under a lower-case path, so the test expects the registry
            // lookup to ignore case.
            Assert.Equal(AppName, Support.ProcessParams.ReadParamString(@"software\obrefen\xrcptest", "appname"));
        }

        [Fact]
        public void GetServiceNameFallsBackToTheFileName()
        {
            string legacy = Path.Combine(Dir, "Legacy.dll");
            File.WriteAllText(legacy, "not an assembly");
            Assert.Equal("Legacy", new RegComPlusLib().GetServiceName(legacy));
        }

        [Fact]
        public void IdentitySetsTheApplicationsRunAsAccount()
        {
            Run("/register", "/assembly:" + Component, "/throwexception");
            // /encpassword takes Crypt2 output, and root passes the catalog's account check.
            Assert.Equal(0, Run("/identity:root", "/encpassword:" + Crypt2.encryptString("secret"), "/applicationname:" + AppName, "/throwexception"));
            Assert.Equal("root", (string)App(AppName).Attribute("Identity"));
        }

        [Fact]
        public void IdentitySwitchesTakeTheLaterPasswordAndRefuseUnknownAccounts()
        {
            Run("/register", "/assembly:" + Component, "/throwexception");
            // When both password switches are given, the later one wins: here /encpassword:secret
            // comes last and is not Crypt2 output, so the run exits 1 and the identity stays
            // Interactive User.
            Assert.Equal(1, Run("/identity:root", "/password:secret", "/encpassword:secret", "/applicationname:" + AppName, "/throwexception"));
            Assert.Equal("Interactive User", (string)App(AppName).Attribute("Identity"));
            string log = Path.Combine(Dir, "identity.log");
            Assert.Equal(0, Run("/identity:root", "/encpassword:secret", "/password:secret", "/applicationname:" + AppName, "/logfilepath:" + log, "/throwexception"));
            // The log must not contain the plain password.
            Assert.DoesNotContain("secret", File.ReadAllText(log));
            // An unknown account after a DOMAIN\ prefix fails, and so does an empty password; the
            // identity set earlier stays root.
            Assert.Equal(1, Run(@"/identity:DOMAIN\nosuchaccount", "/password:secret", "/applicationname:" + AppName, "/throwexception"));
            Assert.Equal(1, Run("/identity:nobody", "/password:", "/applicationname:" + AppName, "/throwexception"));
            Assert.Equal("root", (string)App(AppName).Attribute("Identity"));
        }

        [Fact]
        public void UnregisterByApplicationNameDeletesTheApplication()
        {
            Run("/register", "/assembly:" + Component, "/throwexception");
            Assert.Equal(0, Run("/unregister", "/applicationname:" + AppName, "/throwexception"));
            Assert.Null(App(AppName));
        }

        [Fact]
        public void OneArgumentStartTestsTheStoredIdentity()
        {
            // Exit code 3 comes back for an unknown account and for a password that is not Crypt2
            // output. Afterwards the XRegComplus key must be gone, and a start with nothing stored
            // exits 1.
            Assert.Equal(0, RunStored("root", Crypt2.encryptString("secret")));
            Assert.Equal(3, RunStored("nosuchaccount", Crypt2.encryptString("secret")));
            Assert.Equal(3, RunStored("root", "secret"));
            Assert.Null(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrefen\XRegComplus"));
            Assert.Equal(1, StartWithOneArgument());
        }

        private int RunStored(string user, string password)
        {
            StringWriter xml = new StringWriter();
            RegParams stored = new RegParams { LogFileLocation = Path.Combine(Dir, "regparams.log"), UserName = user, Password = password };
            stored.CommandType = XRegComPlusExtension.CommandTypeEnum.TestIdentity;
            new XmlSerializer(typeof(RegParams)).Serialize(xml, stored);
            Support.ProcessParams.WriteParam(@"SOFTWARE\Obrefen\XRegComplus", "RegParams", xml.ToString());
            return StartWithOneArgument();
        }

        private static int StartWithOneArgument()
        {
            // ExitCode is preset to 99, so a Main that never sets it shows up as a wrong value
            // rather than a leftover 0.
            Environment.ExitCode = 99;
            // Main is not public, so it is reached by reflection and given the single argument
            // "run".
            typeof(Form1).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "run" } });
            return Environment.ExitCode;
        }

        [Theory]
        [InlineData("/register")]
        [InlineData("/unregister")]
        public void ComInteropFailsIntoTheLogWithExitCodeOne(string action)
        {
            string log = Path.Combine(Dir, "interop.log");
            // Both actions must exit 1 here, and the error must reach the log file as an ERROR:
            // line from RegisterComInterop.
            Assert.Equal(1, Run(action, "/cominteroponly", "/assembly:" + Component, "/logfilepath:" + log, "/throwexception"));
            Assert.Contains(File.ReadAllLines(log), l => l.Contains("ERROR: RegisterComInterop(exception)"));
        }

        [Fact]
        public void UndeletableApplicationRefusesRemoval()
        {
            Run("/register", "/assembly:" + Component, "/throwexception");
            RegComPlusLib rc = new RegComPlusLib();
            rc.SetApplicationDeletable(AppName, false);
            // With Deleteable false, the catalog's SaveChanges throws and the application stays;
            // once the flag is set back, the same call deletes it.
            Assert.Throws<COMException>(() => rc.RemoveAllComponents(AppName));
            Assert.NotNull(App(AppName));
            rc.SetApplicationDeletable(AppName, true);
            rc.RemoveAllComponents(AppName);
            Assert.Null(App(AppName));
        }

        [Fact]
        public void FailureIsLoggedAndExitsOneOnlyWithThrowException()
        {
            string log = Path.Combine(Dir, "run.log");
            string missing = Path.Combine(Dir, "missing.dll");
            // Without /throwexception a missing assembly still exits 0. Both runs append the same
            // error to one file, whose first line must be a single space.
            Assert.Equal(0, Run("/register", "/assembly:" + missing, "/logfilepath:" + log));
            Assert.Equal(1, Run("/register", "/assembly:" + missing, "/logfilepath:" + log, "/throwexception"));
            string[] lines = File.ReadAllLines(log);
            Assert.Equal(" ", lines[0]);
            Assert.Equal(2, lines.Count(l => l.EndsWith("ERROR: processCommandLine[exception]:File Does Not Exist:" + missing)));
        }

        [Fact]
        public void InstallApplicationButtonEndsInTheCatalogsError()
        {
            using (Form1 form = new Form1())
            {
                MethodInfo click = typeof(Form1).GetMethod("button1_Click_1", BindingFlags.NonPublic | BindingFlags.Instance);
                // Reflection wraps the exception the handler throws, so the catalog's COMException
                // is the inner one; the catalog file is never created.
                TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => click.Invoke(form, new object[] { null, EventArgs.Empty }));
                Assert.IsType<COMException>(e.InnerException);
            }
            Assert.False(File.Exists(Catalog));
        }
    }
}
