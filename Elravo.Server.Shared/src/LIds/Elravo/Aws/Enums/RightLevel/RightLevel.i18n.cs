/*
 * Three sibling classes, Admin, Guest and Worker, each hold one Caption key; each value is split
 * across lines but is a single literal.
 */
namespace LIds.Elravo.Aws.Enums.RightLevel
{
    public static class Admin
    {
        public const string Caption =
            "Elravo.Aws.Enums.RightLevel.Admin.Caption";
    }

    public static class Guest
    {
        public const string Caption =
            "Elravo.Aws.Enums.RightLevel.Guest.Caption";
    }

    public static class Worker
    {
        public const string Caption =
            "Elravo.Aws.Enums.RightLevel.Worker.Caption";
    }
}
