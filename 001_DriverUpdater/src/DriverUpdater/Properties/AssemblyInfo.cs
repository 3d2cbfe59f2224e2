using System.Reflection;
using System.Resources;
using Ralbevel.ApplicationUtils;

[assembly: AssemblyTrademark("Ralbevel")]
[assembly: NeutralResourcesLanguage("en-US")]
[assembly: AssemblyEMRegSysVersionAttribute(EMREGSYSMODEL.EMRegSysModelVersion4)]
