/*
 * A property message that also carries a command name. It stores structured QML content as
 * serialized strings inside its property dictionary, so complex data travels through the same
 * encoding as plain values. Setters remove the property on null, and readers turn a missing or
 * empty property into null or an empty document.
 */
namespace AlteTec.Message
{
    using System;
    using AlteTec.Processors;
    using Elravo.Utils.Qml;

    [MessageId("{B9343E1F-4904-4157-B656-901AB9517F24}")]
    public class CommandMessage : PropertyMessage, ICommandMessage
    {
        public string Command { get; protected set; }

        /// <summary>
        /// The command stays null here, so a receiver reading Command must handle its absence.
        /// </summary>
        public CommandMessage(ProcessorBase aProcessor)
            : this(aProcessor, null)
        {
        }

        public CommandMessage(ProcessorBase aProcessor, String aCommandName)
            : base(aProcessor)
        {
            Command = aCommandName;
        }

        /// <summary>
        /// The object writes itself into a fresh QmlDocument, and the document's string form is
        /// stored under the property name. Null data removes the property, so a later read treats
        /// it as missing rather than as an empty document.
        /// </summary>
        protected void SetComplexData<TComplexType>(TComplexType aData, string aPropertyName)
            where TComplexType : class, IQmlSerializable
        {
            if (aData != null)
            {
                QmlDocument content = new QmlDocument();
                aData.AddToQml(content);
                Properties[aPropertyName] = content.ToString();
            }
            else
            {
                Properties.Remove(aPropertyName);
            }
        }

        protected void SetQmlData(QmlDocument aDocument, string aPropertyName)
        {
            if (aDocument != null)
            {
                Properties[aPropertyName] = aDocument.ToString();
            }
            else
            {
                Properties.Remove(aPropertyName);
            }
        }

        /// <summary>
        /// Returns null when the property is missing or empty. Otherwise it constructs a new
        /// instance and has it read from the document's root element.
        /// </summary>
        protected TComplexType CreateQmlObject<TComplexType>(string aPropertyName)
            where TComplexType : class, IQmlDeserializable, new()
        {
            QmlDocument doc = CreateQmlDocument(aPropertyName, true);
            if (doc == null)
            {
                return default(TComplexType);
            }

            TComplexType result = new TComplexType();
            result.ReadFromQml(doc.DocumentElement);
            return result;
        }

        /// <summary>
        /// The null default makes a missing property behave like an empty one. aReturnNullWhenEmpty
        /// then chooses between returning null and returning a new, empty QmlDocument.
        /// </summary>
        protected QmlDocument CreateQmlDocument(string aPropertyName, bool aReturnNullWhenEmpty)
        {
            string data = Properties[aPropertyName, null];
            if (string.IsNullOrEmpty(data))
            {
                return aReturnNullWhenEmpty ? null : new QmlDocument();
            }
            return QmlDocument.CreateFromString(data);
        }
    }
}
