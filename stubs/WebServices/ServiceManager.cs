// Stand-in for the vendor's notification service (upgrade, service and plug-in offers). It keeps what Init
// gets; with no offer to make, the checks show nothing.
using Ralbevel.ApplicationUtils;

namespace Ralbevel.WebServices
{
    public class ServiceManager
    {
        public static ServiceManager Instance { get; } = new ServiceManager();

        public int MaxDemoDays { get; private set; }

        public int MaxTrialDays { get; private set; }

        public EMREGSYSMODEL RegSysModel { get; private set; }

        public void Init(int maxDemoDays, int maxTrialDays, EMREGSYSMODEL regSysModel)
        {
            MaxDemoDays = maxDemoDays;
            MaxTrialDays = maxTrialDays;
            RegSysModel = regSysModel;
        }

        /// <summary>False: no upgrade offer, nothing shown.</summary>
        public bool CheckForUpgrade() => false;

        /// <summary>False: no service offer, nothing shown.</summary>
        public bool CheckForService() => false;

        /// <summary>False: no plug-in offer, nothing shown.</summary>
        public bool CheckForPlugin() => false;
    }
}
