namespace XRegComPlusExtension
{
    /// <summary>
    /// Commands that a stored RegParams can ask for.
    /// </summary>
    public enum CommandTypeEnum
    {
        TestIdentity
    }
}
