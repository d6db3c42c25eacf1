using System.Reflection;

[assembly: AssemblyTitle(Metadata.TITLE)]
[assembly: AssemblyDescription(Metadata.ASSEMBLY_DESCRIPTION)]
[assembly: AssemblyCompany(Metadata.COMPANY)]
[assembly: AssemblyProduct(Metadata.PRODUCT)]
[assembly: AssemblyCopyright(Metadata.COPYRIGHT_NOTICE)]
[assembly: AssemblyVersion(Metadata.ASSEMBLY_VERSION)]
[assembly: AssemblyFileVersion(Metadata.FILE_VERSION)]
[assembly: AssemblyInformationalVersion(Metadata.ASSEMBLY_INFO_VERSION)]
