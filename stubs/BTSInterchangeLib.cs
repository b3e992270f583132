// Stand-in for BizTalk Server: Submit prints a new handle with its channel
using System;

namespace Microsoft.BizTalk.BTSInterchangeLib
{
	public enum BIZTALK_OPENNESS_TYPE { BIZTALK_OPENNESS_TYPE_NOTOPEN }

	public class InterchangeClass
	{
		public string Submit(BIZTALK_OPENNESS_TYPE openness, string document, string docName,
			string sourceQualifier, string sourceID, string destQualifier, string destID,
			string channel, string filePath, string envelopeName, int passThrough) {
			string handle = Guid.NewGuid().ToString("B");
			Console.WriteLine(handle + " " + channel);
			return handle;
		}
	}
}
