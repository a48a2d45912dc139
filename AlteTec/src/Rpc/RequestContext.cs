/*
 * Bundles what a handler needs for one request: the processor, sender, message and session, an
 * initially empty target list, and a response slot for the handler to fill.
 */
using AlteTec.Message;
using AlteTec.Processors;
using Elravo.Utils.Data;

namespace AlteTec.Rpc
{
	public class RequestContext
	{
        private readonly MessageBase mMessage;

		public PropertyDictionary Properties
		{
			// When the message is not a CommandMessage, CommandMessage is null and reading
			// Properties throws NullReferenceException.
			get { return CommandMessage.Properties; }
		}

		public CommandMessage CommandMessage
		{
			get { return mMessage as CommandMessage; }
		}

		public MessageBase Message
		{
			get { return mMessage; }
		}

		public int SenderId { get; private set; }

		public Session Session { get; private set; }

		public RpcProcessorBase Processor { get; private set; }

		public TargetList Targets { get; private set; }

		public MessageBase Response { get; set; }

		public RequestContext(RpcProcessorBase aProcessor, int aSenderId, MessageBase aMessage, Session aSession)
		{
			mMessage = aMessage;
			SenderId = aSenderId;
			Session = aSession;
			Processor = aProcessor;
			Targets = new TargetList();
			Response = null;
		}
	}
}
