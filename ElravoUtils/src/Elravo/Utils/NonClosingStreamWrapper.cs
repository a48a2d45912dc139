namespace Elravo.Utils
{
    #region Namespace Imports

    using System.IO;

    #endregion

    /// <summary>
    /// Passes every operation to the wrapped stream, except that closing or disposing the wrapper
    /// leaves the wrapped stream open (readers and writers that own their stream can then be
    /// dropped without closing a shared one): Stream's own Close and Dispose never reach it.
    /// </summary>
    public class NonClosingStreamWrapper : Stream
    {
        #region Fields

        private readonly Stream mInner;

        #endregion

        #region Constructor

        public NonClosingStreamWrapper(Stream aInner)
        {
            mInner = aInner;
        }

        #endregion

        #region Properties

        public override bool CanRead
        {
            get { return mInner.CanRead; }
        }

        public override bool CanSeek
        {
            get { return mInner.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return mInner.CanWrite; }
        }

        public override long Length
        {
            get { return mInner.Length; }
        }

        public override long Position
        {
            get { return mInner.Position; }
            set { mInner.Position = value; }
        }

        #endregion

        #region Public Methods

        public override void Flush()
        {
            mInner.Flush();
        }

        public override int Read(byte[] aBuffer, int aOffset, int aCount)
        {
            return mInner.Read(aBuffer, aOffset, aCount);
        }

        public override long Seek(long aOffset, SeekOrigin aOrigin)
        {
            return mInner.Seek(aOffset, aOrigin);
        }

        public override void SetLength(long aValue)
        {
            mInner.SetLength(aValue);
        }

        public override void Write(byte[] aBuffer, int aOffset, int aCount)
        {
            mInner.Write(aBuffer, aOffset, aCount);
        }

        #endregion
    }
}
