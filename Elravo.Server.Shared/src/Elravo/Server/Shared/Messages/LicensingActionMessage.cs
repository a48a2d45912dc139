/*
 * Defines the "LicAct" command, carrying a license key and a LicenseAction, both kept as text
 * properties.
 */
using AlteTec.Message;
using AlteTec.Processors;
using QuataTro.Licensing;
using Elravo.Utils.Data;

namespace Elravo.Server.Shared.Messages
{
  [MessageId( "{8AE06A7E-CF0A-44C5-92FE-A719ACC92014}" )]
  public class LicensingActionMessage : CommandMessage
  {
    public const string CommandName = "LicAct";

    public const string cLicenseKey = "LicKey";
    public const string cAction = "Action";

    public string LicenseKey
    {
      get { return Properties[cLicenseKey, string.Empty]; }
      set { Properties[cLicenseKey] = value; }
    }

    public LicenseAction Action
    {
      // Unlike LicenseKey, Action has no default. The stored text goes straight to Enum.Parse,
      // which throws if it names no member.
      get { return (LicenseAction)System.Enum.Parse( typeof( LicenseAction ), Properties[cAction] ); }
      set { Properties[cAction] = value.ToString(); }
    }

    public LicensingActionMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
    }
  }
}
