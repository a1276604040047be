[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.7.115.8147")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "1.0.15.30685";
    internal const string AssemblyInformationalVersion = "1.0.15+77dd9a4375";
    internal const string AssemblyName = "Resto.Front.Api.KeniaFiscalService";
    internal const string AssemblyTitle = "Resto.Front.Api.KeniaFiscalService";
    internal const string AssemblyVersion = "1.0.0.0";
    internal const string GitCommitId = "77dd9a4375e960465aa12d860f3cc6737a2ae067";
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "Resto.Front.Api.KeniaFiscalService";
    internal static readonly System.DateTime GitCommitAuthorDate = new System.DateTime(639074285370000000L, System.DateTimeKind.Utc);
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(639074285370000000L, System.DateTimeKind.Utc);
}
