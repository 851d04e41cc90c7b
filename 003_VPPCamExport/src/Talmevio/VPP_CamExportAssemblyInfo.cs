using System.Reflection;
using System.CodeDom.Compiler;

namespace Talmevio
{ 
    internal static class VPP_CamExportAssemblyInfo
    {
        internal const string AssemblyFileVersion = "1.1.3.0";

        internal const string AssemblyTitle       = "CAM Export";
        internal const string AssemblyDescription = "Creating CAM Export";
        internal const string AssemblyCompany     = "Talmevio Technologies GmbH";
        internal const string AssemblyProduct     = "CAM Export - Plugin";
        internal const string AssemblyCopyright   = "Copyright ©  2026";
    }
}
