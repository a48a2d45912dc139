/*
 * A single Label key, valued as its qualified name minus "LIds.".
 */
namespace LIds.Elravo.Aws.ServerInformation
{
    public static class ProjectCount
    {
        public const string Label = "Elravo.Aws.ServerInformation.ProjectCount.Label";
    }
}
