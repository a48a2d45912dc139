/*
 * Keeps a process-wide registry of managers by name. Each manager holds the processors,
 * authenticators, transporters and listeners of one messaging node. BeginConnect looks up the
 * transporter named in the connection string and passes the new endpoint to ExecuteConnect, which
 * runs inline or on the thread pool. AddListener needs CreateServer first, and processors added
 * after CreateServer do not get the server as their sender. Start brings up processors, then the
 * server and its listeners, and Stop reverses that order.
 */
using System;
using System.Collections.Generic;
using AlteTec.Message;
using AlteTec.Processors;
using AlteTec.Utils;
using Elravo.Utils;
using Elravo.Utils.AsyncHelper;
using Elravo.Utils.Manifests;
using Elravo.Utils.StaticUtils;
using AlteTec.Authenticators;
using AlteTec.Transporter;

namespace AlteTec
{
	public class AclManager : IDisposable
	{
        /// <summary>
        /// Shared by all instances and guarded by locking on itself. Only one live manager can hold
        /// a given name, because the constructor's Add throws ArgumentException on a duplicate.
        /// </summary>
        private static readonly Dictionary<String, AclManager> sManagers = new Dictionary<string, AclManager>();

		private readonly Dictionary<String, ProcessorBase> mProcessors;
		private readonly Dictionary<UInt64, ProcessorBase> mProcessorIdMap;
		private readonly Dictionary<String, AuthenticatorInfo> mAuthenticators;
		private readonly Dictionary<string, TransporterInfo> mTransporter;
		private readonly List<AclListenerBase> mListeners;
		private bool mStarted;

		#region Properties
		public ILogger Logger { get; set; }
		public AclServer Server {get; private set; }
		public String Name { get; private set; }
		public ProcessorBase PrimaryProcessor { get; set; }
		#endregion

		public AclManager( String aName )
		{
			lock (sManagers)
			{
				// Registration comes before any field is set, so a duplicate name throws early.
				// The finalizer of such a half-built object then finds a null Name and an
				// unstarted manager, and does nothing.
				sManagers.Add( aName, this );
			}
			Name = aName;
			mProcessors = new Dictionary<string, ProcessorBase>();
			mProcessorIdMap = new Dictionary<UInt64, ProcessorBase>();
			mAuthenticators = new Dictionary<string, AuthenticatorInfo>();
			mListeners = new List<AclListenerBase>();
			mTransporter = new Dictionary<string, TransporterInfo>();
			Logger = ApplicationManifest.GetLogger();
			Server = null;
			mStarted = false;
		}

		~AclManager()
		{
			Dispose(false);
		}

		private void Dispose(Boolean aDisposing)
		{
			lock (sManagers)
			{
				// only its own entry: a later manager may have taken the name since
				AclManager lRegistered;
				if (Name != null && sManagers.TryGetValue(Name, out lRegistered) && lRegistered == this)
				{
					sManagers.Remove(Name);
				}
			}
			// Stop errors are swallowed so that Dispose and the finalizer cannot throw. Stop
			// returns at once for a manager that never started.
			try
			{
				Stop();
			}
			catch 
			{
			}
		}

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion


		public void AddProcessor( ProcessorBase aProcessor )
		{
			// Both maps replace an entry with the same key, so re-adding a processor name
			// overwrites the earlier one. The first processor added becomes primary.
			mProcessors[aProcessor.Name] = aProcessor;
			mProcessorIdMap[aProcessor.Id] = aProcessor;
			if( PrimaryProcessor == null )
			{
				PrimaryProcessor = aProcessor;
			}
			// the AclManager is the first one to get a Logger reference, so use it to propagate it to all processors
			aProcessor.Logger = Logger;
		}
		public void RemoveProcessor( ProcessorBase aProcessor )
		{
			mProcessors.Remove( aProcessor.Name );
			mProcessorIdMap.Remove( aProcessor.Id );
			if( PrimaryProcessor == aProcessor )
			{
				// No other processor is promoted; the next AddProcessor call becomes primary.
				PrimaryProcessor = null;
			}
		}

		public List<String> GetProcessorNames()
		{
			return new List<string>( mProcessors.Keys );
		}

