/*
 * Defines the "NlsNotify" message, which carries an NlsStatusCodes value stored under "Status" as
 * text, plus a separate Qml document of extra parameters.
 */
using AlteTec.Message;
using AlteTec.Processors;
using QuataTro.Licensing.Nls;
using Elravo.Utils.Qml;

namespace Elravo.Server.Shared.Messages
{
  [MessageId( "{DD306689-13CD-43B0-A33A-7CCD07766907}" )]
  public class LicenseServerResponeNotificationMessage : CommandMessage
  {
    public const string CommandName = "NlsNotify";

    public const string cStatus = "Status";
    public const string cParam = "Param";

    private QmlDocument mExtraParams;

    public NlsStatusCodes NlsStatusCode
    {
      get { return (NlsStatusCodes)System.Enum.Parse( typeof( NlsStatusCodes ), Properties[cStatus] ); }
      set { Properties[cStatus] = value.ToString(); }
    }

    public QmlDocument ExtraParams
    {
      get { return mExtraParams ?? ( mExtraParams = CreateQmlDocument( cParam, false ) ); }
      set { mExtraParams = value; }
    }

    public LicenseServerResponeNotificationMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
    }

    public override byte[] GetBytes()
    {
      // ExtraParams lives in a field rather than in the properties, so it is written into the
      // message data under "Param" each time bytes are produced.
      SetQmlData( ExtraParams, cParam );
      return base.GetBytes();
    }
  }
}
