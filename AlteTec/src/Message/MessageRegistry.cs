/*
 * Maps message types to 64-bit ids read from each type's MessageIdAttribute, and ids to the type's
 * constructor taking a ProcessorBase. Incoming ids can then be turned back into messages owned by
 * one processor. Types are registered explicitly or on their first id lookup, which logs a
 * warning.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AlteTec.Processors;

namespace AlteTec.Message
{
  public class MessageRegistry
  {
    private readonly Dictionary<UInt64, ConstructorInfo> mIdToConstructorMap;
    private readonly Dictionary<Type, UInt64> mTypeToIdMap;
    private readonly ProcessorBase mProcessor;

    public MessageRegistry(ProcessorBase aProcessor)
    {
      mIdToConstructorMap = new Dictionary<ulong, ConstructorInfo>();
      mTypeToIdMap = new Dictionary<Type, ulong>();
      mProcessor = aProcessor;
    }

    public UInt64 RegisterMessage(Type aMessageType)
    {
      // Inherited attributes are ignored, and exactly one attribute is required.
      Object[] atts = aMessageType.GetCustomAttributes(typeof(MessageIdAttribute), false);

      if (atts.Length != 1 || !(atts[0] is MessageIdAttribute))
      {
        throw new Exception("MessageIdAttribute not found for Message: " + aMessageType.FullName);
      }

      UInt64 id = (atts[0] as MessageIdAttribute).MessageId;
      // A type without a (ProcessorBase) constructor stores null here, so CreateMessage yields
      // UnknownMessage for it; registering an id again overwrites the earlier entry.
      mIdToConstructorMap[id] = aMessageType.GetConstructor(new Type[] { typeof(ProcessorBase) });
      mTypeToIdMap[aMessageType] = id;
      return id;
    }

    public UInt64 GetIdForType(Type aMessageType)
    {
      UInt64 result;

      if (mTypeToIdMap.TryGetValue(aMessageType, out result))
      {
        return result;
      }

      mProcessor.Logger.Warning("Unable to resolve a message of type '{0}' to an id, check if message is registered. Auto-Registering type", aMessageType.FullName);
      return RegisterMessage(aMessageType);
    }

    public UInt64 GetIdForObject(Object aObject)
    {
      return GetIdForType(aObject.GetType());
    }

    public MessageBase CreateMessage(Type aMessageType)
    {
      // An unregistered type throws KeyNotFoundException here instead of being auto-registered.
      return CreateMessage( mTypeToIdMap[aMessageType] );
    }

    public MessageBase CreateMessage(UInt64 aId)
    {
      ConstructorInfo cinfo;

      MessageBase result = null;
      if (mIdToConstructorMap.TryGetValue(aId, out cinfo) && cinfo != null)
      {
        result = cinfo.Invoke(new Object[] { mProcessor }) as MessageBase;
      }

      // when we could not create the message a placeholder message is returned
      return result ?? new UnknownMessage(mProcessor);
    }
  }
}
