using System.Reflection;
using System.Resources;
using Ralbevel.ApplicationUtils;

[assembly: AssemblyTrademark("http://www.ralbevel.example")]
[assembly: NeutralResourcesLanguage("en-US")]
[assembly: AssemblyEMRegSysVersionAttribute(EMREGSYSMODEL.EMRegSysModelVersion4)]
