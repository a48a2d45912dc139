namespace Elravo.Utils
{
    /// <summary>
    /// The common CRC-32 (reflected polynomial 0xEDB88320, initial value and final XOR
    /// 0xFFFFFFFF). One instance computes several checksums: Start, Append as often as needed,
    /// Finish.
    /// </summary>
    public class Crc32
    {
        #region Static Members

        private static readonly uint[] sTable = CreateTable();

        #endregion

        #region Fields

        private uint mCrc = 0xFFFFFFFF;

        #endregion

        #region Public Methods

        /// <summary>
        /// Begins a new checksum.
        /// </summary>
        public void Start()
        {
            mCrc = 0xFFFFFFFF;
        }

        /// <summary>
        /// Adds bytes to the checksum.
        /// </summary>
        public void Append(byte[] aBuffer, int aOffset, int aCount)
        {
            uint lCrc = mCrc;
            for (int i = aOffset; i < aOffset + aCount; ++i)
            {
                lCrc = sTable[(lCrc ^ aBuffer[i]) & 0xFF] ^ (lCrc >> 8);
            }
            mCrc = lCrc;
        }

        /// <summary>
        /// Gets the checksum of the bytes appended since Start.
        /// </summary>
        public uint Finish()
        {
            return mCrc ^ 0xFFFFFFFF;
        }

        #endregion

        #region Private Methods

        private static uint[] CreateTable()
        {
            var lTable = new uint[256];
            for (uint n = 0; n < 256; ++n)
            {
                uint c = n;
                for (int k = 0; k < 8; ++k)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                lTable[n] = c;
            }
            return lTable;
        }

        #endregion
    }
}
