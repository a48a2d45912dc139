/*
 * Defines the Projects table row: stored columns plus calculated values flagged with
 * RowPropertyType. Each has a static PropertyInfoEx accessor that is looked up by name in the
 * inherited Properties map. SetPropertyVisibility chooses which of these properties are hidden by
 * filling the inherited HiddenProperties list for one of four modes. Each call starts by clearing
 * that list, so the most recent call alone decides the hidden set. A new project starts active,
 * available and with no objections.
 */
using System;
using Elravo.Utils.Qml;
using Elravo.Server.Shared.Attributes;

namespace Elravo.Server.Shared.Rows
{
    [DBTable( "Projects" )]
    public class Project : Row<Project>
    {
        public bool Active { get; set; }
        /// <summary>
        /// Each accessor fetches the entry whose key is the quoted string, which matches the name
        /// of the property beside it.
        /// </summary>
        public static PropertyInfoEx ActiveProperty { get { return Properties["Active"]; } }

        public string DisplayName { get; set; }
        public static PropertyInfoEx DisplayNameProperty { get { return Properties["DisplayName"]; } }

        public string DetailName { get; set; }
        public static PropertyInfoEx DetailNameProperty { get { return Properties["DetailName"]; } }

        public Guid MainProjectGuid { get; set; }
        public static PropertyInfoEx MainProjectGuidProperty { get { return Properties["MainProjectGuid"]; } }

        public IconType IconType { get; set; }
        public static PropertyInfoEx IconTypeProperty { get { return Properties["IconType"]; } }

        public Guid IdProjectIcon { get; set; }
        public static PropertyInfoEx IdProjectIconProperty { get { return Properties["IdProjectIcon"]; } }

        /// <summary>
        /// Unlike most properties here, ProjectIcon has no static accessor; it is flagged as
        /// calculated and as hidden when null.
        /// </summary>
        [RowPropertyType( IsCalculated = true, HideIfNull = true )]
        public Byte[] ProjectIcon { get; set; }

        public Guid ScmProviderGuid { get; set; }
        public static PropertyInfoEx ScmProviderGuidProperty { get { return Properties["ScmProviderGuid"]; } }

        public string ScmConfiguration { get; set; }
        public static PropertyInfoEx ScmConfigurationProperty { get { return Properties["ScmConfiguration"]; } }

        public bool ExclusivelyLocked { get; set; }
        public static PropertyInfoEx ExclusivelyLockedProperty { get { return Properties["ExclusivelyLocked"]; } }

        public Guid IdLocker { get; set; }
        public static PropertyInfoEx IdLockerProperty { get { return Properties["IdLocker"]; } }

        /// <summary>
        /// ExclusiveLockedAt is held as a string, not as a DateTime like the timestamp properties
        /// below it.
        /// </summary>
        public string ExclusiveLockedAt { get; set; }
        public static PropertyInfoEx ExclusiveLockedAtProperty { get { return Properties["ExclusiveLockedAt"]; } }

        public DateTime CreationTimeStamp { get; set; }
        public static PropertyInfoEx CreationTimeStampProperty { get { return Properties["CreationTimeStamp"]; } }

        public DateTime LastPublishingTimeStamp { get; set; }
        public static PropertyInfoEx LastPublishingTimeStampProperty { get { return Properties["LastPublishingTimeStamp"]; } }

        public string PartitionHash { get; set; }
        public static PropertyInfoEx PartitionHashProperty { get { return Properties["PartitionHash"]; } }

        public int SaveFileVersion { get; set; }
        public static PropertyInfoEx SaveFileVersionProperty { get { return Properties["SaveFileVersion"]; } }

        public ProjectTypeCode ProjectType { get; set; }
        public static PropertyInfoEx ProjectTypeProperty { get { return Properties["ProjectType"]; } }

        /// <summary>
        /// Every property from here to the constructor is flagged as calculated.
        /// </summary>
        [RowPropertyType( IsCalculated = true )]
        public string LockerName { get; set; }
        public static PropertyInfoEx LockerNameProperty { get { return Properties["LockerName"]; } }

