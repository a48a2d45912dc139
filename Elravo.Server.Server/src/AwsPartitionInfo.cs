using System;
using System.Collections.Generic;
using System.IO;

using Elravo.Utils.StaticUtils;

namespace Elravo.Server.Server
{
    /// <summary>
    /// A project's partitioning as the client sends it: the partition Guids. Bytes: the format
    /// version (Int32), the partition count (Int32), then 16 bytes per partition Guid.
    /// </summary>
    public class AwsPartitionInfo
    {
        #region Constants

        /// <summary>
        /// The only format version this class reads.
        /// </summary>
        public const int FormatVersion = 1;

        #endregion

        #region Members

        private readonly List<Guid> mPartitions = new List<Guid>();

        #endregion

        #region Properties

        /// <summary>
        /// False when the bytes carried another version or were corrupt.
        /// </summary>
        public bool Valid { get; private set; }

        #endregion

        #region Constructor

        public AwsPartitionInfo(byte[] aBytes)
        {
            try
            {
                using (BinaryReader lReader = new BinaryReader(new MemoryStream(aBytes)))
                {
                    int lVersion = lReader.ReadInt32();
                    int lCount = lReader.ReadInt32();
                    // the length must match the count exactly
                    if (lVersion != FormatVersion || lCount < 0 || aBytes.Length != 8 + 16L * lCount)
                    {
                        return;
                    }
                    for (int i = 0; i < lCount; i++)
                    {
                        mPartitions.Add(new Guid(lReader.ReadBytes(16)));
                    }
                }
                Valid = true;
            }
            catch (Exception)
            {
                // too short or null: not valid
                mPartitions.Clear();
            }
        }

        #endregion

        #region Public Methods

        public byte[] ToBytes()
        {
            MemoryStream lStream = new MemoryStream();
            using (BinaryWriter lWriter = new BinaryWriter(lStream))
            {
                lWriter.Write(FormatVersion);
                lWriter.Write(mPartitions.Count);
                foreach (Guid lPartition in mPartitions)
                {
                    lWriter.Write(lPartition.ToByteArray());
                }
            }
            return lStream.ToArray();
        }

        /// <summary>
        /// The hex MD5 of the bytes (the partitions in their order).
        /// </summary>
        public string GetPartitionHash()
        {
            return CryptoUtils.GetHashAsString(HashType.MD5, ToBytes());
        }

        /// <summary>
        /// aOnlyHere gets the partitions only this info has, aOnlyInOther those only aOther has.
        /// </summary>
        public void CalculateDifference(AwsPartitionInfo aOther, out List<Guid> aOnlyHere, out List<Guid> aOnlyInOther)
        {
            aOnlyHere = mPartitions.FindAll(lPartition => !aOther.mPartitions.Contains(lPartition));
            aOnlyInOther = aOther.mPartitions.FindAll(lPartition => !mPartitions.Contains(lPartition));
        }

        #endregion
    }
}
