/// <summary>
/// dieser Namespace stellt die Wurzel der Systemkonfiguration dar.
/// VersionsNummerung bedeutet unmittelbare Softwareänderungen
/// Beispiel X.0.0.0 unter Ende 11 mit großem Umfang und viel neuen Interfaces etc.
/// Beispiel 0.X.0.0 (X>=1) Software für den Nutzer überarbeitet und
/// noch nicht ganz fertig, beim ersten Ziffernblock >= 1 für den Nutzer
/// fertig, alle vorhanden und die folgenden Ziffern sind der code inhärent und werden nur
/// selten für den Nutzer relevant sein
/// Beispiel 0.0.X.0 (X>=1) nach der Überarbeitung wurden Systemänderungen oder zulässige Firmwareergänzungen vorgenommen
/// </summary>
namespace Talmevio
{
  /// <summary>
  /// Version strings are compile-time constants, so assemblies that reference them keep the value
  /// they were built with until they are rebuilt.
  /// </summary>
  internal static class AppAssemblyInfo
  {
    /// <summary>
    /// Versioned on its own, independent of AssemblyFileVersion.
    /// </summary>
    internal const string WebAPIServerVersion = "1.2.1"; // Die Software/das Modul "Webapi-Server" wird auf Talmevio-Servern installiert und steht dadurch allen Anwendern via Webbrowser/Internet zur Verfügung. (Stand 25.05.2021)
    /// <summary>
    /// Four-part form major.minor.build.revision; each part must fit in 0 to 65535 to be a valid
    /// file version.
    /// </summary>
    internal const string AssemblyFileVersion = "4.5.0.1";

    internal const string AssemblyTitle = "VisuPress";
    internal const string AssemblyDescription = "Software Application for Pressure Measurement Devices";
    internal const string AssemblyCompany = "Talmevio Technologies GmbH"; // qualifizierter Name "Talmevio Technologies GmbH" verwenden, nicht nur "Talmevio"
    internal const string AssemblyProduct = "VisuPress - Human App";
    internal const string AssemblyCopyright = "Copyright © 2026";
  }
}
