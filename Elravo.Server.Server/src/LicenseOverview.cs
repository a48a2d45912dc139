/*
 * Builds QML element trees that describe licenses for the ServerAwsProcessor behind a request.
 * CreateCalInfo lists every license in the database list with its purchased and used counts.
 * CreateCompInfo lists the ids of the component-type licenses in the license manifest.
 */
using System;
using Elravo.Server.Server;
using Elravo.Server.Server.Database;
using Elravo.Server.Shared.Database;
using Elravo.Server.Shared.Tables;
using Elravo.Shared.Process.DataBase;
using Elravo.Utils.Qml;
using Elravo.ServerShared.Database;
using AlteTec.Rpc;
using Elravo.Shared.Databases.Tables;
using Elravo.Server.Server.Database.Tables;
using QuataTro.Licensing;
using Elravo.Utils.StaticUtils;
using Elravo.Server.Shared.Interfaces;

namespace Elravo.Server.Server
{
  public class LicenseOverview
  {
    ServerAwsProcessor mAws;

    #region Constructors

    public LicenseOverview(RequestContext aContext)
    {
      // The "as" cast yields null when the request's processor is not a ServerAwsProcessor. Both
      // builders then throw on their first use of mAws.
      mAws = aContext.Processor as ServerAwsProcessor;

    }
    #endregion

    #region Helpers

    public QmlElementNode CreateCalInfo()
    {
      QmlElementNode ret = new QmlElementNode("LicenseOverview");

      var lLicenses = mAws.Database.LicenseList;

      foreach (var license in lLicenses)
      {
        // Each entry comes out as a License element with Guid and DisplayName attributes. For
        // example, 5 purchased and 3 used licenses add Purchased Value="5" and Used Value="3"
        // child elements.
        QmlElementNode nLic = new QmlElementNode("License",
          new string[] {
            "Guid", license.Guid.ToString(),
            "DisplayName", license.DisplayName,
        });
        ret.AddNode(nLic);

        int quantity = mAws.GetCurrentNumberOfLicenses(license.Guid);

        int used = mAws.GetNumberOfUsedLicenses(license.Guid);

        nLic.AddNode(new QmlElementNode("Purchased", "Value", quantity.ToString()));
        nLic.AddNode(new QmlElementNode("Used", "Value", used.ToString()));
      }

      return ret;
    }

    public QmlElementNode CreateCompInfo()
    {
      QmlElementNode ret = new QmlElementNode("ComponentOverview");

      LicenseManifest lm = mAws.LicenseManifest;

      // Without a manifest the ComponentOverview element is returned empty. Licenses of any type
      // other than Component are skipped.
      if (lm != null)
      {
        foreach (License lLicense in lm.Licenses)
        {
          if (lLicense.Type == QuataTro.Licensing.LicenseType.Component)
          {
            QmlElementNode nLic = new QmlElementNode("License", "Guid", lLicense.Id.ToString());
            ret.AddNode(nLic);
          }
        }
      }
      return ret;
    }
    #endregion
  }
}
