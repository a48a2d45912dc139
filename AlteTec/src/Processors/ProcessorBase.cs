/*
 * Base class for the message handlers an AclManager hosts. Each instance owns a registry that maps
 * message types to ids and creates messages from ids. It becomes a server processor once it is
 * given a message sender, and subclasses turn each message into an optional response for chosen
 * targets.
 */
using System.Security.Cryptography.X509Certificates;
using Elravo.Utils;
using Elravo.Utils.StaticUtils;
using AlteTec.Message;

namespace AlteTec.Processors
{
	public abstract class ProcessorBase
	{
        private string mDisplayName;
		private readonly ulong mId;

		#region Properties
		public ProcessorPriority Priority { get; set; }
		public string DisplayName
		{
			get { return mDisplayName ?? Name; }
			set { mDisplayName = value;  }
		}
		public string Name { get; private set; }
		public ulong Id
		{
			get { return mId; }
		}
		protected MessageRegistry MessageRegistry { get; set; }
		public bool IsServerProcesssor
		{
			// True as soon as a sender exists, whether passed to the constructor or assigned later
			// by AclManager.CreateServer.
			get { return MessageSender != null; }
		}
		public IMessageSender MessageSender
		{
			get; internal set;
		}
		public string ServerDomain { get; set; }
		public ILogger Logger { get; set; }
		#endregion

		protected ProcessorBase(string aName, IMessageSender aSender)
		{
			Priority = ProcessorPriority.Normal;
			// The registry must exist before the RegisterMessage calls below, which delegate to
			// it.
			MessageRegistry = new MessageRegistry(this);
			MessageSender = aSender; 
			MessageRegistry.RegisterMessage(typeof(ExceptionMessage));

			Name = aName;
			// Name is set first because the Id is a SHA-1 hash of it. The same name therefore
			// gives the same Id in every process, and AclManager uses it as a second lookup key.
			mId = CryptoUtils.GetHashAsLong(HashType.SHA1, Name);
			Logger = Elravo.Utils.Manifests.ApplicationManifest.GetLogger();
			RegisterMessage(typeof(PingMessage));
			RegisterMessage(typeof(QmlMessage));
			RegisterMessage(typeof(ExceptionMessage));
			RegisterMessage(typeof(PropertyMessage));
		}

        public TMessageType NewMessage<TMessageType>() where TMessageType : MessageBase
        {
            return (TMessageType)MessageRegistry.CreateMessage(typeof(TMessageType));
        }

        public MessageBase NewMessage(ulong aId)
		{
			return MessageRegistry.CreateMessage(aId);
		}

		public ulong GetIdForObject( object aObject )
		{
			return MessageRegistry.GetIdForObject(aObject);
		}

		public ulong GetIdForType(System.Type aMessageType)
		{
			return MessageRegistry.GetIdForType(aMessageType);
		}

		public void RegisterMessage( System.Type aMessageType )
		{
			MessageRegistry.RegisterMessage(aMessageType);
		}

		public virtual void ClientConnected(int aId, X509Certificate aClientVertificate, string aConnectionSalt)
		{
		}

		public virtual void ClientDisconnected(int aId)
		{
		}

		public virtual void Start(string aServerDomain)
		{
			// Overrides must call this base method, or ServerDomain stays unset.
			ServerDomain = aServerDomain;
		}

		public virtual void Stop()
		{
		}

		public abstract bool HandleMessage(int aSender, MessageBase aMsg, out MessageBase aResponse, out TargetList aTargets);
	}
}
