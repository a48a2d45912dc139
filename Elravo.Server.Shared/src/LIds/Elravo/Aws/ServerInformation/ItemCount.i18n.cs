/*
 * Only a Pattern key, with no Label beside it, unlike DatabaseSize.
 */
namespace LIds.Elravo.Aws.ServerInformation
{
    public static class ItemCount
    {
        public const string Pattern = "Elravo.Aws.ServerInformation.ItemCount.Pattern";
    }
}
