/*
 * Holds build identification constants: a short commit hash and a version description.
 */
namespace Talmevio.GitInformation
{
    class VPP_PdfReportGitInfo
    {
        public const string BuildHashShort = "7ECB430";
        public const string BuildDescription = "1.1.5.0";

    }
}
