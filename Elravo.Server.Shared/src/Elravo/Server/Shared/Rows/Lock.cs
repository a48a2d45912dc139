/*
 * Maps the "Locks" table to a row recording a lock on a project partition: who holds it, from
 * which machine and since when. Lock rows are ordered by acquisition time.
 */
using System;
using Elravo.Server.Shared.Attributes;

namespace Elravo.Server.Shared.Rows
{
  /// <summary>
  /// Class for a lock table.
  /// </summary>
  [DBTable( "Locks" )]
  public class Lock : Row<Lock>, IComparable
  {
    #region IdProject property - pre-fetched
    public Guid IdProject { get; set; }
    public static PropertyInfoEx IdProjectProperty => Properties["IdProject"];
    #endregion
    #region Partition property - pre-fetched
    public Guid Partition { get; set; }
    public static PropertyInfoEx PartitionProperty => Properties["Partition"];
    #endregion
    #region DateAquired property - pre-fetched
    public DateTime DateAquired { get; set; }
    public static PropertyInfoEx DateAquiredProperty => Properties["DateAquired"];
    #endregion
    #region LockerName property - pre-fetched
    public String LockerName { get; set; }
    public static PropertyInfoEx LockerNameProperty => Properties["LockerName"];
    #endregion
    #region IdLocker property - pre-fetched
    public Guid IdLocker { get; set; }
    public static PropertyInfoEx IdLockerProperty => Properties["IdLocker"];
    #endregion
    #region MachineName property - pre-fetched
    public String MachineName { get; set; }
    public static PropertyInfoEx MachineNameProperty => Properties["MachineName"];
    #endregion

    /// <summary>
    /// Sorts oldest first by DateAquired. Any non-Lock argument, including null, compares as -1,
    /// which places this row before it. Two distinct rows acquired at the same instant compare as
    /// 0, so sorting leaves their relative order unspecified.
    /// </summary>
    public int CompareTo( Object obj )
    {
      Lock lockRow = obj as Lock;
      if (lockRow == null)
      {
        return -1;
      }

      if (ReferenceEquals( this, obj ))
      {
        return 0;
      }

      return DateAquired.CompareTo( lockRow.DateAquired );
    }
  }
}
