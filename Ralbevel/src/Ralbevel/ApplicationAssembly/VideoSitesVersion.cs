/*
 * Holds the identity of one parser assembly edition and checks whether a remote update INI offers
 * a newer build. The constructor picks the assembly name, file name and INI entry ID for the
 * edition. VersionCheck reads the installed version from the global assembly cache, downloads and
 * parses the INI for the server version and update URL, then compares the two field by field.
 * Results are left in public fields for the caller to read after VersionCheck returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralbevel.ApplicationAssembly
{
    public class VideoSitesVersion
    {
        #region private

        /// <summary>
        /// Fetched once per VersionCheck call; no member changes it.
        /// </summary>
        private string sUpdateIniUrl = "https://updates.vendor.example/software/videosites.ini";
        /// <summary>
        /// Searched for as a substring in each INI line to find this edition's entry.
        /// </summary>
        private string sUpdateIniID = "videosites_1";
        /// <summary>
        /// These initial values match the first edition and stay in force when the constructor
        /// receives an enum value it has no case for.
        /// </summary>
        private string sAssemblyname = "HDX4VideoSites, Version=1.0.8.124, Culture=neutral, PublicKeyToken=b33f3752cf2ac3e6";
        private string sFilename = "HDX4VideoSites.dll";

        #endregion

        #region	public

        /// <summary>
        /// Written by VersionCheck: the two version strings on every call, sUpdateUrl only when a
        /// matching INI line is found, and bNewVersionFound only when the server is newer.
        /// </summary>
        public bool bNewVersionFound;
        public string sServerVersion;
        public string sCurrentVersion;
        public string sUpdateUrl;

        public string Assemblyname
        {
            get { return sAssemblyname; }
        }
        
        public string Filename
        {
            get { return sFilename; }
        }

        #endregion

        #region Konstruktoren

        private VideoSitesVersion()
        {
        }

        public VideoSitesVersion(Ralbevel.ApplicationUtils.HDX4VIDEOSITESVERSION version)
        {
            switch(version)
            {
                case Ralbevel.ApplicationUtils.HDX4VIDEOSITESVERSION.HDX4VideoSitesVersion1:
                    sAssemblyname = "HDX4VideoSites, Version=1.0.8.124, Culture=neutral, PublicKeyToken=b33f3752cf2ac3e6";
                    sFilename = "HDX4VideoSites.dll";
                    sUpdateIniID = "videosites_1";
                    break;
                case Ralbevel.ApplicationUtils.HDX4VIDEOSITESVERSION.HDX4VideoSitesVersion3:
                    sAssemblyname = "HDX4Videosites3, Version=3.0.0.0, Culture=neutral, PublicKeyToken=bd6964864aebeffd, processorArchitecture=x86";
                    sFilename = "HDX4VideoSites3.dll";					
					sUpdateIniID = "videosites_3";
                    break;
                // Clears the identity, so no assembly or INI entry is tied to this instance.
                case Ralbevel.ApplicationUtils.HDX4VIDEOSITESVERSION.HDX4VideoSitesNotUsed:
                    sAssemblyname = string.Empty;
                    sFilename = string.Empty;
                    sUpdateIniID = string.Empty;
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region Methoden

        public bool VersionCheck()
        {
            // A failed download makes GetServerVersion return null, so VersionCheck returns false
            // without comparing.
            sCurrentVersion = GetCurrentVersion();
            sServerVersion = GetServerVersion();
            if(sCurrentVersion == null || sServerVersion == null)
            {
                return false;
            }

            int iCurMajVer = 0;
            int iCurMinVer = 0;
            int iCurYearVer = 0;
            int iCurDateVer = 0;
            ConvertVersionToInt(sCurrentVersion, out iCurMajVer, out iCurMinVer, out iCurYearVer, out iCurDateVer);
			
            int iServerMajVer = 0;
            int iServerMinVer = 0;
            int iServerYearVer = 0;
            int iServerDateVer = 0;		
            ConvertVersionToInt(sServerVersion, out iServerMajVer, out iServerMinVer, out iServerYearVer, out iServerDateVer);
			

            if ((iCurMajVer < iServerMajVer) ||
                    ((iCurMajVer == iServerMajVer) && (iCurMinVer < iServerMinVer)) ||
                    ((iCurMajVer == iServerMajVer) && (iCurMinVer == iServerMinVer) && (iCurYearVer < iServerYearVer)) ||
                    ((iCurMajVer == iServerMajVer) && (iCurMinVer == iServerMinVer) && (iCurYearVer == iServerYearVer) && (iCurDateVer < iServerDateVer))
            )
            {
                bNewVersionFound = true;
            }

            return bNewVersionFound;
        }

        #endregion
        #region	Private Methoden

        private string GetCurrentVersion()
        {
            string currentVersion = Ralbevel.ApplicationUtils.AppHelper.GetGACVersion(sAssemblyname).ToString();
			if (string.IsNullOrEmpty(currentVersion))
			{
				currentVersion = string.Concat(1, ".", 0, ".", 0, ".", 0);
			}
			
            return currentVersion;
        }

        private string GetServerVersion()
        {
            string sServerVersion = new System.Version(0, 0, 0, 0).ToString();

            string sUpdateIni = this.DownloadUpdateIni();
            if (sUpdateIni == null)
            {
                return null;
            }

            using (System.IO.StringReader sr = new System.IO.StringReader(sUpdateIni))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.Contains(sUpdateIniID))
                    {
                        string sValues = line.Remove(0, line.IndexOf(";") + 1);
                        sServerVersion = sValues.Remove(sValues.IndexOf(";"));

                        string sUpdtUrl = sValues;
                        sUpdtUrl = sUpdtUrl.Remove(0, sUpdtUrl.IndexOf(";") + 1);
                        sUpdtUrl = sUpdtUrl.Remove(sUpdtUrl.IndexOf(";"));
                        this.sUpdateUrl = sUpdtUrl;
                    }
                }
            }

            return sServerVersion;
        }

        private string DownloadUpdateIni()
        {
            System.Net.WebClient wClient = new System.Net.WebClient();
            string sDownload = null;

            // Any download failure, such as a network or HTTP error, becomes null, which makes
            // VersionCheck return false.
            try
            {
                sDownload = wClient.DownloadString(this.sUpdateIniUrl);
            }
            catch
            {
                sDownload = null;
            }
            return sDownload;
        }

        /// <summary>
        /// Splits on '.' or ',' and parses up to four fields as base-10 integers, so 2,1.15.7 gives
        /// 2, 1, 15 and 7. Characters after the fourth separator are ignored, missing fields stay
        /// 0, and a non-digit character makes Convert.ToInt32 throw FormatException.
        /// </summary>
        private void ConvertVersionToInt(string sVersion, out int iMajorVersion, out int iMinorVersion, out int iYearVersion, out int iDateVersion)
        {
            iMajorVersion = 0;
            iMinorVersion = 0;
            iYearVersion = 0;
            iDateVersion = 0;

            int iVersionNumbers = 1;
            int iCount = 0;
            string stringVersion = null;

            for (int i = 0; i < sVersion.Length; i++)
            {
                if ((sVersion[i] != ',') && (sVersion[i] != '.')) //Versionsnummer
                {
                    if (iVersionNumbers == 1)
                    {
                        stringVersion += sVersion[i].ToString();
                        // The field's digits are reparsed after every character, so the value
                        // stays current: for 12 it is 1 after the first digit and 12 after the
                        // second.
                        iMajorVersion = Convert.ToInt32(stringVersion, 10);
                    }
                    if (iVersionNumbers == 2)
                    {
                        stringVersion += sVersion[i].ToString();
                        iMinorVersion = Convert.ToInt32(stringVersion, 10);
                    }
                    if (iVersionNumbers == 3)
                    {
                        stringVersion += sVersion[i].ToString();
                        iYearVersion = Convert.ToInt32(stringVersion, 10);
                    }
                    if (iVersionNumbers == 4)
                    {
                        stringVersion += sVersion[i].ToString();
                        iDateVersion = Convert.ToInt32(stringVersion, 10);
                    }
                    iCount++;
                }
                else  //Trennzeichen
                {
                    iVersionNumbers++;
                    iCount = 0;
                    // Resetting here keeps one field's digits from joining the next; two
                    // separators in a row leave the skipped field at 0.
                    stringVersion = null;
                }
            }
        }
        #endregion Private Methoden 
    }
}
