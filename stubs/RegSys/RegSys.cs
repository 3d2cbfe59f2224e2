// Stand-in for the maker's older licence client (RegSys) and its licence server, which always refuses:
// unregistered, no feature, every serial invalid. News and update info come from the host-data files.
namespace Ralbevel.Registration.RegSys
{
    public class RegSys
    {
        public enum RegStates
        {
            UNREGISTERED,
            FREEDEMO,
            FREEDEMO_EXPIRED,
            REGISTEREDDEMO,
            REGISTEREDDEMO_EXPIRED,
            REGISTERED,
            FULL
        }

        public enum KeyType
        {
            INVALID,
            UNKOWN_BECAUSE_OFFLINE,
            DEMOKEY,
            ALREADYDEMO,
            FULLKEY,
            PLUGINKEY
        }

        public static RegSys Instance { get; } = new RegSys();

        public RegStates RegState => RegStates.UNREGISTERED;

        public int RemainingDemoDays => 0;

        public int RemainingUpdateDays => 0;

        public int FeatureFlags => 0;

        public KeyType registerSerial(string serial) => KeyType.INVALID;

        public string GetNewsXML() => RegSys4.RegSys4.ReadHostText("news.xml");

        public string GetUpdateInfoXML() => RegSys4.RegSys4.ReadHostText("update.xml");
    }
}
