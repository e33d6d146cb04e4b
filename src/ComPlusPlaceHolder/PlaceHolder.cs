using System.EnterpriseServices;
using System.Runtime.InteropServices;

namespace ComPlusPlaceHolder
{
    /// <summary>
    /// The component RegComPlusLib.RemoveComponent installs to keep an application in existence
    /// while the target assembly is removed from it.
    /// </summary>
    [Guid("6E1D9C42-3B5A-4F0E-9A77-2C8D41B0E5F3")]
    public class PlaceHolder : ServicedComponent
    {
    }
}
