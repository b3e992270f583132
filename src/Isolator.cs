using System.Configuration;
using System.Xml;

namespace COMPlus_isolator
{
	public class Isolator
	{
		// namespace URI of the document's root element
		public string get_RootElement(string xml_document) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml_document);
			return doc.DocumentElement.NamespaceURI;
		}

		// channel that web.config gives the URN, "" if none
		public string lookup_channel(string docInstanceUrn) {
			string channel = ConfigurationManager.AppSettings[docInstanceUrn];
			return channel == null ? "" : channel;
		}
	}
}
