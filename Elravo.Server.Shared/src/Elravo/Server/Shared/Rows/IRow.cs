/*
 * Contract for a serializable, cloneable data row identified by a GUID and a string Id.
 */
using Elravo.Utils.Qml;
using System;

namespace Elravo.Server.Shared.Rows
{
    public interface IRow : IQmlSerializable, IQmlDeserializable, ICloneable
    {
        PropertyDict GetPropertyInfo();
        Guid Guid { get; set; }
        string Id { get; }
    }
}
