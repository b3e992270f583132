/*
 * Runs end-to-end checks against a SOAP service on a local port and exits with 0 only when every
 * check passes. It first polls until the service answers. It then posts envelopes that carry a
 * certificate as a BinarySecurityToken and, optionally, an XML signature over the body. Each check
 * matches the result or fault text.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

class Tests
{
	const string Ns = "http://WSSBooks/eBusiness/SecuringEnhancingOrderSystem";
	static int passed, failed;

	// the answer or fault to an envelope, else to a GET
	static string Send(string envelope) {
		WebClient client = new WebClient();
		string url = "http://127.0.0.1:8080/Document_submit2.asmx";
		try {
			if (envelope == null)
				return client.DownloadString(url + "/Submit?xml_document=x");
			client.Headers["Content-Type"] = "text/xml";
			client.Headers["SOAPAction"] = Ns + "/Submit";
			return client.UploadString(url, envelope);
		}
		catch (WebException e) {
			// Fault replies arrive as a WebException; their body is read so checks can match the
			// fault text, and "" is returned when no response came back at all.
			return e.Response == null ? "" : new System.IO.StreamReader(e.Response.GetResponseStream()).ReadToEnd();
		}
	}

	// posts sent, the body signed over signed (null: unsigned)
	static string Post(string signed, string sent) {
		X509Certificate2 cert = new X509Certificate2("tests/test.p12", "test");
		XmlDocument doc = new XmlDocument();
		doc.LoadXml("<Envelope xmlns='http://schemas.xmlsoap.org/soap/envelope/'><Header><Security xmlns='http://schemas.xmlsoap.org/ws/2002/07/secext'><BinarySecurityToken>"
			+ Convert.ToBase64String(cert.RawData) + "</BinarySecurityToken></Security></Header><Body Id='b'><Submit xmlns='" + Ns + "'><xml_document/></Submit></Body></Envelope>");
		XmlNode document = doc.GetElementsByTagName("xml_document")[0];
		if (signed != null) {
			document.InnerText = signed;
			SignedXml signature = new SignedXml(doc);
			signature.SigningKey = cert.PrivateKey;
			// "#b" points at the Body element's Id='b', so the signature covers the body and
			// nothing else.
			signature.AddReference(new Reference("#b"));
			signature.ComputeSignature();
			doc.GetElementsByTagName("Security")[0].AppendChild(signature.GetXml());
		}
		// The text is replaced after signing, so when sent differs from signed the body no longer
		// matches its signature.
		document.InnerText = sent;
		return Send(doc.OuterXml);
	}

	static void Check(string name, bool ok) {
		if (ok) passed++; else failed++;
		Console.WriteLine((ok ? "pass: " : "FAIL: ") + name);
	}

	static int Main() {
		string order = "<order xmlns='urn:orders:PurchaseOrder'>book</order>";
		// Waits up to 60 tries, one second apart; an unsigned post still returns a fault envelope,
		// so any reply containing "Envelope" means the service is up.
		for (int i = 0; i < 60 && !Post(null, order).Contains("Envelope"); i++)
			Thread.Sleep(1000);

		// Matches a braced 36-character GUID; Value keeps the "<SubmitResult>" prefix and the
		// trailing "<", and is "" if nothing matches.
		string handle = Regex.Match(Post(order, order), "<SubmitResult>{.{36}}<").Value;
		// A second submission of the same order must yield a different handle.
		Check("signed order", handle != "" && !Post(order, order).Contains(handle));
		Check("unsigned", Post(null, order).Contains("Only signed"));
		Check("changed body", Post(order, order.Replace("book", "gold")).Contains("signature is not valid"));
		// The root element here has no namespace, and the service should refuse it with the
		// channel message.
		Check("no channel", Post("<a/>", "<a/>").Contains("Valid channel URI"));
		// A GET carries no SOAPAction header.
		Check("not SOAP", Send(null).Contains("Only encrypted"));

		Console.WriteLine(passed + " passed, " + failed + " failed");
		return failed == 0 ? 0 : 1;
	}
}
