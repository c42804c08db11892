/*
 * Checks an XML update manifest against the running version numbers. When asked, or when the
 * manifest forces it, it downloads and starts a patch installer with elevation. CheckForUpdates
 * does all the work and records its outcome in a field that CYMEVIA_UpdateAvalable reads right
 * after calling it with RunUpdate false. Parsed values stay in instance fields between calls, and
 * only the availability flag is reset each time.
 */
using System;
using System.Net;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace Dotnet_Desktop
{
    public class Updater
    {
        /// <summary>
        /// Path.Combine with an empty string when TEMP is unset yields just the file name, so the
        /// manifest is then written to the current directory.
        /// </summary>
        string CYMEVIA_TEMP_UPDATE_FILE = Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? string.Empty, "CYMEVIA_Update_Check.tmp");
        private string CYMEVIA_LATEST_VERSION = "0";
        private string CYMEVIA_LATEST_JAVA_APP = "0";
        string CYMEVIA_UPDATE_DOWNLOAD_URL;
        string CYMEVIA_LATEST_SUPPORTED_VERSION;
        string CYMEVIA_FORCE_UPDATE = string.Empty;
        private string CYMEVIA_FORCE_UPDATE_STRING = "<FORCE_UPDATE_TOKEN>";
        private bool CYMEVIA_UPDATE_AVAILABLE;

        public void CheckForUpdates(int Version, int javaVersion,  bool RunUpdate)
        {
            CYMEVIA_UPDATE_AVAILABLE = false;
            try
            {
                // GALVALOR_UPDATE_URL points the check at another update server, such as a local one.
                string CYMEVIA_URL = Environment.GetEnvironmentVariable("GALVALOR_UPDATE_URL") ?? "https://updates.example/pmeupdate";
                {
                    WebClient wc = new WebClient();
                    wc.DownloadFile(CYMEVIA_URL, CYMEVIA_TEMP_UPDATE_FILE);
                }
                XmlTextReader updateReader = new XmlTextReader(CYMEVIA_TEMP_UPDATE_FILE);
                updateReader.XmlResolver = null;
                // The first Read consumes the document's first node, such as the XML declaration,
                // before the element scan begins.
                updateReader.Read();
                while (updateReader.Read())
                {
                    if (updateReader.NodeType == XmlNodeType.Element)
                    {
                        if (updateReader.Name == "LatestVersion")
                        {
                            // Stepping once past the start tag lands on its text node, whose Value
                            // is the string stored below.
                            updateReader.Read();
                            CYMEVIA_LATEST_VERSION = updateReader.Value;
                        }
                        else if (updateReader.Name == "JavaAppVersion")
                        {
                            updateReader.Read();
                            CYMEVIA_LATEST_JAVA_APP = updateReader.Value;
                        }
                        if (updateReader.Name == "UpdateURL")
                        {
                            updateReader.Read();
                            CYMEVIA_UPDATE_DOWNLOAD_URL = updateReader.Value;
                        }
                        else if (updateReader.Name == "LatestSupported")
                        {
                            updateReader.Read();
                            CYMEVIA_LATEST_SUPPORTED_VERSION = updateReader.Value;
                        }
                        else if (updateReader.Name == "ForceUpdate")
                        {
                            updateReader.Read();
                            CYMEVIA_FORCE_UPDATE = updateReader.Value;
                        }
                    }
                }
                updateReader.Close();
                // The temp manifest is removed once parsed, so each check downloads it again.
                File.Delete(CYMEVIA_TEMP_UPDATE_FILE);
                // Versions compare as integers: running version 41 against LatestVersion 42 marks
                // an update available. A missing value converts from null to 0, while non-numeric
                // text throws and ends in the catch.
                if (Version < Convert.ToInt32(CYMEVIA_LATEST_VERSION))
                {
                    CYMEVIA_UPDATE_AVAILABLE= true;
                }
                if (javaVersion < Convert.ToInt32(CYMEVIA_LATEST_JAVA_APP))
                {
                    CYMEVIA_UPDATE_AVAILABLE = true;
                }

                // Below the LatestSupported version with the token in ForceUpdate, the patch runs
                // even when the caller passed RunUpdate false, including through
                // CYMEVIA_UpdateAvalable.
                if ((Version < Convert.ToInt32(CYMEVIA_LATEST_SUPPORTED_VERSION)) && CYMEVIA_FORCE_UPDATE.Contains(CYMEVIA_FORCE_UPDATE_STRING))
                {
                    RunUpdate = true;
                }
                if (CYMEVIA_UPDATE_AVAILABLE & RunUpdate)
                {
                    // The patch is saved beside the application as Patch_ followed by the manifest
                    // version, for example Patch_42.exe, and the runas verb asks Windows to start
                    // it elevated.
                    string CYMEVIA_UPDATE_PATCH_FILE = AppDomain.CurrentDomain.BaseDirectory + "Patch_" + CYMEVIA_LATEST_VERSION + ".exe";
                    WebClient wc = new WebClient();
                    wc.DownloadFile(CYMEVIA_UPDATE_DOWNLOAD_URL, CYMEVIA_UPDATE_PATCH_FILE);
                    Process CymeviaUpdate = new Process();
                    CymeviaUpdate.StartInfo.FileName = CYMEVIA_UPDATE_PATCH_FILE;
                    CymeviaUpdate.StartInfo.Verb = "runas";
                    CymeviaUpdate.Start();
                }
            }
            catch
            {
                // Any download, parse or conversion failure reports no update rather than
                // propagating.
                CYMEVIA_UPDATE_AVAILABLE = false;
            }
        }

        public bool CYMEVIA_UpdateAvalable(int version, int javaVersion)
        {
           
                CheckForUpdates(version, javaVersion, false);
                if (CYMEVIA_UPDATE_AVAILABLE) { return true; }
            
            return false;
        }

    }
}
