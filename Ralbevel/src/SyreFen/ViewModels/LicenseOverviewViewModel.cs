/*
 * Builds the license window's lists from the license XML of the version 4 registration system.
 * Each child of LICENSES_OVERVIEW becomes a LicenseViewModel in Licenses, and each child of the
 * following LICENSES_TEASER element becomes one in Teasers. Every entry gets its list position,
 * id, translated name key, links, price in the stated currency, an owned flag and a visibility
 * condition. BoughtLicenses and AvailableLicenses are filtered copies of Licenses. The constructor
 * picks the registration model from the entry assembly and loads at once; LoadData can be called
 * again to rebuild both lists.
 */
using Ralbevel.ApplicationUtils;
using Ralbevel.Mvvm;
using Ralbevel.Registration;
using Ralbevel.Registration.RegSys4;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.Linq;

namespace SyreFen.ViewModels
{
    /// <summary>
    /// The view model for the license-overview
    /// </summary>
    [Locator("LicenseOverviewViewModel")]
    class LicenseOverviewViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// LoadData clears and refills these collections in place rather than replacing them, so
        /// bound views get collection change events for each entry.
        /// </summary>
        private ObservableCollection<LicenseViewModel> _licenses = new ObservableCollection<LicenseViewModel>();
        private ObservableCollection<LicenseViewModel> _teasers = new ObservableCollection<LicenseViewModel>();


        #endregion

        #region Properties


        /// <summary>
        /// Gets and sets the Licences list for the license window
        /// </summary>
        public ObservableCollection<LicenseViewModel> Licenses
        {
            get
            {
                return _licenses;
            }
            set
            {
                _licenses = value;
                OnPropertyChanged("Licenses");
            }            
        }

        /// <summary>
        /// Gets the current bought licences for the license window
        /// </summary>
        public ObservableCollection<LicenseViewModel> BoughtLicenses
        {
            get
            {

                // Each read builds a new collection from the entries whose Bought is true. No
                // change notification is raised for this property, so it reflects Licenses only
                // when read again.
                return new ObservableCollection<LicenseViewModel>(from x in _licenses where x.Bought == true select x);
            }
            // The setter ignores its value; the list is always derived from Licenses.
            private set
            {
                // do nothing                
            }
        }

        /// <summary>
        /// Gets the available universe of licences for the license window
        /// </summary>
        public ObservableCollection<LicenseViewModel> AvailableLicenses
        {
            get
            {
                // Same as BoughtLicenses, but for entries not yet owned.
                return new ObservableCollection<LicenseViewModel>(from x in _licenses where x.Bought == false select x);
            }
            private set
            {
                // do nothing                
            }
        }