		public ProcessorBase GetProcessor( String aName )
		{
			// These indexer lookups throw KeyNotFoundException for unknown keys rather than
			// returning null.
			return mProcessors[ aName ];
		}
		public ProcessorBase GetProcessor( Type aType )
		{
			// Looks up by the type's simple name, so it finds a processor only when its Name
			// equals that class name.
			return mProcessors[ aType.Name ];
		}
		public ProcessorBase GetProcessor( UInt64 aId )
		{
			return mProcessorIdMap[ aId ];
		}

		public List<ProcessorBase> GetProcessors()
		{
			return new List<ProcessorBase>( mProcessors.Values );
		}

		public void AddAuthenticator( AuthenticatorInfo aAuthenticatorInfo )
		{
			mAuthenticators[ aAuthenticatorInfo.Name ] = aAuthenticatorInfo;
		}

		public void RemoveAuthenticator( AuthenticatorInfo aAuthenticatorInfo )
		{
			mAuthenticators.Remove( aAuthenticatorInfo.Name );
		}

		public void RemoveAuthenticator( String aAuthenticatorName )
		{
			mAuthenticators.Remove( aAuthenticatorName );
		}

		public List<String> GetAuthenticationSchemes()
		{
			// Gathers the schemas of every authenticator, orders them by
			// AuthenticationSchemaInfo's own comparison and returns their full names.
			List<AuthenticationSchemaInfo> lSchemes = new List<AuthenticationSchemaInfo>();
			foreach (AuthenticatorInfo lInfo in mAuthenticators.Values)
			{
				lSchemes.AddRange(lInfo.GetSupportedSchemes());
			}
			lSchemes.Sort();
			List<String> lResult = new List<string>();
			foreach (AuthenticationSchemaInfo lSchema in lSchemes)
			{
				lResult.Add(lSchema.FullName);
			}
			return lResult;
		}

		public AuthenticationSchemaInfo FindAuthSchemaFromName( String aAuthSchema )
		{
			// Splits at the first slash: "NOAUTH/PLAIN" gives authenticator "NOAUTH" and schema
			// "PLAIN". Without a slash, IndexOf returns -1 and Substring throws
			// ArgumentOutOfRangeException. An unknown authenticator throws KeyNotFoundException.
			Int32 lDividerIndex = aAuthSchema.IndexOf("/");
			String lAuthenticatorName = aAuthSchema.Substring(0, lDividerIndex);
			String lSchemaName = aAuthSchema.Substring(lDividerIndex + 1);

			AuthenticatorInfo lAuthInfo = mAuthenticators[ lAuthenticatorName ];
			AuthenticationSchemaInfo lSchemaInfo = lAuthInfo.GetSchemaInfo(lSchemaName);

			return (lSchemaInfo);
		}

		public void AddTransporter( TransporterInfo aTransporterInfo )
		{
			mTransporter[ aTransporterInfo.Name ] = aTransporterInfo;
		}

		public void RemoveTransporter( TransporterInfo aTransporterInfo )
		{
			mTransporter.Remove( aTransporterInfo.Name );
		}

		public void RemoveTransporter( String aTransporterName )
		{
			mTransporter.Remove( aTransporterName );
		}

		public AclClientConnection Connect( String aConnectionString )
		{
			// The work runs on the calling thread, so EndConnect returns only after the connection
			// attempt has finished.
			return EndConnect( BeginConnect( aConnectionString, null, null, null, false ) );
		}

		public AclClientConnection Connect( String aConnectionString, String aName )
		{
			return EndConnect( BeginConnect( aConnectionString, aName, null, null, false ) );
		}

		public IAsyncResult BeginConnect( String aConnectionString, AsyncCallback aCallback, Object aState )
		{
			return BeginConnect(aConnectionString, null, aCallback, aState);
		}

		public IAsyncResult BeginConnect( String aConnectionString, String aName, AsyncCallback aCallback, Object aState )
		{
			return BeginConnect( aConnectionString, aName, aCallback, aState, true );
		}

