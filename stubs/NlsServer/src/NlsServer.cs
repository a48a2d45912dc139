// Stand-in for the network licence server (NLS), an outside host that QuataTro's NlsWebClient asks
// over HTTP. It listens on 127.0.0.1 on a free port and answers every request, whatever its
// command and query, in the reply format NlsWebClient reads: content type
// application/x-talmevia-cdb and a chunked data blob holding one STAT chunk that refuses
// (NlsStatusCodes.Denied). It sends no key material and issues nothing.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NlsServer
{
    public class NlsServerStandIn : IDisposable
    {
        #region Constants

        /// <summary>
        /// NlsStatusCodes.Denied, the answer to every request.
        /// </summary>
        private const int cRefusedStatus = 203;

        private const string cContentType = "application/x-talmevia-cdb";

        #endregion

        #region Members

        private readonly TcpListener mListener;
        private readonly Thread mThread;
        private readonly List<string> mRequests = new List<string>();

        #endregion

        #region Construction

        /// <summary>
        /// Starts listening on 127.0.0.1 on a port the system picks.
        /// </summary>
        public NlsServerStandIn()
        {
            mListener = new TcpListener(IPAddress.Loopback, 0);
            mListener.Start();
            mThread = new Thread(Serve) { IsBackground = true, Name = "NlsServerStandIn" };
            mThread.Start();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The base URL the client is given, e.g. http://127.0.0.1:40123
        /// </summary>
        public string Url
        {
            get { return "http://127.0.0.1:" + ((IPEndPoint)mListener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// The request targets (path and query) received so far.
        /// </summary>
        public string[] Requests
        {
            get
            {
                lock (mRequests)
                {
                    return mRequests.ToArray();
                }
            }
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            mListener.Stop();
            mThread.Join(5000);
        }

        #endregion

        #region Private Methods

        private void Serve()
        {
            while (true)
            {
                TcpClient lClient;
                try
                {
                    lClient = mListener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return; // stopped
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                try
                {
                    using (lClient)
                    {
                        Answer(lClient.GetStream());
                    }
                }
                catch (IOException)
                {
                    // the client went away; wait for the next one
                }
            }
        }

        /// <summary>
        /// The reply body: a chunked data blob with one STAT chunk (UInt32 chunk count, then
        /// fourcc, offset and length per chunk, little-endian, then the chunk data).
        /// </summary>
        private static byte[] CreateRefusal()
        {
            var lMemory = new MemoryStream();
            var lWriter = new BinaryWriter(lMemory);
            lWriter.Write((UInt32)1);
            lWriter.Write(Encoding.ASCII.GetBytes("STAT"));
            lWriter.Write((UInt32)16);
            lWriter.Write((UInt32)4);
            lWriter.Write((Int32)cRefusedStatus);
            return lMemory.ToArray();
        }

        private void Answer(NetworkStream aStream)
        {
            aStream.ReadTimeout = 10000;

            // request line and headers, up to the empty line; a GET has no body
            var lHead = new StringBuilder();
            while (!lHead.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                int lByte = aStream.ReadByte();
                if (lByte < 0)
                {
                    return;
                }
                lHead.Append((char)lByte);
            }

            string[] lRequestLine = lHead.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(' ');
            lock (mRequests)
            {
                mRequests.Add(lRequestLine.Length > 1 ? lRequestLine[1] : string.Empty);
            }

            byte[] lBody = CreateRefusal();
            string lHeader = "HTTP/1.1 200 OK\r\n" +
                             "Content-Type: " + cContentType + "\r\n" +
                             "Content-Length: " + lBody.Length + "\r\n" +
                             "Connection: close\r\n\r\n";
            byte[] lHeaderBytes = Encoding.ASCII.GetBytes(lHeader);
            aStream.Write(lHeaderBytes, 0, lHeaderBytes.Length);
            aStream.Write(lBody, 0, lBody.Length);
            aStream.Flush();
        }

        #endregion
    }
}
