/*
 * Sends a QML document as its payload, serialized through the document's stream form. It marks
 * itself compressed at encode time when the constructor allowed it; the one-argument constructor
 * allows it.
 */
namespace AlteTec.Message
{
    using System;
    using System.IO;
    using AlteTec.Processors;
    using Elravo.Utils.Qml;

    [MessageId("{F086F0CC-55F1-471E-B562-C12CD641CA46}")]
    public class QmlMessage : ShortMessage
    {
        private readonly bool mAllowCompression;

        public QmlDocument Document { get; private set; }

        public QmlMessage(ProcessorBase aProcessor)
            : this(aProcessor, true)
        {
        }

        public QmlMessage(ProcessorBase aProcessor, bool aAllowCompression)
            : base(aProcessor)
        {
            Document = new QmlDocument();
            mAllowCompression = aAllowCompression;
        }

        public override byte[] GetBytes()
        {
            // The flag is applied each time bytes are produced, not at construction, so it holds
            // whenever encoding happens.
            IsCompressed = mAllowCompression;
            // The cast expects ToStream to return a MemoryStream. Only Length bytes are copied,
            // because the internal buffer can be longer than the data.
            MemoryStream stream = (MemoryStream)Document.ToStream();
            byte[] bytes = new byte[stream.Length];
            Array.Copy(stream.GetBuffer(), bytes, stream.Length);
            return bytes;
        }

        public override void FromBytes(byte[] aBytes)
        {
            MemoryStream stream = new MemoryStream(aBytes);
            // Decoding replaces the whole document rather than merging into the existing one.
            Document = QmlDocument.CreateFromStream(stream);
        }
    }
}
