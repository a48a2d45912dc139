namespace Elravo.Server.Shared.Interfaces
{
  /// <summary>
  /// Keeps the namespace that AwsUtils, PropertyValue and the server's LicenseOverview import;
  /// none of them uses a type from it.
  /// </summary>
  internal static class NamespaceDoc
  {
  }
}
