/*
 * Drives a TCP comm layer end to end over loopback: AclFixture starts one server manager on a free
 * port with its own domain and certificate file, plus one client manager, and every test connects
 * the client to that server. Both sides use a TestProcessor that records connection ids by salt
 * and disconnected ids, so a test can map a client connection to the id the server gave it. Echo,
 * Silent and Fail messages cover answered, aborted, unanswered and failing requests, while other
 * tests cover TLS setup, keep-alive, abort, broadcast and disconnect. Because server-side
 * callbacks can run after the client call returns, those checks poll through Until.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using AlteTec;
using AlteTec.Authenticators;
using AlteTec.Message;
using AlteTec.Processors;
using AlteTec.Rpc;
using AlteTec.Transporter.Tcp;
using AlteTec.Utils;
using Elravo.Utils.Manifests;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;
using Xunit;

namespace Elravo.Tests.AclComm
{
  #region What a caller of the comm layer brings: messages, an RPC implementation, a processor

  [MessageId("{6C1D2F0B-3A0E-4E57-9B0E-1F6A2B7C8D01}")]
  public class EchoMessage : CommandMessage
  {
    public EchoMessage(ProcessorBase aProcessor) : base(aProcessor, "Echo") { }
    /// <summary>
    /// Text is stored in the message's Properties; the second indexer argument is the value
    /// returned when no "Text" entry exists.
    /// </summary>
    public string Text { get { return Properties["Text", (string)null]; } set { Properties["Text"] = value; } }
  }

  [MessageId("{6C1D2F0B-3A0E-4E57-9B0E-1F6A2B7C8D02}")]
  public class SilentMessage : CommandMessage
  {
    public SilentMessage(ProcessorBase aProcessor) : base(aProcessor, "Silent") { }
  }

  [MessageId("{6C1D2F0B-3A0E-4E57-9B0E-1F6A2B7C8D03}")]
  public class FailMessage : PropertyMessage
  {
    public FailMessage(ProcessorBase aProcessor) : base(aProcessor) { }
  }

  class EchoFragment : IQmlSerializable
  {
    public string mText;
    /// <summary>
    /// Writes an Echo node with a Value attribute, which the client reads back as Content["Echo",
    /// "Value", null].
    /// </summary>
    public void AddToQml(QmlElementNode aNode) { aNode.AddNode("Echo", "Value", mText); }
  }

  /// <summary>Echoes Text as content; "deny" aborts with AccessDenied, "slow" answers after 2.5 s. The tag Len is set either way.</summary>
  class EchoImpl : RpcImplementation
  {
    public EchoImpl(RequestContext aContext) : base(aContext) { }

    protected override MessageBase DoWork()
    {
      string lText = ((EchoMessage)Context.Message).Text;
      // The Len tag is set before the deny check, so an aborted request still carries it: "deny"
      // gives "4".
      mEnvelope.ErrorTags["Len"] = lText.Length.ToString();
      if (lText == "deny")
      {
        throw new AbortProcessingException(RpcStatusCodes.AccessDenied, "denied");
      }
      if (lText == "slow")
      {
        // The 2.5 s delay leaves a window for the abort test to release its caller before this
        // answer arrives.
        Thread.Sleep(2500);
      }
      // The echoed text goes into the payload content, not into the return value.
      mPayload.ContentFrags.Add(new EchoFragment { mText = lText });
      return null;
    }
  }

  public class TestProcessor : RpcProcessorBase
  {
    private readonly Dictionary<string, int> mIdsBySalt = new Dictionary<string, int>();
    private readonly HashSet<int> mDisconnected = new HashSet<int>();

    public TestProcessor() : base("Test", null)
    {
      // FailMessage gets no request handler; HandleMessage throws for it before the base class
      // sees it.
      RegisterMessage(typeof(FailMessage));
      RegisterRequestHandler(new CommandInfo("Echo", aContext => new EchoImpl(aContext).Execute(), CommandAvailability.Public, typeof(EchoMessage)));
      // The Silent handler answers nothing, which the client reports as an exception naming the
      // processor.
      RegisterRequestHandler(new CommandInfo("Silent", aContext => { }, CommandAvailability.Public, typeof(SilentMessage)));
    }

    public override void ClientConnected(int aId, X509Certificate aClientVertificate, string aConnectionSalt)
    {
      base.ClientConnected(aId, aClientVertificate, aConnectionSalt);
      // Maps the connection salt to this side's id; a repeated salt overwrites the earlier id.
      lock (mIdsBySalt) { mIdsBySalt[aConnectionSalt] = aId; }
    }

    public override void ClientDisconnected(int aId)
    {
      base.ClientDisconnected(aId);
      // mIdsBySalt serves as the lock for both collections, so IdFor and WasDisconnected read
      // consistent state.
      lock (mIdsBySalt) { mDisconnected.Add(aId); }
    }

    public override bool HandleMessage(int aSender, MessageBase aMsg, out MessageBase aResponse, out TargetList aTargets)
    {
      if (aMsg is FailMessage)
      {
        // The client test expects this exact type and message back on the calling side.
        throw new InvalidOperationException("failed on server");
      }
      return base.HandleMessage(aSender, aMsg, out aResponse, out aTargets);
    }

    /// <summary>The id this side gave the connection with that salt, once ClientConnected has run.</summary>
    public int IdFor(string aSalt)
    {
      int lId = -1;
      // Polls for up to ten seconds, because ClientConnected may run after the client's Connect
      // has already returned.
      AclLoopbackTests.Until(() => { lock (mIdsBySalt) { return mIdsBySalt.TryGetValue(aSalt, out lId); } });
      return lId;
    }

    public bool WasDisconnected(int aId)
    {
      lock (mIdsBySalt) { return mDisconnected.Contains(aId); }
    }
  }
  #endregion

  public class AclFixture : IDisposable
  {
    /// <summary>
    /// A random eight-hex-digit domain gives each fixture its own certificate subject and pfx file
    /// name.
    /// </summary>
    public readonly string mDomain = "acl-" + Guid.NewGuid().ToString("N").Substring(0, 8);
    public readonly List<string> mFiles = new List<string>();
    public readonly string mPfxThumbprint;
    public readonly TestProcessor mServerProc = new TestProcessor();
    public readonly TestProcessor mClientProc = new TestProcessor();
    public readonly AclManager mServer;
    public readonly AclManager mClient;
    public readonly string mUrl;

    public AclFixture()
    {
      // a certificate file for the domain, so the server takes it instead of making one
      byte[] lPfx = Certificate.CreateSelfSignCertificatePfx("CN=" + mDomain, DateTime.Now.Date, DateTime.Now.AddYears(1), "CertPassword");
      // The thumbprint is kept so a test can check that the server presented this certificate.
      mPfxThumbprint = new X509Certificate2(lPfx, "CertPassword").Thumbprint;
      // Written before StartServer, so the server finds the file when it creates its server for
      // the domain.
      File.WriteAllBytes(PfxPath(mDomain), lPfx);
      mServer = StartServer("P006Srv", mDomain, mServerProc, out mUrl);
      // The client manager gets no listener; it only opens outgoing connections.
      mClient = NewManager("P006Cli", mClientProc);
    }

    public string PfxPath(string aDomain)
    {
      string lPath = ApplicationManifest.Instance.BasePath + aDomain + ".pfx";
      // Every path is recorded so Dispose deletes whatever file ends up there.
      mFiles.Add(lPath);
      return lPath;
    }

    public static AclManager NewManager(string aName, ProcessorBase aProcessor)
    {
      AclManager lManager = new AclManager(aName);
      lManager.AddAuthenticator(new NullAuthenticatorInfo());
      // Both the null and the SSL authenticator are added to every manager.
      lManager.AddAuthenticator(new SslAuthenticatorInfo());
      lManager.AddTransporter(new TcpTransporterInfo());
      lManager.AddProcessor(aProcessor);
      return lManager;
    }

    public static AclManager StartServer(string aName, string aDomain, ProcessorBase aProcessor, out string aUrl)
    {
      // Binding to port 0 lets the system pick a free port, which is read and then released for
      // the manager's listener.
      TcpListener lFree = new TcpListener(IPAddress.Loopback, 0);
      lFree.Start();
      int lPort = ((IPEndPoint)lFree.LocalEndpoint).Port;
      lFree.Stop();

      AclManager lManager = NewManager(aName, aProcessor);
      // CreateServer runs before AddListener and Start, with the domain that names the
      // certificate.
      lManager.CreateServer(aDomain);
      aUrl = "tcp://127.0.0.1:" + lPort;
      lManager.AddListener(aUrl);
      lManager.Start();
      return lManager;
    }

    public void Dispose()
    {
      // The server is disposed first, then the client, then the recorded pfx files.
      mServer.Dispose();
      mClient.Dispose();
      foreach (string lFile in mFiles)
      {
        File.Delete(lFile);
      }
    }
  }

  public class AclLoopbackTests : IClassFixture<AclFixture>
  {
    private readonly AclFixture mF;

    public AclLoopbackTests(AclFixture aFixture)
    {
      mF = aFixture;
    }

    public static bool Until(Func<bool> aCondition)
    {
      // Checks every 10 ms for at most ten seconds and returns false instead of throwing, so
      // callers assert on the result.
      DateTime lEnd = DateTime.UtcNow.AddSeconds(10);
      while (!aCondition())
      {
        if (DateTime.UtcNow > lEnd)
        {
          return false;
        }
        Thread.Sleep(10);
      }
      return true;
    }

    private AclClientConnection Connect()
    {
      AclClientConnection lConnection = mF.mClient.Connect(mF.mUrl);
      // LastException goes into the failure text so a refused connection shows its cause.
      Assert.True(lConnection.State == ConnectionState.Connected, "not connected: " + lConnection.LastException);
      return lConnection;
    }

    [Fact]
    public void Connect_ReadsWelcomeAndStartsTlsWithTheDomainsPfx()
    {
      using (AclClientConnection lConnection = Connect())
      {
        SslStream lStream = Assert.IsType<SslStream>(lConnection.DataStream);
        Assert.True(lStream.IsEncrypted);
        // The negotiated protocol must be exactly TLS 1.2.
        Assert.Equal(SslProtocols.Tls12, lStream.SslProtocol);
        Assert.Equal(mF.mPfxThumbprint, new X509Certificate2(lStream.RemoteCertificate).Thumbprint);
        // the salt of the welcome is the one the server handed its processor
        Assert.EndsWith("@" + mF.mDomain, lConnection.Salt);
        Assert.NotEqual(-1, mF.mServerProc.IdFor(lConnection.Salt));
      }
    }

    [Fact]
    public void Connect_WithoutPfx_UsesSelfSignedCertificate_AndServerStopDisconnectsClient()
    {
      string lDomain = "acl-" + Guid.NewGuid().ToString("N").Substring(0, 8);
      // Only registers the path for cleanup; no file is written, so this server has no certificate
      // file for its domain.
      mF.PfxPath(lDomain);
      string lUrl;
      using (AclManager lServer = AclFixture.StartServer("P006Srv2", lDomain, new TestProcessor(), out lUrl))
      using (AclClientConnection lConnection = mF.mClient.Connect(lUrl))
      {
        X509Certificate lCert = ((SslStream)lConnection.DataStream).RemoteCertificate;
        // The subject matches the domain, but the thumbprint differs from the fixture's
        // certificate.
        Assert.Equal("CN=" + lDomain, lCert.Subject);
        Assert.NotEqual(mF.mPfxThumbprint, new X509Certificate2(lCert).Thumbprint);

        ManualResetEvent lClosed = new ManualResetEvent(false);
        lConnection.OnDisconnected += (aSender, aArgs) => lClosed.Set();
        // Stopping the server must raise OnDisconnected on the client within ten seconds and leave
        // it Closed.
        lServer.Stop();
        Assert.True(lClosed.WaitOne(10000));
        Assert.Equal(ConnectionState.Closed, lConnection.State);
      }
    }

    [Fact]
    public void Connect_ToAServerThatClosesAfterItsWelcome_FailsWithoutHanging()
    {
      TcpListener lListener = new TcpListener(IPAddress.Loopback, 0);
      lListener.Start();
      try
      {
        System.Threading.Tasks.Task.Run(() =>
        {
          using (Socket lSocket = lListener.AcceptSocket())
          {
            // The fake server sends only the welcome prefix with "1" and closes, without starting
            // TLS.
            lSocket.Send(System.Text.Encoding.UTF8.GetBytes(Consts.WelcomePrefix + "1\r\n"));
          }
        });
        // Connect runs on a task so a hang fails the ten-second wait instead of blocking the test
        // run.
        var lConnect = System.Threading.Tasks.Task.Run(() => mF.mClient.Connect("tcp://127.0.0.1:" + ((IPEndPoint)lListener.LocalEndpoint).Port));
        Assert.True(lConnect.Wait(10000), "Connect hangs");
        Assert.NotEqual(ConnectionState.Connected, lConnect.Result.State);
      }
      finally
      {
        lListener.Stop();
      }
    }

    [Fact]
    public void Parse_KeepsTheColonsOfAnIPv6Host()
    {
      // The port is the part after the last colon, so host "::0" stays whole and resolves to
      // IPv6Any with port 16708.
      Assert.Equal(new IPEndPoint(IPAddress.IPv6Any, 16708), TcpEndpointHelper.Parse(new EndpointDescription("tcp://::0:16708")));
    }

    [Fact]
    public void Request_ReachesRegisteredHandler_AndReturnsStatusTagsAndContent()
    {
      using (AclClientConnection lConnection = Connect())
      {
        // long enough for several packets both ways
        string lText = string.Join(",", Enumerable.Range(0, 80).Select(aI => Guid.NewGuid().ToString()));
        RpcMessage lOk = Assert.IsType<RpcMessage>(lConnection.Request(new EchoMessage(mF.mClientProc) { Text = lText }, 10000));
        Assert.Same(RpcStatusCodes.NoError, lOk.StatusCode);
        Assert.Equal(lText, lOk.Content["Echo", "Value", null]);
        Assert.Equal(lText.Length.ToString(), lOk.ErrorTags["Len"]);

        // The denied reply carries the status and error text, and the Len tag is set although no
        // content is.
        RpcMessage lDenied = Assert.IsType<RpcMessage>(lConnection.Request(new EchoMessage(mF.mClientProc) { Text = "deny" }, 10000));
        Assert.Same(RpcStatusCodes.AccessDenied, lDenied.StatusCode);
        Assert.Equal("denied", lDenied.ErrorText);
        Assert.Equal("4", lDenied.ErrorTags["Len"]);
        Assert.Null(lDenied.Content["Echo"]);
      }
    }

    [Fact]
    public void Request_WhileTheLinkIsProbed_KeepsTheConnection()
    {
      using (AclClientConnection lConnection = Connect())
      {
        // the ping check probes the link on the sender thread while the reader thread reads
        bool lDone = false;
        // Probes the connection in a tight loop on a second thread while requests run, until lDone
        // is set.
        Thread lProbe = new Thread(() => { while (!lDone) lConnection.IsConnected(); });
        lProbe.Start();
        try
        {
          for (int lI = 0; lI < 50; lI++)
          {
            RpcMessage lOk = Assert.IsType<RpcMessage>(lConnection.Request(new EchoMessage(mF.mClientProc) { Text = "x" + lI }, 10000));
            Assert.Same(RpcStatusCodes.NoError, lOk.StatusCode);
          }
        }
        finally
        {
          lDone = true;
          lProbe.Join();
        }
        // After 50 requests under probing, the connection must still be Connected.
        Assert.Equal(ConnectionState.Connected, lConnection.State);
      }
    }

    [Fact]
    public void KeepAlive_IsAnsweredByServer()
    {
      using (AclClientConnection lConnection = Connect())
      {
        DateTime lBefore = lConnection.Info.LastMessageReceivedTime;
        lConnection.PostMessage(new KeepAliveMessage(null));
        // Any reply to the keep-alive moves LastMessageReceivedTime past the value read before
        // posting.
        Assert.True(Until(() => lConnection.Info.LastMessageReceivedTime > lBefore));
      }
    }

    [Fact]
    public void Request_ServerSideFailure_ComesBackAsException()
    {
      using (AclClientConnection lConnection = Connect())
      {
        InvalidOperationException lThrown = Assert.Throws<InvalidOperationException>(() => lConnection.Request(new FailMessage(mF.mClientProc), 10000));
        Assert.Equal("failed on server", lThrown.Message);

        // a query the handler leaves unanswered
        Exception lUnanswered = Assert.Throws<Exception>(() => lConnection.Request(new SilentMessage(mF.mClientProc), 10000));
        Assert.Equal("It was expected that the processor 'Test' provide an answer, but did not.", lUnanswered.Message);
        Assert.Equal(ConnectionState.Connected, lConnection.State);
      }
    }

    [Fact]
    public void AbortRequest_ReleasesTheWaitingCallerAtOnce()
    {
      using (AclClientConnection lConnection = Connect())
      {
        EchoMessage lSlow = new EchoMessage(mF.mClientProc) { Text = "slow" };
        // BeginRequest runs the request on a pool thread with a ten-second timeout.
        IAsyncResult lPending = lConnection.BeginRequest(lSlow, 10000, null, null);
        // the pool thread has queued it (its id is set) and is about to wait for the reply
        Assert.True(SpinWait.SpinUntil(() => lSlow.MessageId != 0, 5000));
        Thread.Sleep(400);
        // The abort comes about 0.4 s in, well before the handler's 2.5 s answer.
        lConnection.AbortRequest(lPending);
        // released before the handler's answer, which would end the request without an exception
        Assert.Throws<RequestTimeoutException>(() => lConnection.EndRequest(lPending));
      }
    }

    [Fact]
    public void MessageHandler_DisposedWithoutStart_Returns()
    {
      // A handler that was never started must dispose without blocking.
      new MessageHandler(null).Dispose();
    }

    [Fact]
    public void SenderThreadAborted_StopStillReturns()
    {
      MessageHandler lHandler = new MessageHandler(null);
      lHandler.Start();
      // Reads the private mThread field by reflection to reach the sender thread.
      Thread lSender = (Thread)typeof(MessageHandler).GetField("mThread", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(lHandler);
      // Aborted once it waits inside its loop, not before its delegate has begun.
      Assert.True(SpinWait.SpinUntil(() => (lSender.ThreadState & ThreadState.WaitSleepJoin) != 0, 5000));
      lSender.Abort();
      Assert.True(lSender.Join(5000));
      // Stop runs on a task so that, if it hangs, the five-second wait fails instead of the test
      // blocking.
      Assert.True(System.Threading.Tasks.Task.Run(() => lHandler.Stop()).Wait(5000));
    }

    [Fact]
    public void Broadcast_ReachesEveryTargetClient()
    {
      // Three separate client connections, each counted once when it receives the "hello" message.
      List<AclClientConnection> lConnections = Enumerable.Range(0, 3).Select(aI => Connect()).ToList();
      try
      {
        CountdownEvent lReceived = new CountdownEvent(lConnections.Count);
        foreach (AclClientConnection lConnection in lConnections)
        {
          lConnection.OnMessageReceived += (aSender, aArgs) =>
          {
            if (((PropertyMessage)aArgs.Message).Properties["N", (string)null] == "hello")
            {
              lReceived.Signal();
            }
          };
        }
        PropertyMessage lMessage = new PropertyMessage(mF.mServerProc);
        lMessage.Properties["N"] = "hello";
        // The targets are the server-side ids, looked up from each connection's salt.
        mF.mServerProc.MessageSender.BroadcastMessage(lMessage, lConnections.Select(aC => mF.mServerProc.IdFor(aC.Salt)).ToList());
        Assert.True(lReceived.Wait(10000));
      }
      finally
      {
        lConnections.ForEach(aC => aC.Dispose());
      }
    }

    [Fact]
    public void Disconnect_CleansUpClientAndServer()
    {
      AclClientConnection lConnection = Connect();
      int lServerId = mF.mServerProc.IdFor(lConnection.Salt);
      int lClientId = lConnection.Info.Id;
      bool lRaised = false;
      lConnection.OnDisconnected += (aSender, aArgs) => lRaised = true;

      // Disconnect is checked at once on the client side: state, event and the client processor's
      // record.
      lConnection.Disconnect();

      Assert.Equal(ConnectionState.Closed, lConnection.State);
      Assert.True(lRaised);
      Assert.True(mF.mClientProc.WasDisconnected(lClientId));
      // The server learns of the disconnect later, so its record is polled.
      Assert.True(Until(() => mF.mServerProc.WasDisconnected(lServerId)));
    }
  }
}
