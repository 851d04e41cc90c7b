namespace Talmevio.GitInformation
{
    using System.CodeDom.Compiler;

    #pragma warning disable 1591

    /// <summary>
    /// Git related build information.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("UpdateGitBuildInfoInSourceCode_PSScript", "1.0.0.0")]
    internal class VPP_CamExportGitInfo
    {
        public const string BuildHashShort = "5D1A56A";
        public const string BuildDescription = "1.1.3.0";
    }
}
