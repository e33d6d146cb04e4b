/*
 * Loads an XML file without resolving external resources, sets the inner XML of the first XPath
 * match and saves over it.
 */
using System.Xml;

namespace Support
{
    public class XML
    {
        public static void XPathFileEdit(string fileName, string XPath, string strValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(fileName);
            XmlNodeList TagList = xmlDoc.SelectNodes(XPath);

            TagList.Item(0).InnerXml = strValue;
            xmlDoc.Save(fileName);
        }


    }
}
