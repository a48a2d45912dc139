/*
 * Answers a server information request with the ServerInfo row, a property dictionary and license
 * component info, and turns compression off for the reply. The request's Properties keys decide
 * how much is revealed. Without CltVers the schema version is zeroed. Ext, together with an
 * authenticated server-admin session, adds the edition, process, database and count details plus
 * filtered version info. The request fails early if the database is closed or if its stored schema
 * version differs from Database.SchemaVersion.
 */
namespace Elravo.Server.Server.RpcImplementations
{
  public class GetServerInfoImpl : Elravo.Server.Server.ServerRpcImplementation
  {
    /// <summary>
    /// The constructor.
    /// </summary>
    public GetServerInfoImpl(AlteTec.Rpc.RpcImplementation aOther) : base(aOther)  { }
    /// <summary>
    /// The constructor.
    /// </summary>
    public GetServerInfoImpl(AlteTec.Rpc.RequestContext aContext) : base(aContext)  { }
    /// <summary>
    /// Here is the only spot where the real implementation takes place.
    /// Do all the work here.
    /// </summary>
    /// <returns>
    /// An additional answer message or null.
    /// </returns>
    protected override AlteTec.Message.MessageBase DoWork()
    {            
      Elravo.Utils.Manifests.ApplicationManifest appman = Elravo.Utils.Manifests.ApplicationManifest.Instance;
      Elravo.Server.Shared.Messages.GetServerInfoMessage request = Context.CommandMessage as Elravo.Server.Shared.Messages.GetServerInfoMessage;
      if (request == null)
      {
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.MandatoryParameterMissing);
      }

      // usually server admins should get the only real information from server.
      bool lIsNotFromServerAdmin = !request.Properties.ContainsKey("CltVers");
      // All three conditions are required, and the IsAuthenticated check runs before Session.User
      // is touched.
      bool lServerAdminInfo = request.Properties.ContainsKey("Ext") && Session.IsAuthenticated && Session.User.IsServerAdmin();
      if (!Aws.Database.IsOpen)
      {
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.ServerDbUnavailable);
      }
      Elravo.Server.Shared.Rows.ServerInfo lSinfo = Aws.Database.FindRowByPrimaryKey<Elravo.Server.Shared.Rows.ServerInfo>("ServerInfo", Elravo.Server.Shared.Rows.ServerInfo.ServerInfoGuid);
      // A stored schema version that is either higher or lower than the code's SchemaVersion fails
      // the request with ServerFail before anything is added.
      if(lSinfo.DbSchemaVersion != Elravo.Server.Server.Database.Database.SchemaVersion)
      {
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.ServerFail);
      }

      // Zeroing happens after the check, so a mismatch is still detected before the value is
      // hidden from the caller.
      if (lIsNotFromServerAdmin)
      {
        lSinfo.DbSchemaVersion = 0; // do not return a valide schema number            
      }
      mPayload.ContentFrags.Add(lSinfo);

      Elravo.Server.Shared.AwsPropertyDictionary dictionary = new Elravo.Server.Shared.AwsPropertyDictionary();
      // The server Guid property is included only when it exists in the database.
      Elravo.Server.Shared.Rows.PropertyValue lSrvGuid = Aws.Database.GetPropertyValue(ServerConsts.ServerGuidPropGuid, false);
      if (lSrvGuid != null)
      {
          dictionary.Add(lSrvGuid);
      }


      // License entries are added only when a manifest is loaded. Missing parts fall back to an
      // empty string, and a missing product license gives an expiry one tick before the current
      // time.
      QuataTro.Licensing.LicenseManifest licMan = Aws.LicenseManifest;
      if (licMan != null)
      {
          dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("Licensee", licMan.Licensee != null ? licMan.Licensee.DisplayName : string.Empty));
          dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("Key", licMan.Key ?? string.Empty));
          dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("ExpDate", licMan.ProductLicense != null ? licMan.ProductLicense.Expiry : System.DateTime.Now.Ticks - 1));
          if (lServerAdminInfo)
          {
              dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("SrvEdt", licMan.Properties["ServerEdition", string.Empty]));
          }
      }

      dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("MinVers", "2.2.0")); // this is the minimum Studio version compatible with this server version
      // The last argument to GetVersionString is 3, or 4 when the manifest reports a development
      // build.
      dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("SrvVers",
        Elravo.Utils.StaticUtils.FileUtils.GetVersionString(
        appman.EntryAssembly.ManifestModule.FullyQualifiedName, false,
      3 + (appman.IsDevelopment ? 1 : 0))));
      dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("SvnAvail", Aws.InternalSvnAvailable));
      // The URL and realm are sent only when SvnAvail is true.
      if (Aws.InternalSvnAvailable)
      {
          dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("SvnUrl", Aws.InternalSvnUrl));
          dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("SvnRealm", Aws.InternalSvnRealm));
      }
      // The raw public key of the session key set is sent Base64 encoded, whatever the caller's
      // role.
      dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("PubKey", System.Convert.ToBase64String(Elravo.Utils.StaticUtils.CryptoUtils.GetRawPublicKey(Session.SessionKeySet))));
      AddClientSettings();
      if (lServerAdminInfo)
      {
          // The database lock object is held while the path, size and four counts are read.
          lock (Aws.Database.GetLockObject()) 
          {
              // IntPtr.Size is 8 in a 64-bit process, which gives 64; any other size gives 32.
              dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("SrvBits", (System.IntPtr.Size == 8) ? 64 : 32));
              dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("DbPath", Aws.Database.DataBasePath));
              dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("DbSize", Aws.Database.GetDataBaseSize()));
              // Each table is counted twice: with true for the Act key and with false for the Tot
              // key.
              dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("ActPrj", Aws.Database.CountEntries("Projects", true)));
              dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("TotPrj", Aws.Database.CountEntries("Projects", false)));
              dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("ActUsers", Aws.Database.CountEntries("Users", true)));
              dictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("TotUsers", Aws.Database.CountEntries("Users", false)));
          }
          if (Aws.LatestVersionInfo != null)
          {
              //make a copy so I can filter
              QuataTro.VersionInfo.VersionInfo version = Aws.LatestVersionInfo.Clone() as QuataTro.VersionInfo.VersionInfo;
              //only AWS allowed
              for (int i = version.Items.Count - 1; i >= 0; i--)
              {
                  // Walking backward lets RemoveAt drop items without skipping the next one; only
                  // items whose ProductGuid equals LicenseGlobals.AwsGuid remain.
                  if (version.Items[i].ProductGuid != QuataTro.Licensing.LicenseGlobals.AwsGuid)
                  {
                      version.Items.RemoveAt(i);
                  }
              }
              // The version info is added only when at least one item survives the filter.
              if (version.Items.Count > 0)
              {
                  mPayload.ContentFrags.Add(version);
              }
          }
      }
      // The payload order is ServerInfo, then optional version info, then the dictionary, then
      // component info.
      mPayload.ContentFrags.Add(dictionary);
      LicenseOverview overview = new LicenseOverview(Context);
      mPayload.ContentFrags.Add(overview.CreateCompInfo());

      AllowCompression = false;

      return null;
    }
  }
}
