/*
 * Defines the Users table row with stored and calculated properties and their static
 * PropertyInfoEx accessors, plus helpers built on the Licenses string, which holds license GUIDs
 * separated by semicolons. SetLicenseGuids writes that string sorted and in the "N" format.
 * GetLicenseGuids parses it back, logging and skipping bad entries, and HasLicense and
 * HasValidLicenses test the parsed list. SetPropertyVisibility hides sets of properties per mode,
 * and CompareTo orders users by DisplayName.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuataTro.Licensing;
using Elravo.Utils.Logger;
using Elravo.Server.Shared.Attributes;

namespace Elravo.Server.Shared.Rows
{
    [DBTable( "Users" )]
    public class User : Row<User>, IComparable
    {
        public bool Active { get; set; }
        public static PropertyInfoEx ActiveProperty { get { return Properties["Active"]; } }

        public DateTime CreationTimestamp { get; set; }
        public static PropertyInfoEx CreationTimestampProperty { get { return Properties["CreationTimestamp"]; } }

        public DateTime LastLoginTimestamp { get; set; }
        public static PropertyInfoEx LastLoginTimestampProperty { get { return Properties["LastLoginTimestamp"]; } }

        public string LoginName { get; set; }
        public static PropertyInfoEx LoginNameProperty { get { return Properties["LoginName"]; } }

        public string DisplayName { get; set; }
        public static PropertyInfoEx DisplayNameProperty { get { return Properties["DisplayName"]; } }

        public string Password { get; set; }
        public static PropertyInfoEx PasswordProperty { get { return Properties["Password"]; } }

        public string EMail { get; set; }
        public static PropertyInfoEx EMailProperty { get { return Properties["EMail"]; } }

        public bool MustChangePassword { get; set; }
        public static PropertyInfoEx MustChangePasswordProperty { get { return Properties["MustChangePassword"]; } }

        public bool CanChangePassword { get; set; }
        public static PropertyInfoEx CanChangePasswordProperty { get { return Properties["CanChangePassword"]; } }

        public string NickName { get; set; }
        public static PropertyInfoEx NickNameProperty { get { return Properties["NickName"]; } }

        public Guid IdAvatarImage { get; set; }
        public static PropertyInfoEx IdAvatarImageProperty { get { return Properties["IdAvatarImage"]; } }

        [RowPropertyType( IsCalculated = true, HideIfNull = true )]
        public byte[] AvatarImage { get; set; }

        public string ExternalReference { get; set; }
        public static PropertyInfoEx ExternalReferenceProperty { get { return Properties["ExternalReference"]; } }

        public AccountType AccountType { get; set; }
        public static PropertyInfoEx AccountTypeProperty { get { return Properties["AccountType"]; } }

        [RowPropertyType( IsCalculated = true )]
        public bool IsOnline { get; set; }
        public static PropertyInfoEx IsOnlineProperty { get { return Properties["IsOnline"]; } }

        [RowPropertyType( IsCalculated = true )]
        public string Licenses { get; set; }
        /// <summary>
        /// This accessor's name differs from its property, Licenses; Storable mode uses it to hide
        /// that property.
        /// </summary>
        public static PropertyInfoEx LicenseGuidProperty { get { return Properties["Licenses"]; } }

        public User()
        {
            Active = true;
            // A new user starts with the empty GUID as its single license entry, and both
            // HasLicense and HasValidLicenses skip that entry.
            Licenses = Guid.Empty.ToString();
        }

        public override string ToString()
        {
            // Returns DisplayName as it is, so the result is null if no display name was set.
            return DisplayName;
        }

        public enum UserVisibilityMode
        {
            All,
            Normal,
            Storable,
        }

        public void SetPropertyVisibility( UserVisibilityMode aMode )
        {
            HiddenProperties.Clear();

            // All hides nothing; Normal and Storable both hide Password and ExternalReference, and
            // Storable hides seven more properties below.
            if ( UserVisibilityMode.All == aMode )
                return;

            HiddenProperties.Add( PasswordProperty.Name );
            HiddenProperties.Add( ExternalReferenceProperty.Name );

            if ( UserVisibilityMode.Storable == aMode )
            {
                HiddenProperties.Add( ActiveProperty.Name );
                HiddenProperties.Add( MustChangePasswordProperty.Name );
                HiddenProperties.Add( CanChangePasswordProperty.Name );
                HiddenProperties.Add( LastLoginTimestampProperty.Name );
                HiddenProperties.Add( CreationTimestampProperty.Name );
                HiddenProperties.Add( IsOnlineProperty.Name );
                HiddenProperties.Add( LicenseGuidProperty.Name );
            }
        }

        /// <summary>
        /// IsServerAdmin identifies the administrator by this GUID alone, not by login name.
        /// </summary>
        public static Guid ServerAdminGuid = new Guid( "19774E60-1D26-4c8e-9011-10C90DEB32BA" );
        public static string ServerAdminUserName = "serveradmin";

        public bool IsServerAdmin()
        {
            return ( Guid == ServerAdminGuid );
        }

        public List<Guid> GetLicenseGuids()
        {
            // Empty entries from doubled or trailing semicolons are dropped; for example, "a;;b;"
            // yields two strings.
            var lValueStrings = Licenses.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
            var lRes = new List<Guid>();

            foreach ( string licStr in lValueStrings )
            {
                try
                {
                    // The Guid constructor accepts both the "N" form written by SetLicenseGuids
                    // and the hyphenated form that the constructor stores.
                    var lGuid = new Guid( licStr );
                    lRes.Add( lGuid );
                }
                catch ( Exception )
                {
                    // A malformed entry is logged and skipped, so the remaining entries are still
                    // returned.
                    Logger.AppLogger.Warning( "\"{0}\" was not parseable as GUID.", licStr ?? "" );
                }
            }

            return lRes;
        }

        public void SetLicenseGuids( params Guid[] aLicenses )
        {
            // Calling with no GUIDs sets Licenses to an empty string, which GetLicenseGuids reads
            // back as an empty list.
            if ( aLicenses.Length == 0 )
            {
                Licenses = String.Empty;
                return;
            }

            var lString = new StringBuilder();

            // Array.Sort reorders the array in place, so an array the caller passes in is sorted
            // too; sorting makes the same set of GUIDs always produce the same string, and
            // duplicates are kept.
            Array.Sort( aLicenses );

            // j stays one ahead of i, so a separator follows every GUID except the last; three
            // GUIDs give "a;b;c".
            int i = 0, j = 1;
            while ( i < aLicenses.Length )
            {
                lString.Append( aLicenses[i].ToString( "N" ) );

                if ( j < aLicenses.Length )
                    lString.Append( ";" );

                ++i;
                ++j;
            }

            Licenses = lString.ToString();
        }

        public void SetLicenseGuids( List<Guid> aLicenses )
        {
            // ToArray copies the list, so the in-place sort leaves the caller's list in its
            // original order.
            SetLicenseGuids( aLicenses.ToArray() );
        }

        /// <summary>
        /// Only the draft multi-user and draft viewer license GUIDs count as valid licenses; any
        /// other license the user holds does not.
        /// </summary>
        public bool HasValidLicenses()
        {
            var lLicenses = GetLicenseGuids();

            foreach ( var lGuid in lLicenses )
                if ( lGuid != Guid.Empty
                     && (
                         lGuid == LicenseGlobals.DraftMultiUserGuid
                         || lGuid == LicenseGlobals.DraftViewerGuid
                        )
                   )
                    return true;

            return false;
        }

        /// <summary>
        /// The Licenses string is parsed again on every call, and the loop stops at the first
        /// match.
        /// </summary>
        public bool HasLicense(Guid aLicenseGuid)
        {
            var lLicenses = GetLicenseGuids();

            foreach( var lGuid in lLicenses )
                if( lGuid != Guid.Empty
                    && lGuid==aLicenseGuid )
                    return true;

            return false;
        }

        /// <summary>
        /// Anything that is not a User, null included, makes this user compare as smaller, giving
        /// -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            User lOther = obj as User;

            if ( lOther == null )
                return -1;

            if ( ReferenceEquals(this, lOther) )
                return 0;

            // string.CompareTo compares culture-sensitively, so the order follows the current
            // culture's rules.
            return DisplayName.CompareTo(lOther.DisplayName);
        }
    }
}
