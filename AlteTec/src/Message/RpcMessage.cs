/*
 * Represents an RPC response as a QML document. The document's root holds an Envelope element,
 * which carries status, error text, execution time and tags, and a Content element for the
 * payload. The properties read those values out of the envelope on demand, and the full
 * constructor builds the document from envelope and payload objects.
 */
namespace AlteTec.Message
{
    using System;
    using AlteTec.Processors;
    using AlteTec.Rpc;
    using Elravo.Utils.Data;
    using Elravo.Utils.Qml;

    [MessageId("{D10E5DEF-76DD-4390-B577-8D0F83F5BDB0}")]
    public class RpcMessage : QmlMessage
    {
        private PropertyDictionary mErrorTags;

        public RpcStatusCode StatusCode
        {
            // A missing Value attribute yields -1, which is passed to GetCode like any other
            // number.
            get { return RpcStatusCodes.GetCode(Envelope["StatusCode"].Attributes["Value", -1]); }
        }

        public string ErrorText
        {
            get 
            {
                // Returns null when the envelope has no ErrorText element, instead of failing on
                // the missing node.
                QmlElementNode result = Envelope["ErrorText"];
                if (result == null)
                {
                    return null;
                }
                return Envelope["ErrorText"].InnerText; 
            }
        }

        public QmlElementNode Envelope
        {
            get { return Document.DocumentElement["Envelope"]; }
        }

        public QmlElementNode Content
        {
            get { return Document.DocumentElement["Content"]; }
        }

        public string ExecutionTimeString
        {
            get { return Envelope["ExecutionTime", "Value", string.Empty]; }
        }

        /// <summary>
        /// The tags are parsed once from the envelope's Tags Value attribute and then cached. Later
        /// changes to the document don't show up here. A missing attribute is imported as an empty
        /// string.
        /// </summary>
        public PropertyDictionary ErrorTags
        {
            get
            {
                if (mErrorTags != null)
                {
                    return mErrorTags;
                }

                PropertyDictionary dict = new PropertyDictionary();
                string tags = Envelope["Tags", "Value", string.Empty];
                dict.ImportFromString(tags);
                mErrorTags = dict;
                return dict;
            }
        }

        public Exception RequestException { get; set; }

        public RpcMessage(ProcessorBase aProcessor)
            : base(aProcessor)
        {
        }

        /// <summary>
        /// The root is named aRootTagName, or "Response" when that is null. Null envelope or
        /// payload arguments are replaced by default instances, so both still write themselves
        /// under the root.
        /// </summary>
        public RpcMessage(ProcessorBase aProcessor, ResponseEnvelope aEnvelope, ResponsePayload aPayload, string aRootTagName, bool aAllowCompression)
            : base(aProcessor, aAllowCompression)
        {
            Document.AddNode(new QmlElementNode(aRootTagName ?? "Response"));

            ResponseEnvelope envelope = aEnvelope ?? new ResponseEnvelope();
            envelope.AddToQml(Document.DocumentElement);

            ResponsePayload payload = aPayload ?? new ResponsePayload();
            payload.AddToQml(Document.DocumentElement);
        }
    }
}
