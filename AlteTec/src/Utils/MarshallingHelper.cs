using System;
using System.Runtime.InteropServices;

namespace AlteTec.Utils
{
  /// <summary>
  /// Copies blittable structs to and from byte arrays, for example packet headers.
  /// </summary>
  public static class MarshallingHelper
  {
    #region Structure->ByteArray conversions

    /// <param name="aByteArray">E.G. data send over the network </param>
    public static TStruct StructFromBytes<TStruct>(byte[] aByteArray, int aOffset) 
      where TStruct : struct
    {
      // A default handle is not allocated, so the finally block frees only a handle that Alloc
      // really created.
      GCHandle handle = new GCHandle();

      try
      {
        // create a pinned handle to the array, so it is not moved by the garbage collector
        handle = GCHandle.Alloc(aByteArray, GCHandleType.Pinned);

        // get pointer to handle position
        IntPtr pointer = new IntPtr(handle.AddrOfPinnedObject().ToInt64() + aOffset);

        // convert array position into structure
        TStruct value = (TStruct) Marshal.PtrToStructure(pointer, typeof (TStruct));

        return value;
      }
      finally
      {
        if (handle.IsAllocated)
        {
          handle.Free();
        }
      }
    }
    public static void StructToBytes<TStruct>(TStruct aStruct, byte[] aByteArray, int aOffset)
      where TStruct : struct
    {
      GCHandle handle = new GCHandle();

      try
      {
        // create a pinned handle to the array, so it is not moved by the garbage collector
        handle = GCHandle.Alloc(aByteArray, GCHandleType.Pinned);

        // get pointer to handle position
        IntPtr ptr = new IntPtr(handle.AddrOfPinnedObject().ToInt64() + aOffset);

        // False means no old contents at the target are freed first; this is correct for plain
        // byte storage.
        Marshal.StructureToPtr(aStruct, ptr, false);
      }
      finally
      {
        if (handle.IsAllocated)
        {
          handle.Free();
        }
      }
    }

    #endregion
  }
}
