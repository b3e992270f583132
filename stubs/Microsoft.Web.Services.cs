// Stand-in for WSE 1.0, only what the service calls: it reads the
// current SOAP request's WS-Security header and checks its signatures.
using System;
using System.Collections;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace Microsoft.Web.Services
{
	public class HttpSoapContext
	{
		// context of the current request, null if it is not SOAP
		public static SoapContext RequestContext {
			get {
				HttpRequest request = HttpContext.Current.Request;
				if (request.Headers["SOAPAction"] == null)
					return null;
				request.InputStream.Position = 0;
				XmlDocument envelope = new XmlDocument();
				envelope.PreserveWhitespace = true;
				envelope.Load(request.InputStream);
				return new SoapContext(envelope);
			}
		}
	}

	public class SoapContext
	{
		public Security.Security Security;

		public SoapContext(XmlDocument envelope) {
			Security = new Security.Security(envelope);
		}
	}
}

namespace Microsoft.Web.Services.Security
{
	public class Security
	{
		public ArrayList Tokens = new ArrayList();
		public ArrayList Elements = new ArrayList();

		public Security(XmlDocument envelope) {
			foreach (XmlNode n in envelope.GetElementsByTagName("BinarySecurityToken", "http://schemas.xmlsoap.org/ws/2002/07/secext"))
				Tokens.Add(new X509SecurityToken(Convert.FromBase64String(n.InnerText)));

			string body = "#" + ((XmlElement) envelope.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0]).GetAttribute("Id");
			foreach (XmlElement e in envelope.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)) {
				SignedXml signed = new SignedXml(envelope);
				signed.LoadXml(e);
				Signature sig = new Signature();
				foreach (X509SecurityToken token in Tokens)
					if (signed.CheckSignature(token, true))
						sig.SecurityToken = token;
				// refuse a signature that no token verifies
				if (sig.SecurityToken == null)
					throw new SoapException("The signature is not valid.", SoapException.ClientFaultCode);
				foreach (Reference r in signed.SignedInfo.References)
					if (r.Uri == body)
						sig.SignatureOptions = SignatureOptions.IncludeSoapBody;
				Elements.Add(sig);
			}
		}
	}

	public enum SignatureOptions { IncludeSoapBody = 1 }

	public class Signature
	{
		public SignatureOptions SignatureOptions;
		public X509SecurityToken SecurityToken;
	}

	public class X509SecurityToken : X509Certificate2
	{
		public X509SecurityToken(byte[] data) : base(data) {
		}
	}
}
