/*
 * Enums for the assembly attributes. Members are numbered from 0, so NOEMREGSYSMODEL and
 * HDX4VideoSitesVersion1 are each type's default.
 */
namespace Ralbevel.ApplicationUtils
{
    public enum EMREGSYSMODEL
    {
        NOEMREGSYSMODEL,
        EMRegSysModelUnkown,
        EMRegSysModelVersion4,
        EMRegSysModelSerialWithDuration
    }

    public enum HDX4VIDEOSITESVERSION
    {
        HDX4VideoSitesVersion1,
        HDX4VideoSitesVersion3,
        HDX4VideoSitesNotUsed
    }
}
