/*
 * Assembly-level attributes, each storing one constructor value in a read-only property. Through
 * them an assembly declares its EMREGSYSMODEL, its EMRegSys free and registered demo days, its
 * HDX4VIDEOSITESVERSION, and whether to search for updates and update profiles. Each is allowed on
 * assemblies only and, since AllowMultiple is not set, at most once per assembly.
 */
using System;

namespace Ralbevel.ApplicationUtils
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyEMRegSysVersionAttribute : Attribute
    {
        public AssemblyEMRegSysVersionAttribute(EMREGSYSMODEL emRegSysVersion)
        {
            EMRegSysVersion = emRegSysVersion;
        }

        public EMREGSYSMODEL EMRegSysVersion { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyEMRegSysFreeDemoDays : Attribute
    {
        /// <summary>
        /// No range check: any int, zero or negative included, is stored as given.
        /// </summary>
        public AssemblyEMRegSysFreeDemoDays(int days)
        {
            EMRegSysFreeDemoDays = days;
        }

        public int EMRegSysFreeDemoDays { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyEMRegSysRegisteredDemoDays : Attribute
    {
        public AssemblyEMRegSysRegisteredDemoDays(int days)
        {
            EMRegSysRegisteredDemoDays = days;
        }

        public int EMRegSysRegisteredDemoDays { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyHDX4VideoSitesVersionAttribute : Attribute
    {
        public AssemblyHDX4VideoSitesVersionAttribute(HDX4VIDEOSITESVERSION version)
        {
            HDX4VideoSitesVersion = version;
        }

        public HDX4VIDEOSITESVERSION HDX4VideoSitesVersion { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblySearchForUpdateAttribute : Attribute
    {
        public AssemblySearchForUpdateAttribute(bool searchForUpdate)
        {
            SearchForUpdate = searchForUpdate;
        }

        public bool SearchForUpdate { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyUpdateProfilesAttribute : Attribute
    {
        public AssemblyUpdateProfilesAttribute(bool updateProfiles)
        {
            UpdateProfiles = updateProfiles;
        }

        public bool UpdateProfiles { get; }
    }
}
