/*
 * Authenticates a session from a login message. The user is looked up by name. Directory-service
 * accounts are checked against the directory with an RSA-decrypted password; other accounts are
 * checked against the database with the password hash and the session salt. A login that
 * CheckSession matches is refused through the envelope status. Non-admin users then need at least
 * one license that passes the count checks and get a client id, while admins trigger a license
 * push. The session is marked authenticated only at the very end, so any earlier exception leaves
 * it unauthenticated.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elravo.Server.Server;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.StaticUtils;
using AlteTec.Rpc;
using AlteTec.Processors;


namespace Elravo.Server.Server.RpcImplementations
{
  public class LoginImpl : Elravo.Server.Server.ServerRpcImplementation
  {
    /// <summary>
    /// The constructor.
    /// </summary>
    public LoginImpl(AlteTec.Rpc.RequestContext aContext) : base(aContext)  { }
    /// <summary>
    /// Serves as the predicate for GetFilteredSessionList, with the candidate user as context
    /// object. It returns true only for an active session whose user has the same login name
    /// (ignoring case), is a server admin, and has the same machine name as the message. Any
    /// missing input yields false, so non-admin logins never match.
    /// </summary>
    private bool CheckSession (AwsServerSession aSession, object aContextObject)
    {
        LoginMessage message = mContext.Message as LoginMessage;
        Elravo.Server.Shared.Rows.User user = aContextObject as Elravo.Server.Shared.Rows.User;
        if (message == null || user == null || aSession == null)
        {
            return false;
        }
        if (aSession.State != SessionState.Active)
        {
            return false;
        }
        if (aSession.User == null)
        {
            return false;
        }
        if (!aSession.User.LoginName.Equals(user.LoginName, System.StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }
        if (!aSession.User.IsServerAdmin())
        {
            return false;
        }

        if (!message.MachineName.Equals(aSession.MachineName, System.StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }
       
        return true;        
    }

    /// <summary>
    /// Here is the only spot where the real implementation takes place.
    /// Do all the work here.
    /// </summary>
    /// <returns>
    /// An additional answer message or null.
    /// </returns>
    protected override AlteTec.Message.MessageBase DoWork()
    {            
      LoginMessage message = mContext.CommandMessage as LoginMessage;
      if (message == null)
      {
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.MandatoryParameterMissing);
      }
      // An already authenticated session cannot log in again and gets InvalidState.
      if (Session.IsAuthenticated)
      {
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.InvalidState);
      }
      Elravo.Server.Shared.Rows.User user = Aws.Database.FindUser(message.UserName);
      if (user == null)
      {
        // The license check runs before UserNotFound is thrown, so an exception from that check
        // takes the place of UserNotFound.
        QuickValidateLicense(message.AsApiUser);
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.UserNotFound);
      }
      if (user.AccountType == AccountType.DirectoryService)
      {
        byte[] lEncryptedPw = message.EncryptedPassword;
        string lActualPassword = null;
        // Without an encrypted password, the directory check receives null.
        if (lEncryptedPw != null)
        {
            lActualPassword = Encoding.UTF8.GetString(Elravo.Utils.StaticUtils.CryptoUtils.RsaDecrypt(lEncryptedPw, Session.SessionPrivateKey));
        }
        if (!Aws.LdapConnector.ValidateUser(user.LoginName, lActualPassword))
        {
            throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.InvalidPassword);
        }
        user = user.Clone() as User; // different objects for 2 different sessions!
      }
      else
      {
        // A null result means the hash did not match, and it leads to InvalidPassword in the final
        // else branch.
        user = Aws.Database.ValidateUser(user, message.PasswordHash, Session.Salt);
      }
      if (user != null)
      {
          List<AwsServerSession> sessions = Aws.GetFilteredSessionList(CheckSession, user, Session, true);
          if (sessions.Count > 0)
          {
              // The refusal is reported through the envelope's status code and error tags, and the
              // method returns normally with the session still unauthenticated. Machine holds the
              // first matching session's machine name.
              mEnvelope.StatusCode = RpcStatusCodes.LoginNotAllowed;
              mEnvelope.ErrorTags["Reason"] = "rc_au"; // resource code for already logged in message
              mEnvelope.ErrorTags["Machine"] = sessions[0].MachineName;
              return null; // no other message is necessary
          }
          if (!user.IsServerAdmin())
          {
              QuickValidateLicense(message.AsApiUser);
              List<Guid> lLicenses = Aws.Database.FindUserLicenses(user);
              // A user with no licenses is rejected with NoCAL.
              if (lLicenses.Count == 0)
              {
                  throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.NoCAL);
              }
              user.SetLicenseGuids(lLicenses);
              // Every license found must pass LicenseCountsValid; a single failing license rejects
              // the login with Underlicensed.
              foreach (Guid lLicense in lLicenses)
              {
                  if (!Aws.LicenseCountsValid(lLicense))
                  {
                      throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.Underlicensed);
                  }
              }
              // The client id is keyed on the machine name and the token; for example, machine PC1
              // with no token gives the key PC1_.
              int lClientId = Aws.Database.GetClientIdForUser(user.Id, message.MachineName + "_" + (message.MachineToken ?? string.Empty));
              Session.ClientId = lClientId;

              {
                  AwsPropertyDictionary lAwsPropertyDictionary = new AwsPropertyDictionary();
                  lAwsPropertyDictionary.Add(new Elravo.Server.Shared.Rows.PropertyValue("ClientId", lClientId));
                  mPayload.ContentFrags.Add(lAwsPropertyDictionary);
              }
          }
          else
          {
              Aws.PushLicenseInfo(Session.ConnectionId);
          }

          user.SetPropertyVisibility(User.UserVisibilityMode.Normal);
          mPayload.ContentFrags.Add(user);

          {
              Dictionary<PropertyInfoEx, object> changes = new Dictionary<PropertyInfoEx,object>();
              // The last login timestamp is written in UTC.
              changes[User.LastLoginTimestampProperty] = DateTime.UtcNow;
              Aws.Database.UpdateRow("Users", user.Guid, changes); // update the login date IN THE DATABASE. Do not wait for the next session save!

              {
                  // Failures while broadcasting or logging are ignored, so they cannot stop the
                  // login.
                  try
                  {
                      ClientNotifyEventMessage lMessage = new ClientNotifyEventMessage(Context.Processor)
                      {
                          EventType=ClientNotificationEventType.UserLogin,
                          UserName=user.DisplayName,
                          GuidRef=user.Guid
                      };
                      Aws.BroadcastToAllButMe(Context,lMessage);
                      Aws.Database.LogEvent(ServerEventType.UserLogin, user, null, string.Format("User '{0}' logged in", user.ToString()), null);
                  }
                  catch { }
                  AddClientSettings();
                  AwsServerSession session = Session;
                  // These fields are set last; once IsAuthenticated is true, any further login on
                  // this session fails with InvalidState.
                  session.IsAuthenticated = true;
                  session.Username = user.LoginName;
                  session.User = user;
                  session.MachineName = message.MachineName;
                  session.State = SessionState.Active;
                  return null; // no other message is necessary
              }
          }
      }
      else
      {
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.InvalidPassword);
      }
    }
  }
}
