using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AlteTec;
using AlteTec.Message;
using AlteTec.Processors;
using Elravo.Server.Server;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;
using Elravo.ServiceApi;
using Elravo.Utils.Logger;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;
using QuataTro.Licensing;

namespace Elravo.Tests.Server
{
	/// <summary>
	/// A running server as the program joins it (WorkerManager, AwsWorker, ServerAwsProcessor), on a
	/// database file of its own in a temporary profile folder and a free loopback port. Dispose
	/// stops it and deletes the folder.
	/// </summary>
	public sealed class ServerFixture : IDisposable
	{
		public const string AdminPassword = Elravo.Server.Server.Database.Database.InitialServerAdminPassword;

		private readonly WorkerManager mManager = new WorkerManager();
		private readonly List<ServerClient> mClients = new List<ServerClient>();

		public string ProfilePath { get; private set; }
		public string DatabasePath { get; private set; }
		public int Port { get; private set; }

		/// <summary>
		/// The running server's processor (database, licence, sessions).
		/// </summary>
		public ServerAwsProcessor Aws { get { return mWorker.Aws; } }

		private FixtureWorker mWorker;

		public ServerFixture()
		{
			ProfilePath = Path.Combine(Path.GetTempPath(), "elravo-srv-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(ProfilePath);
			DatabasePath = ProfilePath + Elravo.Server.Server.Database.Database.FileName;
			Port = GetFreePort();

			mManager.AddWorker(typeof(FixtureWorker));
			// the worker is made on this thread and picks up its settings from here
			FixtureWorker.sPending = this;
			try
			{
				mManager.StartAll(NitroLogger.GetLogger("ServerFixture"));
			}
			finally
			{
				FixtureWorker.sPending = null;
			}
			if (mWorker == null || mWorker.Aws == null)
			{
				throw new InvalidOperationException("The server did not start");
			}
		}

		public static int GetFreePort()
		{
			TcpListener lListener = new TcpListener(IPAddress.Loopback, 0);
			lListener.Start();
			int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
			lListener.Stop();
			return lPort;
		}

		/// <summary>
		/// A new client connected to the server; the fixture disconnects it on Dispose.
		/// </summary>
		public ServerClient Connect()
		{
			ServerClient lClient = new ServerClient("127.0.0.1", Port);
			lock (mClients)
			{
				mClients.Add(lClient);
			}
			return lClient;
		}

		/// <summary>
		/// A new client logged in as serveradmin (only one per fixture: a second admin login from
		/// the same machine is refused).
		/// </summary>
		public ServerClient ConnectAsAdmin()
		{
			ServerClient lClient = Connect();
			lClient.AssertOk(lClient.Login(User.ServerAdminUserName, AdminPassword));
			return lClient;
		}

		/// <summary>
		/// Adds a user with the password straight to the database (no command creates users).
		/// </summary>
		public User AddUser(string aLoginName, string aPassword)
		{
			User lUser = new User
			{
				LoginName = aLoginName,
				DisplayName = aLoginName,
				Password = CryptoUtils.GetHashAsString(HashType.MD5, aPassword),
				CreationTimestamp = DateTime.UtcNow,
				CanChangePassword = true,
			};
			Aws.Database.InsertRow(lUser);
			return lUser;
		}

		/// <summary>
		/// Gives the running server a licence in memory: a product licence and one entry per client
		/// access licence given (the same Guid twice means two of it).
		/// </summary>
		public void SetLicense(params Guid[] aClientAccessLicenses)
		{
			LicenseManifest lManifest = new LicenseManifest();
			lManifest.Licenses.Add(CreateLicense("Product", LicenseGlobals.AwsGuid));
			foreach (Guid lLicense in aClientAccessLicenses)
			{
				lManifest.Licenses.Add(CreateLicense("ClientAccess", lLicense));
			}
			Aws.LicenseManifest = lManifest;
		}

		public static License CreateLicense(string aType, Guid aId)
		{
			QmlElementNode lNode = new QmlElementNode("License");
			lNode.AddNode("Type", "Value", aType);
			lNode.AddNode("Name", "Guid", aId.ToString());
			return License.ParseLicense(lNode);
		}

		public void Dispose()
		{
			lock (mClients)
			{
				foreach (ServerClient lClient in mClients)
				{
					lClient.Dispose();
				}
				mClients.Clear();
			}
			mManager.StopAll();
			try
			{
				Directory.Delete(ProfilePath, true);
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// AwsWorker with the fixture's database file and port.
		/// </summary>
		private class FixtureWorker : AwsWorker
		{
			[ThreadStatic]
			internal static ServerFixture sPending;

			public FixtureWorker()
			{
				DatabasePath = sPending.DatabasePath;
				ListenerAddress = "tcp://127.0.0.1:" + sPending.Port;
				sPending.mWorker = this;
			}
		}
	}

	/// <summary>
	/// A small client of the server: connects, sends commands and collects the messages the server
	/// sends on its own (broadcasts).
	/// </summary>
	public class ServerClient : IDisposable
	{
		public const int Timeout = 20000;

		private static int sCount;
		private readonly AwsManager mManager;
		private readonly List<MessageBase> mEvents = new List<MessageBase>();

		public AclClientConnection Connection { get; private set; }
		public ProcessorBase Processor { get; private set; }

		public ServerClient(string aHost, int aPort)
		{
			mManager = new AwsManager("ServerClient" + Interlocked.Increment(ref sCount));
			Processor = new ClientProcessor();
			mManager.AddProcessor(Processor);
			try
			{
				Connection = mManager.Connect(string.Format("tcp://{0}:{1}", aHost, aPort));
			}
			catch (Exception e)
			{
				mManager.Dispose();
				throw new InvalidOperationException("Not connected", e);
			}
			if (!Connection.IsConnected())
			{
				mManager.Dispose();
				throw new InvalidOperationException("Not connected", Connection.LastException);
			}
			Connection.RequestTimeout = Timeout;
			Connection.OnMessageReceived += (aSender, aArgs) =>
			{
				lock (mEvents)
				{
					mEvents.Add(aArgs.Message);
					Monitor.PulseAll(mEvents);
				}
			};
		}

		public T NewMessage<T>() where T : MessageBase
		{
			return (T)Activator.CreateInstance(typeof(T), Processor);
		}

		public RpcMessage Send(MessageBase aMessage)
		{
			return (RpcMessage)Connection.Request(aMessage, Timeout);
		}

		public RpcMessage Login(string aLoginName, string aPassword)
		{
			LoginMessage lMessage = NewMessage<LoginMessage>();
			lMessage.UserName = aLoginName;
			lMessage.PasswordHash = AwsUtils.GetPasswordHash(aLoginName, aPassword, Connection.Salt, false);
			return Send(lMessage);
		}

		public RpcMessage Logout()
		{
			return Send(NewMessage<LogoutMessage>());
		}

		/// <param name="aFlags">Property names to send, e.g. "CltVers", "Ext".</param>
		public RpcMessage GetInfo(params string[] aFlags)
		{
			GetServerInfoMessage lMessage = NewMessage<GetServerInfoMessage>();
			foreach (string lFlag in aFlags)
			{
				lMessage.Properties[lFlag] = "1";
			}
			return Send(lMessage);
		}

		public void AssertOk(RpcMessage aAnswer)
		{
			if (aAnswer.StatusCode.Value != 0)
			{
				throw new InvalidOperationException(string.Format("{0}: {1}", aAnswer.StatusCode.Name, aAnswer.ErrorText));
			}
		}

		/// <summary>
		/// Waits for a message the server sent on its own that matches; null on timeout.
		/// </summary>
		public T WaitForEvent<T>(Func<T, bool> aMatch, int aTimeout = Timeout) where T : MessageBase
		{
			DateTime lEnd = DateTime.UtcNow.AddMilliseconds(aTimeout);
			lock (mEvents)
			{
				while (true)
				{
					foreach (MessageBase lEvent in mEvents)
					{
						T lTyped = lEvent as T;
						if (lTyped != null && aMatch(lTyped))
						{
							return lTyped;
						}
					}
					TimeSpan lLeft = lEnd - DateTime.UtcNow;
					if (lLeft <= TimeSpan.Zero)
					{
						return null;
					}
					Monitor.Wait(mEvents, lLeft);
				}
			}
		}

		public void Dispose()
		{
			Connection.Disconnect();
			mManager.Dispose();
		}

		/// <summary>
		/// The client side of the server's processor: same name, knows the answers and the
		/// messages the server sends, handles none itself.
		/// </summary>
		private class ClientProcessor : ProcessorBase
		{
			public ClientProcessor()
				: base(ServerAwsProcessor.ProcessorName, null)
			{
				RegisterMessage(typeof(RpcMessage));
				RegisterMessage(typeof(ClientNotifyEventMessage));
				RegisterMessage(typeof(LicenseServerResponeNotificationMessage));
			}

			public override bool HandleMessage(int aSender, MessageBase aMsg, out MessageBase aResponse, out TargetList aTargets)
			{
				aResponse = null;
				aTargets = null;
				return false;
			}
		}
	}
}
