/*
 * Reads and writes the inner text of the first node that matches an XPath in "config.xml", which
 * is resolved against the current working directory. With a null resolver, external resources are
 * not loaded. If no node matches, SelectSingleNode returns null and the InnerText access throws
 * NullReferenceException.
 */
using System.Xml;

namespace ServiceClass
{
    class xml_C
    {
        public static string GetXmlData(string NodeData)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load("config.xml");
            XmlNode node = doc.SelectSingleNode(NodeData);
            return node.InnerText;
        }
        public static void SaveXMLData(string NodeData, string Data)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load("config.xml");
            XmlNode node = doc.SelectSingleNode(NodeData);
            node.InnerText = Data; 
            doc.Save("config.xml");
        }
    }
}
