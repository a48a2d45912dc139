using System;

namespace QuataTro.StaticUtils
{
    /// <summary>
    /// A handle on one entry of the TypeInfoManager. Handles are equal when their index is,
    /// because lookups by type, identifier or index may create several handles for one entry.
    /// </summary>
    public class TypeInfo
    {
        private readonly TypeInfoManager.TypeInfoCache mCache;

        public TypeInfo(Type aType)
            : this(TypeInfoManager.GetIndex(aType))
        {
        }

        public TypeInfo(string aIdentifier)
            : this(TypeInfoManager.GetIndex(aIdentifier))
        {
        }

        public TypeInfo(int aIndex)
        {
            mCache = TypeInfoManager.GetTypeInfoCache(aIndex);
        }

        public int Index
        {
            get { return mCache.Index; }
        }

        public Type DotNetType
        {
            get { return TypeInfoManager.GetDotNetType(mCache); }
        }

        public string Identifier
        {
            get { return TypeInfoManager.GetIdentifier(mCache); }
        }

        public int LoadedVersion
        {
            get { return TypeInfoManager.GetLoadedVersion(mCache); }
        }

        public override bool Equals(object aOther)
        {
            var lOther = aOther as TypeInfo;
            return lOther != null && lOther.Index == Index;
        }

        public override int GetHashCode()
        {
            return Index;
        }
    }
}
