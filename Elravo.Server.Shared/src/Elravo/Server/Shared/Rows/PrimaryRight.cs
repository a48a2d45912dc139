/*
 * Row type for the PrimaryRights table; each static accessor returns the metadata of its matching
 * property from the inherited Properties lookup.
 */
using System;
using Elravo.Server.Shared.Attributes;

namespace Elravo.Server.Shared.Rows
{
    /// <summary>
    /// Links one user to one project with a right level.
    /// </summary>
    [DBTable( "PrimaryRights" )]
    public class PrimaryRight : Row<PrimaryRight>
    {
        public Guid IdProject { get; set; }
        /// <summary>
        /// The lookup key is the property's name as a string, so renaming IdProject requires
        /// changing this key too.
        /// </summary>
        public static PropertyInfoEx IdProjectProperty { get { return Properties["IdProject"]; } }

        public Guid IdUser { get; set; }
        public static PropertyInfoEx IdUserProperty { get { return Properties["IdUser"]; } }

        public RightLevel RightLevel { get; set; }
        public static PropertyInfoEx RightLevelProperty { get { return Properties["RightLevel"]; } }

        public PrimaryRight()
        {
        }
    }
}
