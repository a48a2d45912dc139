/*
 * Keeps the server's rows in one SQLite file, mapping each row class in sRowTypes to a table whose
 * columns are the class's non-calculated properties plus a text Guid key. Open either builds the
 * tables and seed rows in one transaction or adds the columns an existing file lacks. Reads go
 * through SelectTableRows and writes through InsertRow and UpdateRow. Each builds SQL whose values
 * CreateCommand binds as @p0, @p1 and so on, with ToDbValue and FromDbValue converting Guids,
 * dates and enums. Commands run on the single mConnection while holding mLock, so Open must come
 * before any query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Attributes;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.StaticUtils;

namespace Elravo.Server.Server.Database
{
    /// <summary>
    /// The server's database: one SQLite file, created at schema version 18 with its seed rows when
    /// it is missing. Every table mirrors a row class (Row&lt;T&gt; reflection, calculated
    /// properties are not stored, the Guid is the key); all access goes through one connection
    /// under the lock object.
    /// </summary>
    public partial class Database
    {
        #region Constants

        /// <summary>
        /// Written into the ServerInfo seed row when CreateSchema makes a new file;
        /// AddMissingColumns leaves it untouched.
        /// </summary>
        public const int SchemaVersion = 18;
        public const string FileName = "ElravoServer.db3";

        /// <summary>
        /// The password the server admin account gets when the database is created (see README).
        /// </summary>
        public const string InitialServerAdminPassword = "elravo";

        /// <summary>
        /// This table has no row class, so CreateSchema writes its DDL by hand and
        /// AddMissingColumns never looks at it.
        /// </summary>
        private const string cTableClientIds = "ClientIds";

        #endregion

        #region Members

        /// <summary>
        /// The row classes that have a table; each names its table with a DBTable attribute.
        /// </summary>
        private static readonly Type[] sRowTypes =
        {
            typeof(User), typeof(Project), typeof(ServerInfo), typeof(UserLicense), typeof(ClientAccessLicense), typeof(PrimaryRight),
            typeof(Blob), typeof(Lock), typeof(ServerEvent), typeof(PropertyDefinition), typeof(PropertyValue),
        };

        /// <summary>
        /// C# locks are reentrant, so a method that holds this lock, such as GetClientIdForUser,
        /// can still call ExecuteScalar and ExecuteNonQuery, which take it again.
        /// </summary>
        private readonly object mLock = new object();
        /// <summary>
        /// Null before Open and after Close; CreateCommand uses it directly, so Open must have run
        /// first.
        /// </summary>
        private SqliteConnection mConnection;

        #endregion

        #region Properties

        /// <summary>
        /// Kept after Close; GetDataBaseSize reads the file length at this path.
        /// </summary>
        public string DataBasePath { get; private set; }

        public bool IsOpen
        {
            get { return mConnection != null && mConnection.State == ConnectionState.Open; }
        }

        public IEnumerable<ClientAccessLicense> LicenseList
        {
            // Runs a new query on each get and returns every ClientAccessLicense row.
            get { return SelectRows<ClientAccessLicense>(null); }
        }

        #endregion

        #region Open and close

        /// <summary>
        /// Opens the database file, creating it with its tables and seed rows when it is missing.
        /// An existing file gets the columns it lacks.
        /// </summary>
        public void Open(string aPath)
        {
            lock (mLock)
            {
                // Checked before the connection opens, because SQLite creates a missing file when
                // it opens it.
                bool lCreate = !File.Exists(aPath);
                DataBasePath = aPath;
                mConnection = new SqliteConnection("Data Source=" + aPath + ";Version=3;");
                mConnection.Open();
                if (lCreate)
                {
                    CreateSchema();
                }
                else
                {
                    AddMissingColumns();
                }
            }
        }

        public void Close()
        {
            // A second call finds mConnection null and does nothing.
            lock (mLock)
            {
                if (mConnection != null)
                {
                    mConnection.Dispose();
                    mConnection = null;
                }
            }
        }

        /// <summary>
        /// Returns the same object the database locks on. A caller holding it can make several
        /// calls with no other thread's command running in between.
        /// </summary>
        public object GetLockObject()
        {
            return mLock;
        }

        public long GetDataBaseSize()
        {
            // Reads the file without the lock; DataBasePath is null until Open, and FileInfo
            // throws on null.
            return new FileInfo(DataBasePath).Length;
        }

        #endregion

        #region Schema

        private void CreateSchema()
        {
            // Tables and seed rows are committed together, so a failure before Commit leaves none
            // of them committed.
            using (SqliteTransaction lTransaction = mConnection.BeginTransaction())
            {
                foreach (Type lRowType in sRowTypes)
                {
                    // Example: stored properties Name (String) and Count (Int64) give "CREATE
                    // TABLE T (Guid TEXT PRIMARY KEY NOT NULL, Name TEXT, Count INTEGER)".
                    StringBuilder lSql = new StringBuilder("CREATE TABLE " + GetTableName(lRowType) + " (Guid TEXT PRIMARY KEY NOT NULL");
                    foreach (PropertyInfoEx lProperty in GetStoredProperties(lRowType))
                    {
                        lSql.AppendFormat(", {0} {1}", lProperty.Name, GetColumnType(lProperty.DbType));
                    }
                    lSql.Append(")");
                    ExecuteNonQuery(lSql.ToString());
                }
                // With AUTOINCREMENT, SQLite never reuses a ClientId, even after its row is
                // deleted.
                ExecuteNonQuery("CREATE TABLE " + cTableClientIds + " (ClientId INTEGER PRIMARY KEY AUTOINCREMENT, IdUser TEXT, MachineKey TEXT, MaxId INTEGER)");

                InsertRow(new ServerInfo { DisplayName = "Elravo Server", DbSchemaVersion = SchemaVersion });
                // The password is stored as the MD5 hex of the initial password, the form
                // ValidateUser feeds to AwsUtils.GetPasswordHash; MustChangePassword flags the
                // account for a new one.
                InsertRow(new User
                {
                    Guid = User.ServerAdminGuid,
                    LoginName = User.ServerAdminUserName,
                    DisplayName = "Server Administrator",
                    Password = CryptoUtils.GetHashAsString(HashType.MD5, InitialServerAdminPassword),
                    CreationTimestamp = DateTime.UtcNow,
                    MustChangePassword = true,
                    CanChangePassword = true,
                    AccountType = AccountType.Elravo,
                });
                // Seeds the server-scoped definition with a fresh random Guid as its value;
                // GetServerProperty in the projects part reads such values by definition name.
                InsertRow(new PropertyDefinition
                {
                    Guid = ServerConsts.ServerGuidPropGuid,
                    PropertyName = AwsGlobals.PropName_ServerGuid,
                    ValueType = PropertyType.Guid,
                    AssociatedTo = PropertyAssociation.Server,
                });
                PropertyValue lServerGuid = new PropertyValue { IdDefinition = ServerConsts.ServerGuidPropGuid };
                lServerGuid.SetGuid(Guid.NewGuid());
                InsertRow(lServerGuid);

                lTransaction.Commit();
            }
        }

        /// <summary>
        /// A database made before a row class mapped one of its properties gets that column.
        /// </summary>
        private void AddMissingColumns()
        {
            foreach (Type lRowType in sRowTypes)
            {
                foreach (PropertyInfoEx lProperty in GetStoredProperties(lRowType))
                {
                    if (Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM pragma_table_info(@p0) WHERE name = @p1", GetTableName(lRowType), lProperty.Name)) == 0)
                    {
                        ExecuteNonQuery(string.Format("ALTER TABLE {0} ADD COLUMN {1} {2}", GetTableName(lRowType), lProperty.Name, GetColumnType(lProperty.DbType)));
                    }
                }
            }
        }

        private static string GetColumnType(DbType aDbType)
        {
            // SQLite types here only set column affinity. Any DbType not listed, Int32 for
            // example, gets TEXT, and FromDbValue converts values back by the property's kind
            // rather than the column's.
            switch (aDbType)
            {
                case DbType.Int64:
                    return "INTEGER";
                case DbType.Double:
                    return "REAL";
                case DbType.Boolean:
                    return "BOOLEAN";
                case DbType.Binary:
                    return "BLOB";
                default:
                    return "TEXT";
            }
        }

        #endregion

        #region Rows

        public static string GetTableName(Type aRowType)
        {
            // Reads only the type's own DBTable attribute; a type without one makes the [0] index
            // throw.
            return ((DBTableAttribute)aRowType.GetCustomAttributes(typeof(DBTableAttribute), false)[0]).TableName;
        }

        private static List<PropertyInfoEx> GetStoredProperties(Type aRowType)
        {
            // Builds a throwaway instance only to read its property map, so each row type needs a
            // public parameterless constructor and must implement IRow; the list is rebuilt on
            // every call.
            IRow lPrototype = Activator.CreateInstance(aRowType) as IRow;
            List<PropertyInfoEx> lResult = new List<PropertyInfoEx>();
            foreach (PropertyInfoEx lProperty in lPrototype.GetPropertyInfo().Values)
            {
                // Calculated properties get no column and are neither read nor written.
                if (!lProperty.IsCalculated)
                {
                    lResult.Add(lProperty);
                }
            }
            return lResult;
        }

        public T FindRowByPrimaryKey<T>(string aTable, Guid aGuid) where T : Row<T>, new()
        {
            // Passing aTable lets rows of T be read from a table other than T's own.
            List<T> lRows = SelectTableRows<T>(aTable, "Guid = @p0", aGuid);
            // Guid is the primary key, so at most one row matches; no match gives null.
            return lRows.Count > 0 ? lRows[0] : null;
        }

        public T FindRowByPrimaryKey<T>(Guid aGuid) where T : Row<T>, new()
        {
            return FindRowByPrimaryKey<T>(GetTableName(typeof(T)), aGuid);
        }

        /// <summary>
        /// Reads the rows of T's own table that match the condition (null: all rows); the condition
        /// names its values @p0, @p1, ... in the order given.
        /// </summary>
        private List<T> SelectRows<T>(string aCondition, params object[] aValues) where T : Row<T>, new()
        {
            return SelectTableRows<T>(GetTableName(typeof(T)), aCondition, aValues);
        }

        private List<T> SelectTableRows<T>(string aTable, string aCondition, params object[] aValues) where T : Row<T>, new()
        {
            List<PropertyInfoEx> lProperties = GetStoredProperties(typeof(T));
            List<T> lResult = new List<T>();
            lock (mLock)
            {
                // The condition is pasted into the SQL as written, so its values must come in
                // through aValues and its @p placeholders.
                using (SqliteCommand lCommand = CreateCommand("SELECT * FROM " + aTable + (aCondition != null ? " WHERE " + aCondition : string.Empty), aValues))
                using (SqliteDataReader lReader = lCommand.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        T lRow = new T();
                        // The Guid column is read on its own, as CreateSchema writes it ahead of
                        // the stored properties.
                        lRow.Guid = new Guid(Convert.ToString(lReader["Guid"]));
                        foreach (PropertyInfoEx lProperty in lProperties)
                        {
                            // Each stored property is looked up by column name in the result, so
                            // the table must have that column; AddMissingColumns adds it for T's
                            // own table on Open.
                            lProperty.PropertyInfo.SetValue(lRow, FromDbValue(lProperty, lReader[lProperty.Name]), null);
                        }
                        lResult.Add(lRow);
                    }
                }
            }
            return lResult;
        }

        /// <summary>
        /// Inserts the row into the table of its class.
        /// </summary>
        public void InsertRow(IRow aRow)
        {
            List<PropertyInfoEx> lProperties = GetStoredProperties(aRow.GetType());
            List<object> lValues = new List<object> { aRow.Guid };
            StringBuilder lColumns = new StringBuilder("Guid");
            StringBuilder lParameters = new StringBuilder("@p0");
            foreach (PropertyInfoEx lProperty in lProperties)
            {
                lColumns.Append(", " + lProperty.Name);
                // Placeholder numbers follow lValues.Count, which already holds the Guid. Example:
                // stored properties A and B give "INSERT INTO T (Guid, A, B) VALUES (@p0, @p1,
                // @p2)".
                lParameters.Append(", @p" + lValues.Count);
                lValues.Add(lProperty.PropertyInfo.GetValue(aRow, null));
            }
            // An existing Guid violates the primary key and the insert throws; UpdateOrInsertRow
            // in the projects part tries UpdateRow first for that case.
            ExecuteNonQuery("INSERT INTO " + GetTableName(aRow.GetType()) + " (" + lColumns + ") VALUES (" + lParameters + ")", lValues.ToArray());
        }

        /// <summary>
        /// Writes the given column values into the row with the Guid; returns the number of rows
        /// changed.
        /// </summary>
        public int UpdateRow(string aTable, Guid aGuid, Dictionary<PropertyInfoEx, object> aChanges)
        {
            List<object> lValues = new List<object>();
            StringBuilder lSql = new StringBuilder("UPDATE " + aTable + " SET ");
            foreach (KeyValuePair<PropertyInfoEx, object> lChange in aChanges)
            {
                // aChanges must not be empty. Example: {Active: true} gives "UPDATE T SET Active =
                // @p0 WHERE Guid = @p1".
                lSql.AppendFormat("{0}{1} = @p{2}", lValues.Count > 0 ? ", " : string.Empty, lChange.Key.Name, lValues.Count);
                lValues.Add(lChange.Value);
            }
            lSql.AppendFormat(" WHERE Guid = @p{0}", lValues.Count);
            lValues.Add(aGuid);
            // Returns 0 when no row has the Guid; UpdateOrInsertRow inserts in that case.
            return ExecuteNonQuery(lSql.ToString(), lValues.ToArray());
        }

        public int CountEntries(string aTable, bool aOnlyActive)
        {
            // With aOnlyActive the table must have an Active column; true is compared as 1.
            return Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM " + aTable + (aOnlyActive ? " WHERE Active = 1" : string.Empty)));
        }

        #endregion

        #region Users, licences, clients

        /// <summary>
        /// Finds the user by login name, regardless of case.
        /// </summary>
        public User FindUser(string aLoginName)
        {
            // SQLite's NOCASE folds only ASCII letters; if several rows match, the first one read
            // wins.
            List<User> lUsers = SelectRows<User>("LoginName = @p0 COLLATE NOCASE", aLoginName);
            return lUsers.Count > 0 ? lUsers[0] : null;
        }

        public User FindUser(Guid aGuid)
        {
            return FindRowByPrimaryKey<User>(aGuid);
        }

        /// <summary>
        /// Checks the salted hash a client sent against the user's stored password hash; returns a
        /// copy of the user when it matches, else null.
        /// </summary>
        public User ValidateUser(User aUser, string aSaltedHash, string aSalt)
        {
            // Rebuilds the salted hash from the stored password hash and the client's salt, then
            // compares without regard to case, so upper- and lower-case hex both match.
            string lExpected = AwsUtils.GetPasswordHash(aUser.LoginName, aUser.Password, aSalt, true);
            return string.Equals(lExpected, aSaltedHash, StringComparison.OrdinalIgnoreCase) ? aUser.Clone() as User : null;
        }

        public List<Guid> FindUserLicenses(User aUser)
        {
            List<Guid> lResult = new List<Guid>();
            foreach (UserLicense lLicense in SelectRows<UserLicense>(UserLicense.IdUserProperty.Name + " = @p0", aUser.Guid))
            {
                lResult.Add(lLicense.IdLicense);
            }
            return lResult;
        }

        /// <summary>
        /// The number of users the licence is given to.
        /// </summary>
        public int CountUserLicenses(Guid aLicense)
        {
            return Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM " + GetTableName(typeof(UserLicense)) + " WHERE " + UserLicense.IdLicenseProperty.Name + " = @p0", aLicense));
        }

        /// <summary>
        /// Gets the id of the client the user works with on the machine, making a new one on the
        /// first login from there.
        /// </summary>
        public int GetClientIdForUser(string aUserId, string aMachineKey)
        {
            // The lock spans lookup and insert, so two first logins for the same user and machine
            // cannot both insert. It also keeps another insert from running before
            // last_insert_rowid is read on this connection.
            lock (mLock)
            {
                object lId = ExecuteScalar("SELECT ClientId FROM " + cTableClientIds + " WHERE IdUser = @p0 AND MachineKey = @p1", aUserId, aMachineKey);
                if (lId != null)
                {
                    return Convert.ToInt32(lId);
                }
                // MaxId starts at 0 until UpdateMaxIdForClient stores another value.
                ExecuteNonQuery("INSERT INTO " + cTableClientIds + " (IdUser, MachineKey, MaxId) VALUES (@p0, @p1, 0)", aUserId, aMachineKey);
                return Convert.ToInt32(ExecuteScalar("SELECT last_insert_rowid()"));
            }
        }

        /// <summary>
        /// Stores the highest id the client has used.
        /// </summary>
        public void UpdateMaxIdForClient(int aClientId, long aMaxId)
        {
            // Overwrites MaxId without comparing it to the stored one; an unknown ClientId changes
            // no row.
            ExecuteNonQuery("UPDATE " + cTableClientIds + " SET MaxId = @p0 WHERE ClientId = @p1", aMaxId, aClientId);
        }

        #endregion

        #region Properties and events

        /// <summary>
        /// Gets the value of the property definition, named after the definition. When no value is
        /// stored, the result is null, or with aUseDefault a value holding the definition's
        /// default.
        /// </summary>
        public PropertyValue GetPropertyValue(Guid aDefinition, bool aUseDefault)
        {
            PropertyDefinition lDefinition = FindRowByPrimaryKey<PropertyDefinition>(aDefinition);
            if (lDefinition == null)
            {
                return null;
            }
            List<PropertyValue> lValues = SelectRows<PropertyValue>(PropertyValue.IdDefinitionProperty.Name + " = @p0", aDefinition);
            // If several values exist for the definition, the first row read is used.
            PropertyValue lValue = lValues.Count > 0 ? lValues[0] : null;
            if (lValue == null)
            {
                if (!aUseDefault)
                {
                    return null;
                }
                // The default value is built in memory only and not written to the database.
                lValue = new PropertyValue { IdDefinition = aDefinition, ValueText = lDefinition.DefaultValue };
            }
            // Name and DataType come from the definition, for a stored value and a default value
            // alike.
            lValue.Name = lDefinition.PropertyName;
            lValue.DataType = lDefinition.ValueType;
            return lValue;
        }

        public void LogEvent(ServerEventType aType, User aUser, Project aProject, string aMessage, string aCustomData = null)
        {
            // The timestamp is UTC; a null user or project is stored as Guid.Empty.
            InsertRow(new ServerEvent
            {
                EventType = aType,
                Timestamp = DateTime.UtcNow,
                IdUser = aUser != null ? aUser.Guid : Guid.Empty,
                IdProject = aProject != null ? aProject.Guid : Guid.Empty,
                Message = aMessage,
                CustomData = aCustomData,
            });
        }

        #endregion

        #region Commands

        private int ExecuteNonQuery(string aSql, params object[] aValues)
        {
            // Taking the lock here lets callers outside a locked block run one command at a time
            // on the shared connection.
            lock (mLock)
            {
                using (SqliteCommand lCommand = CreateCommand(aSql, aValues))
                {
                    return lCommand.ExecuteNonQuery();
                }
            }
        }

        private object ExecuteScalar(string aSql, params object[] aValues)
        {
            lock (mLock)
            {
                using (SqliteCommand lCommand = CreateCommand(aSql, aValues))
                {
                    // Returns null when the query yields no row, which GetClientIdForUser relies
                    // on; a NULL column value comes back as DBNull.
                    return lCommand.ExecuteScalar();
                }
            }
        }

        private SqliteCommand CreateCommand(string aSql, object[] aValues)
        {
            SqliteCommand lCommand = mConnection.CreateCommand();
            lCommand.CommandText = aSql;
            for (int i = 0; i < aValues.Length; i++)
            {
                // The i-th value binds to @pi, so placeholders in the SQL must be numbered in the
                // same order as aValues.
                lCommand.Parameters.AddWithValue("@p" + i, ToDbValue(aValues[i]));
            }
            return lCommand;
        }

        /// <summary>
        /// Guids are stored as text, dates as ticks, enums as numbers.
        /// </summary>
        private static object ToDbValue(object aValue)
        {
            if (aValue == null)
            {
                return DBNull.Value;
            }
            if (aValue is Guid)
            {
                // Guid.ToString gives the lowercase hyphenated form that InsertRow also stores, so
                // text comparisons on Guid columns match.
                return aValue.ToString();
            }
            if (aValue is DateTime)
            {
                // Ticks drop the DateTime's Kind, and FromDbValue labels every date it reads as
                // UTC.
                return ((DateTime)aValue).Ticks;
            }
            if (aValue is Enum)
            {
                // Enums become numbers, so a condition such as the projects part's "RightLevel >
                // @p1" compares them numerically.
                return Convert.ToInt64(aValue);
            }
            return aValue;
        }

        private static object FromDbValue(PropertyInfoEx aProperty, object aValue)
        {
            Type lType = aProperty.PropertyInfo.PropertyType;
            if (aValue == null || aValue is DBNull)
            {
                // A NULL becomes the type's default: 0, false, Guid.Empty or DateTime.MinValue for
                // value types, null for others.
                return lType.IsValueType ? Activator.CreateInstance(lType) : null;
            }
            // Switches on the property's declared kind, not on what SQLite returned, so a number
            // read back as text still converts.
            switch (aProperty.Type)
            {
                case PropertyType.Guid:
                    return new Guid(Convert.ToString(aValue));
                case PropertyType.Int:
                    return Convert.ToInt32(aValue);
                case PropertyType.Long:
                    return Convert.ToInt64(aValue);
                case PropertyType.Bool:
                    return Convert.ToBoolean(aValue);
                case PropertyType.Date:
                    return new DateTime(Convert.ToInt64(aValue), DateTimeKind.Utc);
                case PropertyType.Enum:
                    return Enum.ToObject(lType, Convert.ToInt64(aValue));
                case PropertyType.Blob:
                    // Anything other than a byte array gives null.
                    return aValue as byte[];
                case PropertyType.Float:
                    return Convert.ToDouble(aValue);
                default:
                    // Any kind not listed is read back as its string form.
                    return Convert.ToString(aValue);
            }
        }

        #endregion
    }
}
