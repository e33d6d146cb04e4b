using System.IO;
using System.Xml.Serialization;

namespace RegComPlus
{
    /// <summary>
    /// Parameters for the one-argument start, stored as XML under HKLM SOFTWARE\Obrefen\&lt;key&gt;.
    /// Password is Crypt2-encrypted.
    /// </summary>
    public class RegParams
    {
        public string LogFileLocation;
        public XRegComPlusExtension.CommandTypeEnum CommandType;
        public string UserName;
        public string Password;
        public bool DisplayException;
        public bool ThrowException;

        /// <summary>
        /// Reads the value pvID under SOFTWARE\Obrefen\pvKey, deleting it, and deserializes it.
        /// </summary>
        public object Read(string pvKey, string pvID)
        {
            string xml = Support.ProcessParams.ReadParamString(@"SOFTWARE\Obrefen\" + pvKey, pvID);
            return new XmlSerializer(typeof(RegParams)).Deserialize(new StringReader(xml));
        }
    }
}
