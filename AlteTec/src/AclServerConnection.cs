/*
 * Runs the server side of a new connection's handshake before any messages flow.
 * StartCommunication marks the connection as negotiating, sends a text welcome with the version, a
 * fresh salt and the names of the manager's processors and authentication schemes, then waits for
 * a single command. Only STARTTLS is accepted. ExecuteStartTls authenticates with the scheme named
 * after it, sets the stream timeouts, marks the connection connected, hands the salt to every
 * processor and finally registers the connection with the message handler.
 */
using AlteTec.Message;
using AlteTec.Processors;
using Elravo.Utils;
using Elravo.Utils.StaticUtils;
using System;
using System.Security.Cryptography;
using System.Text;

namespace AlteTec
{
    public class AclServerConnection : AclConnection
    {
        /// <summary>
        /// Static, so one generator is shared by all server connections; it supplies the random
        /// bytes of each welcome salt.
        /// </summary>
        static readonly RandomNumberGenerator sRandomNumberGenerator = RandomNumberGenerator.Create();
        
        readonly AclServer mServer;

        internal AclServerConnection(AclEndpointBase aEndpoint, AclServer aServer)
            : base(aEndpoint, aServer.Manager, aServer.MessageHandler)
        {
            mServer = aServer;
        }

        public void StartCommunication(ConnectionInfo aInfo)
        {
            State = ConnectionState.Negotiating;
            Info = aInfo;

            SendWelcome();
            // 10 * 1000 ms is ten seconds; a null result is treated as no command arriving in that
            // time, and the handshake is aborted with an exception.
            string cmd = ReadCommand(10 * 1000);
            if (cmd == null)
                throw new NullReferenceException("Unable to read a command within the specified time frame");

            if (cmd.StartsWith(Consts.StartTlsCommand))
                ExecuteStartTls(cmd);
            else
                throw new NotSupportedException("There are not other commands than 'STARTTLS' supported.");
        }

        void ExecuteStartTls(string aCommand)
        {
            // Takes everything after the command name plus one separator character, trimmed, as
            // the authentication scheme. A command that is only the name, with nothing after it,
            // makes Substring throw.
            string authScheme = aCommand.Substring(Consts.StartTlsCommand.Length+1).Trim();
            StartAuth(authScheme, mServer);
            // The read timeout is thirty minutes (30 * 60 * 1000 ms) and the write timeout is one
            // minute for the message phase.
            EndPoint.DataStream.ReadTimeout = 30 * 60 * 1000;
            EndPoint.DataStream.WriteTimeout = 60 * 1000;
            State = ConnectionState.Connected;

            // the ideal place to notify the processors about a client is here, after
            // the authentification has been finished successfully.
            foreach (var p in Manager.GetProcessors())
                p.ClientConnected(Info.Id, null, Salt);

            // now that the connection is fully established and could be handled by the
            // processors, we register it at the message handler, so the message loop can start.
            MessageHandler.RegisterConnection(Info);
        }

        void SendWelcome()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(Consts.WelcomePrefix);
            sb.AppendLine(Consts.VersionNumber);
            byte[] saltBytes = new byte[16];
            sRandomNumberGenerator.GetBytes(saltBytes);
            // The salt is the manager name, the machine name and the 16 random bytes as hex,
            // joined by underscores, then '@' and the configured server domain, or the NetUtils
            // machine name when no domain is set. It is stored on the connection and passed to
            // each processor's ClientConnected.
            Salt = string.Format("{0}_{1}_{2}@{3}", Manager.Name, Environment.MachineName, StringUtils.BytesToHexString(saltBytes), string.IsNullOrEmpty(mServer.ServerDomain) ? NetUtils.GetMachineName() : mServer.ServerDomain);
            AddValue(sb, Consts.SaltName, Salt);
            var processors = Manager.GetProcessorNames();
            AddList(sb, Consts.ProcessorsName, processors);
            var authenticators = Manager.GetAuthenticationSchemes();
            AddList(sb, Consts.AuthenticatorsName, authenticators);

            // A trailing empty line follows the last list entry, so the welcome text ends with a
            // blank line.
            sb.AppendLine();
            WriteText(sb.ToString());
        }
    }
}
