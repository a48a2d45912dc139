/*
 * Carries one connection's binary message traffic in both directions. CreatePackets splits a
 * serialized, optionally gzip-compressed message into packets, each with a sync-marked header
 * ending in a CRC and a CRC after its data, with the message header inside the first packet;
 * WritePacket and WritePing put bytes on the stream. StartReading starts a background thread whose
 * ReaderLoop reads four-byte marks, skips pings, resyncs byte by byte on unknown marks and calls
 * ReadPacket on sync marks. ReadPacket checks both CRCs, assembles packets per short message id
 * until the last one, then builds the message and hands it on as a response or to the received
 * callback. Errors in the reader end in CloseConnection, whose shutdown flag stops the read loops.
 */
using AlteTec.Utils;
using Elravo.Utils;
using Elravo.Utils.Data;
using Elravo.Utils.Logger;
using Elravo.Utils.StaticUtils;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace AlteTec.Message
{
    public class ConnectionInfo : IComparable
    {
        /// <summary>
        /// The owning connection: its DataStream is read and written here, and its CloseConnection
        /// is called on any read or write failure.
        /// </summary>
        internal readonly AclConnection mConnection;
        readonly MessageReceived mMessageReceivedCallback;

        /// <summary>
        /// One buffer of MessageBase.MaxPacketSize bytes, reused for every packet. It holds the
        /// mark and packet header at the start, then the packet data and its CRC.
        /// </summary>
        private readonly byte[] mReceiveBuffer = null;
        /// <summary>
        /// Messages still being assembled, keyed by the 16-bit short message id from the packet
        /// header. An entry is added on a first packet and removed on the last packet or on any
        /// error.
        /// </summary>
        private readonly Dictionary<int, MessageReceiveContext> mPendingMessages = new Dictionary<int, MessageReceiveContext>();
        private MessageHandler mHandler = null;
        /// <summary>
        /// Header of the packet being processed, shared by ReadPacket and SetupMessage.
        /// </summary>
        private PacketHeader mCurrentPacketHeader;
        private MessageHeader mCurrentMessageHeader;
        private Thread mReaderThread = null;

        public ConnectionState State { get { return mConnection.State; } }
        /// <summary>
        /// LastPacketSendTime starts at tick 0 in the constructor and is set to UTC now after each
        /// successful write.
        /// </summary>
        public DateTime LastMessageReceivedTime { get; set; }
        public DateTime LastPacketSendTime { get; set; }

        public int Id { get; private set; }

        public ConnectionInfo(AclConnection aConnection, MessageReceived aReceivedCallback)
        {
            mConnection = aConnection;
            mMessageReceivedCallback = aReceivedCallback;
            mReceiveBuffer = new byte[MessageBase.MaxPacketSize];
            // Ids come from a static counter incremented atomically. The first instance gets 1,
            // and each later one in the process gets the next value; ToString and CompareTo use
            // it.
            Id = Interlocked.Increment(ref sIdCounter);
            mPendingMessages = new Dictionary<int, MessageReceiveContext>();
            LastPacketSendTime = new DateTime(0);
        }

        /// <summary>
        /// Must be called before any data is read. It stores the handler whose logger the read path
        /// uses and clears the shutdown flag, then starts the reader as a background thread, which
        /// does not keep the process alive.
        /// </summary>
        internal void StartReading(MessageHandler aHandler)
        {
            mHandler = aHandler;
            mShutdownConnection = false;

            mReaderThread = new Thread(ReaderLoop)
                            {
                                IsBackground = true, Name = "CR_" + mConnection.Info.Id
                            };
            mReaderThread.Start();

        }

        /// <summary>
        /// Set by CloseConnection and polled by ReadData and ReaderLoop; volatile so the reader
        /// thread sees a value written by another thread.
        /// </summary>
        volatile bool mShutdownConnection;

        /// <summary>
        /// read <c>aLength</c> of data from the stream into the buffer starting at <c>aOffset</c>
        /// </summary>
        /// <returns>false, if reading was aborted</returns>
        private bool ReadData(byte[] aBuffer, int aOffset, int aLength)
        {
            int bytesRead = 0;
            // Loops until all aLength bytes are read. A partial read moves the offset forward, and
            // a zero-byte read means the peer closed the connection.
            while (!mShutdownConnection)
            {
                try
                {
                    bytesRead = mConnection.DataStream.Read(aBuffer, aOffset, aLength);
                    if (bytesRead == aLength)
                        return true;
                    
                    // Zero bytes means the stream reached its end: the connection is closed, and
                    // the loop exits to return false.
                    if (bytesRead == 0)
                    {
                        CloseConnection(null);
                        break;
                    }
                    // A short read continues where it stopped. For example, asking for 4 bytes and
                    // getting 3 moves the offset by 3 and asks for 1 more.
                    aOffset += bytesRead;
                    aLength -= bytesRead;
                }
                catch (ObjectDisposedException)
                {
                    // this can happen if the connectiongets closed by the server because of bad data
                    // in the connection stream, therefor, we just catch ogt and terminate the read thread
                    mHandler.CommLogger.Warning("{0}: Closing connection {1} due to an 'ObjectDisposedExeption'", StringUtils.ThreadIdName(Thread.CurrentThread), Id);
                    return false;
                }
                catch (System.IO.IOException e)
                {
                    // Only socket errors inside an IOException are inspected. Reset or aborted
                    // closes the connection and stops reading. TryAgain or WouldBlock waits 5 ms
                    // and retries the same read. Any other socket error is logged and rethrown to
                    // ReaderLoop, which closes the connection with it.
                    if (e.InnerException != null && e.InnerException is SocketException)
                    {
                        SocketException se = e.InnerException as SocketException;
                        SocketError sec = se.SocketErrorCode;
                        if (sec == SocketError.ConnectionReset || sec == SocketError.ConnectionAborted)
                        {
                            mHandler.CommLogger.Info("{0}: Catched a socket exception with error code {1} (Native: {2}) connection was closed.", StringUtils.ThreadIdName(Thread.CurrentThread), sec, se.NativeErrorCode);
                            CloseConnection(null);
                            break;
                        }

                        if (sec != SocketError.TryAgain && sec != SocketError.WouldBlock)
                        {
                            mHandler.CommLogger.Warning("{0}: Catched a socket exception with error code {1} (Native: {2})", StringUtils.ThreadIdName(Thread.CurrentThread), sec, se.NativeErrorCode);
                            throw;
                        }
                        else
                        {
                            mHandler.CommLogger.Warning("{0}: Catched a socket exception with error code {1} (Native: {2}) retrying", StringUtils.ThreadIdName(Thread.CurrentThread), sec, se.NativeErrorCode);
                            try
                            {
                                Thread.Sleep(5);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            // Reached after a shutdown request or a closed stream; false tells the caller to stop
            // without treating it as an error.
            mHandler.CommLogger.Info("{0}: Leaving reader {1} due to a shutdown request or closed connction.", StringUtils.ThreadIdName(Thread.CurrentThread), Id);
            return false;
        }

        /// <summary>
        /// Sets the shutdown flag first so both read loops stop. It then logs either the exception
        /// or a graceful close, asks the connection to close, and waits up to two seconds for the
        /// reader thread before dropping the reference.
        /// </summary>
        private void CloseConnection(Exception aException)
        {
            mShutdownConnection = true;
            if (aException != null)
            {
                mHandler.CommLogger.DumpException(aException, "{0}: Closing connection {1} due to an exception", StringUtils.ThreadIdName(Thread.CurrentThread), Id);
            }
            else
            {
                mHandler.CommLogger.Info("{0}: Gracefully closing connection {1}", StringUtils.ThreadIdName(Thread.CurrentThread), Id);
            }
            mConnection.CloseConnection(aException, true);
            mReaderThread.Join(2000);
            mReaderThread = null;
        }

        /// <summary>
        /// Each pass reads a 4-byte mark into offset 0 of the buffer. A ping mark needs nothing
        /// more, a sync mark means a packet header follows, and anything else starts a resync. Any
        /// exception from reading or parsing ends the loop and closes the connection with that
        /// exception.
        /// </summary>
        private void ReaderLoop()
        {
            string threadName = StringUtils.ThreadIdName(Thread.CurrentThread);
            try
            {
                while (!mShutdownConnection)
                {
                    if (!ReadData(mReceiveBuffer, 0, 4))
                    {
                        mHandler.CommLogger.Trace("{0}: mark reading returned false.", threadName);
                        break;
                    }

                    bool receiveDone = false;
                    while (!receiveDone)
                    {
                        // The mark is rebuilt from the first four buffer bytes on every inner
                        // pass, so after a resync shift the next candidate is tested.
                        uint mark = (uint)CryptoUtils.GetIntFromBytes(mReceiveBuffer, 0);

                        switch (mark)
                        {
                            case Consts.PingMark:
                                receiveDone = true;
                                break;

                            case Consts.SyncMark:
                                if (!ReadPacket())
                                {
                                    mHandler.CommLogger.Trace("{0}: packet reading returned false.", threadName);
                                    receiveDone = true;
                                    break;
                                }

                                receiveDone = true;
                                break;

                            default:
                                mHandler.CommLogger.Warning(string.Format("Corrupt data encountered. {0:X8} is no valid mark, trying to re-sync", mark));

                                // Resync slides a four-byte window by one byte. Bytes 1 to 3 move
                                // to 0 to 2, and one new byte is read into position 3. One stray
                                // byte before a sync mark is dropped after a single shift, and the
                                // next pass finds the mark. The inner loop repeats until a known
                                // mark appears or a read fails.
                                mReceiveBuffer[0] = mReceiveBuffer[1];
                                mReceiveBuffer[1] = mReceiveBuffer[2];
                                mReceiveBuffer[2] = mReceiveBuffer[3];
                                if (!ReadData(mReceiveBuffer, 3, 1))
                                    receiveDone = true;
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CloseConnection(e);
            }

            mHandler.CommLogger.Trace("{0}: reader thread died.", threadName);
        }

        /// <summary>
        /// Assembly state of one message. It holds the header from its first packet, the body grown
        /// as packets arrive, the next expected sequence number, how many body bytes are filled,
        /// and the header and CRC bytes counted for the log line.
        /// </summary>
        class MessageReceiveContext
        {
            public MessageHeader mMessageHeader;
            public byte[] mMessageBody;
            public byte mExpectedPacketSequenceNr;
            public int mDataOffset;
            public int mOverheadSize;
        }

        private bool ReadPacket()
        {
            // The mark is already at offset 0, so only the rest of the packet header is read
            // behind it, leaving the whole header at the buffer start for unmarshalling.
            if (!ReadData(mReceiveBuffer, 4, MessageBase.PacketHeaderSize - 4))
                return false;

            mCurrentPacketHeader = MarshallingHelper.StructFromBytes<PacketHeader>(mReceiveBuffer, 0);
            if (mCurrentPacketHeader.mSyncMark != Consts.SyncMark)
                throw new Exception(string.Format("Corrupt data encountered. {0:X8} is not the expected packet sync mark", mCurrentPacketHeader.mSyncMark));
            
            // The header CRC covers the header except its last four bytes. Those bytes hold the
            // CRC, most significant byte first, the same way CreatePackets writes it.
            Crc32 crc32 = new Crc32();
            crc32.Start();
            crc32.Append(mReceiveBuffer, 0, MessageBase.PacketHeaderSize - 4);
            uint calcedCrc = crc32.Finish();
            if (mReceiveBuffer[MessageBase.PacketHeaderSize - 4 + 0] != (byte)(calcedCrc >> 24) ||
                mReceiveBuffer[MessageBase.PacketHeaderSize - 4 + 1] != (byte)(calcedCrc >> 16) ||
                mReceiveBuffer[MessageBase.PacketHeaderSize - 4 + 2] != (byte)(calcedCrc >> 8) ||
                mReceiveBuffer[MessageBase.PacketHeaderSize - 4 + 3] != (calcedCrc & 0xff))
            {
                throw new Exception("Corrupt data encountered (Header CRC check failed)");
            }

            // mDataLength counts body bytes only, and a first packet also carries the message
            // header. For example, 968 body bytes with a 32-byte message header gives 1000 bytes,
            // and 4 more are read for the CRC.
            int dataLength = mCurrentPacketHeader.mDataLength;
            if ((mCurrentPacketHeader.mFlags & PacketFlags.FirstPacket) != 0)
                dataLength += MessageBase.MessageHeaderSize;
            // Rejects a length that would run past the end of the receive buffer before anything
            // is read into it.
            if (dataLength + 4 > mReceiveBuffer.Length - MessageBase.PacketHeaderSize)
                throw new Exception(string.Format("Corrupt data encountered. Packet data length {0} exceeds the receive buffer", dataLength));

            // packet crc is appended to the packet
            if (!ReadData(mReceiveBuffer, MessageBase.PacketHeaderSize, dataLength + 4))
                return false;

            try
            {
                int bytesRead = dataLength + 4;
                crc32 = new Crc32();
                crc32.Start();
                // The body CRC covers everything between the packet header and the CRC, including
                // the message header on a first packet.
                crc32.Append(mReceiveBuffer, MessageBase.PacketHeaderSize, bytesRead - 4);
                calcedCrc = crc32.Finish();
                if (mReceiveBuffer[MessageBase.PacketHeaderSize + bytesRead - 4 + 0] != (byte)(calcedCrc >> 24) ||
                    mReceiveBuffer[MessageBase.PacketHeaderSize + bytesRead - 4 + 1] != (byte)(calcedCrc >> 16) ||
                    mReceiveBuffer[MessageBase.PacketHeaderSize + bytesRead - 4 + 2] != (byte)(calcedCrc >> 8) ||
                    mReceiveBuffer[MessageBase.PacketHeaderSize + bytesRead - 4 + 3] != (calcedCrc & 0xff))
                {
                    throw new Exception("Corrupt data encountered (Body CRC check failed)");
                }

                bool firstPacket = (mCurrentPacketHeader.mFlags & PacketFlags.FirstPacket) != 0;
                bool lastPacket = (mCurrentPacketHeader.mFlags & PacketFlags.LastPacket) != 0;

                int packDataOfs = MessageBase.PacketHeaderSize;
                // A first packet creates and registers a new context and moves packDataOfs past
                // the message header. A later packet must find its context by short id; otherwise
                // the dictionary lookup throws and the connection is closed.
                MessageReceiveContext context = firstPacket ? SetupMessage(bytesRead, ref packDataOfs) : mPendingMessages[mCurrentPacketHeader.mShortMessageId];
                // The short id must equal the low 16 bits of the message id, as CreatePackets
                // builds it. The sequence number must be exactly the next expected one, so a
                // missing, repeated or reordered packet aborts the message.
                if (mCurrentPacketHeader.mShortMessageId != (ushort)context.mMessageHeader.mMessageId)
                    throw new System.Exception("packet & message id do not match, data corrupted");
                if (mCurrentPacketHeader.mPacketSequenceNumber != context.mExpectedPacketSequenceNr)
                    throw new Exception(string.Format("Corrupt message, sequence number invalid. Found: {0} expected {1}", mCurrentPacketHeader.mPacketSequenceNumber, context.mExpectedPacketSequenceNr));

                // requiredLength is where this packet's data will end in the body; it may never
                // pass the announced message length.
                int requiredLength = context.mDataOffset + mCurrentPacketHeader.mDataLength;
                if (requiredLength > context.mMessageHeader.mMessageLength)
                    throw new Exception(string.Format("Corrupt message, received data ({0}) exceeds the announced message length ({1}).", requiredLength, context.mMessageHeader.mMessageLength));
                if (requiredLength > context.mMessageBody.Length)
                {
                    // The body at least doubles but never exceeds the announced length. With an
                    // announced length of 2000 and packets of 968, 1000 and 32 bytes, the sizes go
                    // 0→968 (max(968,0)), 968→1968 (max(1968,1936)), then 1968→2000
                    // (min(2000,3936)).
                    int newSize = (int)Math.Min(context.mMessageHeader.mMessageLength, Math.Max(requiredLength, context.mMessageBody.Length * 2L));
                    Array.Resize(ref context.mMessageBody, newSize);
                }

                Array.Copy(mReceiveBuffer, packDataOfs, context.mMessageBody, context.mDataOffset, mCurrentPacketHeader.mDataLength);
                context.mDataOffset += mCurrentPacketHeader.mDataLength;
                // Counts the packet header and body CRC of every packet; the message header was
                // already counted in SetupMessage.
                context.mOverheadSize += MessageBase.PacketHeaderSize + 4;

                mHandler.CommLogger.Trace("{0}: Packet # {1} received for Message {2} in response to {3}", StringUtils.ThreadIdName(Thread.CurrentThread), mCurrentPacketHeader.mPacketSequenceNumber, context.mMessageHeader.mMessageId, context.mMessageHeader.mReponseToMessage);
                // On the last packet the filled length must equal the announced length exactly.
                // The context is removed before the message is built, so a later first packet can
                // reuse the short id.
                if (lastPacket)
                {
                    if (context.mDataOffset != context.mMessageHeader.mMessageLength)
                        throw new Exception(string.Format("Corrupt message, received data ({0}) does not match the announced message length ({1}).", context.mDataOffset, context.mMessageHeader.mMessageLength));
                    mPendingMessages.Remove(mCurrentPacketHeader.mShortMessageId);
                    if ((context.mMessageHeader.mFlags & MessageFlags.OneWayMessage) == 0)
                    {
                        // Keep-alive messages have no processor, so a fresh KeepAliveMessage goes
                        // to the callback without parsing the body.
                        if (context.mMessageHeader.mMessageType == KeepAliveMessage.KeepAliveMessageId)
                        {
                            mMessageReceivedCallback(this, new MessageReceivedEventArgs(new KeepAliveMessage(null)));
                        }
                        else
                        {
                            // The header's processor id and type id select the message class. An
                            // unknown type yields UnknownMessage, which is still filled and
                            // delivered.
                            MessageBase msg = mConnection.Manager.GetProcessor(context.mMessageHeader.mProcessorId).NewMessage(context.mMessageHeader.mMessageType);
                            if (msg is UnknownMessage)
                                mConnection.Manager.Logger.Warning("Unable to create required for MsgTypeId: {0}, Reading as anonymous message.", context.mMessageHeader.mMessageType);

                            msg.MessageId = context.mMessageHeader.mMessageId;
                            msg.IsQuery = (context.mMessageHeader.mFlags & MessageFlags.QueryMessage) == MessageFlags.QueryMessage;
                            msg.IsResponse = (context.mMessageHeader.mFlags & MessageFlags.ResponseMessage) == MessageFlags.ResponseMessage;
                            msg.IsCompressed = (context.mMessageHeader.mFlags & MessageFlags.CompressedMessage) == MessageFlags.CompressedMessage;

                            (msg as ShortMessage).FromBytes(msg.IsCompressed ? ConversionUtils.DecompressGzip(context.mMessageBody) : context.mMessageBody);

                            // The body length here equals the announced length. Growth was capped
                            // at it, and the last-packet check made the filled offset match it, so
                            // FromBytes above saw exactly the message bytes.
                            int msgsize = context.mMessageBody.Length;
                            int totalsize = msgsize + context.mOverheadSize;
                            int overhead = context.mOverheadSize;

                            // Packet count is the current sequence number plus one, because the
                            // counter is only advanced after this block. The percentage is
                            // overhead over body plus overhead; for example, 100 overhead bytes on
                            // a 1900-byte body gives 100 * 100 / 2000 = 5.00%.
                            mHandler.CommLogger.Trace("{5}: Message of type '{0}' received, # of packets= {1}, datalen={2:N0} bytes, overhead={3:N0} bytes ({4:N2}%)", msg.GetType().FullName, context.mExpectedPacketSequenceNr + 1, msgsize, overhead, (overhead * 100.0 / totalsize), StringUtils.ThreadIdName(Thread.CurrentThread));


                            // Responses go to the handler with the query id taken from the header.
                            // Everything else goes to the received callback, whose exceptions are
                            // caught and ignored so the reader loop keeps running.
                            if (msg.IsResponse)
                            {
                                msg.QueryMessageId = context.mMessageHeader.mReponseToMessage;
                                mHandler.ResponseReceived(msg);
                            }
                            else
                            {
                                try
                                {
                                    mMessageReceivedCallback(this, new MessageReceivedEventArgs(msg));
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }

                // Advanced after every accepted packet, so the next packet of this message must
                // carry the following number.
                context.mExpectedPacketSequenceNr++;
            }
            catch (Exception)
            {
                // Any failure drops the partly assembled message for this short id before
                // rethrowing; ReaderLoop then closes the connection.
                mPendingMessages.Remove(mCurrentPacketHeader.mShortMessageId);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Reads the message header that follows the packet header and registers a new context
        /// under the short id, replacing any earlier one with that id. It then moves packDataOfs
        /// past the message header so the caller copies only body bytes. One-way messages are
        /// refused with NotSupportedException, and a negative length counts as corruption.
        /// </summary>
        private MessageReceiveContext SetupMessage(int bytesRead, ref int packDataOfs)
        {
            if (bytesRead < mCurrentPacketHeader.mDataLength + 4 + MessageBase.MessageHeaderSize)
                throw new Exception(string.Format("Corrupt message, bytes read ({0}) does not match expected ({1}) size.", bytesRead, mCurrentPacketHeader.mDataLength + 4 + MessageBase.MessageHeaderSize));

            mCurrentMessageHeader = MarshallingHelper.StructFromBytes<MessageHeader>(mReceiveBuffer, MessageBase.PacketHeaderSize);
            bool onewayMsg = (mCurrentMessageHeader.mFlags & MessageFlags.OneWayMessage) != 0;
            MessageReceiveContext context = new MessageReceiveContext();
            mPendingMessages[mCurrentPacketHeader.mShortMessageId] = context;
            if (!onewayMsg)
            {
                context.mMessageHeader = mCurrentMessageHeader;
                if (context.mMessageHeader.mMessageLength < 0)
                    throw new Exception(string.Format("Corrupt message, invalid message length {0}.", context.mMessageHeader.mMessageLength));
                context.mMessageBody = new byte[0];
                context.mExpectedPacketSequenceNr = 0;
                context.mDataOffset = 0;
                packDataOfs += MessageBase.MessageHeaderSize;
                context.mOverheadSize += MessageBase.MessageHeaderSize;
            }
            else
            {
                throw new NotSupportedException("Streaming messages are not supported by now");
            }

            return context;
        }

        /// <summary>
        /// Builds every wire packet of a message up front for WritePacket to send. A null processor
        /// marks a keep-alive message, which is sent with processor id 0 and the keep-alive type
        /// id.
        /// </summary>
        public List<Packet> CreatePackets(ShortMessage aMessage)
        {
            var resultPackets = new List<Packet>();

            byte[] bytes = aMessage.GetBytes();
            if (aMessage.IsCompressed)
                bytes = ConversionUtils.CompressGzip(bytes);

            MessageHeader header = new MessageHeader();
            header.mMessageLength = bytes.Length;
            if (aMessage.Processor == null)
            {
                header.mProcessorId = 0;
                header.mMessageType = KeepAliveMessage.KeepAliveMessageId;
            }
            else
            {
                header.mProcessorId = aMessage.Processor.Id;
                header.mMessageType = aMessage.Processor.GetIdForObject(aMessage);
            }
            header.mReponseToMessage = aMessage.QueryMessageId;
            header.mMessageId = aMessage.MessageId;
            header.mFlags = (aMessage.IsQuery ? MessageFlags.QueryMessage : 0) | (aMessage.IsResponse ? MessageFlags.ResponseMessage : 0) | (aMessage.IsCompressed ? MessageFlags.CompressedMessage : 0);

            // Unmanaged scratch space big enough for either header struct. Each header is
            // marshalled into it and copied into the packet bytes, and the finally block frees it
            // even if marshalling throws.
            IntPtr sendBuffer = Marshal.AllocHGlobal(Math.Max(MessageBase.PacketHeaderSize, MessageBase.MessageHeaderSize));

            // Rounds up over body plus message header. With a payload limit of 1000 and a 32-byte
            // message header, a 2000-byte body gives (2000 + 32 + 999) / 1000 = 3 packets carrying
            // 968, 1000 and 32 body bytes.
            int numberOfPackets = (bytes.Length + MessageBase.MessageHeaderSize + MessageBase.MaxPayloadSize - 1) / MessageBase.MaxPayloadSize;

            int payloadLength = 0;
            Crc32 crc32 = new Crc32();
            try
            {
                for (int packetSeqNr = 0; packetSeqNr < numberOfPackets; packetSeqNr++)
                {
                    Packet packet = new Packet();
                    PacketHeader packetHeader = new PacketHeader { mSyncMark = Consts.SyncMark, mVersion = Consts.PacketVersion, mShortMessageId = (ushort)header.mMessageId };
                    int thisPacketSize = Math.Min(MessageBase.MaxPayloadSize, bytes.Length - payloadLength);
                    int packetDataLength = thisPacketSize;
                    int dataOfs = MessageBase.PacketHeaderSize;

                    if (packetSeqNr == 0)
                    {
                        packetHeader.mFlags |= PacketFlags.FirstPacket;
                        // The first packet gives up room for the message header. Its data length
                        // is the payload limit minus the header size, or the whole body if
                        // shorter, while its packet size counts both.
                        packetDataLength = Math.Min(MessageBase.MaxPayloadSize - MessageBase.MessageHeaderSize, bytes.Length);
                        thisPacketSize = packetDataLength + MessageBase.MessageHeaderSize;
                        packet.mMessageHeader = header;
                        packet.mMessageHeaderValid = true;
                    }
                    if (packetSeqNr == numberOfPackets - 1)
                        packetHeader.mFlags |= PacketFlags.LastPacket;
                    // mDataLength excludes the message header, and the reader adds it back when it
                    // sees FirstPacket. The sequence number is cast to a byte.
                    packetHeader.mDataLength = (ushort)packetDataLength;
                    packetHeader.mPacketSequenceNumber = (byte)packetSeqNr;

                    // Layout: packet header, then the message header on the first packet only,
                    // then body bytes, then a 4-byte CRC over everything after the packet header.
                    packet.mData = new byte[thisPacketSize + MessageBase.PacketHeaderSize + 4];
                    packet.mPacketHeader = packetHeader;

                    Marshal.StructureToPtr(packet.mPacketHeader, sendBuffer, false);
                    Marshal.Copy(sendBuffer, packet.mData, 0, MessageBase.PacketHeaderSize);

                    // The CRC covers the header except its last four bytes, which are then
                    // overwritten with it, most significant byte first; ReadPacket checks the same
                    // range.
                    crc32.Start();
                    crc32.Append(packet.mData, 0, MessageBase.PacketHeaderSize - 4);
                    uint crc = crc32.Finish();

                    packet.mData[MessageBase.PacketHeaderSize - 4] = (byte)(crc >> 24);
                    packet.mData[MessageBase.PacketHeaderSize - 3] = (byte)(crc >> 16);
                    packet.mData[MessageBase.PacketHeaderSize - 2] = (byte)(crc >> 8);
                    packet.mData[MessageBase.PacketHeaderSize - 1] = (byte)(crc & 0xff);

                    if (packetSeqNr == 0)
                    {
                        Marshal.StructureToPtr(header, sendBuffer, false);
                        Marshal.Copy(sendBuffer, packet.mData, MessageBase.PacketHeaderSize, MessageBase.MessageHeaderSize);
                        dataOfs += MessageBase.MessageHeaderSize;
                    }

                    // Body bytes continue from payloadLength, the count already placed in earlier
                    // packets.
                    Array.Copy(bytes, payloadLength, packet.mData, dataOfs, packetDataLength);

                    crc32.Start();
                    crc32.Append(packet.mData, MessageBase.PacketHeaderSize, thisPacketSize);
                    crc = crc32.Finish();

                    dataOfs += packetDataLength;

                    packet.mData[dataOfs] = (byte)(crc >> 24);
                    packet.mData[dataOfs + 1] = (byte)(crc >> 16);
                    packet.mData[dataOfs + 2] = (byte)(crc >> 8);
                    packet.mData[dataOfs + 3] = (byte)(crc & 0xff);

                    payloadLength += packetDataLength;
                    resultPackets.Add(packet);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(sendBuffer);
            }

            return resultPackets;
        }

        /// <summary>
        /// Ignores null. It writes and flushes one packet and records the send time in UTC. A write
        /// failure closes the connection instead of reaching the caller.
        /// </summary>
        public void WritePacket(Packet aPacket)
        {
            if (aPacket == null)
                return;

            try
            {
                mConnection.DataStream.Write(aPacket.mData, 0, aPacket.mData.Length);
                mConnection.DataStream.Flush();
                LastPacketSendTime = DateTime.UtcNow;
            }
            catch (Exception e)
            {
                mConnection.CloseConnection(e, true);
            }
        }

        /// <summary>
        /// Sends only the four ping-mark bytes, which ReaderLoop accepts and skips without reading
        /// more. The send time and failure handling match WritePacket.
        /// </summary>
        public void WritePing()
        {
            try
            {
                byte[] mark = CryptoUtils.GetBytesFromInt(unchecked((int)Consts.PingMark));
                mConnection.DataStream.Write(mark, 0, 4);
                mConnection.DataStream.Flush();
                LastPacketSendTime = DateTime.UtcNow;
            }
            catch (Exception e)
            {
                mConnection.CloseConnection(e, true);
            }
        }

        #region IComparable Members

        /// <summary>
        /// Orders connections by Id. Any object that is not a ConnectionInfo, including null, makes
        /// this return -1.
        /// </summary>
        public int CompareTo(object aObj)
        {
            ConnectionInfo other = aObj as ConnectionInfo;
            if (other == null)
                return -1;

            if (object.ReferenceEquals(this, other))
                return 0;

            return this.Id.CompareTo(other.Id);
        }
        #endregion

        public override string ToString()
        {
            return "ConId#" + Id;
        }

        #region Id generation
        private static int sIdCounter = 0;
        #endregion
    }
}
