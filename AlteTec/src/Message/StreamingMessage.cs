/*
 * A message that MessageInfo hands out no packets for.
 */
namespace AlteTec.Message
{
    using AlteTec.Processors;

    public class StreamingMessage : MessageBase
    {
        public StreamingMessage(ProcessorBase aOwningProcessor)
            : base(aOwningProcessor)
        {
        }
    }
}
