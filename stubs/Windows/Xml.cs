/*
 * Stand-in for the Windows Runtime XmlDocument, over System.Xml: GetXml gives the document's text.
 */
namespace Windows.Data.Xml.Dom
{
    public class XmlDocument : System.Xml.XmlDocument
    {
        public string GetXml()
        {
            return OuterXml;
        }
    }
}