		public IAsyncResult BeginConnect( String aConnectionString, String aName, AsyncCallback aCallback, Object aState, Boolean aExecuteAsync )
		{
			EndpointDescription lEndpointDescription = new EndpointDescription( aConnectionString );

			TransporterInfo lTransporterInfo;
			// An unknown transporter name throws here on the caller's thread, even for
			// asynchronous calls, and the endpoint is also created before any work is queued.
			if( mTransporter.TryGetValue( lEndpointDescription.TransporterName, out lTransporterInfo ) )
			{
				AclEndpointBase lNewEndpoint = lTransporterInfo.CreateClientEndpoint( lEndpointDescription );
				lNewEndpoint.TransporterInfo = lTransporterInfo;

				// ExecuteConnect reads this array by position: index 0 is the endpoint and index 1
				// the optional connection name.
				AsyncResultWithValue<AclClientConnection> lResult = new AsyncResultWithValue<AclClientConnection>(aCallback, aState, new Object[] { lNewEndpoint, aName });

				if( aExecuteAsync )
				{
					System.Threading.ThreadPool.QueueUserWorkItem( ExecuteConnect, lResult );
				}
				else
				{
					ExecuteConnect( lResult );
				}
				return lResult;
			}
			throw new NotSupportedException( String.Format( "Transporter name '{0}' unknown.", lEndpointDescription.TransporterName ));
		}

		public AclClientConnection EndConnect( IAsyncResult aAsyncResult )
		{
			AsyncResultWithValue<AclClientConnection> lResult = (AsyncResultWithValue<AclClientConnection>)aAsyncResult;
			return lResult.EndInvoke();
		}

		private void ExecuteConnect( Object aAsyncResult )
		{
			AsyncResultWithValue<AclClientConnection> lResult = (AsyncResultWithValue<AclClientConnection>)aAsyncResult;
			// Every exception is stored in the result rather than escaping, since an unhandled
			// exception in a thread-pool work item would end the process. The caller sees the
			// outcome through EndConnect.
			try
			{
				Object[] lParameters = lResult.Parameters as Object[];
				AclEndpointBase lConnection = lParameters[0] as AclEndpointBase;
				if( lConnection == null )
				{
					throw new ArgumentNullException( "Connection", "ExecuteConnect: Connection object is either not set or of the wrong class." );
				}
				AclClientConnection lNewConnection = new AclClientConnection( lConnection, this );
				lNewConnection.Name = (String)lParameters[1];
				lNewConnection.Connect();

				lResult.SetAsCompleted( lNewConnection, false );
			}
			catch( Exception lEx )
			{
				lResult.SetAsCompleted( lEx, false );
			}
		}

		public void CreateServer(String aServerDomain)
		{
			if (Server != null)
			{
				Server.Stop();
			}
			AclServer lServer = new AclServer(this);
			lServer.ServerDomain = aServerDomain;
			Server = lServer;
			// Setting MessageSender turns each processor registered so far into a server
			// processor. The domain reaches processors only later, through Start.
			foreach (ProcessorBase lProcessor in mProcessors.Values)
			{
				lProcessor.MessageSender = Server;
			}
		}

		public void AddListener( String aConnectionString )
		{
			if( Server == null )
			{
				throw new NullReferenceException( "You need to create a Server first" );
			}

			EndpointDescription lEndpointDescription = new EndpointDescription(aConnectionString);
			TransporterInfo lTransporterInfo;
			// An unknown transporter name adds nothing and raises no error. The listener is bound
			// now but only listens after Start, so one added while the manager is running stays
			// idle until Stop and Start.
			if( mTransporter.TryGetValue( lEndpointDescription.TransporterName, out lTransporterInfo ) )
			{
				AclListenerBase lNewListener = lTransporterInfo.CreateListener();
				lNewListener.Logger = Logger;
				lNewListener.Server = Server;
				lNewListener.BindTo(lEndpointDescription);

				mListeners.Add( lNewListener );
			}
		}

		public void Start()
		{
			// Repeated calls do nothing until Stop resets the flag.
			if( mStarted == true )
			{
				return;
			}

			Logger.Trace("Starting AWS processor. This message was logged using a {0}", Logger.GetType().Name);

			// Processors start first, with a null domain when no server exists, so they are
			// running before the server and listeners come up.
			foreach (ProcessorBase lProcessor in mProcessors.Values)
			{
				lProcessor.Start(Server != null ? Server.ServerDomain : null);
			}

			if( Server != null )
			{
				Server.Start();

				foreach (AclListenerBase lListener  in mListeners)
				{
					lListener.StartListening();
				}
			}
			
			mStarted = true;
		}

		public void Stop()
		{
			if( mStarted == false )
			{
				return;
			}

			// This is the reverse of Start: the server and listeners go down before the
			// processors.
			if( Server != null )
			{
				Server.Stop();
				foreach (AclListenerBase lListener in mListeners)
				{
					lListener.StopListening();
				}
			}

			foreach (ProcessorBase lProcessor in mProcessors.Values)
			{
				lProcessor.Stop();
			}

			mStarted = false;
		}
	}
}
