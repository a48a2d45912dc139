/*
 * Reads users and groups from a directory over LDAP as a scheduled job, and checks logins against
 * that directory, but only while the license manifest grants the LDAP connector license.
 * ReloadConfig reads domain, server, user name and password from LDAPSettings.xml. A plain or
 * command-line password is encrypted and written back to the file, and Setup derives the LDAP path
 * from the domain. Each DoWork run reloads the settings when ConfigChanged is set, binds with the
 * configured account, and refills the user lookups (by account name, SID and DN) and the group
 * lookup. It closes the entry even when loading throws.
 */
using System;
using System.DirectoryServices;
using System.Collections.Generic;
using Elravo.Utils.Qml;
using System.Security;
using Elravo.Utils.StaticUtils;
using Elravo.Server.Shared.Database;
using Elravo.Shared.Process.DataBase;
using Elravo.ServerShared.Database;
using Elravo.Server.Server.Database.Tables;
using Elravo.Server.Shared.Tables;
using Elravo.ServerShared.Database.Tables;
using Elravo.Shared.Databases.Tables;
using System.Security.Principal;

namespace Elravo.Server.Server
{
  [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Domain")]
  public class LdapConnector : Elravo.ServiceApi.SchedulerJob
  {
    public ServerAwsProcessor Aws { get; private set; }

    /// <summary>
    /// The constructor sets this to true, and nothing in this class clears it, so each DoWork run
    /// rereads the settings file.
    /// </summary>
    public bool ConfigChanged { get; set; }

    public string Server { get; set; }
    public string UserName { get; set; }
    public SecureString Password { get; set; }
    public string Domain { get; set; }

    private DirectoryEntry mDirectory;
    private string mInitialPath;
    private string mPath;
    private QmlDocument mCurrentConfig;
    private string mConfigFilename;

    /// <summary>
    /// The three account dictionaries hold the same UserInfo objects under different keys. All of
    /// them compare keys case-insensitively.
    /// </summary>
    private Dictionary<string, UserInfo> mAccountsByName;
    private Dictionary<string, UserInfo> mAccountsBySid;
    private Dictionary<string, UserInfo> mAccountsByDN;

    private Dictionary<string, GroupInfo> mGroups;

    /// <summary>
    /// Both filters exclude entries whose isDeleted attribute is TRUE; the user filter also
    /// requires objectCategory person and objectClass user.
    /// </summary>
    private const string cUserQuery = "(&(objectCategory=person)(objectClass=user)(!(isDeleted=TRUE)))";
    private const string cGroupQuery = "(&(objectClass=group)(!(isDeleted=TRUE)))";

    /// <summary>
    /// Passed to both DpApi.Encrypt and DpApi.Decrypt, so an encrypted password decrypts only with
    /// this same text.
    /// </summary>
    private const string cLDAPEntropy = "LDAP Connector encrypted value";

    private const string cAttrType = "Type";

    private const string cTagPassword = "Password";
    private const string cTagDomain = "Domain";
    private const string cTagServer = "Server";
    private const string cTagUser = "Username";

    /// <summary>
    /// Password type attribute values, compared after lowercasing. "usecfg" takes the password from
    /// the command-line switch named by cPwCfg.
    /// </summary>
    private const string cPtPlain = "plain";
    private const string cPtEncrypted = "encrypted";
    private const string cPtUseCfg = "usecfg";
    private const string cPwCfg = "ldap_pw";

    public const string JobName = "LDAP Sync";

    private class UserInfo
    {
      public string DN { get; set; }
      public string AccountName { get; set; }
      public string DisplayName { get; set; }
      public SecurityIdentifier Sid { get; set; }

      public Guid DataBaseId { get; set; }

      /// <summary>
      /// Distinguished names of the groups taken from the user's memberOf attribute; never null.
      /// </summary>
      public List<string> Groups { get; private set; }

      public UserInfo()
      {
        Groups = new List<string>();
      }
    }

    private class GroupInfo
    {
      public string DN { get; set; }
      public string DisplayName { get; set; }
      public SecurityIdentifier Sid { get; set; }

      /// <summary>
      /// Distinguished names taken from the group's member attribute; never null.
      /// </summary>
      public List<string> Members { get; private set; }

      public GroupInfo()
      {
        Members = new List<string>();
      }
    }


    public LdapConnector(ServerAwsProcessor aAws)
    {
      Aws = aAws;

      mConfigFilename = Utils.Manifests.ApplicationManifest.Instance.BasePath + "LDAPSettings.xml";
      ConfigChanged = true;

      mAccountsByName = new Dictionary<string, UserInfo>(StringComparer.InvariantCultureIgnoreCase);
      mAccountsBySid = new Dictionary<string, UserInfo>(StringComparer.InvariantCultureIgnoreCase);
      mAccountsByDN = new Dictionary<string, UserInfo>(StringComparer.InvariantCultureIgnoreCase);

      mGroups = new Dictionary<string, GroupInfo>(StringComparer.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Without the license the job returns before any directory access. The lookups then keep
    /// whatever an earlier run loaded.
    /// </summary>
    protected override void DoWork()
    {
      if (ConfigChanged)
      {
        ReloadConfig();
      }
      if (!HasLicense())
      {
        return;
      }
      Connect();
      try
      {
        LoadUsers();
        LoadGroups();
      }
      finally
      {
        Disconnect();
      }
    }

    public void Start()
    {
      ReloadConfig();
    }

    public void Stop()
    {
    }

    /// <summary>
    /// A missing file leaves the current settings unchanged, and any read or parse error is
    /// swallowed.
    /// </summary>
    public void ReloadConfig()
    {
      if (System.IO.File.Exists(mConfigFilename))
      {
        try
        {
          QmlDocument doc = QmlDocument.CreateFromFile(mConfigFilename, new System.Xml.XmlReaderSettings() { IgnoreWhitespace = false, IgnoreComments = false });
          ReloadConfig(doc);
        }
        catch { }
      }
    }

    /// <summary>
    /// Returns false when the root element is not LDAPSettings or when anything throws. Setup
    /// throws, for example, when Domain is still null because no Domain element was ever read.
    /// mCurrentConfig is replaced before parsing, so SaveConfig writes this document afterwards.
    /// </summary>
    public bool ReloadConfig(QmlDocument aConfig)
    {
      try
      {
        bool update = false;
        if (aConfig.DocumentElement.TagName != "LDAPSettings")
        {
          return false;
        }
        mCurrentConfig = aConfig;
        foreach (QmlNode child in aConfig.DocumentElement.Nodes)
        {
          QmlElementNode node = child as QmlElementNode;
          if (node != null)
          {
            switch (node.TagName)
            {
              case cTagDomain:
                {
                  Domain = node.InnerText;
                  break;
                }
              case cTagServer:
                {
                  Server = node.InnerText;
                  break;
                }
              case cTagUser:
                {
                  UserName = node.InnerText;
                  break;
                }
              case cTagPassword:
                {
                  // The Type attribute defaults to empty when missing and is lowercased, so
                  // "Plain" matches like "plain". Any other type, "encrypted" included, skips the
                  // rewrite and sends the text straight to Decrypt.
                  string type = node.Attributes[cAttrType, string.Empty].ToLowerInvariant();
                  string value = node.InnerText;
                  if (type == cPtPlain)
                  {
                    update = true;
                  }
                  if (type == cPtUseCfg)
                  {
                    update = true;
                    value = Utils.CommandLineParams.GetSwitchValue(cPwCfg, string.Empty);
                  }
                  // The element's text is replaced with the encrypted value and its type becomes
                  // "encrypted". The next load therefore decrypts the stored value instead of
                  // treating it as plain text.
                  if (update)
                  {
                    value = DpApi.Encrypt(DpApi.KeyType.KeyCurrentMachine, value, cLDAPEntropy, cLDAPEntropy);
                    node.Attributes[cAttrType] = cPtEncrypted;
                    node.Nodes.Clear();
                    node.AddText(value);
                  }
                  string description;
                  // Every branch ends here, so a plain or command-line password goes through an
                  // encrypt-then-decrypt round trip and is kept only as a SecureString.
                  Password = DpApi.Decrypt(value, cLDAPEntropy, out description).ToSecureString();
                  break;
                }
              default:
                {
                  break;
                }
            }
          }
        }
        // Setup must run after the loop because it reads the Domain and Server values just parsed.
        Setup();
        if (update)
        {
          // The document is saved only when a password was encrypted in this pass, which replaces
          // a plain password in the file with its encrypted form.
          SaveConfig();
        }
        return true;
      }
      catch
      {
        return false;
      }
    }

    public void SaveConfig()
    {
      if (mCurrentConfig != null)
      {

        mCurrentConfig.SaveToFile(
          mConfigFilename,
          new QmlWriteSettings()
          {
            AlignMultiLineComments = true,
            IndentionMode = IndentionMode.Tabs,
            PreferEmptyElement = true,
            UseTabs = false
          });
      }
    }

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public bool ValidateUser(string aAccountName, string aPassword)
    {
      // Without the license every login check fails, and so does an empty password, which a
      // directory may take as an unauthenticated bind.
      if (!HasLicense() || string.IsNullOrEmpty(aPassword))
      {
        return false;
      }
      try
      {
        // Creating the entry does not contact the server; reading Name forces the bind (Mono
        // has no NativeObject). Any failure, a wrong password included, returns false.
        using (var test = new DirectoryEntry(mPath, aAccountName, aPassword))
        {
          object bound = test.Name;
        }
        return true;
      }
      catch
      {
        return false;
      }
    }

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public bool HasLicense()
    {
      // A null manifest counts as no license.
      var lm = Aws.LicenseManifest;
      return lm != null && lm.HasLicense(QuataTro.Licensing.LicenseGlobals.LDAPConnector);
    }

    public void AddLog(string aMessage)
    {
    }

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Elravo.Server.Server.DirectoryEntry.set_Path(System.String)")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Elravo.Server.Server.DirectoryEntry.set_Username(System.String)")]
    private void Setup()
    {
      mDirectory = null;

      mInitialPath = string.Empty;
      string[] dcs = Domain.Split('.');
      for (int i = dcs.Length - 1; i >= 0; i--)
      {
        mInitialPath = "DC=" + dcs[i] + mInitialPath;

        if (i > 0)
        {
          mInitialPath = "," + mInitialPath;
        }
      }

      mPath = "LDAP://" + Server + "/" + mInitialPath;
    }

    private void Connect()
    {
      // The SecureString is turned back into a plain string because DirectoryEntry takes the
      // password as a string.
      mDirectory = new DirectoryEntry(mPath, UserName, StringUtils.SecureStringToString(Password));
    }

    private void Disconnect()
    {
      // mDirectory keeps its closed reference afterwards; the next Connect replaces it.
      if (mDirectory != null)
      {
        mDirectory.Close();
      }
    }

    private void LoadUsers()
    {
      // All three dictionaries are cleared first, so accounts missing from this search drop out of
      // the lookups.
      mAccountsByName.Clear();
      mAccountsBySid.Clear();
      mAccountsByDN.Clear();

      var searcher = new DirectorySearcher(mDirectory, cUserQuery);
      searcher.PropertiesToLoad.AddRange(new string[]{"distinguishedName", "cn", "sAMAccountName", "memberOf", "objectSid", "userAccountControl"});

      using (searcher)
      using (var users = searcher.FindAll())
      {
        foreach (SearchResult user in users)
        {
          // Each of the four attributes is read at index 0, so a result lacking one of them
          // throws. The exception leaves LoadUsers, and DoWork still disconnects.
          var ui = new UserInfo()
          {
            DN = user.Properties["distinguishedName"][0].ToString(),
            DisplayName = user.Properties["cn"][0].ToString(),
            Sid = GetSid(user.Properties["objectSid"][0]),
            AccountName = user.Properties["sAMAccountName"][0].ToString(),
          };

          // memberOf holds the DNs of the user's groups. Users with no groups keep an empty list
          // (Mono gives null for an attribute the entry lacks).
          var groups = user.Properties["memberOf"];
          if (groups != null && groups.Count > 0)
          {
            foreach (var group in groups)
            {
              ui.Groups.Add(group.ToString());
            }
          }

          // A later result with the same name, SID string or DN overwrites the earlier entry under
          // that key. SIDs are keyed by their string form, such as "S-1-5-21-...".
          mAccountsByName[ui.AccountName] = ui;
          mAccountsBySid[ui.Sid.ToString()] = ui;
          mAccountsByDN[ui.DN] = ui;
        }
      }
    }

    private void LoadGroups()
    {
      // Cleared before the search for the same reason as the user lookups.
      mGroups.Clear();

      var searcher = new DirectorySearcher(mDirectory, cGroupQuery);
      searcher.PropertiesToLoad.AddRange(new string[]{"distinguishedName", "cn", "member", "objectSid"});
      using (searcher)
      using (var groups = searcher.FindAll())
      {
        foreach (SearchResult group in groups)
        {
          var gri = new GroupInfo()
          {
            DN = group.Properties["distinguishedName"][0].ToString(),
            DisplayName = group.Properties["cn"][0].ToString(),
            Sid = GetSid(group.Properties["objectSid"][0]),
          };

          var members = group.Properties["member"];
          if (members != null && members.Count > 0)
          {
            foreach (var member in members)
            {
              gri.Members.Add(member.ToString());
            }
          }

          // Keyed by DN, the form in which the users' memberOf names their groups.
          mGroups[gri.DN] = gri;
        }
      }
    }

    /// <summary>
    /// Mono's DirectorySearcher hands every value over as text decoded as UTF-8, binary ones
    /// included; such a text gives the SID's bytes back only where they were valid UTF-8.
    /// </summary>
    private static SecurityIdentifier GetSid(object aValue)
    {
      // A byte array is used as it is. Any other value is cast to string and re-encoded as UTF-8,
      // and the SID is then parsed from offset 0.
      byte[] bytes = aValue as byte[] ?? System.Text.Encoding.UTF8.GetBytes((string)aValue);
      return new SecurityIdentifier(bytes, 0);
    }
  }
}
