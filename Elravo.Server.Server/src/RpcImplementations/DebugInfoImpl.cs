/*
 * Returns server debug data, but only when the process was started with the awsd command-line
 * switch; in every other case access is denied.
 */
using AlteTec.Rpc;
using AlteTec.Message;

using Elravo.Server.Shared.Messages;

using Elravo.Utils;
using Elravo.Utils.Qml;
using Elravo.Utils.Logging;
using Elravo.Utils.FileUtils;
using Elravo.Utils.StaticUtils;


namespace Elravo.Server.Server.RpcImplementations
{
    public class DebugInfoImpl : ServerRpcImplementation
    {


        public DebugInfoImpl(RpcImplementation aOther)
            :base(aOther)
        { }


        public DebugInfoImpl(RequestContext aContext)
            :base(aContext)
        { }


        protected override MessageBase DoWork()
        {
            DebugMessage lMsg = mContext.CommandMessage as DebugMessage;

            if (lMsg == null) 
            {
                throw new AbortProcessingException(RpcStatusCodes.MandatoryParameterMissing);
            }
            // The switch is checked after the message type, so a wrong message reports a missing
            // parameter even on a server without the switch.
            if (!CommandLineParams.HasSwitch("awsd"))
            {
                throw new AbortProcessingException(RpcStatusCodes.AccessDenied);
            }
            
            // Only info code 0 is handled and adds the session dump to the payload; any other code
            // adds nothing and still returns normally.
            switch (lMsg.InfoCode)
            {
                case (0):
                    {
                        mPayload.ContentFrags.Add( Aws.GetSessionDump() );
                        break;
                    }
            }

            return null;

        }
    }
}
