/*
 * Message flags, priority levels and the fixed binary message header; Pack=1 removes padding, so
 * the header takes 8+8+8+4+4+2 = 34 bytes in field order.
 */
using System;
using System.Security.Cryptography;
using Elravo.Utils.StaticUtils;
using System.Runtime.InteropServices;

namespace AlteTec
{
  /// <summary>
  /// Flags combine bitwise, e.g. a compressed query is 0x0009.
  /// </summary>
  [Flags]
  public enum MessageFlags : UInt16
  {
    QueryMessage = 0x0001,
    ResponseMessage = 0x0002,
    OneWayMessage = 0x0004,
    CompressedMessage = 0x0008
  }

  public enum MessagePriority
  {
    Urgent,
    Normal,
    Background
  }

  public enum ProcessorPriority
  {
    Realtime,
    Normal,
    Background
  }

  [StructLayout(LayoutKind.Sequential, Pack=1)]
  public struct MessageHeader
  {
    public Int64 mMessageLength;
    public UInt64 mMessageType;
    public UInt64 mProcessorId;
    public Int32 mMessageId;
    public Int32 mReponseToMessage;
    public MessageFlags mFlags;
  }
}
