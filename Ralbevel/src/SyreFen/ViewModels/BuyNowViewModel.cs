/*
 * Fills one buy-now entry from the license XML of the version 4 registration system. The first
 * entry under LICENSES_TEASER supplies the id, links, price in the stated currency, whether it is
 * already owned, and a visibility condition. A single shared instance is kept in a static field,
 * set by the first constructor call, which also loads the data; Instance creates one on first use.
 * When no model is given, the registration model comes from the entry assembly's attribute, and
 * any other model leaves the properties untouched.
 */
using Ralbevel.Mvvm;
using Ralbevel.Registration;
using Ralbevel.Registration.RegSys4;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.Windows;
using Ralbevel.ApplicationUtils;

namespace SyreFen.ViewModels
{
    /// <summary>
    /// The view model for the buy-now button
    /// </summary>
    [Locator("BuyNowViewModel")]
    public class BuyNowViewModel: LicenseViewModel
    {
        #region Members

        /// <summary>
        /// Shared instance; only the constructor that finds it null loads data, so later instances
        /// stay empty.
        /// </summary>
        private static volatile BuyNowViewModel _BuyNowViewModel = null;
        private static object m_lock = new Object();

        private string _price;
        #endregion


        #region Properties
        /// <summary>
        /// Gets the singleton instance of BuyNowViewModel
        /// </summary>
        public static BuyNowViewModel Instance
        {
            get
            {
                // Creation goes through the constructor, which registers itself in
                // _BuyNowViewModel before LoadData runs.
                if (_BuyNowViewModel == null)
                {
                    lock (m_lock) // thread safety
                    {
                        _BuyNowViewModel = new BuyNowViewModel();
                    }
                }
                return _BuyNowViewModel;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The default constructor registers the singleton instance and loads the data
        /// </summary>
        public BuyNowViewModel()
        {
            if (_BuyNowViewModel == null)
            {
                _BuyNowViewModel = this;

                // Load data from viewDataModel
                LoadData(EMREGSYSMODEL.EMRegSysModelUnkown);
            }
        }

        #endregion 

        #region Overrides
                
        /// <summary>
        /// Gets and sets the price of the teaser license
        /// </summary>
        public string Price
        {
            get { return _price; }
            set
            {
                _price = value;
                OnPropertyChanged("Price");
            }
        }

        #endregion


        #region DocumentOption parsing
        /// <summary>
        /// Loads the teaser license information from the registration system.
        /// </summary>
        public void LoadData(EMREGSYSMODEL emRegSysModel = EMREGSYSMODEL.EMRegSysModelUnkown)
        {
            // Unknown is resolved from AssemblyEMRegSysVersionAttribute on the entry assembly;
            // without that attribute it stays unknown and nothing below runs.
            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelUnkown)
            {
                AssemblyEMRegSysVersionAttribute CustomAttribute = (AssemblyEMRegSysVersionAttribute)Assembly.GetEntryAssembly().GetCustomAttribute(typeof(AssemblyEMRegSysVersionAttribute));
                if (CustomAttribute != null)
                {
                    emRegSysModel = CustomAttribute.EMRegSysVersion;
                }
            }               

            string m_LicenseOverview = "";

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                RegSys4 m_RegSys4 = Ralbevel.Registration.RegSys4.RegSys4.Instance;
                try
                {
                    // If fetching the XML throws, the failure is traced as critical and the
                    // current values stay as they are.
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

                try
                {
                    XmlDocument licenseOverviewDoc = new XmlDocument();
                    licenseOverviewDoc.LoadXml(m_LicenseOverview);
                    XmlNode node = licenseOverviewDoc.DocumentElement;
                    // Follows first children down from the root until it reaches an element named
                    // LICENSES_OVERVIEW or a node without children; its next sibling is expected
                    // to be LICENSES_TEASER.
                    while (node.Name != "LICENSES_OVERVIEW" && node.HasChildNodes)
                        node = node.FirstChild;
                    XmlNodeList licenses = node.ChildNodes;

                    string priceInEuro = string.Empty;
                    String currency = String.Empty;
                    String visibilityString = String.Empty;

                    // goto next
                    node = node.NextSibling;

                    #region Teaser
                    // Add Teasers

                    if (node.Name == "LICENSES_TEASER")
                    {
                        // Only the first teaser is read here, and its child elements are matched
                        // by local name.
                        XmlNodeList children = node.ChildNodes.Item(0).ChildNodes;
                        for (int i = 0; i < children.Count; i++)
                        {
                            XmlNode child = children.Item(i);

                            // CURRENCY sets which price element counts: with CURRENCY USD, the
                            // element LICENSE_PRICE_USD becomes Price. Children are visited in
                            // document order, so the price element is only picked up when it
                            // follows CURRENCY. With CURRENCY EUR, LICENSE_PRICE_EUR is taken by
                            // the currency branch.
                            if (child.LocalName == "ID")
                                Id = child.InnerText;
                            else if (child.LocalName == "NAME")
                                Name = child.InnerText;
                            else if (child.LocalName == "LICENSE_INFO_URL")
                                InfoLink = child.InnerText;
                            else if (child.LocalName == "CURRENCY")
                                currency = "LICENSE_PRICE_" + child.InnerText;
                            else if (child.LocalName == currency)
                                Price = child.InnerText;
                            else if (child.LocalName == "LICENSE_PRICE_EUR")
                                priceInEuro = child.InnerText;
                            else if (child.LocalName == "LICENSE_BUY_URL")
                                BuyLink = child.InnerText;
                            else if (child.LocalName == "LICENSE_TEASER_VISIBLE_CONDITION")
                                visibilityString = child.InnerText;
                        }

                        // Name is replaced by the resource key built from the id, which the
                        // LicenseViewModel setter translates, overwriting the NAME text. A missing
                        // ID makes Id null and this line throws, which the catch below traces.
                        Name = "IDS_TXT_T0_LICENSE_NAME_" + Id.ToString();

                        // Falls back to the EUR price when no element matched the stated currency.
                        if (String.IsNullOrWhiteSpace(Price))
                            Price = priceInEuro;

                        // The owned check uses the translated name now held in Name; Bought is
                        // only set to true here.
                        if (m_RegSys4.IsNamedLicenseAvailable(Name))
                            Bought = true;

                        if (!String.IsNullOrWhiteSpace(visibilityString))
                        {
                            Visibilty = m_RegSys4.EvaluateCondition(visibilityString);
                        }

                    }
                    #endregion
                }
                catch (Exception e)
                {
                    // A parse failure is traced as an error, and properties set before it keep
                    // their new values.
                    AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }
        #endregion
    }
}
