using System.Net.Security;
using System.IO;
using System.Net.Sockets;
using System.Text;
using AlteTec.Transporter;
using AlteTec.Utils;
using Elravo.Utils;
using Elravo.Utils.StaticUtils;

namespace AlteTec
{
  /// <summary>
  /// Connection endpoint, holds the data stream of the connection, its transporter info and a line reader on top of the stream
  /// </summary>
  public abstract class AclEndpointBase
  {
    /// <summary>
    /// Implementations keep the description and resolve it only when Connect runs, so this call
    /// does no network work.
    /// </summary>
    public abstract void SetRemoteEndpoint(EndpointDescription aDescription);
    public abstract void Connect();
    public abstract void Accept();
    public abstract bool IsConnected();
    public abstract bool CanRead();

    public AuthenticatedStream DataStream { get; set; }

    public TransporterInfo TransporterInfo { get; set; }

    /// <summary>
    /// Closes only the data stream; an attached reader stays set until DetachReader is called, and
    /// ReadLine keeps using it.
    /// </summary>
    public void Close()
    {
      if (DataStream != null)
      {
        DataStream.Close();
      }
    }

    /// <summary>
    /// just wants streams, and sets its own options, which makes it
    /// way easier to set up reading
    /// </summary>
    public void AttachReader()
    {
      // wrap DataStream so that closing the reader leaves it open; it is read byte by byte, as a
      // StreamReader buffers at least 128 bytes and would swallow what follows the line (the TLS
      // handshake after STARTTLS)
      mReader = new StreamReader(new ByteWiseStream(DataStream), Encoding.UTF8, false, 1
      );
    }

    /// <summary>
    /// Hands out at most one byte per read.
    /// </summary>
    private class ByteWiseStream : NonClosingStreamWrapper
    {
      public ByteWiseStream(Stream aInner) : base(aInner)
      {
      }

      public override int Read(byte[] aBuffer, int aOffset, int aCount)
      {
        return base.Read(aBuffer, aOffset, aCount > 1 ? 1 : aCount);
      }
    }

    /// <summary>
    /// Must follow AttachReader; with no reader attached, mReader is null and this call throws.
    /// </summary>
    public void DetachReader()
    {
      mReader.Close();
      mReader = null;
    }

    private TextReader mReader;

    #region Request Reader

    /// <summary>
    /// Returns null both when no reader is attached and at end of stream, so callers cannot tell
    /// the two apart.
    /// </summary>
    public string ReadLine()
    {
      if (mReader == null)
      {
        return null;
      }
      return mReader.ReadLine();
    }

    #endregion
  }
}
