namespace RegComPlus
{
    /// <summary>
    /// Process-wide state of RegComPlusLib: how many instances were made, and where the first one
    /// extracted Interop.COMAdmin.dll.
    /// </summary>
    public class GLOBAL
    {
        public static int RegComPlus_InstanceCount = 0;
        public static string RegComPlus_Location = null;
    }
}
