/*
 * Sends messages over registered connections from one background thread and pairs incoming
 * responses with the callers waiting for them. Post, Request and Broadcast give each message a
 * fresh id and put it on a queue. The thread started by Start takes one packet per pass and writes
 * it to every target. At most once every PingCheckTime seconds it also closes dead connections and
 * pings idle ones. Request blocks on a waiter stored under its id until ResponseReceived hands
 * over the reply, or until a timeout or abort ends the wait. One lock guards both the connection
 * set and the waiter map.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AlteTec.Utils;
using Elravo.Utils;
using Elravo.Utils.Manifests;
using Elravo.Utils.StaticUtils;
using Logger = Elravo.Utils.Logger;

namespace AlteTec.Message
{
  public class MessageHandler : IDisposable
  {
    #region Defaults

    /// <summary>
    /// Both defaults are seconds: MaxIdleTime and PingCheckTime are compared with the TotalSeconds
    /// of elapsed time.
    /// </summary>
    private const int cDefaultIdleTime = 10;
    private const int cDefaultPingCheckTime = 5;
    #endregion
    public delegate void ConnectionUnregisteredHandler(ConnectionInfo aInfo);

    public int MaxIdleTime { get; set; }
    public int PingCheckTime { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Connections currently registered; read and changed only under mThisLock, and copied before
    /// being walked outside it.
    /// </summary>
    private readonly GenericSet<ConnectionInfo> mConnectionMap = new GenericSet<ConnectionInfo>();

    /// <summary>
    /// Pending requests keyed by message id; ResponseReceived looks replies up here by their
    /// QueryMessageId.
    /// </summary>
    private readonly Dictionary<int, ResponseWaiter> mWaitingForResponse = new Dictionary<int, ResponseWaiter>();
    private readonly object mThisLock = new object();

    public ILogger Logger { get; private set; }
    public Logger.Logger CommLogger { get { return mCommLog; } }

    ManualResetEvent mThreadDiedEvent;
    private Thread mThread;

    /// <summary>
    /// Polled by ThreadLoop on each pass; Stop sets it and then waits for the thread to end.
    /// </summary>
    private bool mTerminateRequested = false;

    /// <summary>
    /// Shared counter for message ids, raised with Interlocked so concurrent senders get distinct
    /// values; the first id handed out is 1.
    /// </summary>
    private int mMessageId;
    /// <summary>
    /// Logs nothing until Start gives it the comm logger.
    /// </summary>
    private readonly MessageQueue mMessageQueue = new MessageQueue() { Logger = new Logger.DummyLogger() };

    private Logger.Logger mCommLog = new Logger.DummyLogger();

    public event ConnectionUnregisteredHandler ConnectionUnregistered;

    #region Constructor

    public MessageHandler(ILogger aLogger)
    {
      // A null logger falls back to the application's default one.
      Logger = aLogger ?? ApplicationManifest.GetLogger();

      // The command-line switches idletime and pingtime override the defaults of 10 and 5 seconds.
      MaxIdleTime = CommandLineParams.GetSwitchValueInt("idletime", cDefaultIdleTime);
      PingCheckTime = CommandLineParams.GetSwitchValueInt("pingtime", cDefaultPingCheckTime);
    }

    #endregion

    #region Public interface for EPC

    #region SendMessage

    /// <summary>
    /// Fire-and-forget send: the message is marked as not a query, so no waiter is registered. Only
    /// ShortMessage is accepted; anything else throws before an id is drawn.
    /// </summary>
    public void PostMessage(MessageBase aMessage, ConnectionInfo aInfo)
    {
      aMessage.IsQuery = false;
      if (aMessage is ShortMessage)
      {
        mMessageQueue.EnqueueMessage(aInfo, aMessage, Interlocked.Increment( ref mMessageId ));
      }
      else
      {
        throw new NotSupportedException( "Streaming messages are not supported by now" );
      }
    }

    public MessageBase Request(MessageBase aMessage, ConnectionInfo aInfo)
    {
      // The default wait is Consts.RequestTimeout, 30 seconds.
      return Request( aMessage, aInfo, Consts.RequestTimeout );
    }

    /// <summary>
    /// Sends a query and blocks the calling thread for up to aTimeout milliseconds; returns the
    /// reply, or null when the wait times out or is aborted through AbortRequest or Stop.
    /// </summary>
    public MessageBase Request(MessageBase aMessage, ConnectionInfo aInfo, int aTimeout)
    {
      aMessage.IsQuery = true;

      if (aMessage is ShortMessage)
      {
        Thread thisThread = Thread.CurrentThread;

        // The waiter is registered before the message is queued, so even a very fast reply finds
        // it.
        int messageId = Interlocked.Increment(ref mMessageId);
        var waiter = new ResponseWaiter(aTimeout) { Query = aMessage };
        int count;
        lock( mThisLock )
        {
          this.mWaitingForResponse[messageId] = waiter;
          count = this.mWaitingForResponse.Count;
        }
        this.mMessageQueue.EnqueueMessage(aInfo, aMessage, messageId);
        // Until Start the comm logger is a dummy logger.
        mCommLog.Trace("{0}: Enter wait for MsgId {1}, {2} msgs waiting for response", thisThread.ThreadIdName(), aMessage.MessageId, count);

        // Blocks the calling thread until the response arrives, the timeout runs out or the
        // request is aborted.
        waiter.Wait();

        lock (mThisLock)
        {
          this.mWaitingForResponse.Remove( aMessage.MessageId );
          count = this.mWaitingForResponse.Count;
        }
        this.mCommLog.Trace("{0}: Sending of '{1}' Message (Id: {6}) returned Msg '{2}' after {3:n} ms. TimeOut: {4}, {5} msgs waiting for response", thisThread.ThreadIdName(), aMessage.GetType().Name, waiter.Message != null ? waiter.Message.GetType().Name : "NO MESSAGE", waiter.TripTime, waiter.TimedOut, count, aMessage.MessageId);
        // waiter was removed from map, but we still have a reference
        return waiter.Message;
      }

      throw new NotSupportedException( "Streaming messages are not supported by now" );
    }

    /// <summary>
    /// Queues one message for several connections under a single id; the sending thread writes each
    /// packet to every target in turn.
    /// </summary>
    public void BroadcastMessage(MessageBase aMessage, IEnumerable<ConnectionInfo> aTargets)
    {
      if (aMessage is ShortMessage)
      {
        mMessageQueue.EnqueueMessage(aTargets, aMessage, Interlocked.Increment(ref mMessageId));
      }
      else
      {
        throw new NotSupportedException( "Broadcasting streaming messages are not supported by now" );
      }
    }

    #endregion

    #region ConnectionInfo handling, contains List of IConnectionInfo which can be used to send messages over connection

    public void RegisterConnection(ConnectionInfo aConnectionInfo)
    {
      lock (mThisLock)
      {
        // Only connections in Connected state are added and started; others are ignored silently.
        if (aConnectionInfo.State == ConnectionState.Connected)
        {
          var threadId = Thread.CurrentThread.ThreadIdName();
          var verifyCheckCount = mConnectionMap.Count;

          mConnectionMap.Add(aConnectionInfo);
          mCommLog.Trace("{0}: Adding ConId {1} to set of active connections. Items in set: {2}", threadId, aConnectionInfo.Id, mConnectionMap.Count);
          // If the set did not grow by exactly one, an error and a dump of every entry are logged;
          // reading is started regardless.
          if (verifyCheckCount + 1 != mConnectionMap.Count)
          {
            mCommLog.Error("{0}: Set of connections did not accept new connection, dump follows", threadId);

            foreach (var connectionInfo in mConnectionMap)
            {
              mCommLog.Trace("{0}:   ConId {1}, last sent: {2} ", threadId, connectionInfo.Id, connectionInfo.LastPacketSendTime);
            }
          }

          // Called inside the lock, so other registrations and unregistrations wait while
          // StartReading runs.
          aConnectionInfo.StartReading(this);
        }
      }
    }
    public void UnregisterConnection(ConnectionInfo aConnectionInfo)
    {
      // Null connections and calls from the finalizer thread are ignored, so nothing is locked or
      // raised during finalization.
      if (aConnectionInfo == null || DebugUtils.InFinalizerThread())
      {
        return;
      }

      lock (mThisLock)
      {
        // The event is raised inside the lock and before removal, so handlers still find the
        // connection in the set and other threads cannot register or unregister meanwhile.
        if (ConnectionUnregistered != null)
        {
          ConnectionUnregistered(aConnectionInfo);
        }

        mConnectionMap.Remove(aConnectionInfo);
        mCommLog.Trace("{0}: removing ConId {1} of set of active connections. Items remaining in set: {2}", Thread.CurrentThread.ThreadIdName(), aConnectionInfo.Id, mConnectionMap.Count);
      }
    }
    #endregion

    #region Start and Stop MessageThread

    public void Start()
    {
      // Only one sending thread exists at a time; Stop clears mThread so a later Start can create
      // a new one.
      if( mThread == null)
      {
        mTerminateRequested = false;
        // A fresh unsignaled event per thread; Stop waits on it.
        mThreadDiedEvent = new ManualResetEvent( false );

        mThread = new Thread(() =>
        {
          // Releases Stop, which is waiting on this event, also when the runtime aborts the thread.
          try
          {
            ThreadLoop();
          }
          finally
          {
            mThreadDiedEvent.Set();
          }
        }) {Name = Name ?? "MsgSender", IsBackground = true};
        mThread.Start();
        Logger.Trace("Starting: "+mThread.Name);
      }

      // The comm logger is rebuilt on every call to Start, even when the thread is already
      // running; the one before is disposed.
      mCommLog.Dispose();
      var man = ApplicationManifest.Instance;
      // The commlog switch enables comm logging. With commlog.nofile it goes to a NitroLogger,
      // otherwise to LogPath plus CommLog-<Name>.log; without commlog a dummy logger keeps tracing
      // free.
      if (CommandLineParams.HasSwitch("commlog"))
      {
        if (CommandLineParams.HasSwitch("commlog.nofile"))
        {
          mCommLog = new Logger.NitroLogger(string.Format("CommLog-{0}", Name ));
          mCommLog.SetFullLogging();
        }
        else
        {
          mCommLog = new Logger.FileLogger( string.Format(@"{0}CommLog-{1}.log", man.LogPath, Name), true);
          mCommLog.SetFullLogging();
          (mCommLog as Logger.FileLogger).TimeFormatString = "HH:mm:ss.ffff";
        }
      }
      else
      {
        // dummy logger
        mCommLog = new Logger.DummyLogger();
      }

      // The queue gets the same logger so its traces land in the same log.
      mMessageQueue.Logger = mCommLog;

      int maxw, maxc;
      ThreadPool.GetMaxThreads(out maxw, out maxc);
      mCommLog.Info("Max number of workers: {0}, max number of compl {1}", maxw, maxc);
      ThreadPool.GetAvailableThreads(out maxw, out maxc);
      mCommLog.Info("Avail number of workers: {0}, max number of compl {1}", maxw, maxc);
    }

    public void Stop()
    {
      // A call with no thread running, or while termination is already requested, does nothing.
      if (!mTerminateRequested && mThread != null)
      {
        // signal termination
        mTerminateRequested = true;

        ApplicationManifest.GetLogger().Trace("Stopping: "+mThread.Name);

        // Waiters are copied under the lock and aborted outside it, so blocked Request callers
        // wake up with null instead of waiting out their timeouts.
        List<ResponseWaiter> waiters = null;
        lock (mThisLock)
        {
          waiters = new List<ResponseWaiter>(this.mWaitingForResponse.Values);
        }
        foreach (ResponseWaiter waiter in waiters)
        {
          waiter.Abort();
        }

        // Blocks until ThreadLoop finishes its current pass and returns; the finally block in
        // Start signals the event.
        mThreadDiedEvent.WaitOne();

        mTerminateRequested = false;

        if( mThread != null )
        {
          // cover unit test cases, because they might log after the object is destroyed
          Logger.Trace("Stopped: "+mThread.Name);
        }

        mThread = null;

        // The comm logger is closed and replaced by a dummy, so later traces cost nothing.
        mCommLog.Dispose();
        mCommLog = new Logger.DummyLogger();
      }
    }

    private DateTime mLastPingCheck;

    /// <summary>
    /// Runs on every pass of ThreadLoop but acts only when more than PingCheckTime seconds have
    /// passed since the last check. For example, with 5 seconds and the loop idling at 20 ms,
    /// roughly every 250th pass does the work.
    /// </summary>
    private void MakePingCheck()
    {
      var curTime = DateTime.UtcNow;

      var sinceLastPing = curTime.Subtract(mLastPingCheck);
      if( sinceLastPing.TotalSeconds > PingCheckTime )
      {
        var threadId = Thread.CurrentThread.ThreadIdName();
        List<ConnectionInfo> copy;
        // Critical section, we have to be able to enumerate the connections without distraction
        lock (mThisLock)
        {
          // A snapshot is walked, so probing and pinging happen without holding the lock while the
          // set may change.
          copy = mConnectionMap.ToList();
        }

        foreach( ConnectionInfo conInfo in copy )
        {
          // enum contains inactive connections, remove them
          bool connected;
          try
          {
            // A disposed connection counts as disconnected.
            connected = conInfo.mConnection.IsConnected();
          }
          catch (ObjectDisposedException)
          {
            connected = false;
          }

          if( !connected )
          {
            conInfo.mConnection.ConnectionWasClosed(); // gets removed from list while destroying
          }

          // Checked for every connection in the snapshot, including one just closed above. For
          // example, with MaxIdleTime 10, a connection whose last packet went out 11 seconds ago
          // gets a ping.
          if( curTime.Subtract( conInfo.LastPacketSendTime).TotalSeconds > MaxIdleTime )
          {
            this.mCommLog.Trace( "{0}: sending ping to id: {1} ", threadId, conInfo.Id );
            conInfo.WritePing();
          }
        }
        // The next check is timed from this check's start time, not its end.
        mLastPingCheck = curTime;
      }
    }

    private void ThreadLoop()
    {
      // Remembers the id of the message last written, only so a log line is written once when
      // sending switches to another message.
      int last_sent_msgid = -1;

      var threadId = Thread.CurrentThread.ThreadIdName();

      // The first ping check therefore happens PingCheckTime seconds after the thread starts.
      mLastPingCheck = DateTime.UtcNow;

      while (!mTerminateRequested)
      {
        try
        {
          if( mMessageQueue.Length > 0 )
          {
            // Each pass sends a single packet of the message the queue hands out.
            MessageInfo msgInfo = mMessageQueue.GetNextMessage();

            if( msgInfo != null )
            {
              Packet currentPacket;

              bool hasMorePackets = msgInfo.GetNextPacket( out currentPacket );

              if (msgInfo.MessageId != last_sent_msgid)
              {
                last_sent_msgid = msgInfo.MessageId;
                mCommLog.Trace("{0}: Starting to send messageId: {1}", threadId, last_sent_msgid);
              }
              // The message leaves the queue once its last packet has been taken, before that
              // packet is written; the packet in hand is still sent below.
              if (!hasMorePackets || currentPacket == null)
              {
                mMessageQueue.PopMessage( msgInfo );
              }
              if(currentPacket != null)
              {
                // A failing write to one target is logged, and the remaining targets still get the
                // packet.
                foreach( ConnectionInfo conInfo in msgInfo.Targets )
                {
                  try
                  {
                    mCommLog.Trace("{0}: write packet {1} of msgId {2} to con-id {3}", threadId, currentPacket.mPacketHeader.mPacketSequenceNumber, msgInfo.MessageId, conInfo.Id);

                    conInfo.WritePacket( currentPacket );
                  }
                  catch(Exception)
                  {
                    mCommLog.Warning("{0}: failed to send packet to con-id {1}", threadId, conInfo.Id);
                  }
                }
              }
            }
            MakePingCheck();
          }
          else
          {
            // With nothing queued, the thread polls every 20 ms instead of blocking on the queue.
            Thread.Sleep( 20 );
            MakePingCheck();
          }
        }
        catch (Exception e)
        {
          // Any exception in a pass is logged and the loop continues, so the thread keeps running
          // until termination is requested.
          Logger.DumpException( e, "Exception in MessageHandler: {0}", Name );
        }
      }
    }


    #endregion
    #endregion


    #region Handle ALL incoming Messages

    #region message dispatch logic

    /// <summary>
    /// Pairs a reply with its request through QueryMessageId; setting Message wakes the blocked
    /// Request caller. A reply whose id has no waiter is only traced.
    /// </summary>
    internal void ResponseReceived(MessageBase aMsg)
    {
      ResponseWaiter waiter;

      lock (mThisLock)
      {
        var threadId = Thread.CurrentThread.ThreadIdName();
        var msgName = aMsg.GetType().Name;

        if (this.mWaitingForResponse.TryGetValue(aMsg.QueryMessageId, out waiter))
        {
          waiter.Message = aMsg;
          mCommLog.Trace("{0}: received Message of type '{1}', Id: {2}, resp to: {3}", threadId, msgName, aMsg.MessageId, aMsg.IsResponse ? aMsg.QueryMessageId : -1);

          if (aMsg is AlteTec.Message.RpcMessage)
          {
            this.mCommLog.Trace("{0}: server reported processing time: {1}", threadId, (aMsg as RpcMessage).ExecutionTimeString);
          }
        }
        else
        {
          mCommLog.Trace("{0}: no one waiting for a received Message of type '{1}', Id: {2}, resp to: {3}", threadId, msgName, aMsg.MessageId, aMsg.IsResponse ? aMsg.QueryMessageId : -1);
        }
      }

    }

    /// <summary>
    /// Wakes the Request waiting on aMessageId with a null result; an unknown id is ignored.
    /// </summary>
    public void AbortRequest(int aMessageId)
    {
      ResponseWaiter waiter;
      lock (mThisLock)
      {
        if (this.mWaitingForResponse.TryGetValue(aMessageId, out waiter))
        {
          waiter.Abort();
        }
      }
    }

    #endregion

    /// <summary>
    /// Hand-off between a thread blocked in Request and the thread delivering the reply, built on a
    /// ManualResetEvent that stays set once signaled.
    /// </summary>
    private class ResponseWaiter
    {
      public MessageBase Message
      {
        get { return mMessage; }
        // The event stays set, so a reply that arrives before Wait is entered still lets Wait
        // return at once with the reply.
        set
        {
          this.mMessage = value;
          this.Completed = true;
          this.TimedOut = false;
          this.mEvent.Set();
        }
      }
      public bool Completed { get; private set; }
      public bool TimedOut { get; private set; }
      public MessageBase Query { get; set; }

      public DateTime StartTime { get; private set; }
      public DateTime StopTime { get; private set; }

      public long TripTime { get; private set; }

      private MessageBase mMessage;
      private readonly ManualResetEvent mEvent;
      private readonly int mTimeout;

      /// <summary>
      /// A timeout of -1 makes Wait block without limit.
      /// </summary>
      public ResponseWaiter() : this( -1 ) {}

      public ResponseWaiter(int aTimeOut)
      {
        this.mEvent = new ManualResetEvent(false);
        this.mMessage = null;
        this.mTimeout = aTimeOut;
        this.Completed = false;
        this.TimedOut = false;
        StartTime = DateTime.UtcNow;
      }
      private void Done()
      {
        StopTime = DateTime.UtcNow;
        // Ticks are 100 ns, so dividing by 10,000 gives milliseconds; for example, 25,000,000
        // ticks give 2,500 ms.
        TripTime = (StopTime - StartTime).Ticks / 10000; //in milliseconds
        this.mEvent.Set();
      }

      public void Wait()
      {
        // Without a reply (timeout or Abort) TimedOut is set and Completed cleared.
        this.TimedOut = !this.mEvent.WaitOne(this.mTimeout) || this.mMessage == null;
        this.Completed = !this.TimedOut;
        Done();
      }

      public void Abort()
      {
        // Setting the event releases a thread already in Wait at once.
        this.mMessage = null;
        this.TimedOut = true;
        this.Completed = false;
        this.mEvent.Set();
      }

    }

    #endregion


    /// <summary>
    /// Only the comm logger is released; the sending thread is left running, and Stop is what ends
    /// it.
    /// </summary>
    public void Dispose()
    {
      mCommLog.Dispose();
      mCommLog = new Logger.DummyLogger();
    }
  }
}
