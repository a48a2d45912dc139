using System;
using System.Collections.Generic;

using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Server.Database
{
    /// <summary>
    /// The database's part for projects, rights, users and server properties.
    /// </summary>
    public partial class Database
    {
        #region Projects

        /// <summary>
        /// All projects, or with aRestrictGuid set only that one; with aIncludeImages each with its
        /// icon.
        /// </summary>
        public List<Project> GetProjects(bool aIncludeImages, Guid aRestrictGuid)
        {
            List<Project> lProjects = aRestrictGuid == Guid.Empty
                ? SelectRows<Project>(null)
                : SelectRows<Project>("Guid = @p0", aRestrictGuid);
            if (aIncludeImages)
            {
                AddProjectIcons(lProjects);
            }
            return lProjects;
        }

        /// <summary>
        /// The projects the user has a right to, or with aRestrictGuid set only that one; with
        /// aIncludeImages each with its icon.
        /// </summary>
        public List<Project> GetProjects(User aUser, bool aIncludeImages, Guid aRestrictGuid)
        {
            string lCondition = "Guid IN (SELECT " + PrimaryRight.IdProjectProperty.Name + " FROM " + GetTableName(typeof(PrimaryRight)) +
                " WHERE " + PrimaryRight.IdUserProperty.Name + " = @p0 AND " + PrimaryRight.RightLevelProperty.Name + " > @p1)";
            List<Project> lProjects = aRestrictGuid == Guid.Empty
                ? SelectRows<Project>(lCondition, aUser.Guid, RightLevel.NoRight)
                : SelectRows<Project>(lCondition + " AND Guid = @p2", aUser.Guid, RightLevel.NoRight, aRestrictGuid);
            if (aIncludeImages)
            {
                AddProjectIcons(lProjects);
            }
            return lProjects;
        }

        public void SetProjectActive(Guid aProject, bool aActive)
        {
            UpdateRow(GetTableName(typeof(Project)), aProject, new Dictionary<PropertyInfoEx, object> { { Project.ActiveProperty, aActive } });
        }

        /// <summary>
        /// Deletes the project with its rights and its blobs (icon, partitioning colouring).
        /// </summary>
        public void DeleteProject(Guid aProject)
        {
            lock (mLock)
            {
                Project lProject = FindRowByPrimaryKey<Project>(aProject);
                if (lProject == null)
                {
                    return;
                }
                ExecuteNonQuery("DELETE FROM " + GetTableName(typeof(PrimaryRight)) + " WHERE " + PrimaryRight.IdProjectProperty.Name + " = @p0", aProject);
                ExecuteNonQuery("DELETE FROM " + GetTableName(typeof(Blob)) + " WHERE Guid = @p0 OR Guid = @p1", aProject, lProject.IdProjectIcon);
                ExecuteNonQuery("DELETE FROM " + GetTableName(typeof(Project)) + " WHERE Guid = @p0", aProject);
            }
        }

        /// <summary>
        /// The user's right in the project; a user without one gets a right of level NoRight.
        /// </summary>
        public PrimaryRight FindPrimaryRight(User aUser, Project aProject)
        {
            List<PrimaryRight> lRights = SelectRows<PrimaryRight>(PrimaryRight.IdUserProperty.Name + " = @p0 AND " + PrimaryRight.IdProjectProperty.Name + " = @p1", aUser.Guid, aProject.Guid);
            return lRights.Count > 0
                ? lRights[0]
                : new PrimaryRight { IdUser = aUser.Guid, IdProject = aProject.Guid, RightLevel = RightLevel.NoRight };
        }

        private void AddProjectIcons(List<Project> aProjects)
        {
            foreach (Project lProject in aProjects)
            {
                Blob lIcon = lProject.IdProjectIcon != Guid.Empty ? FindRowByPrimaryKey<Blob>(lProject.IdProjectIcon) : null;
                lProject.ProjectIcon = lIcon != null ? lIcon.BlobData : null;
            }
        }

        #endregion

        #region Rows

        /// <summary>
        /// Writes all stored values of the row, inserting it when its Guid is new.
        /// </summary>
        public void UpdateOrInsertRow(IRow aRow)
        {
            Dictionary<PropertyInfoEx, object> lValues = new Dictionary<PropertyInfoEx, object>();
            foreach (PropertyInfoEx lProperty in GetStoredProperties(aRow.GetType()))
            {
                lValues[lProperty] = lProperty.PropertyInfo.GetValue(aRow, null);
            }
            lock (mLock)
            {
                if (UpdateRow(GetTableName(aRow.GetType()), aRow.Guid, lValues) == 0)
                {
                    InsertRow(aRow);
                }
            }
        }

        public Dictionary<Guid, T> ListToMap<T>(List<T> aRows) where T : IRow
        {
            Dictionary<Guid, T> lMap = new Dictionary<Guid, T>();
            foreach (T lRow in aRows)
            {
                lMap[lRow.Guid] = lRow;
            }
            return lMap;
        }

        #endregion

        #region Users and server properties

        public List<User> GetUserList()
        {
            return SelectRows<User>(null);
        }

        /// <summary>
        /// The text of the server property value whose definition has the name (ServerProps); null
        /// when none is stored.
        /// </summary>
        public string GetServerProperty(string aPropertyName)
        {
            object lValue = ExecuteScalar("SELECT v." + PropertyValue.ValueTextProperty.Name +
                " FROM " + GetTableName(typeof(PropertyValue)) + " v JOIN " + GetTableName(typeof(PropertyDefinition)) +
                " d ON v." + PropertyValue.IdDefinitionProperty.Name + " = d.Guid WHERE d." + PropertyDefinition.PropertyNameProperty.Name +
                " = @p0 AND d." + PropertyDefinition.AssociatedToProperty.Name + " = @p1", aPropertyName, PropertyAssociation.Server);
            return lValue == null || lValue is DBNull ? null : Convert.ToString(lValue);
        }

        #endregion
    }
}
