/*
 * Handles a password change request. The server admin may set any user's password. Any other
 * session may change only its own password, and only after its old password hash validates against
 * the session salt. The new hash is written into the user's row, and an admin change also sets the
 * flag that makes the user change it again. A single-row update schedules an Svn auth update, and
 * every failure ends the request with an AbortProcessingException carrying a status code.
 */
using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;

using Elravo.Utils.Qml;

using System;
using System.Collections.Generic;


namespace Elravo.Server.Server.RpcImplementations
{
    
    public class ChangePasswordImpl : ServerRpcImplementation
    {


        public ChangePasswordImpl( RpcImplementation aOther )
            :base(aOther)
        { }


        public ChangePasswordImpl( RequestContext aContext )
            :base(aContext)
        { }


        protected override MessageBase DoWork()
        {
            ChangePasswordMessage lMsg = mContext.CommandMessage as ChangePasswordMessage;
            if (lMsg == null)
            {
                throw new AbortProcessingException( RpcStatusCodes.MandatoryParameterMissing );
            }

            // check if user wants to change pw or if its the admin
            Guid lUserGuid = new Guid( lMsg.UserGuid );
            bool lAdminChange;
            // The admin test comes first, so an admin who changes any password, the admin's own
            // included, skips the old-password check and gets the must-change flag set.
            if (Session.User.Guid == User.ServerAdminGuid)
            {
                lAdminChange = true;
            }
            else if (Session.User.Guid == lUserGuid)
            {
                lAdminChange = false;
            } else
            {
                throw new AbortProcessingException( RpcStatusCodes.AccessDenied );
            }

            // The user is looked up before any password check, so an unknown guid gives
            // UserNotFound rather than InvalidPassword.
            User lUser = Aws.Database.FindUser(lUserGuid);
            if (lUser == null)
            {
                throw new AbortProcessingException( RpcStatusCodes.UserNotFound );
            }

            if (!lAdminChange)
            {
                // ValidateUser's result replaces the found row, and a null result is turned into
                // InvalidPassword below; on the admin path the found row is kept, so that path
                // reaches the update.
                lUser = Aws.Database.ValidateUser( lUser, lMsg.OldPasswordHash, Session.Salt );
            }

            if (lUser != null)
            {
                // vaild old pw, can change

                Dictionary<PropertyInfoEx, object> lUpdates = new Dictionary<PropertyInfoEx, object>();
                // The new hash is stored as the client sent it; nothing here hashes or checks it.
                lUpdates[User.PasswordProperty] = lMsg.NewPasswordHash;
                if (lAdminChange)
                {
                    // only the admin has the right to set this
                    lUpdates[User.MustChangePasswordProperty] = true;
                }

                int lRowsAffected = Aws.Database.UpdateRow("Users", lUser.Guid, lUpdates);

                // Any count other than exactly one, zero included, is reported as UserNotFound,
                // and then no auth update is scheduled.
                if (lRowsAffected == 1)
                {
                    Aws.ScheduleSvnAuthUpdate();

                    return null;
                }
                else
                {
                    throw new AbortProcessingException(RpcStatusCodes.UserNotFound);
                }
            }
            else
            {
                // old pw not valid
                throw new AbortProcessingException( RpcStatusCodes.InvalidPassword );
            }
        }
    }
}
