namespace Elravo.Utils.StaticUtils
{
    /// <summary>
    /// The hash algorithms of CryptoUtils. MD5 and Md5 are two spellings of one algorithm.
    /// </summary>
    public enum HashType
    {
        MD5 = 0,
        Md5 = MD5,
        SHA1 = 1,
        Sha256 = 2
    }
}
