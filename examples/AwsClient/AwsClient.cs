using System;
using AlteTec;
using AlteTec.Message;
using AlteTec.Processors;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;

namespace Elravo.Examples
{
    /// <summary>
    /// A short client of the Elravo server: connects to host:port, logs in, asks for the server
    /// info and prints the answers and whatever the server sends meanwhile.
    /// Usage: mono AwsClient.exe host:port login password
    /// </summary>
    public static class AwsClient
    {
        /// <summary>
        /// The name of the server's processor (ServerAwsProcessor.ProcessorName); a client talks to
        /// it through a processor of the same name.
        /// </summary>
        private const string cProcessorName = "AwsProcessor";

        private static int Main(string[] aArgs)
        {
            if (aArgs.Length != 3)
            {
                Console.Error.WriteLine("usage: AwsClient host:port login password");
                return 2;
            }

            using (AwsManager lManager = new AwsManager("AwsClient"))
            {
                ClientProcessor lProcessor = new ClientProcessor();
                lManager.AddProcessor(lProcessor);
                AclClientConnection lConnection = lManager.Connect("tcp://" + aArgs[0]);
                if (!lConnection.IsConnected())
                {
                    Console.Error.WriteLine("connection failed: {0}", lConnection.LastException);
                    return 1;
                }
                lConnection.OnMessageReceived += (aSender, aEvent) =>
                {
                    CommandMessage lEvent = aEvent.Message as CommandMessage;
                    Console.WriteLine("server sent {0}: {1}", aEvent.Message.GetType().Name, lEvent != null ? lEvent.Properties.DumpToString() : string.Empty);
                };

                LoginMessage lLogin = new LoginMessage(lProcessor);
                lLogin.UserName = aArgs[1];
                lLogin.PasswordHash = AwsUtils.GetPasswordHash(aArgs[1], aArgs[2], lConnection.Salt, false);
                RpcMessage lAnswer = Print("Login", lConnection.Request(lLogin));

                GetServerInfoMessage lInfo = new GetServerInfoMessage(lProcessor);
                lInfo.Properties[AwsGlobals.PropName_ClientVersion] = "1";
                lInfo.Properties[AwsGlobals.PropName_Extended] = "1";
                Print("GetInfo", lConnection.Request(lInfo));

                lConnection.Disconnect();
                return lAnswer.StatusCode.Value == 0 ? 0 : 1;
            }
        }

        private static RpcMessage Print(string aCommand, MessageBase aAnswer)
        {
            RpcMessage lAnswer = (RpcMessage)aAnswer;
            Console.WriteLine("{0}: {1}\n{2}", aCommand, lAnswer.StatusCode.Name, lAnswer.Document);
            return lAnswer;
        }

        /// <summary>
        /// Knows the server's answers and notifications and hands them all to the connection.
        /// </summary>
        private class ClientProcessor : ProcessorBase
        {
            public ClientProcessor()
                : base(cProcessorName, null)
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
