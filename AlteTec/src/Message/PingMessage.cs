/*
 * Message with no payload: it writes an empty byte array and ignores any bytes it is given.
 */
using System;
using AlteTec.Processors;

namespace AlteTec.Message
{
  [MessageId("{21F1A09E-DB8E-49A1-B197-BB09BE130DDF}")]
  public class PingMessage : ShortMessage
  {
    public PingMessage(ProcessorBase aOwningProcessor) : base(aOwningProcessor)
    {
    }

    public override byte[] GetBytes()
    {
      return new Byte[0];
    }

    public override void FromBytes(byte[] aBytes)
    {
    }
  }
}
