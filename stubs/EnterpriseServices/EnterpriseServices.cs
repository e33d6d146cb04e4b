// Stand-in for Windows COM+: the parts of System.EnterpriseServices that XRegComPlus calls, for
// machines without COM+. RegistrationHelper registers an assembly's ServicedComponent classes in the
// COMAdmin stand-in's catalog. No type library is generated: tlb is left as given.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using COMAdmin;

namespace System.EnterpriseServices
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ApplicationNameAttribute : Attribute
    {
        private string value;

        public ApplicationNameAttribute(string val)
        {
            value = val;
        }

        public string Value
        {
            get { return value; }
        }
    }

    /// <summary>
    /// Here this is an empty plain class, unlike .NET, where ServicedComponent derives from
    /// ContextBoundObject and implements IDisposable.
    /// </summary>
    public class ServicedComponent
    {
    }

    public enum InstallationFlags
    {
        FindOrCreateTargetApplication = 4
    }

    public class RegistrationHelper
    {
        /// <summary>
        /// Installs one component for each public ServicedComponent class into the application
        /// named by the call, the assembly's ApplicationNameAttribute or its simple name; the name
        /// used is handed back. A CLSID that another application holds is refused.
        /// </summary>
        public void InstallAssembly(string assembly, ref string application, ref string tlb, InstallationFlags installFlags)
        {
            // Nothing is registered for COM interop here, unlike .NET's RegistrationHelper, which
            // registers the assembly and its type library before it configures COM+.
            Assembly asm = Load(assembly);
            application = ApplicationName(asm, application);
            ICatalogCollection apps = (ICatalogCollection)new COMAdminCatalog().GetCollection("Applications");
            apps.Populate();
            ICatalogObject app = FindApplication(apps, application);
            if (app == null && (installFlags & InstallationFlags.FindOrCreateTargetApplication) == 0)
            { throw new COMException("Application not found: " + application); }
            if (app == null)
            {
                app = (ICatalogObject)apps.Add();
                app.set_Value("Name", application);
                apps.SaveChanges();
            }
            Dictionary<string, string> classes = ServicedClasses(asm);
            for (int j = 0; j < apps.Count; j++)
            {
                ICatalogObject other = (ICatalogObject)apps.get_Item(j);
                if (other == app)
                { continue; }
                ICatalogCollection held = Components(apps, other);
                for (int i = 0; i < held.Count; i++)
                {
                    string clsid = (string)((ICatalogObject)held.get_Item(i)).get_Value("CLSID");
                    if (classes.ContainsKey(clsid))
                    { throw new COMException("Component " + clsid + " is already installed in application " + other.Name); }
                }
            }
            ICatalogCollection components = RemoveClasses(Components(apps, app), classes);
            foreach (KeyValuePair<string, string> c in classes)
            {
                ICatalogObject component = (ICatalogObject)components.Add();
                component.set_Value("CLSID", c.Key);
                component.set_Value("ProgID", c.Value);
                component.set_Value("DLL", assembly);
            }
            components.SaveChanges();
        }

        /// <summary>
        /// Removes the assembly's components from the application named as InstallAssembly names it.
        /// </summary>
        public void UninstallAssembly(string assembly, string application)
        {
            Assembly asm = Load(assembly);
            application = ApplicationName(asm, application);
            ICatalogCollection apps = (ICatalogCollection)new COMAdminCatalog().GetCollection("Applications");
            apps.Populate();
            ICatalogObject app = FindApplication(apps, application);
            if (app == null)
            { throw new COMException("Application not found: " + application); }
            RemoveClasses(Components(apps, app), ServicedClasses(asm)).SaveChanges();
        }

        private static Assembly Load(string assembly)
        {
            return Assembly.Load(File.ReadAllBytes(assembly));
        }

        private static string ApplicationName(Assembly asm, string application)
        {
            if (!string.IsNullOrEmpty(application))
            { return application; }
            object[] attributes = asm.GetCustomAttributes(typeof(ApplicationNameAttribute), false);
            return attributes.Length > 0 ? ((ApplicationNameAttribute)attributes[0]).Value : asm.GetName().Name;
        }

        private static ICatalogObject FindApplication(ICatalogCollection apps, string application)
        {
            for (int j = 0; j < apps.Count; j++)
            {
                ICatalogObject app = (ICatalogObject)apps.get_Item(j);
                if ((string)app.Name == application)
                { return app; }
            }
            return null;
        }

        private static ICatalogCollection Components(ICatalogCollection apps, ICatalogObject app)
        {
            ICatalogCollection components = (ICatalogCollection)apps.GetCollection("Components", app.get_Value("ID"));
            components.Populate();
            return components;
        }

        private static ICatalogCollection RemoveClasses(ICatalogCollection components, Dictionary<string, string> classes)
        {
            for (int i = components.Count - 1; i >= 0; i--)
            {
                if (classes.ContainsKey((string)((ICatalogObject)components.get_Item(i)).get_Value("CLSID")))
                { components.Remove(i); }
            }
            return components;
        }

        /// <summary>
        /// CLSID to ProgID of each public ServicedComponent class. The CLSID is the Guid attribute's,
        /// else one derived from the full name (Mono gives such classes an empty GUID).
        /// </summary>
        private static Dictionary<string, string> ServicedClasses(Assembly asm)
        {
            Dictionary<string, string> classes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Type t in asm.GetExportedTypes())
            {
                if (t.IsAbstract || !t.IsSubclassOf(typeof(ServicedComponent)))
                { continue; }
                object[] guids = t.GetCustomAttributes(typeof(GuidAttribute), false);
                Guid clsid = guids.Length > 0 ? new Guid(((GuidAttribute)guids[0]).Value)
                    : new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(t.FullName)));
                classes[clsid.ToString("B").ToUpper()] = t.FullName;
            }
            return classes;
        }
    }
}
