// Stand-in for Windows COM+: the Component Services catalog behind the COMAdmin interop, for
// machines without COM+. Only the members XRegComPlus calls. The catalog is one XML file: the path
// in the environment variable COMADMIN_CATALOG, else COMAdmin.xml under CommonApplicationData.
// <Catalog><Application ID Name Identity Deleteable><Component CLSID ProgID DLL/></Application></Catalog>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace COMAdmin
{
    public interface ICOMAdminCatalog
    {
        object GetCollection(string bstrCollName);
        void InstallComponent(string bstrApplIdOrName, string bstrDLL, string bstrTLB, string bstrPSDLL);
    }

    public interface ICatalogCollection
    {
        void Populate();
        int Count { get; }
        object get_Item(int lIndex);
        object GetCollection(string bstrCollName, object varObjectKey);
        void Remove(int lIndex);
        int SaveChanges();
        object Add();
    }

    public interface ICatalogObject
    {
        object Name { get; }
        object get_Value(string bstrPropName);
        void set_Value(string bstrPropName, object val);
    }

    public class COMAdminCatalogClass : ICOMAdminCatalog
    {
        public object GetCollection(string bstrCollName)
        {
            // Only the Applications collection exists here and any other name throws, whereas the
            // COM+ catalog also serves other top-level collections such as ComputerList.
            if (bstrCollName != "Applications")
            { throw Catalog.Error("Unknown collection: " + bstrCollName); }
            return new CatalogCollection(null);
        }

        /// <summary>
        /// Installs a legacy DLL as one component: ProgID its file name, a new CLSID.
        /// </summary>
        public void InstallComponent(string bstrApplIdOrName, string bstrDLL, string bstrTLB, string bstrPSDLL)
        {
            XDocument doc = Catalog.Load();
            XElement app = doc.Root.Elements("Application").FirstOrDefault(a => string.Equals((string)a.Attribute("ID"), bstrApplIdOrName, StringComparison.OrdinalIgnoreCase) || (string)a.Attribute("Name") == bstrApplIdOrName);
            if (app == null)
            { throw Catalog.Error("Application not found: " + bstrApplIdOrName); }
            if (!File.Exists(bstrDLL))
            { throw Catalog.FileError(bstrDLL); }
            // The stub makes one component per DLL, with the file name as its ProgID and a fresh
            // CLSID, and only checks that the file exists; COM+ instead registers each class the
            // DLL declares under that class's own CLSID and ProgID.
            app.Add(new XElement("Component", new XAttribute("CLSID", Catalog.NewID()), new XAttribute("ProgID", Path.GetFileName(bstrDLL)), new XAttribute("DLL", bstrDLL)));
            Catalog.Save(doc);
        }

        /// <summary>
        /// Adds the one application that bstrApplFile holds in the catalog's own XML form. A user ID
        /// sets its identity, checked as SaveChanges checks it; the other arguments are not used.
        /// </summary>
        public void InstallApplication(string bstrApplFile, string bstrDestinationDirectory, int lOptions, string bstrUserId, string bstrPassword, string bstrRSN)
        {
            if (!File.Exists(bstrApplFile))
            { throw Catalog.FileError(bstrApplFile); }
            // The file is read as an Application element in this catalog's own XML, whereas COM+
            // imports an application exported as an .MSI package.
            CatalogObject app = new CatalogObject(XElement.Load(bstrApplFile), "Name");
            if (app.Element.Name != "Application")
            { throw Catalog.Error("Not an application file: " + bstrApplFile); }
            XDocument doc = Catalog.Load();
            string id = (string)app.get_Value("ID");
            if (id == null || Catalog.Find(doc.Root, "Application", "ID", id) != null)
            { app.set_Value("ID", Catalog.NewID()); }
            Catalog.SetDefaults(app.Element);
            if (!string.IsNullOrEmpty(bstrUserId))
            {
                app.set_Value("Identity", bstrUserId);
                app.set_Value("Password", bstrPassword);
                app.CheckIdentity();
            }
            doc.Root.Add(app.Element);
            Catalog.Save(doc);
        }
    }

    public class COMAdminCatalog : COMAdminCatalogClass
    {
    }

    internal class CatalogCollection : ICatalogCollection
    {
        // null for the Applications collection, else the ID of the application whose Components these are
        private string applicationID;
        private List<CatalogObject> items = new List<CatalogObject>();
        private List<string> removed = new List<string>();

        internal CatalogCollection(string pvApplicationID)
        {
            applicationID = pvApplicationID;
        }

        private string ElementName { get { return applicationID == null ? "Application" : "Component"; } }
        private string Key { get { return applicationID == null ? "ID" : "CLSID"; } }
        private string NameProperty { get { return applicationID == null ? "Name" : "ProgID"; } }

        private XElement Parent(XDocument doc)
        {
            if (applicationID == null)
            { return doc.Root; }
            XElement app = Catalog.Find(doc.Root, "Application", "ID", applicationID);
            if (app == null)
            { throw Catalog.Error("Application not found: " + applicationID); }
            return app;
        }

        public void Populate()
        {
            items = Parent(Catalog.Load()).Elements(ElementName)
                .Select(e => new CatalogObject(new XElement(e.Name, e.Attributes()), NameProperty)).ToList();
            removed.Clear();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public object get_Item(int lIndex)
        {
            return items[lIndex];
        }

        public object GetCollection(string bstrCollName, object varObjectKey)
        {
            if (applicationID != null || bstrCollName != "Components")
            { throw Catalog.Error("Unknown collection: " + bstrCollName); }
            return new CatalogCollection(Convert.ToString(varObjectKey));
        }

        public void Remove(int lIndex)
        {
            string key = (string)items[lIndex].get_Value(Key);
            if (key != null)
            { removed.Add(key); }
            items.RemoveAt(lIndex);
        }

        public object Add()
        {
            CatalogObject item = new CatalogObject(new XElement(ElementName, new XAttribute(Key, Catalog.NewID())), NameProperty);
            if (applicationID == null)
            { Catalog.SetDefaults(item.Element); }
            item.Changed = true;
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Writes the removals and the changed or added objects to the file, all or nothing.
        /// </summary>
        public int SaveChanges()
        {
            XDocument doc = Catalog.Load();
            XElement parent = Parent(doc);
            int changes = 0;
            foreach (string key in removed)
            {
                XElement e = Catalog.Find(parent, ElementName, Key, key);
                if (e == null)
                { continue; }
                if (applicationID == null && !Catalog.IsTrue(e, "Deleteable"))
                { throw Catalog.Error("The application is not deleteable: " + (string)e.Attribute("Name")); }
                e.Remove();
                changes++;
            }
            foreach (CatalogObject item in items.Where(i => i.Changed))
            {
                item.CheckIdentity();
                string key = (string)item.get_Value(Key);
                XElement e = Catalog.Find(parent, ElementName, Key, key);
                if (e == null)
                { parent.Add(new XElement(ElementName, item.Element.Attributes())); }
                else
                { e.ReplaceAttributes(item.Element.Attributes()); }
                changes++;
            }
            Catalog.Save(doc);
            removed.Clear();
            foreach (CatalogObject item in items)
            { item.Changed = false; }
            return changes;
        }
    }

    internal class CatalogObject : ICatalogObject
    {
        internal XElement Element;
        internal bool Changed;
        private string nameProperty;
        private bool identityChanged;
        // write-only: checked when saved, never written to the file
        private string password;

        internal CatalogObject(XElement pvElement, string pvNameProperty)
        {
            Element = pvElement;
            nameProperty = pvNameProperty;
        }

        public object Name
        {
            get { return get_Value(nameProperty); }
        }

        /// <summary>
        /// Every property comes back as a string or null, whereas COM+ returns typed values, such
        /// as a Boolean for Deleteable.
        /// </summary>
        public object get_Value(string bstrPropName)
        {
            return (string)Element.Attribute(bstrPropName);
        }

        public void set_Value(string bstrPropName, object val)
        {
            Changed = true;
            if (bstrPropName == "Identity" || bstrPropName == "Password")
            { identityChanged = true; }
            if (bstrPropName == "Password")
            { password = Convert.ToString(val); }
            else
            { Element.SetAttributeValue(bstrPropName, Convert.ToString(val)); }
        }

        /// <summary>
        /// A changed identity other than the interactive user must name a local account (after
        /// any DOMAIN\ prefix) and come with a password.
        /// </summary>
        internal void CheckIdentity()
        {
            string identity = (string)Element.Attribute("Identity");
            if (!identityChanged || identity == null || identity == Catalog.InteractiveUser)
            { return; }
            string account = identity.Substring(identity.LastIndexOf('\\') + 1);
            // Accounts are looked up in /etc/passwd, whereas COM+ checks the identity against
            // Windows accounts.
            if (!File.ReadAllLines("/etc/passwd").Any(l => l.Split(':')[0].Equals(account, StringComparison.OrdinalIgnoreCase)))
            { throw Catalog.Error("The identity is not an account of this machine: " + identity); }
            if (string.IsNullOrEmpty(password))
            { throw Catalog.Error("No password given for the identity: " + identity); }
        }
    }

    internal static class Catalog
    {
        internal const string InteractiveUser = "Interactive User";

        internal static string Path()
        {
            string path = Environment.GetEnvironmentVariable("COMADMIN_CATALOG");
            if (string.IsNullOrEmpty(path))
            { path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "COMAdmin.xml"); }
            return path;
        }

        internal static XDocument Load()
        {
            return File.Exists(Path()) ? XDocument.Load(Path()) : new XDocument(new XElement("Catalog"));
        }

        internal static void Save(XDocument doc)
        {
            doc.Save(Path());
        }

        internal static void SetDefaults(XElement app)
        {
            if (app.Attribute("Identity") == null)
            { app.SetAttributeValue("Identity", InteractiveUser); }
            if (app.Attribute("Deleteable") == null)
            { app.SetAttributeValue("Deleteable", "True"); }
        }

        internal static bool IsTrue(XElement e, string attribute)
        {
            string value = (string)e.Attribute(attribute);
            return value == null || bool.Parse(value);
        }

        internal static string NewID()
        {
            return Guid.NewGuid().ToString("B").ToUpper();
        }

        /// <summary>
        /// The first elementName child of parent whose keyAttribute equals key, ignoring case as
        /// GUIDs are compared.
        /// </summary>
        internal static XElement Find(XElement parent, string elementName, string keyAttribute, string key)
        {
            return parent.Elements(elementName).FirstOrDefault(e => key != null && key.Equals((string)e.Attribute(keyAttribute), StringComparison.OrdinalIgnoreCase));
        }

        internal static COMException Error(string message)
        {
            return new COMException(message, unchecked((int)0x80110401));
        }

        internal static COMException FileError(string file)
        {
            return new COMException("File not found: " + file, unchecked((int)0x80070002));
        }
    }
}
