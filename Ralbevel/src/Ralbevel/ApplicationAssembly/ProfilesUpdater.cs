/*
 * Declares an empty class that has only a no-argument constructor and no state.
 */
namespace Ralbevel.ApplicationAssembly
{
    public class ProfilesUpdater
    {
        public ProfilesUpdater()
        { 
        }
    }
}
