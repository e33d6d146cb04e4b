/*
 * Wraps the Windows type-library API and the COM+ admin catalog to register .NET assemblies for
 * COM interop, install and remove them as COM+ applications, and manage the applications'
 * components and identity. Registration runs the assembly through RegistrationServices, exports a
 * .tlb beside it and registers that .tlb. Removal goes the other way and reads the .tlb back to
 * find its registration key. The catalog methods share one pattern: populate the "Applications"
 * collection, find the first entry whose name equals the argument exactly, change it and save.
 * Instances share GLOBAL state set up by the first constructor call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Reflection.Emit;
using System.IO;
using XIN;
using System.Security;
using System.Security.Policy;
using System.Runtime.CompilerServices;
namespace RegComPlus
{
    public class RegComPlusLib
    {
        /// <summary>
        /// The implicit values 0, 1 and 2 are what LoadTypeLibEx receives, so the members must keep
        /// this order.
        /// </summary>
        internal enum REGKIND
        {
            REGKIND_DEFAULT,
            REGKIND_REGISTER,
            REGKIND_NONE
        }

        /// <summary>
        /// With PreserveSig false, a failing HRESULT is thrown as an exception and the type library
        /// is the return value.
        /// </summary>
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, SetLastError = true,
            PreserveSig = false)]
        internal static extern ITypeLib LoadTypeLibEx(string szFile,
                                                     REGKIND regkind);
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, SetLastError = true,
                   PreserveSig = false)]
        internal static extern void UnRegisterTypeLib(ref Guid libID,
          short wVerMajor, short wVerMinor, int lcid, System.Runtime.InteropServices.ComTypes.SYSKIND syskind);

        /// <summary>
        /// Filled by Marshal.PtrToStructure from the pointer that ITypeLib.GetLibAttr returns, so
        /// the fields must keep this order and these sizes.
        /// </summary>
        [ComVisible(false)]
        internal struct TLIBATTR
        {
            public Guid guid;
            public Int32 lcid;
            public System.Runtime.InteropServices.ComTypes.SYSKIND syskind;
            public UInt16 wMajorVerNum;
            public UInt16 wMinorVerNum;
            public UInt16 wLibFlags;
        }

        /// <summary>
        /// Declared but not called here; RegisterTypeLib below registers through LoadTypeLibEx
        /// instead.
        /// </summary>
        [DllImport("oleaut32.dll", PreserveSig = false)]
        internal static extern void RegisterTypeLib
            ([System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] ITypeLib typeLib,
                [System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string szFullPath,
                [System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string szHelpDir);
        #region NewCode

        /// <summary>
        /// Only the first instance, while the shared counter is still zero, extracts
        /// Interop.COMAdmin.dll and stores the returned location. Every later construction only
        /// increments the counter.
        /// </summary>
        public RegComPlusLib()
        {
            Log.Output("[RegComPlus[Constructor]]");
            if (GLOBAL.RegComPlus_InstanceCount == 0)
            {

                RegComPlus.GLOBAL.RegComPlus_Location = Support.Utility.ExtractAssembly("Interop.COMAdmin.dll", this.GetType().Assembly);
                Log.Output("GLOBAL.RegComPlus_Location" + GLOBAL.RegComPlus_Location);
            }
            GLOBAL.RegComPlus_InstanceCount = GLOBAL.RegComPlus_InstanceCount + 1;
        }
        /// <summary>
        /// Adds a native DLL to a COM+ application through the catalog. A missing file is turned
        /// into an exception before the catalog is touched, and both kinds of failure are logged
        /// and rethrown.
        /// </summary>
        public void InstallLegacyApplication(string pvPathFile, string pvApplicationName)
        {
            Log.Output("[InstallLegacyApplication]");
            Log.Output("pvPathFile=" + pvPathFile);
            Log.Output("pvApplicationName=" + pvApplicationName);


            try
            {
                if (System.IO.File.Exists(pvPathFile) == false)
                { throw new System.Exception("File Does Not Exist:" + pvPathFile); }

                COMAdmin.COMAdminCatalog caCatalog = new COMAdmin.COMAdminCatalog();


                // The two empty strings are the type-library and proxy-stub file arguments, so
                // only the DLL itself is named.
                caCatalog.InstallComponent(pvApplicationName, pvPathFile, "", "");

            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log.OutputError("InstallLegacyApplication[COMException ErrorCode]=" + ex.ErrorCode);
                Log.OutputError("InstallLegacyApplication[COMException ErrorMessagee]=" + ex.Message);
                throw ex;
            }
            catch (System.Exception ex)
            {
                Log.OutputError("InstallLegacyApplication(exception):" + ex.Message);
                throw ex;
            }
            Log.Output("[InstallLegacyApplication]Success");
        }
        /// <summary>
        /// Reverses RegisterComInterop: it removes the assembly's COM registration first, then
        /// unregisters the type library at the path GetTlbFileName derives. That .tlb must still
        /// exist, because UnregisterTypeLib loads it to read its identity.
        /// </summary>
        public void UnRegisterComInterop(string pvPathFile)
        {
            Log.Output("[UnRegisterComInterop]");
            Log.Output("pvPathFile=" + pvPathFile);
            try
            {

                System.Runtime.InteropServices.RegistrationServices registrationSvcs = new System.Runtime.InteropServices.RegistrationServices();

                System.Reflection.Assembly asmbl = System.Reflection.Assembly.LoadFrom(pvPathFile);
                registrationSvcs.UnregisterAssembly(asmbl);

                this.UnregisterTypeLib(GetTlbFileName(pvPathFile));
            }
            catch (System.Exception ex)
            {
                Log.OutputError("RegisterComInterop(exception):" + ex.Message);
                throw ex;
            }
            Log.Output("[RegisterComInterop]Success");
        }

        /// <summary>
        /// Three steps run in order: register the assembly's classes, export a .tlb next to it,
        /// then register that .tlb. The last step uses GetTlbFileName, so it finds the exported
        /// file only when the assembly's simple name matches the file's base name.
        /// </summary>
        public void RegisterComInterop(string pvPathFile)
        {
            Log.Output("[RegisterComInterop]");
            Log.Output("pvPathFile=" + pvPathFile);
            try
            {

                System.Runtime.InteropServices.RegistrationServices registrationSvcs = new System.Runtime.InteropServices.RegistrationServices();

                System.Reflection.Assembly asmbl = System.Reflection.Assembly.LoadFrom(pvPathFile);
                Log.Output("AssemblyLoaded[FullName]:" + asmbl.FullName);
                Log.Output("AssemblyLoaded[Location]:" + asmbl.Location);
                registrationSvcs.RegisterAssembly(asmbl, System.Runtime.InteropServices.AssemblyRegistrationFlags.None);
                Log.Output("Assembly Registered");
                GenerateTLBFromAsm(pvPathFile);

                this.RegisterTypeLib(GetTlbFileName(pvPathFile));

            }
            catch (System.Exception ex)
            {
                Log.OutputError("RegisterComInterop(exception):" + ex.Message);
                throw ex;
            }
            Log.Output("[RegisterComInterop]Success");
        }
        /// <summary>
        /// Loads the .tlb without registering it and reads its attributes to build the key for
        /// UnRegisterTypeLib. Throws if the file cannot be loaded.
        /// </summary>
        public void UnregisterTypeLib(string fileName)
        {
            ITypeLib loadedtypeLib = LoadTypeLibEx(fileName, RegComPlusLib.REGKIND.REGKIND_NONE);


            IntPtr pointerTLibAttrs;
            loadedtypeLib.GetLibAttr(out pointerTLibAttrs);

            // The attributes are copied into a managed struct before ReleaseTLibAttr frees the
            // native block; reversing these two lines would read freed memory.
            RegComPlusLib.TLIBATTR typelibAttrs = (RegComPlusLib.TLIBATTR)Marshal.PtrToStructure(pointerTLibAttrs, typeof(RegComPlusLib.TLIBATTR));
            loadedtypeLib.ReleaseTLibAttr(pointerTLibAttrs);


            // The unsigned version numbers are cast to short because the import declares them that
            // way.
            UnRegisterTypeLib(ref typelibAttrs.guid, (short)typelibAttrs.wMajorVerNum, (short)typelibAttrs.wMinorVerNum, typelibAttrs.lcid, typelibAttrs.syskind);
        }

        /// <summary>
        /// REGKIND_REGISTER makes loading the library register it as a side effect; the returned
        /// ITypeLib is not used.
        /// </summary>
        void RegisterTypeLib(string fileName)
        {
            Log.Output("[RegisterTypeLib]");
            Log.Output("fileName=" + fileName);
            try
            {

                LoadTypeLibEx(fileName, RegComPlusLib.REGKIND.REGKIND_REGISTER);
            }
            catch (System.Exception ex)
            {
                Log.OutputError("RegisterTypeLib(exception):" + ex.Message);
                throw ex;
            }
            Log.Output("[RegisterTypeLib]Success");
        }

        /// <summary>
        /// Swaps the text after the last dot for "tlb": "lib\Foo.dll" gives "lib\Foo.tlb". With no
        /// dot at all, LastIndexOf returns -1 and Substring throws.
        /// </summary>
        string GetTlbFileName(string pvPathFile)
        {
            string temp = pvPathFile.Substring(0, pvPathFile.LastIndexOf('.'));
            return temp + ".tlb";
        }

        /// <summary>
        /// Only SaveAllChanges is called, but because this is an IUnknown-based import, each
        /// method's position fixes its vtable slot. Removing or reordering entries would make the
        /// call hit a different slot.
        /// </summary>
        [ComImport, GuidAttribute("00020406-0000-0000-C000-000000000046"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false)]
        public interface UCOMICreateITypeLib
        {
            void CreateTypeInfo();
            void SetName();
            void SetVersion();
            void SetGuid();
            void SetDocString();
            void SetHelpFileName();
            void SetHelpContext();
            void SetLcid();
            void SetLibFlags();
            void SaveAllChanges();
        }

        //QuickNDirty type library conversion.

        internal static UCOMICreateITypeLib GenerateTLBFromAsm(String fileName)
        {
            // Exports the assembly at fileName to a .tlb named after the assembly's simple name,
            // in the same directory, and returns the created library after saving it.
            Log.Output("[GenerateTLBFromAsm]");
            Log.Output("fileName=" + fileName);
            UCOMICreateITypeLib typelib = null;
            ConversionEventHandler eventHandler; /* For hooking up Type Library conversion events */

            eventHandler = new ConversionEventHandler();

            /* Note: the assembly must be loaded via LoadFrom or otherwise LoadFile.
            */
            Assembly asm = Assembly.LoadFrom(fileName);
            try
            {
                // For an assembly named "Foo" located in "lib", the output is "lib" + separator +
                // "Foo.tlb".
                String outputAssemblyName = asm.GetName().Name + ".tlb";
                String outputPath = Path.GetDirectoryName(fileName);
                String pathOutputAssembly = outputPath + Path.DirectorySeparatorChar + outputAssemblyName;
                ITypeLibConverter converter = new TypeLibConverter();
                // The converter calls back into eventHandler for each referenced assembly, so
                // exporting one assembly can recursively export its dependencies first.
                typelib = (UCOMICreateITypeLib)converter.ConvertAssemblyToTypeLib(asm,
                    pathOutputAssembly,
                    TypeLibExporterFlags.None,
                    eventHandler);
                try
                {
                    // ConvertAssemblyToTypeLib only builds the library in memory; this call writes
                    // the .tlb to disk.
                    typelib.SaveAllChanges();
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    Log.OutputError("GenerateTLBFromAsm(COMException):" + ex.ErrorCode.ToString("x"));
                    Log.OutputError("GenerateTLBFromAsm(COMException):" + ex.Message);
                    throw ex;
                }
            }
            catch (System.Exception ex)
            {
                Log.OutputError("GenerateTLBFromAsm(exception):" + ex.Message);
                throw ex;
            }
            Log.Output("[GenerateTLBFromAsm]Success");
            return typelib;

        }

        /// <summary>
        /// Callback sink for the exporter. Events are ignored, and each referenced assembly gets
        /// its own exported type library.
        /// </summary>
        internal class ConversionEventHandler : ITypeLibExporterNotifySink
        {
            /// <summary>
            /// Every exporter event, warning or not, is discarded without logging.
            /// </summary>
            public void ReportEvent(
              ExporterEventKind eventKind,
              int eventCode,
              String eventMsg)
            {
            }

            // Callers must return an object that exposes the requested Assembly or null. 
            // Falling through to the next ResolveRef() implementation; 
            // if all else fails, the converter takes the default action.
            public object ResolveRef(Assembly asm)
            {
                // Each resolved reference is exported with GenerateTLBFromAsm from its own
                // location, so its .tlb is written next to that assembly's file, and the new
                // library is handed back to the converter.
                if (asm == null) throw new ArgumentNullException();

                return GenerateTLBFromAsm(asm.Location);
            }
        }



        /// <summary>
        /// Installs an assembly of serviced components into a COM+ application, finding or creating
        /// the target application by name. The name and the application ID are passed by ref, but
        /// the values the helper may write back are not used.
        /// </summary>
        public void InstallApplication(string pvPathFile, string pvApplicationName)
        {
            Log.Output("[InstallApplication]");
            Log.Output("pvPathFile=" + pvPathFile);
            Log.Output("pvApplicationName=" + pvApplicationName);
            try
            {
                if (
                    System.IO.File.Exists(pvPathFile) == false)
                { throw new System.Exception("File Does Not Exist:" + pvPathFile); }
                string applicationID = null;

                // Create a new helper object.
                System.EnterpriseServices.RegistrationHelper helper =
                    new System.EnterpriseServices.RegistrationHelper();

                // Pass the path and name of assembly containing
                // ServicedComponents to the helper object.
                helper.InstallAssembly(pvPathFile, ref pvApplicationName,
                    ref applicationID,
                    System.EnterpriseServices.InstallationFlags.FindOrCreateTargetApplication);

                // Drops the helper reference and forces a collection before returning.
                helper = null;
                GC.Collect();
            }
            catch (System.Exception ex)
            {
                Log.OutputError("InstallApplication(exception):" + ex.Message);
                throw ex;
            }

            Log.Output("InstallApplication(succuss)");
        }

        /// <summary>
        /// Passes a null application name to the helper.
        /// </summary>
        public void InstallApplication(string pvPathFile)
        {
            InstallApplication(pvPathFile, null);
        }


        /// <summary>
        /// The file-existence check sits outside the try, so a missing file throws without the
        /// error being logged here.
        /// </summary>
        public void UnInstallApplication(string pvPathFile, string pvApplicationName)
        {
            Log.Output("[UnInstallApplication]");
            Log.Output("pvPathFile=" + pvPathFile);
            Log.Output("pvApplicationName=" + pvApplicationName);

            if (
                   System.IO.File.Exists(pvPathFile) == false)
            { throw new System.Exception("File Does Not Exist:" + pvPathFile); }

            try
            {
                // Create a new helper object.
                System.EnterpriseServices.RegistrationHelper helper =
                                     new System.EnterpriseServices.RegistrationHelper();
                helper.UninstallAssembly(pvPathFile, pvApplicationName);
                // After the COM+ uninstall, deletes the .tlb beside the assembly; DeleteTypLib
                // logs delete failures and does not throw.
                DeleteTypLib(pvPathFile);
                helper = null;
                GC.Collect();
            }
            catch (System.Exception ex)
            {
                Log.OutputError("UnInstallApplication(exception):" + ex.Message);
                throw ex;
            }

            Log.Output("UnInstallApplication(succuss)");
        }

        /// <summary>
        /// Passes a null application name to the helper.
        /// </summary>
        public void UnInstallApplication(string pvPathFile)
        {
            UnInstallApplication(pvPathFile, null);
        }




        /// <summary>
        /// Tears down the COM+ application that the assembly at pvPathFile belongs to, using the
        /// placeholder DLL to make the application exist and then to clean up. Only the first
        /// install attempt is guarded, so a failure in any later step propagates and skips the
        /// remaining cleanup.
        /// </summary>
        public void RemoveComponent(string pvPathFile)
        {
            Log.Output("[RemoveComponent]");
            Log.Output("pvPathFile=" + pvPathFile);

            // The application name comes from the assembly's attribute, or from its file name if
            // that cannot be read.
            string AppServiceName = this.GetServiceName(pvPathFile);
            Log.Output("AppServiceName=" + AppServiceName);

            // Gives a file path to the embedded placeholder assembly; that path is installed,
            // uninstalled and finally deleted below.
            string placeHolderDLL = Support.Utility.ExtractAssembly("ComPlusPlaceHolder.dll", this.GetType().Assembly);

            // Installing the placeholder into the target application makes sure an application
            // with that name exists before the uninstall below. If that install fails, the
            // placeholder is removed from the "ObrefenClearingCom" application and the failure is
            // ignored, so the steps below still run.
            try
            {
                Log.Output("Install Placeholder ");
                InstallApplication(placeHolderDLL, AppServiceName);
            }
            catch
            {
                try
                {
                    Log.Output("Installed failed because it is somewhere else, Maybe it got left here");
                    UnInstallApplication(placeHolderDLL, "ObrefenClearingCom");
                }
                catch
                { }
            }

            Log.Output("Uninstall targetted application");
            // Uninstalls the target assembly from the named application.
            this.UnInstallApplication(pvPathFile, AppServiceName);

            Log.Output("Remove all components (place holder) manually -");

            // Deletes every component left in the application, then the application entry itself.
            this.RemoveAllComponents(AppServiceName);


            Log.Output("Install PlaceHolder in Temp Application");
            // Installing and then uninstalling the placeholder in the fixed temporary application
            // leaves that application without the placeholder once the removal finishes.
            this.InstallApplication(placeHolderDLL, "ObrefenClearingCom");
            Log.Output("Uninstall PlaceHolder in Temp Application");
            this.UnInstallApplication(placeHolderDLL, "ObrefenClearingCom");


            try
            {
                Log.Output("System.IO.File.Delete(placeHolderDLL);");
                // A failed delete of the placeholder is only logged; the .tlb deletion below still
                // runs.
                System.IO.File.Delete(placeHolderDLL);
            }
            catch (System.Exception ex)
            {
                Log.OutputError("Error System.IO.File.Delete(placeHolderDLL);");
                Log.OutputError("RemoveComponent(exception):" + ex.Message);
            }

            this.DeleteTypLib(placeHolderDLL);




            Log.Output("RemoveComponent[success]");


        }

        /// <summary>
        /// Builds the .tlb path from the directory and base name: "lib\Foo.dll" gives
        /// "lib\Foo.tlb". Any failure is logged as a warning and swallowed. File.Delete does not
        /// throw when the file is already gone.
        /// </summary>
        public void DeleteTypLib(string pvPathFile)
        {
            Log.Output("[DeleteTypLib]");
            string filename = System.IO.Path.GetFileNameWithoutExtension(pvPathFile);

            string path = System.IO.Path.GetDirectoryName(pvPathFile);

            string fullPath = path + System.IO.Path.DirectorySeparatorChar + filename + ".tlb";
            try
            {
                Log.Output("Deleting " + fullPath);
                System.IO.File.Delete(fullPath);
            }
            catch (System.Exception ex)
            {
                Log.OutputWarning("DeleteTypLib(exception):" + ex.Message);
            }
            Log.Output("[DeleteTypLib]Success");
        }




        /// <summary>
        /// Finds the first application whose name equals AppServiceName exactly (case-sensitive),
        /// empties its component collection and deletes the application. If no name matches,
        /// nothing changes and the method still logs success.
        /// </summary>
        public void RemoveAllComponents(string AppServiceName)
        {
            Log.Output("[RemoveAllComponents]");
            Log.Output("AppServiceName=" + AppServiceName);
            try
            {
                COMAdmin.ICOMAdminCatalog ocatalog = new COMAdmin.COMAdminCatalog();
                COMAdmin.ICatalogCollection oapplist = (COMAdmin.ICatalogCollection)ocatalog.GetCollection("Applications");


                oapplist.Populate();
                for (int j = 0; j < oapplist.Count; j++)
                {
                    COMAdmin.ICatalogObject comappo = (COMAdmin.ICatalogObject)oapplist.get_Item(j);
                    if (comappo.Name.ToString() == AppServiceName)
                    {
                        object appID = comappo.get_Value("ID");

                        // The component collection is reached through the application list with
                        // the application's ID as the key, so it must be fetched from the
                        // populated list.
                        COMAdmin.ICatalogCollection components = (COMAdmin.ICatalogCollection)oapplist.GetCollection("Components", appID);
                        components.Populate();
                        int iCount = components.Count;
                        // The count is taken once and index 0 is removed each time, because every
                        // removal shifts the rest down. With 3 components, Remove(0) runs three
                        // times.
                        for (int i = 0; i < iCount; i++)
                        {
                            components.Remove(0);
                        }
                        // Component removals are saved before the application itself is removed
                        // and the list saved.
                        components.SaveChanges();
                        oapplist.Remove(j);
                        // save the  list
                        oapplist.SaveChanges();

                        // Stops after the first match, so duplicate names beyond the first are
                        // left alone.
                        break;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log.OutputError("RemoveAllComponents[COMException ErrorCode]=" + ex.ErrorCode);
                Log.OutputError("RemoveAllComponents[ErrorMessagee]=" + ex.Message);
                throw ex;
            }
            catch (Exception ex)
            {
                Log.OutputError("RemoveAllComponents(exception):" + ex.Message);
                throw ex;
            }
            Log.Output("RemoveAllComponents(success)");

        }




        /// <summary>
        /// Sets the application's "Deleteable" property and saves. With no try and no logging here,
        /// catalog errors reach the caller directly, and an unknown name changes nothing.
        /// </summary>
        public void SetApplicationDeletable(string AppServiceName, bool deletable)
        {
            COMAdmin.ICOMAdminCatalog ocatalog = new COMAdmin.COMAdminCatalog();
            COMAdmin.ICatalogCollection oapplist = (COMAdmin.ICatalogCollection)ocatalog.GetCollection("Applications");


            oapplist.Populate();
            for (int j = 0; j < oapplist.Count; j++)
            {
                COMAdmin.ICatalogObject comappo = (COMAdmin.ICatalogObject)oapplist.get_Item(j);
                if (comappo.Name.ToString() == AppServiceName)
                {

                    comappo.set_Value("Deleteable", deletable);

                    oapplist.SaveChanges();

                    break;
                }
            }
        }




        /// <summary>
        /// Removes only the components of the named application whose "DLL" value matches DLLName,
        /// ignoring case. For example, a component registered as "lib\a.dll" matches either
        /// "lib\a.dll" or "a.dll". The application itself is kept.
        /// </summary>
        public void UnInstallLegacyDLL(string AppName, string DLLName)
        {
            Log.Output("[UnInstallLegacyDLL]");
            Log.Output("AppName=" + AppName);
            Log.Output("DLLName=" + DLLName);
            try
            {
                COMAdmin.ICOMAdminCatalog ocatalog = new COMAdmin.COMAdminCatalog();
                COMAdmin.ICatalogCollection oapplist = (COMAdmin.ICatalogCollection)ocatalog.GetCollection("Applications");


                oapplist.Populate();
                for (int j = 0; j < oapplist.Count; j++)
                {
                    COMAdmin.ICatalogObject comappo = (COMAdmin.ICatalogObject)oapplist.get_Item(j);
                    if (comappo.Name.ToString() == AppName)
                    {
                        object appID = comappo.get_Value("ID");

                        COMAdmin.ICatalogCollection components = (COMAdmin.ICatalogCollection)oapplist.GetCollection("Components", appID);
                        components.Populate();
                        // Counts down so a removal does not shift the items still to be checked.
                        for (int i = components.Count - 1; i >= 0; i--)
                        {
                            string dll = Convert.ToString(((COMAdmin.ICatalogObject)components.get_Item(i)).get_Value("DLL"));
                            // DLLName is the full path that was installed or just its file name.
                            if (string.Equals(dll, DLLName, StringComparison.OrdinalIgnoreCase) || string.Equals(System.IO.Path.GetFileName(dll), DLLName, StringComparison.OrdinalIgnoreCase))
                            {
                                components.Remove(i);
                            }
                        }
                        // Saving with no matches removed is a no-op save of the collection.
                        components.SaveChanges();

                        break;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log.OutputError("UnInstallLegacyDLL[COMException ErrorCode]=" + ex.ErrorCode);
                Log.OutputError("UnInstallLegacyDLL[ErrorMessagee]=" + ex.Message);
                throw ex;
            }
            catch (Exception ex)
            {
                Log.OutputError("UnInstallLegacyDLL(exception):" + ex.Message);
                throw ex;
            }
            Log.Output("UnInstallLegacyDLL(success)");
        }

       #endregion NewCode


 /// <summary>
 /// Sets the run-as identity and password on the first application named AppServiceName and saves.
 /// Only the password length is logged. A null password throws at that log line, and the exception
 /// is logged and rethrown by the general catch.
 /// </summary>
 public void SetApplicationIdentity(string AppServiceName, string loginName, string password) 
        {
		try{
            Log.Output("[SetApplicationIdentity]");
            Log.Output("AppServiceName=" + AppServiceName);
            Log.Output("loginName=" + loginName);
            Log.Output("password=" + password.Length);
            COMAdmin.ICOMAdminCatalog ocatalog = new COMAdmin.COMAdminCatalog();
            COMAdmin.ICatalogCollection oapplist = (COMAdmin.ICatalogCollection)ocatalog.GetCollection("Applications");


            oapplist.Populate();
            for (int j = 0; j < oapplist.Count; j++)
            {
                COMAdmin.ICatalogObject comappo = (COMAdmin.ICatalogObject)oapplist.get_Item(j);
                if (comappo.Name.ToString() == AppServiceName)
                {
	                comappo.set_Value("Identity", loginName);
	                comappo.set_Value("Password", password);

	                oapplist.SaveChanges();

			break;
                }
            }
		}catch (System.Runtime.InteropServices.COMException ex)
            {
                Log.OutputError("SetApplicationIdentity[COMException ErrorCode]=" + ex.ErrorCode);
                Log.OutputError("SetApplicationIdentity[ErrorMessagee]=" + ex.Message);
                throw ex;
            }
            catch (Exception ex)
            {
                Log.OutputError("SetApplicationIdentity(exception):" + ex.Message);
                throw ex;
            }
            Log.Output("[SetApplicationIdentity]Success");
		

        }

        /// <summary>
        /// Checks credentials by creating a throwaway COM+ application under the fixed test name
        /// with that identity, saving it and deleting it. Returns true only if every step finishes;
        /// any exception gives false instead of propagating.
        /// </summary>
        public bool TestIdentity(string loginName, string password)
        {
            try
            {
                Log.Output("[TestIdentity]");

                Log.Output("loginName=" + loginName);
                Log.Output("password=" + (password == null ? 0 : password.Length));

                COMAdmin.ICOMAdminCatalog ocatalog = new COMAdmin.COMAdminCatalog();
                COMAdmin.ICatalogCollection oapplist = (COMAdmin.ICatalogCollection)ocatalog.GetCollection("Applications");


                oapplist.Populate();
                for (int j = 0; j < oapplist.Count; j++)
                {
                    COMAdmin.ICatalogObject comappo = (COMAdmin.ICatalogObject)oapplist.get_Item(j);
                    // Removes a leftover test application first, for example one left by an
                    // earlier call that failed after adding it.
                    if (comappo.Name.ToString() == "ObrefenInstallerComTest")
                    {
                        oapplist.Remove(j);
                        oapplist.SaveChanges();

                        break;
                    }
                }
                // add a new component

                oapplist = (COMAdmin.ICatalogCollection)ocatalog.GetCollection("Applications");
                oapplist.Populate();
                COMAdmin.ICatalogObject temp = (COMAdmin.ICatalogObject)oapplist.Add();
                temp.set_Value("Name", "ObrefenInstallerComTest");
                

                temp.set_Value("Identity", loginName);
                // The incoming password goes through decryptString before being set, so callers
                // pass it in the form that method accepts, not as plain text.
                temp.set_Value("Password", Obrefen.CWW.CWWLib.Crypt2.decryptString( password));

                // This save is where the identity and password are applied to the new application.
                // A failure here goes to the catch blocks, and the added application is not
                // removed in this call.
                oapplist.SaveChanges();

                // After the save we are done with the component remove it

                oapplist = (COMAdmin.ICatalogCollection)ocatalog.GetCollection("Applications");
                oapplist.Populate();
                for (int j = 0; j < oapplist.Count; j++)
                {
                    COMAdmin.ICatalogObject comappo = (COMAdmin.ICatalogObject)oapplist.get_Item(j);
                    if (comappo.Name.ToString() == "ObrefenInstallerComTest")
                    {
                        oapplist.Remove(j);
                        oapplist.SaveChanges();

                        break;
                    }
                }
                Log.Output("[TestIdentity]Success return true");
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log.OutputWarning("TestIdentity[COMException ErrorCode]=" + ex.ErrorCode);
                Log.OutputWarning("TestIdentity[ErrorMessagee]=" + ex.Message);
                Log.Output("[TestIdentity]Success return false");
                return false;
            }
            catch (Exception ex)
            {
                Log.OutputWarning("TestIdentity(exception):" + ex.Message);
                Log.Output("[TestIdentity]Success return false");
                return false;
            }
            return true;
        }
        #region MyRegion

        /// <summary>
        /// Reads the COM+ application name from the assembly's ApplicationNameAttribute. On any
        /// failure it falls back to the file name without extension, so "lib\Foo.dll" gives "Foo".
        /// </summary>
        public string GetServiceName(string pvPathFile)
        {
            Log.Output("[GetServiceName]");
            string serviceName = "";

            try
            {

                System.IO.FileStream fs = new System.IO.FileStream(pvPathFile, System.IO.FileMode.Open, System.IO.FileAccess.Read,
            System.IO.FileShare.ReadWrite);
                byte[] rawassembly = new byte[fs.Length];
                fs.Read(rawassembly, 0, (int)fs.Length);
                fs.Close();
                // Loading from the byte array, with the file opened for shared read/write and then
                // closed, means the assembly is not loaded through its path.
                System.Reflection.Assembly objAsm = System.Reflection.Assembly.Load(rawassembly);

                object[] attributes = objAsm.GetCustomAttributes(typeof(System.EnterpriseServices.ApplicationNameAttribute), false);
                // With no such attribute the array is empty and indexing it throws, which sends
                // control to the fallback below.
                serviceName = ((System.EnterpriseServices.ApplicationNameAttribute)attributes[0]).Value;
            }
            catch (System.Exception ex)
            {
                Log.OutputWarning("GetServiceName[exception]:"+ex.Message);
                 serviceName = System.IO.Path.GetFileNameWithoutExtension(pvPathFile);
            
            }
            // Only the logged text is lowercased; the returned name keeps its case, which matters
            // because the catalog lookups compare names case-sensitively.
            Log.Output("GetServiceName[success]:"+serviceName.ToLower());
            return serviceName;
        }
        #endregion

    }
}
