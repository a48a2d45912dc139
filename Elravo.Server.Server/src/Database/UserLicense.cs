/*
 * Maps a row of the UserLicense table that links a user id to a license id. The static properties
 * fetch each column's PropertyInfoEx by name from the Properties table inherited from the base
 * row.
 */
using System;
using Elravo.Utils.Qml;
using Elravo.Server.Shared.Rows;
using Elravo.Server.Shared.Attributes;
using Elravo.Server.Shared.Database;
using Elravo.Shared.Shared;
using System.Net.Sockets;

namespace Elravo.Server.Server.Database
{
    [DBTable("UserLicense")]
    public class UserLicense : Row<UserLicense>
    {
        public Guid IdUser { get; set; }
        public static PropertyInfoEx IdUserProperty { get { return Properties["IdUser"]; } }
        public Guid IdLicense { get; set; }
        public static PropertyInfoEx IdLicenseProperty { get { return Properties["IdLicense"]; } }

        public UserLicense() : base()
        {
        }
    }
}
