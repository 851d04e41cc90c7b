/*
 * Holds compile-time constants identifying the build: short hash and version description.
 */
namespace Talmevio.GitInformation
{
  internal class AppGitInfo
  {
    public const string BuildHashShort = "C118655";
    public const string BuildDescription = "4.5.0.1";
  }
}
