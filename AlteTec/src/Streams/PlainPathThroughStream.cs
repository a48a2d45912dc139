/*
 * Passes reads and writes straight to an inner stream while presenting it as an
 * AuthenticatedStream that reports no authentication, encryption or signing, so an unsecured
 * connection fits where an authenticated stream is expected. Seeking, length and position are not
 * supported; flushing and timeouts go to the inner stream. Read turns an interrupted blocking
 * call, or an IOException on a network stream that turns out to be disposed, into a zero-byte
 * read, which callers see as end of stream.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;

namespace AlteTec.Streams
{
  /// <summary>
  /// Wraps a stream and just does nothing
  /// </summary>
  public class PlainPathThroughStream : AuthenticatedStream
  {
    public PlainPathThroughStream(Stream aInnerStream, bool aLeaveInnerStreamOpen) 
      : this(aInnerStream, aLeaveInnerStreamOpen, false)
    {
      
    }

    /// <summary>
    /// mIsServer only feeds IsServer; the two-argument constructor passes false.
    /// </summary>
    public PlainPathThroughStream(Stream aInnerStream, bool aLeaveInnerStreamOpen, bool aIsServer) 
      : base(aInnerStream, aLeaveInnerStreamOpen)
    {
      mIsServer = aIsServer;
    }

    #region Stream implemenation

    public override void Flush()
    {
      InnerStream.Flush();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
      throw new NotSupportedException();
    }

    public override int Read(byte[] aBuffer, int aOffset, int aCount)
    {
      try
      {
        return InnerStream.Read( aBuffer, aOffset, aCount );
      }
      catch( IOException e )
      {
        // 10004 == WSAEINTR, the blocking call was interrupted
        var socketException = e.InnerException as SocketException;
        // An interrupted read is reported as 0 bytes, the normal end-of-stream result, rather than
        // as an exception.
        if( socketException != null && socketException.ErrorCode == 10004 )
        {
          return 0;
        }

        // if an exception occured and the socket is in "available" after the read, there might be something wrong
        var networkStreamInner = InnerStream as NetworkStream;
        // For a NetworkStream, reading DataAvailable shows whether it has been disposed; that case
        // also ends the stream with 0, while any other IOException is rethrown.
        if( networkStreamInner != null )
        {
          try
          {
            bool dataAvailable = networkStreamInner.DataAvailable;
          }
          catch (ObjectDisposedException)
          {
            return 0;
          }
        }
        // A bare throw keeps the original exception and its stack trace.
        throw;
      }
    }

    public override void Write(byte[] aBuffer, int aOffset, int aCount)
    {
      InnerStream.Write(aBuffer, aOffset, aCount);
    }

    #endregion

    #region Properties

    #region Stream

    public override bool CanRead
    {
      get
      {
        return InnerStream.CanRead;
      }
    }
    public override bool CanSeek
    {
      get
      {
        return false;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return InnerStream.CanWrite;
      }
    }

    public override long Length
    {
      get
      {
        throw new NotSupportedException();
      }
    }

    public override long Position
    {
      get
      {
        throw new NotSupportedException();
      }
      set
      {
        throw new NotSupportedException();
      }
    }

    public override int ReadTimeout
    {
      get
      {
        return InnerStream.ReadTimeout;
      }
      set
      {
        InnerStream.ReadTimeout = value;
      }
    }

    public override int WriteTimeout
    {
      get
      {
        return InnerStream.WriteTimeout;
      }
      set
      {
        InnerStream.WriteTimeout = value;
      }
    }

    #endregion



    #region AuthenticatedStream

    /// <summary>
    /// The authentication, encryption and signing flags are all constant false, since data passes
    /// through unchanged.
    /// </summary>
    public override bool IsAuthenticated
    {
      get
      {
        return false;
      }
    }

    public override bool IsMutuallyAuthenticated
    {
      get
      {
        return false;
      }
    }

    public override bool IsEncrypted
    {
      get
      {
        return false;
      }
    }

    public override bool IsSigned
    {
      get
      {
        return false;
      }
    }

    private readonly bool mIsServer;
    public override bool IsServer
    {
      get
      {
        return mIsServer;
      }
    }

    #endregion

    #endregion
  }
}
