using System;
using Microsoft.Win32;
using System.Reflection;


namespace Support
{
    public class ProcessParams
    {
        // Writes a parameter to the registry
        // pvValue is the value
        // pvID is the ID that the value is stored as
        // pvRegPath is the path of the registry key to store the param
        public static void WriteParam(string regPath, string ID, string pvValue)
        {

            string pvRegPath;
            if (regPath == null || regPath.Length == 0)
            {
                // Get our assembly name
                AssemblyName appName = Assembly.GetExecutingAssembly().GetName();

                // Open our reg path
                pvRegPath = @"SOFTWARE\Obrefen\" + appName.Name;
            }
            else
            {

                pvRegPath = regPath;
            }
            RegistryKey sm = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(pvRegPath);
            sm.SetValue(ID, pvValue);
            sm.Close();

        }

        // Reads a parameter from the registry and deletes it
        public static string ReadParamString(string regPath, string ID)
        {
            try
            {
                string outValue;

                RegistryKey sm = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath);
                outValue = (string)sm.GetValue(ID);

                RegistryKey sm2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, true);
                sm2.DeleteValue(ID);


                RegistryKey sm3 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, true);
                // Counts values, not subkeys. If deleting the key then fails, as it does while
                // the key has subkeys, the key stays and the value read is still returned.
                int subkeys = sm3.GetValueNames().Length;
                sm.Close();
                sm2.Close();
                sm3.Close();

                if (subkeys == 0)
                {
                    try
                    {
                        Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(regPath);
                    }
                    catch
                    {
                    }
                }

                return outValue;
            }
            catch
            {
                return null;
            }
        }

        private static void ReadParamInt(string regPath, string ID, string value)
        {
        }


    }
}
