using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Web.Services;
using Microsoft.Web.Services.Security;

using Microsoft.BizTalk.BTSInterchangeLib;
using COMPlus_isolator;

namespace SyraFen
{
	[WebService(Namespace="http://WSSBooks/eBusiness/SecuringEnhancingOrderSystem")]
	public class Document_submit2 : System.Web.Services.WebService
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Document_submit2()
		{
			InitializeComponent();
		}

		#region Web Services component designer generated code

		/*  InitializeComponent
			Write any user intialization inside this routine
		 */
		private void InitializeComponent()
		{
		}

		/*
			Dispose( bool disposing )
			Perform any userdefined cleanup on shutdonw
		*/
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		#endregion Web Services Designer generated code

		/// <summary>
	    /// Web method to submit document to BizTalk
		/// </summary>
		/// <param name="xml_document"> string containing XML document </param>		

		[WebMethod()]
		public string	Submit( string xml_document ) {
			// Check if SOAP request context has been set up - if not then
			// reject request (the request may not be encrypted)
			if (HttpSoapContext.RequestContext == null)
				throw new System.ApplicationException("Only encrypted Web Service requests are permitted.");

			// This must follow the context check, because extract_signature reads context.Security
			// without testing for null.
			X509SecurityToken certificate = extract_signature(HttpSoapContext.RequestContext);

			// Reject requests whose SOAP body has not been signed with an X509 certificate
			if (certificate == null)
				throw new System.ApplicationException("Only signed Web Service requests are permitted.");

			Microsoft.BizTalk.BTSInterchangeLib.InterchangeClass ic = null;
			Isolator isolator = null;
			string receiptID = "failure";
			
			try {
				
				// Initialize the isolator
				isolator = new Isolator();

				// determine the channel from the root element of the XML document
				string docInstanceUrn = isolator.get_RootElement(xml_document);
				string doc_channel = isolator.lookup_channel(docInstanceUrn);
				// An empty string from the lookup stops the request before any interchange object
				// is created.
				if (doc_channel == "")
					throw new System.ArgumentException("Valid channel URI not found");
				
				ic = new InterchangeClass();
			
				// The string BizTalk returns is passed back to the caller as the receipt.
				receiptID = ic.Submit (
					BIZTALK_OPENNESS_TYPE.BIZTALK_OPENNESS_TYPE_NOTOPEN, xml_document, null,
					null, null, null, null, 
					doc_channel, null, null, 0);
			}
			catch ( Exception e ) {
				// we want to pass back the processing exception inner
				// exception details to SOAP client
				const string msg = " Error in Processing Request, \n " +
					"\t error details normally should not exposed in a web service but " +
					" included in this sample";

				// Every failure in the try block, including the channel check, reaches the client
				// as an ApplicationException carrying the original as its inner exception.
				throw new System.ApplicationException( msg, e );
			}
			finally {
				ic = null;
				isolator = null;
			}
	
			return receiptID;
		}

		// extract_signature
		// given a SOAP Context, extract the X509 certificate used to sign the enclosed
		// SOAP body
		// returns null if none found

		private X509SecurityToken extract_signature(Microsoft.Web.Services.SoapContext context) {

			// An empty token collection is treated as unsigned without scanning the header
			// elements.
			if (context.Security.Tokens.Count == 0) 
				return null;
			
			Microsoft.Web.Services.Security.Signature sig = null;
			Microsoft.Web.Services.Security.X509SecurityToken token = null;

			// look through the SOAP security header for first X509SecurityToken
			for (int i = 0; i < context.Security.Elements.Count; i++) {
				 
				sig = context.Security.Elements[i] as Microsoft.Web.Services.Security.Signature;

				if (sig == null)
					continue;

				// A signature counts only if it covers the SOAP body; one over headers alone does
				// not vouch for the submitted document.
				if ((sig.SignatureOptions & SignatureOptions.IncludeSoapBody) != SignatureOptions.IncludeSoapBody) 
					continue;
				
				// The first body-covering signature made with an X509 token is returned;
				// signatures using other token kinds are skipped and the scan goes on.
				token = sig.SecurityToken as X509SecurityToken;
				if (token != null)
					return token;
			}

			return null;			
		}

	}
}
