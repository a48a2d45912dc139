/*
 * Describes one authentication schema that belongs to an AuthenticatorInfo, with its own name and
 * priority. It gives sorting code a single ranking of schemas across all authenticators, and
 * renders itself as "authenticator/schema".
 */
namespace AlteTec.Authenticators
{
    using System;
    using Elravo.Utils.StaticUtils;

    public class AuthenticationSchemaInfo : IComparable
    {
        public string Name { get; private set; }

        public int Priority { get; private set; }

        public string FullName
        {
            get { return AuthenticatorInfo.Name + "/" + Name; }
        }

        public AuthenticatorInfo AuthenticatorInfo { get; private set; }

        public AuthenticationSchemaInfo(AuthenticatorInfo aOwner, string aName, int aPriority)
        {
            AuthenticatorInfo = aOwner;
            Name = aName;
            Priority = aPriority;
        }

        public int CompareTo(object aObj)
        {
            AuthenticationSchemaInfo info = aObj as AuthenticationSchemaInfo;
            if (info == null)
            {
                return -1;
            }

            if (info == this)
            {
                return 0;
            }

            // The rank is the owner's priority times four plus the schema's priority. For example,
            // owner 1 with schema 2 gives 6, and owner 2 with schema 1 gives 9. The owner's
            // priority decides the order only while schema priorities stay between 0 and 3. Any
            // argument that isn't a schema returns -1, which places this schema before it.
            int lThisValue = AuthenticatorInfo.Priority * 4 + Priority;
            int lOtherValue = info.AuthenticatorInfo.Priority * 4 + info.Priority;
            return lThisValue.CompareTo(lOtherValue);
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
