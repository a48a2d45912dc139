/*
 * Holds the status, command name and error details of an RPC response. Writes them as an Envelope
 * element into a QML node and adds server time and elapsed time when serializing.
 */
using System;
using System.Globalization;
using Elravo.Utils.Data;
using Elravo.Utils.Qml;

namespace AlteTec.Rpc
{
	public class ResponseEnvelope : IQmlSerializable
	{
        private readonly Int64 mStartTime;

#region Properties
		public RpcStatusCode StatusCode { get; set; }
		public String ErrorText { get; set; }
		public String CommandName { get; set; }
		public PropertyDictionary ErrorTags { get; private set; }
#endregion

		public ResponseEnvelope()
		{
			ErrorText = String.Empty;
            // The start time is taken here, so ExecutionTime measures from creating the envelope
            // to serializing it.
            mStartTime = DateTime.UtcNow.Ticks;
			StatusCode = RpcStatusCodes.NoError;

			ErrorTags = new PropertyDictionary();
		}

#region IQmlSerializable Memebers
	    public void AddToQml(QmlElementNode aNode)
		{
			QmlElementNode lEnvelope = new QmlElementNode("Envelope");
			aNode.AddNode(lEnvelope);

			QmlElementNode lCodeNode = new QmlElementNode("StatusCode", "Value", StatusCode.Value.ToString());
			lCodeNode.AddSmartText(StatusCode.Name);
			lEnvelope.AddNode(lCodeNode);
			lEnvelope.AddNode("CommandName", "Value", CommandName);

			if (String.IsNullOrEmpty(ErrorText) == false)
			{
                // A "]]>" in the text would end the CDATA section early, so it is broken up. This
                // also changes the stored ErrorText.
                ErrorText = ErrorText.Replace("]]>", "]] >");

				QmlElementNode lErrorText = new QmlElementNode("ErrorText");
				lEnvelope.AddNode(lErrorText);
				lErrorText.AddNode(new QmlCDataNode(ErrorText));
			}

			if (ErrorTags.Count > 0)
			{
				lEnvelope.AddNode("Tags", "Value", ErrorTags.DumpToString());
			}

			lEnvelope.AddNode("ServerTime", "Value", DateTime.UtcNow.ToString());
			// Ticks are 100 ns, so dividing by 10,000,000 gives seconds: 15,000,000 ticks print as
			// 1.5.
			lEnvelope.AddNode("ExecutionTime", "Value", string.Format(CultureInfo.InvariantCulture, "{0:g}", (double)(DateTime.UtcNow.Ticks - mStartTime)/10000000.0));
		}
#endregion
	}
}