        /// <summary>
        /// Gets and sets the Teaser for the Licenses list
        /// </summary>
        public ObservableCollection<LicenseViewModel> Teasers
        {
            get
            {
                return _teasers;
            }

            set
            {
                _teasers = value;
                OnPropertyChanged("Teasers");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The default constructor initializes the data members
        /// </summary>
        public LicenseOverviewViewModel()
        {
            // Without the attribute, LoadData gets the unknown model and leaves both lists empty,
            // since only version 4 is handled.
            AssemblyEMRegSysVersionAttribute CustomAttribute = (AssemblyEMRegSysVersionAttribute)Assembly.GetEntryAssembly().GetCustomAttribute(typeof(AssemblyEMRegSysVersionAttribute));
            if (CustomAttribute != null)
            {
                LoadData(CustomAttribute.EMRegSysVersion);
            }
            else
            {
                LoadData(EMREGSYSMODEL.EMRegSysModelUnkown);
            }
        }

        #endregion

        #region Overrides        

        /// <summary>
        /// Loads the licenses and teasers from the registration system.
        /// </summary>
        public void LoadData(EMREGSYSMODEL emRegSysModel = EMREGSYSMODEL.EMRegSysModelUnkown)
        {
            string m_LicenseOverview = "";
            // Unlike BuyNowViewModel, an unknown model is not resolved from the assembly here; any
            // model other than version 4 leaves the lists as they are.
            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                RegSys4 m_RegSys4 = Ralbevel.Registration.RegSys4.RegSys4.Instance;
                try
                {
                    // A fetch failure is traced as critical and returns before the lists are
                    // cleared, so earlier entries remain.
                    if (RegSys4.Instance != null)
                    {
                        m_LicenseOverview = m_RegSys4.GetAvailableLicenseInfoXML();
                    }
                }
                catch (Exception e)
                {
                    AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Critical, 0, e.Message);
                    return;
                }

                // Clearing happens only after the XML was fetched; XML that then fails to parse
                // leaves both lists empty or partly filled.
                Licenses.Clear();
                Teasers.Clear();

                try
                {
                    XmlDocument licenseOverviewDoc = new XmlDocument();
                    licenseOverviewDoc.LoadXml(m_LicenseOverview);
                    XmlNode node = licenseOverviewDoc.DocumentElement;
                    // Follows first children down from the root until it reaches LICENSES_OVERVIEW
                    // or a node without children; that node's children are the licenses.
                    while (node.Name != "LICENSES_OVERVIEW" && node.HasChildNodes)
                        node = node.FirstChild;
                    XmlNodeList licenses = node.ChildNodes;

                    // get all licenses
                    #region Licenses
                    for (int i = 0; i < licenses.Count; i++)
                    {
                        XmlNode child = licenses.Item(i);

                        // Position is the child index, so the first entry has IsFirstItem true,
                        // and the child where i + 1 equals the count has IsLastItem true.
                        LicenseViewModel newLicense = new LicenseViewModel(i, (i + 1 == licenses.Count));
                        string currency = "";
                        String id = null;
                        String name = null;
                        String infoLink = null;
                        String price = null;
                        String buyLink = null;
                        string priceInEuro = string.Empty;
                        String visibilityString = String.Empty;
                        String idsWithSameFeatures = null;

                        XmlNodeList list = child.ChildNodes;
                        // Children are matched by local name in document order. CURRENCY sets the
                        // name of the price element to use; for example, CURRENCY USD selects
                        // LICENSE_PRICE_USD, so that element is only taken when it comes after
                        // CURRENCY.
                        for (int j = 0; j < list.Count; j++)
                        {
                            XmlNode c1 = list.Item(j);

                            if (c1.LocalName == "ID")
                                id = c1.InnerText;
                            else if (c1.LocalName == "NAME")
                                name = c1.InnerText;
                            else if (c1.LocalName == "LICENSE_INFO_URL")
                                infoLink = c1.InnerText;
                            else if (c1.LocalName == "CURRENCY")
                                currency = "LICENSE_PRICE_" + c1.InnerText;
                            else if (c1.LocalName == currency)
                                price = c1.InnerText;
                            else if (c1.LocalName == "LICENSE_PRICE_EUR")
                                priceInEuro = c1.InnerText;
                            else if (c1.LocalName == "LICENSE_BUY_URL")
                                buyLink = c1.InnerText;
                            else if (c1.LocalName == "LICENSE_OVERVIEW_VISIBLE_CONDITION")
                                visibilityString = c1.InnerText;
                            else if (c1.LocalName == "LICENSE_IDS_WITH_SAME_FEATURES")
                                idsWithSameFeatures = c1.InnerText;
                        }

                        newLicense.Id = id;
                        // The displayed name is the translation of a key built from the id; for
                        // example, id 7 gives IDS_TXT_T0_LICENSE_NAME_7. A license without an ID
                        // makes id.ToString() throw, and the catch below then ends parsing with
                        // the entries added so far.
                        newLicense.Name = "IDS_TXT_T0_LICENSE_NAME_" + id.ToString();
                        newLicense.InfoLink = infoLink;
                        // Without a price in the stated currency the EUR price is used; if that is
                        // missing too, Price becomes the empty string.
                        if (String.IsNullOrWhiteSpace(price))
                            price = priceInEuro;
                        newLicense.Price = price;
                        newLicense.BuyLink = buyLink;

                        // Here the owned check uses the raw NAME text from the XML, not the
                        // translated name.
                        if (m_RegSys4.IsNamedLicenseAvailable(name))
                            newLicense.Bought = true;

                        // A license also counts as owned when any id in this ';'-separated list is
                        // available; for example, 12;15 with 15 available. The search stops at the
                        // first hit.
                        if (!String.IsNullOrWhiteSpace(idsWithSameFeatures))
                        {
                            var arrayOfIdnsWIthSameFeatures = idsWithSameFeatures.Split(';').AsEnumerable();

                            foreach (string idEntry in arrayOfIdnsWIthSameFeatures)
                            {
                                if (m_RegSys4.IsNamedLicenseAvailable(idEntry))
                                {
                                    newLicense.Bought = true;
                                    break;
                                }
                            }
                        }

                        // Overview entries use LICENSE_OVERVIEW_VISIBLE_CONDITION; without one,
                        // Visibilty keeps its default of false.
                        if (!String.IsNullOrWhiteSpace(visibilityString))
                        {
                            newLicense.Visibilty = m_RegSys4.EvaluateCondition(visibilityString);

                        }

                        Licenses.Add(newLicense);
                    }                        
                    #endregion

                    // goto next
                    node = node.NextSibling;

                    #region Teasers
                    // The teaser element must directly follow LICENSES_OVERVIEW; any other sibling
                    // name leaves Teasers empty.
                    if (node.Name == "LICENSES_TEASER")
                    {
                        licenses = node.ChildNodes;
                        for (int i = 0; i < licenses.Count; i++)
                        {
                            XmlNode child = licenses.Item(i);

                            // Teaser positions restart at 0, so the first and last flags are
                            // relative to the teaser list.
                            LicenseViewModel newLicense = new LicenseViewModel(i, (i + 1 == licenses.Count));
                            string currency = "";
                            String id = null;
                            String name = null;
                            String infoLink = null;
                            String price = null;
                            String buyLink = null;
                            string priceInEuro = string.Empty;
                            String visibilityString = String.Empty;

                            XmlNodeList list = child.ChildNodes;
                            for (int j = 0; j < list.Count; j++)
                            {
                                XmlNode c1 = list.Item(j);

                                // Same matching as for licenses, except that the condition comes
                                // from LICENSE_TEASER_VISIBLE_CONDITION and
                                // LICENSE_IDS_WITH_SAME_FEATURES is not read.
                                if (c1.LocalName == "ID")
                                    id = c1.InnerText;
                                else if (c1.LocalName == "NAME")
                                    name = c1.InnerText;
                                else if (c1.LocalName == "LICENSE_INFO_URL")
                                    infoLink = c1.InnerText;
                                else if (c1.LocalName == "CURRENCY")
                                    currency = "LICENSE_PRICE_" + c1.InnerText;
                                else if (c1.LocalName == currency)
                                    price = c1.InnerText;
                                else if (c1.LocalName == "LICENSE_PRICE_EUR")
                                    priceInEuro = c1.InnerText;
                                else if (c1.LocalName == "LICENSE_BUY_URL")
                                    buyLink = c1.InnerText;
                                else if (c1.LocalName == "LICENSE_TEASER_VISIBLE_CONDITION")
                                    visibilityString = c1.InnerText;
                            }

                            newLicense.Id = id;
                            newLicense.Name = "IDS_TXT_T0_LICENSE_NAME_" + id.ToString();
                            newLicense.InfoLink = infoLink;
                            if (String.IsNullOrWhiteSpace(price))
                                price = priceInEuro;
                            newLicense.Price = price;
                            newLicense.BuyLink = buyLink;

                            // Teasers are marked owned only by their own NAME.
                            if (m_RegSys4.IsNamedLicenseAvailable(name))
                                newLicense.Bought = true;

                            if (!String.IsNullOrWhiteSpace(visibilityString))
                            {
                                newLicense.Visibilty = m_RegSys4.EvaluateCondition(visibilityString);
                            }

                            Teasers.Add(newLicense);
                        }
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    // Parse failures, including a missing ID, are traced as errors; entries added
                    // before the failure stay in the lists.
                    AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }            
        }

        #endregion
    }
}
