/*
 * Derives a message class's 64-bit id by parsing a GUID string and MD5-hashing its standard text
 * form, so different spellings of one GUID give the same id.
 */
using System;
using Elravo.Utils.StaticUtils;

namespace AlteTec.Message
{
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
  public class MessageIdAttribute : Attribute
  {
    private readonly ulong mMessageId;

    public ulong MessageId {
      get { return this.mMessageId; }
    }

    public MessageIdAttribute(string aMessageGuid)
    {
      mMessageId = CryptoUtils.GetHashAsLong(HashType.MD5, new Guid(aMessageGuid).ToString());
    }
  }
}
