/*
 * Uses a property dictionary as the whole payload. It is sent as the dictionary's string dump in
 * UTF-8 and restored by importing that text into this message's existing dictionary.
 */
namespace AlteTec.Message
{
    using System.Text;
    using AlteTec.Processors;
    using Elravo.Utils.Data;

    [MessageId("{BBB37CC3-E12E-40fa-927A-CD18FA641B3A}")]
    public class PropertyMessage : ShortMessage
    {
        public PropertyDictionary Properties { get; private set; }

        public PropertyMessage(ProcessorBase aProcessor)
            : base(aProcessor)
        {
            Properties = new PropertyDictionary();
        }

        public override byte[] GetBytes()
        {
            return Encoding.UTF8.GetBytes(Properties.DumpToString());
        }

        public override void FromBytes(byte[] aBytes)
        {
            string val = Encoding.UTF8.GetString(aBytes);
            Properties.ImportFromString(val);
        }
    }
}
