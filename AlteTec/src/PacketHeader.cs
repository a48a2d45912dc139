/*
 * Packet flags and the packed packet header; with Pack=1 its fields take 4+1+1+2+2+2+4 = 16 bytes
 * in declaration order, with no padding.
 */
using System;
using Elravo.Utils.StaticUtils;
using System.Runtime.InteropServices;

namespace AlteTec
{
  #region PacketFlags
  [Flags]
  public enum PacketFlags : ushort
  {
    FirstPacket = 0x0001,
    LastPacket = 0x0002
  }
  #endregion

  [StructLayout( LayoutKind.Sequential, Pack = 1 )]
  public struct PacketHeader
  {
    public UInt32 mSyncMark;
    public Byte mVersion;
    public Byte mPacketSequenceNumber;
    public PacketFlags mFlags;
    public UInt16 mDataLength;
    public UInt16 mShortMessageId;
    public UInt32 mHeaderCrc;
  }
}
