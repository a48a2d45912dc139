/*
 * Server-side hub holding a lock-guarded map from connection id to ConnectionInfo, filled by
 * OnClientConnected and emptied by CloseConnection, DisconnectClients or the message handler's
 * unregister event. Incoming messages arrive at InternalMessageReceived: keep-alives are answered
 * at once, and everything else is queued to the thread pool, where HandleMessage runs the
 * processor and posts the reply to the sending connection. The IMessageSender methods look up ids
 * under the lock and pass messages to the one shared MessageHandler. Unknown ids are ignored, and
 * Request then returns null. Start clears the map before starting the handler, and Stop
 * disconnects all clients before stopping it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AlteTec.Message;
using Elravo.Utils;
using Elravo.Utils.ErrorHandling;
using Elravo.Utils.Logger;

namespace AlteTec
{
  public class AclServer : IMessageSender
  {
    /// <summary>
    /// Guards mConnections for adds, removals and lookups.
    /// </summary>
    private readonly object mThisLock = new object();
    private readonly Dictionary<int, ConnectionInfo> mConnections;
    private readonly MessageHandler mMessageHandler;

    public AclManager Manager { get; private set; }
    public ILogger Logger { get; private set; }

    public string ServerDomain { get; set; }

    public MessageHandler MessageHandler
    {
      get { return mMessageHandler; }
    }


    public AclServer(AclManager aManager)
    {
      Manager = aManager;
      Logger = aManager.Logger;
		  mConnections = new Dictionary<int, ConnectionInfo>();
		  mMessageHandler = new MessageHandler(Logger);
      mMessageHandler.Name = "MH_Srv";
      // Connections the handler drops are removed from the map through this event.
      mMessageHandler.ConnectionUnregistered += UnregisterConnection;
    }

    public void Start()
    {
      // Clears entries left from an earlier run before the handler starts.
      mConnections.Clear();
      mMessageHandler.Start();
    }

    public void Stop()
    {
      DisconnectClients();
      mMessageHandler.Stop();
    }

    #region from AclServerRunner
    /// <summary>
    /// Registers an accepted endpoint, then starts its communication outside the lock so a slow
    /// start does not block other callers. If anything throws, the entry is removed again and the
    /// link dropped; the exception is logged, not passed on.
    /// </summary>
    public void OnClientConnected(AclEndpointBase aConnection)
    {
      AclServerConnection connection = null;

      ConnectionInfo info = null;

      try
      {
        lock (mThisLock)
        {
          connection = new AclServerConnection(aConnection, this);
          info = new ConnectionInfo(connection, InternalMessageReceived);
          // Add throws on a duplicate id; the catch below treats that like any other start
          // failure.
          mConnections.Add(info.Id, info);
        }

        connection.StartCommunication(info);
      }
      catch (Exception e)
      {
        Logger.DumpException(e, "Failed to start a client connection");
        lock (mThisLock)
        {
          // info is null when construction failed before the entry was added, so there is nothing
          // to remove.
          if (info != null)
          {
            mConnections.Remove(info.Id);
          }
        }

        if (connection != null)
        {
          connection.Disconnect();
        }
      }
    }

    private void UnregisterConnection(ConnectionInfo aInfo)
    {
      if (aInfo == null)
      {
        return;
      }

      lock (mThisLock)
      {
        mConnections.Remove(aInfo.Id);
      }
    }

    #endregion

    #region from AclServerMessageHandler
    private void InternalMessageReceived(Object aSender, MessageReceivedEventArgs aArgs)
    {
      // keep received stuff as short as possible
      // process within a some other thread
      MessageBase msg = aArgs.Message;
      ConnectionInfo info = aSender as ConnectionInfo;

      // Directly response to keep-Alive message, so no need to validate connection state
      if (msg is KeepAliveMessage)
      {
        KeepAliveMessage keepAlive = new KeepAliveMessage(null);
        MessageHandler.PostMessage(keepAlive, info);
      }
      else
      {
        // The state is a two-element array, connection info then message, which HandleMessage
        // unpacks in that order.
        ThreadPool.QueueUserWorkItem(HandleMessage, new Object[] { info, msg });
      }
    }

    private void HandleMessage(object aState)
    {
      // The outer try keeps any exception inside the thread-pool callback, where an escaping one
      // would end the process; errors are only logged.
      try
      {
        Object[] state = aState as Object[];

        if (state == null)
        {
          mMessageHandler.CommLogger.Warning("Got a HandleMessage job with inproper parmaters, ignored");
          return;
        }

        ConnectionInfo info = state[0] as ConnectionInfo;
        MessageBase message = state[1] as MessageBase;

        if (info == null || message == null)
        {
          mMessageHandler.CommLogger.Warning("Got a HandleMessage job with either an null message or connection, ignored");
          return;
        }

        MessageBase resultMessage;
        TargetList targetList = null;

        // prevent processor to kill the whole application
				try
				{
          // The handled flag is ignored here, so any result is sent regardless.
          message.Processor.HandleMessage(info.Id, message, out resultMessage, out targetList);
				}
				catch (Exception e)
				{
          ExceptionMessage xMessage = new ExceptionMessage(message.Processor);
          xMessage.Exception = e;
          resultMessage = xMessage;
				}

        // A query must always be answered; a missing answer becomes an error reply.
        if ((resultMessage == null) && (message.IsQuery))
        {
          ExceptionMessage xMessage = new ExceptionMessage(message.Processor);
          xMessage.Exception = new Exception(string.Format("It was expected that the processor '{0}' provide an answer, but did not.", message.Processor.Name));
          resultMessage = xMessage;
        }

        if (resultMessage == null)
        {
          return;
        }
        else // resultMessage != null
        {
          resultMessage.IsResponse = true;
          resultMessage.QueryMessageId = message.MessageId;

          List<ConnectionInfo> targets = null;
          // when targets is given, use target list otherwise default source
          if (targetList == null || targetList.Count == 0)
          {
            targets = new List<ConnectionInfo> { info };
          }
          else
          {
            // A non-empty target list closes the sender's connection forcibly instead of replying.
            info.mConnection.CloseConnection(new NotImplementedException("Broadcasting via Response is currently not supported"), true);
            return;
          }

          if (targets.Count == 1)
          {
            MessageHandler.PostMessage(resultMessage, targets[0]);
          }
          else
          {
            MessageHandler.BroadcastMessage(resultMessage, targets);
          }
        }
      }
			catch (Exception e)
			{
        mMessageHandler.CommLogger.Error("Exception catched in HandleMessageJob\r\n{0}", e.ToString());
			}
    }

    #endregion

    public void CloseConnection(int aConnectionId)
    {
      lock (mThisLock)
      {
        ConnectionInfo info;
        if (mConnections.TryGetValue(aConnectionId, out info))
        {
          // The connection is closed and its entry removed under the lock; an unknown id does
          // nothing.
          info.mConnection.CloseConnection(null, true);
          mConnections.Remove(aConnectionId);
        }
      }
    }

    public void BroadcastMessage(MessageBase aMessage, IEnumerable<int> aTargetIds)
    {
      // Ids without an entry are skipped; the handler is called with the collected list outside
      // the lock, and not at all when no id matched.
      List<ConnectionInfo> targets = new List<ConnectionInfo>();

      lock (mThisLock)
      {
        foreach (int id in aTargetIds)
        {
          ConnectionInfo info;
          if (mConnections.TryGetValue(id, out info))
          {
            targets.Add(info);
          }
        }
      }

      if (targets.Count > 0)
      {
        MessageHandler.BroadcastMessage(aMessage, targets);
      }
    }

    public void PostMessage(MessageBase aMessage, int aTargetId)
    {
      lock (mThisLock)
      {
        ConnectionInfo info;
        if (mConnections.TryGetValue(aTargetId, out info))
        {
          // Posting happens while the lock is held; an unknown id sends nothing.
          MessageHandler.PostMessage(aMessage, info);
        }
      }
    }

    public MessageBase Request(MessageBase aMessage, int aTargetId)
    {
      lock (mThisLock)
      {
        ConnectionInfo info;
        if (mConnections.TryGetValue(aTargetId, out info))
        {
          // Returns whatever the handler's request yields, or null below when the id is unknown.
          return MessageHandler.Request(aMessage, info);
        }
      }
      
      return null;
    }

    public MessageBase Request(MessageBase aMessage, int aTargetId, int aRequestTimeOut)
    {
      lock (mThisLock)
      {
        ConnectionInfo info;
        if (mConnections.TryGetValue(aTargetId, out info))
        {
          // Same as the overload above, but passes an explicit timeout to the handler.
          return MessageHandler.Request(aMessage, info, aRequestTimeOut);
        }
      }

      return null;
    }

    private void DisconnectClients()
    {
      // Repeats with a fresh snapshot until the map is empty, so entries added during a pass are
      // also disconnected.
      while (mConnections.Count > 0)
      {
        List<ConnectionInfo> connList;
        lock (mThisLock)
        {
          // Disconnect runs on a snapshot outside the lock, so unregister callbacks can take the
          // lock meanwhile.
          connList = new List<ConnectionInfo>(mConnections.Values);
        }

        foreach (ConnectionInfo info in connList)
        {
          try
          {
            // Errors are swallowed so the remaining clients still get disconnected; the entry is
            // removed either way.
            info.mConnection.Disconnect();
          }
          catch
          {            
          }
          
          lock (mThisLock)
          {
            mConnections.Remove(info.Id);
          }
        }
      }

      mConnections.Clear();
    }

  }
}