        [RowPropertyType( IsCalculated = true )]
        public int UsersCurrentlyWorking { get; set; }
        public static PropertyInfoEx UsersCurrentlyWorkingProperty { get { return Properties["UsersCurrentlyWorking"]; } }

        [RowPropertyType( IsCalculated = true )]
        public int PartitionsCurrentlyClaimed { get; set; }
        public static PropertyInfoEx PartitionsCurrentlyClaimedProperty { get { return Properties["PartitionsCurrentlyClaimed"]; } }

        [RowPropertyType( IsCalculated = true )]
        public RightLevel RightLevel { get; set; }
        public static PropertyInfoEx RightLevelProperty { get { return Properties["RightLevel"]; } }

        [RowPropertyType( IsCalculated = true )]
        public bool IsOnlineProject { get; set; }
        public static PropertyInfoEx IsOnlineProjectProperty { get { return Properties["IsOnlineProject"]; } }

        [RowPropertyType( IsCalculated = true )]
        public bool IsAvailable { get; set; }
        public static PropertyInfoEx IsAvailableProperty { get { return Properties["IsAvailable"]; } }

        [RowPropertyType( IsCalculated = true )]
        public ReasonCodes ReasonCode { get; set; }
        public static PropertyInfoEx ReasonCodeProperty { get { return Properties["ReasonCode"]; } }

        /// <summary>
        /// All other properties keep their type defaults; for example, ProjectType is ElravoDraft,
        /// RightLevel is Guest and IconType is Unknown, because each of those is its enum's zero
        /// value.
        /// </summary>
        public Project()
        {
            Active = true;
            IsAvailable = true;
            ReasonCode = ReasonCodes.NoObjections;
        }

        /// <summary>
        /// With DisplayName "Plant" and DetailName "North", the result is "Plant - North". Without
        /// a detail name the result is "Plant", or "" if DisplayName is null. With a detail but a
        /// null DisplayName, the result is " - North".
        /// </summary>
        public override string ToString()
        {
            if ( string.IsNullOrEmpty( DetailName ) )
                return DisplayName ?? "";
            else
                return string.Format( "{0} - {1}", DisplayName, DetailName );
        }

        public enum ProjectVisibilityMode
        {
            All,
            Normal,
            Profile,
            WorkingCopy,
        }

        public void SetPropertyVisibility( ProjectVisibilityMode aMode )
        {
            // Clearing first makes each call replace the hidden set rather than add to it.
            HiddenProperties.Clear();

            // All hides nothing, and Normal also hides nothing, because neither branch below
            // matches Normal.
            if ( ProjectVisibilityMode.All == aMode )
                return;

            // Profile hides these four live values; WorkingCopy hides them too and then adds seven
            // more below, eleven in all.
            if ( (ProjectVisibilityMode.Profile == aMode) || (ProjectVisibilityMode.WorkingCopy == aMode) )
            {
                HiddenProperties.Add( UsersCurrentlyWorkingProperty.Name );
                HiddenProperties.Add( PartitionsCurrentlyClaimedProperty.Name );
                HiddenProperties.Add( IsAvailableProperty.Name );
                HiddenProperties.Add( ReasonCodeProperty.Name );
            }

            if ( ProjectVisibilityMode.WorkingCopy == aMode )
            {
                HiddenProperties.Add( ExclusiveLockedAtProperty.Name );
                HiddenProperties.Add( ExclusivelyLockedProperty.Name );
                HiddenProperties.Add( IdLockerProperty.Name );
                HiddenProperties.Add( LockerNameProperty.Name );
                HiddenProperties.Add( ActiveProperty.Name );
                HiddenProperties.Add( RightLevelProperty.Name );
                HiddenProperties.Add( LastPublishingTimeStampProperty.Name );
            }
        }


        /// <summary>
        /// NoObjections is the zero value, so the type default and the constructor's choice agree.
        /// </summary>
        public enum ReasonCodes
        {
            NoObjections,
            AlreadyOpened,
            TerminatePending,
        }
    }
}
