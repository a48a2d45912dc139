/*
 * Carries one exception across the wire by serializing it with BinaryFormatter. If the exception
 * can't be serialized, it falls back to a plain Exception holding the original's text. On receipt,
 * a binder limits which types the byte stream may create: exceptions, simple values, arrays of
 * these, and two core-library helper types that exception serialization uses.
 */
using AlteTec.Processors;
using System;
using System.IO;
using System.Runtime;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace AlteTec.Message
{
    [MessageId("{2FB2DA64-7FCC-464a-BD89-61837D968077}")]
    public class ExceptionMessage : ShortMessage
    {
        public Exception Exception { get; set; }

        public ExceptionMessage(ProcessorBase aOwningProcessor)
            : this(aOwningProcessor, null)
        {
        }

        public ExceptionMessage(ProcessorBase aOwningProcessor, Exception aException)
            : base(aOwningProcessor)
        {
            this.Exception = aException;
        }

        /// <summary>
        /// When some member of the exception graph isn't serializable, the stream is rewound and a
        /// plain Exception is serialized instead. That fallback's message is the original's
        /// ToString output, so the receiver still gets the type name, message and stack text, but
        /// not the original type.
        /// </summary>
        public override byte[] GetBytes()
        {
            MemoryStream stream = new MemoryStream(1024);
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                formatter.Serialize(stream, this.Exception);
                stream.Seek(0, SeekOrigin.Begin);
            }
            catch (SerializationException)
            {
                stream.Seek(0, SeekOrigin.Begin);
                formatter.Serialize(stream, new Exception(this.Exception.ToString()));
                stream.Seek(0, SeekOrigin.Begin);
            }
            byte[] buf = new byte[stream.Length];
            // GetBuffer returns the stream's internal array, which can be longer than the data.
            // Only the first Length bytes are copied.
            Array.Copy(stream.GetBuffer(), buf, stream.Length);
            return buf;
        }

        public override void FromBytes(byte[] aBytes)
        {
            MemoryStream stream = new MemoryStream(aBytes);
            BinaryFormatter formatter = new BinaryFormatter();
            // With the binder set, every type named in the incoming bytes goes through BindToType.
            // The first disallowed type aborts deserialization with a SerializationException.
            formatter.Binder = new ExceptionBinder();
            this.Exception = (Exception)formatter.Deserialize(stream);
            stream.Close();
        }

        // Restricts deserialization to exception types and the plain data they carry.
        private sealed class ExceptionBinder : SerializationBinder
        {
            public override Type BindToType(string aAssemblyName, string aTypeName)
            {
                // The type is resolved by its assembly-qualified name without throwing. A type
                // that can't be found is rejected the same way as a disallowed one.
                Type type = Type.GetType(aTypeName + ", " + aAssemblyName, false);
                if (type == null || !IsAllowedType(type))
                {
                    throw new SerializationException("Type is not allowed in an exception message: " + aTypeName);
                }
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type, recursively, so string[] and int[][] pass.
            /// Any Exception subclass from any assembly passes, as do primitives, enums, string,
            /// decimal and DateTime.
            /// </summary>
            private static bool IsAllowedType(Type aType)
            {
                if (aType.IsArray)
                {
                    return IsAllowedType(aType.GetElementType());
                }

                if (typeof(Exception).IsAssignableFrom(aType) ||
                    aType.IsPrimitive ||
                    aType.IsEnum ||
                    aType == typeof(string) ||
                    aType == typeof(decimal) ||
                    aType == typeof(DateTime))
                {
                    return true;
                }

                // Past this point, only types from the core library can pass, and only by name.
                if (aType.Assembly != typeof(object).Assembly || aType.FullName == null)
                {
                    return false;
                }

                // ListDictionaryInternal backs Exception.Data, and the prefix match also admits
                // its nested types, such as those named with a "+" suffix.
                // SafeSerializationManager holds extra state that exceptions add during
                // serialization.
                return aType.FullName.StartsWith("System.Collections.ListDictionaryInternal", StringComparison.Ordinal) ||
                       aType.FullName == "System.Runtime.Serialization.SafeSerializationManager";
            }
        }
    }
}
