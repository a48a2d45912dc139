/*
 * Client side of a connection. Connect opens the endpoint and then reads the server's welcome
 * block: a prefix line, then capability lines up to the first empty line. The parsed capabilities
 * supply the salt and are checked against the processors the manager requires. Authentication then
 * starts, stream timeouts are set, each processor is told about the connection, and the message
 * handler is started with the connection registered. Incoming messages go through
 * InternalMessageReceived: keep-alives are only logged, a handled message's answer is posted back
 * to the same connection, and unhandled ones raise OnMessageReceived.
 */
using System;
using System.Collections.Generic;
using AlteTec.Authenticators;
using AlteTec.Message;
using Elravo.Utils;
using Elravo.Utils.Logger;

namespace AlteTec
{
  public class AclClientConnection : AclConnection
  {
    /// <summary>
    /// Capability name mapped to its values, filled from the welcome block; a missing Processors or
    /// Salt key throws KeyNotFoundException, which ReadWelcomeMessage turns into a forced close.
    /// </summary>
    private Dictionary<String,List<String>> mServerCaps;

    public event MessageReceived OnMessageReceived;

    public System.Security.Cryptography.X509Certificates.X509Chain ServerCertificateChain { get; private set; }

    internal AclClientConnection(AclEndpointBase aConnection, AclManager aManager) : base(aConnection, aManager)
    {
    }
    
    /// <summary>
    /// The handler is stopped in finally, so it stops even if the base close throws.
    /// </summary>
    internal override void CloseConnection(Exception aException, bool aForced)
    {
      try
      {
        base.CloseConnection(aException, aForced);
      }
      finally
      {
        if (MessageHandler != null)
        {
          MessageHandler.Stop();
        }
      }
    }

    /// <summary>
    /// Throws on the first required name absent from the server's list; e.g. server lists A and B,
    /// manager requires A and C, so it throws for C.
    /// </summary>
    private void CheckConditions()
    {
      // first check the supported processors of the server
      List<String> cProc = mServerCaps[Consts.ProcessorsName];
      List<string> procs = Manager.GetProcessorNames();
      foreach (string proc in procs)
      {
        if (!cProc.Contains(proc))
        {
          throw new NotSupportedException(string.Format("The server does not support the required processor '{0}'", proc));
        }
      }
    }

    private String SelectAuth()
    {
      return "SSL/TLS";
    }

    private void ReadWelcomeMessage()
    {
      try
      {
        State = ConnectionState.Negotiating;

        EndPoint.AttachReader();

        List<string> temp = new List<string>();

        string line = EndPoint.ReadLine();
        // Only the prefix is compared, so any version text after it is accepted.
        if (line.StartsWith(Consts.WelcomePrefix))
        {
          do
          {
            // A null or empty line ends the block; neither is stored.
            line = EndPoint.ReadLine();
            if (!String.IsNullOrEmpty(line))
            {
              temp.Add(line);
            }
          } while (!String.IsNullOrEmpty(line));

          // The reader is detached after the text block and before authentication starts.
          EndPoint.DetachReader();

          mServerCaps = ParseNegotiationMessage(temp);

          // Takes the first value of the Salt entry; an empty value list throws and closes the
          // connection.
          Salt = mServerCaps[Consts.SaltName][0];

          CheckConditions();

          String auth = SelectAuth();
          if (auth != null)
          {
            StartAuth(auth, null);
          }

          EndPoint.DataStream.ReadTimeout = 1800000; // 30 * 60 * 1000 -> 30 minutes
          EndPoint.DataStream.WriteTimeout = 60000; // 60 seconds

          // when we reach this, login and authentication was successful
          State = ConnectionState.Connected;
          // Info exists only after negotiation succeeds and routes this connection's incoming
          // messages to InternalMessageReceived.
          Info = new ConnectionInfo(this, InternalMessageReceived);

          foreach (AlteTec.Processors.ProcessorBase proc in Manager.GetProcessors())
          {
            proc.ClientConnected(Info.Id, null, Salt);
          }

          // The handler is named, started, then given the connection, so it is running before it
          // starts serving Info.
          MessageHandler.Name = "MH_CL_" + Info.Id;
          MessageHandler.Start();
          MessageHandler.RegisterConnection(Info);
        }
        else
        {
          throw new NotSupportedException("Failed to detect a ACL Server");
        }
      }
      catch (Exception e)
      {
        // Negotiation failures close the connection forcibly but are not rethrown, so Connect
        // returns normally.
        CloseConnection(e, true);
      }
    }

    /// <summary>
    /// Sends an empty keep-alive to the server through this connection's Info.
    /// </summary>
    private void OnKeepAliveNeeded(object aSender, EventArgs aArgs)
    {
      KeepAliveMessage message = new KeepAliveMessage(null);

      MessageHandler.PostMessage(message, Info);
    }

    private void InternalMessageReceived(object aSender, MessageReceivedEventArgs aArgs)
    {
      MessageBase message = aArgs.Message;
      MessageBase result = null;

      // ok we got something, take a look at the processors
      TargetList targetList = null;
			ConnectionInfo info = aSender as ConnectionInfo;

      // The receive time is stamped before the keep-alive check, so keep-alives also count as
      // activity.
      info.LastMessageReceivedTime = DateTime.UtcNow;

      if (message is KeepAliveMessage)
      {
        Manager.Logger.Trace("C: keep-alive response from server received for ConnectionId: {0}", Info.Id);
        return;
      }

      bool handled = false;
			try
			{
				handled = message.Processor.HandleMessage(info.Id, message, out result, out targetList);
			}
			catch (Exception e)
			{
				// A throwing processor is treated as having handled the message, so the peer gets
				// an ExceptionMessage instead of nothing.
				ExceptionMessage xMessage = new ExceptionMessage(message.Processor);
				xMessage.Exception = e;
				result = xMessage;
        handled = true;
			}
			

      if (handled)
      {
        // A query must always be answered; a missing answer becomes an error reply.
        if ((result == null) && (message.IsQuery))
        {
          ExceptionMessage xMessage = new ExceptionMessage(message.Processor);
          xMessage.Exception = new Exception(string.Format("It was expected that the processor '{0}' provide an answer, but did not.", message.Processor.Name));
          result = xMessage;
        }

        if (result == null)
        {
          return;
        }

        result.IsResponse = true;
        // Links the reply to the query id so the peer can match it.
        result.QueryMessageId = message.MessageId;


        List<ConnectionInfo> targets = null;
        // when targets is given, use target list otherwise default source
        if (targetList == null || targetList.Count == 0)
        {
          targets = new List<ConnectionInfo> { info };
        }
        else
        {
          // Thrown outside the try blocks, so it escapes this handler; targets therefore always
          // holds the one source connection below.
          throw new NotImplementedException("Broadcasting via Response is currently not supported");
        }

        if (targets.Count == 1)
        {
          MessageHandler.PostMessage(result, targets[0]);
        }
        else
        {
          MessageHandler.BroadcastMessage(result, targets);
        }
      }
      else if (OnMessageReceived != null)
      {
        // Only messages no processor handled reach subscribers, with this connection as sender.
        OnMessageReceived(this, aArgs);
      }
    }

    internal void Connect()
    {
      try
      {
        EndPoint.Connect();
      }
      catch (Exception e)
      {
        CloseConnection(e, true);
        // Endpoint failures close and are rethrown; negotiation failures after this point are not.
        throw;
      }

      // After the welcome message is send the protocol takes over and will negotiate login and selects a protocol
      ReadWelcomeMessage();
    }
  }
}
