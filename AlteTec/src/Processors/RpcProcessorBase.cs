/*
 * Dispatches command messages by name to registered handlers and keeps one session per connection
 * id. ClientConnected creates the session and stores the connection salt, and ClientDisconnected
 * moves it to the dead list. HandleMessage looks up the sender's session and requires it to exist,
 * and to be authenticated for login-only commands, before running the handler under a lock on that
 * session. Messages that are not command requests go to HandleCustomMessage, and any exception
 * becomes an error reply.
 */
using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Utils;
using System.Collections.Generic;

namespace AlteTec.Processors
{
    public class RpcProcessorBase : ProcessorBase
    {
        public RpcProcessorBase(string aName, IMessageSender aSender)
            : base(aName, aSender)
        {
            // Every RPC processor registers these three message types at construction.
            RegisterMessage(typeof(RpcMessage));
            RegisterMessage(typeof(BlobDataMessage));
            RegisterMessage(typeof(RequestBlobMessage));
        }

        /// <summary>
        /// Handlers keyed by command name; registering the same name twice keeps only the latest
        /// handler.
        /// </summary>
        private readonly Dictionary<string, CommandInfo> mRequestHandlers = new Dictionary<string, CommandInfo>();
        /// <summary>
        /// Sessions keyed by connection id; FindOrCreateSession reads and fills it under mThisLock.
        /// </summary>
        protected readonly Dictionary<int, Session> mSessions = new Dictionary<int, Session>();
        protected readonly object mThisLock = new object();

        /// <summary>
        /// Override to return a derived session type; the caller sets ConnectionId and stores it.
        /// </summary>
        protected virtual Session CreateSession()
        {
            return new Session();
        }

        /// <summary>
        /// Default for messages that are not command requests: not handled and no response.
        /// </summary>
        protected virtual bool HandleCustomMessage(int aSender, MessageBase aMsg, out MessageBase aResponse, out TargetList aTargets)
        {
            aResponse = null;
            aTargets = null;
            return false;
        }


        /// <summary>
        /// Only a query gets an error reply; for any other message null is returned and nothing is
        /// sent back. A null status becomes ExceptionCatched, and a null text becomes an empty
        /// string.
        /// </summary>
        protected MessageBase CreateErrorMessage(MessageBase aIncomingMessage, RpcStatusCode aStatusCode, string aErrorText)
        {
            if (!aIncomingMessage.IsQuery)
                return null;

            ResponseEnvelope innerEnv = new ResponseEnvelope();
            innerEnv.ErrorText = aErrorText == null ? string.Empty : aErrorText;
            innerEnv.StatusCode = aStatusCode != null ? aStatusCode : RpcStatusCodes.ExceptionCatched;

            RpcMessage response = new RpcMessage(this, innerEnv, null, null, false);
            response.IsResponse = aIncomingMessage.IsQuery;
            return response;
        }

        protected MessageBase CreateErrorMessage(MessageBase aIncomingMessage, string aExceptionText)
        {
            return CreateErrorMessage(aIncomingMessage, null, aExceptionText);
        }

        protected MessageBase CreateErrorMessage(MessageBase aIncomingMessage, RpcStatusCode aStatusCode)
        {
            return CreateErrorMessage(aIncomingMessage, aStatusCode, null);
        }

        /// <summary>
        /// The command's message type, when given, is also registered with MessageRegistry.
        /// </summary>
        protected void RegisterRequestHandler(CommandInfo aCmdInfo)
        {
            mRequestHandlers[aCmdInfo.Name] = aCmdInfo;
            if (aCmdInfo.MessageType != null)
                MessageRegistry.RegisterMessage(aCmdInfo.MessageType);
        }

        protected Session FindSession(int aSender)
        {
            return FindOrCreateSession(aSender, false);
        }

        /// <summary>
        /// Works under mThisLock. A found session is set Active, even one on the dead list, and a
        /// missing one is created only when aCreate is true. Any returned session is touched. It
        /// returns null when none exists and none was created.
        /// </summary>
        private Session FindOrCreateSession(int aSender, bool aCreate)
        {
            Session session;
            lock (mThisLock)
            {
                if (!mSessions.TryGetValue(aSender, out session))
                {
                    if (aCreate)
                    {
                        session = CreateSession();
                        session.ConnectionId = aSender;
                        mSessions[aSender] = session;
                    }
                }
                else
                {
                    session.State = SessionState.Active;
                }
                if (session != null)
                    session.Touch();
            }
            return session;
        }

        /// <summary>
        /// The session is kept but marked OnDeadList; a later lookup for the same id sets it Active
        /// again.
        /// </summary>
        public override void ClientDisconnected(int aId)
        {
            base.ClientDisconnected(aId);

            Session session = FindOrCreateSession(aId, false);
            if (session != null)
                session.State = SessionState.OnDeadList;
        }

        public override void ClientConnected(int aId, System.Security.Cryptography.X509Certificates.X509Certificate aClientVertificate, string aConnectionSalt)
        {
            base.ClientConnected(aId, aClientVertificate, aConnectionSalt);

            // make sure we create a new session representing this new connection.
            Session session = FindOrCreateSession(aId, true);

            // The salt is the one sent in the server's welcome text for this connection.
            session.Salt = aConnectionSalt;
        }

        public override bool HandleMessage(int aSender, MessageBase aMsg, out MessageBase aResponse, out TargetList aTargets)
        {
            aTargets = null;
            try
            {
                if (aMsg is ICommandMessage && !aMsg.IsResponse)
                {
                    ICommandMessage cmdMsg = aMsg as ICommandMessage;
                    string commandName = cmdMsg.Command;

                    CommandInfo commandInfo;
                    if (mRequestHandlers.TryGetValue(commandName, out commandInfo))
                    {
                        Logger.Info("Processing command '{0}'", commandInfo.Name);
                        Session session = FindOrCreateSession(aSender, false);
                        // Because lookup sets any found session Active, this reply means no
                        // session was found for the sender.
                        if (session == null || session.State != SessionState.Active)
                        {
                            aResponse = CreateErrorMessage(aMsg, RpcStatusCodes.NoSession);
                            return true;
                        }

                        // Commands marked for login need an authenticated session; otherwise
                        // InvalidState is returned.
                        if (commandInfo.Availability == CommandAvailability.Login && !session.IsAuthenticated)
                        {
                            aResponse = CreateErrorMessage(aMsg, RpcStatusCodes.InvalidState);
                            return true;
                        }

                        // Handlers for the same session run one at a time.
                        lock (session != null ? session : (object)mThisLock)
                        {
                            RequestContext context = new RequestContext(this, aSender, aMsg, session);

                            commandInfo.Handler(context);

                            // A handler requests invalidation by setting the session state;
                            // Invalidate is then called on the session found above.
                            if (context.Session.State == SessionState.ToBeInvalidated)
                                session.Invalidate();

                            aResponse = context.Response;
                            aTargets = context.Targets;
                        }
                    }
                    else
                    {
                        // An unknown command name gets an error text naming the processor and the
                        // command.
                        aResponse = CreateErrorMessage(aMsg, string.Format("{0}: Unsupported command '{1}' received.", DisplayName, commandName));
                    }

                    return true;
                }
                else
                {
                    return HandleCustomMessage(aSender, aMsg, out aResponse, out aTargets);
                }
            }
            catch (System.Exception e)
            {
                // Any exception, including one from a handler, becomes an error reply with its
                // full text. The reply is null when the message was not a query.
                aResponse = CreateErrorMessage(aMsg, e.ToString());
                return true;
            }
        }
    }
}
