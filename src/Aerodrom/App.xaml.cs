/*
 * Starts the application and keeps its running parts in static fields. On startup it opens a trace
 * log, reads preferences from a per-user registry key and picks a network adapter and two ports.
 * If the Bonjour daemon answers, it starts the audio server and the stream server, builds the
 * photo, video and album windows on the stream server, and announces a "_raop._tcp" and an
 * "_airplay._tcp" service over mDNS. Any exception during startup shows a localized error and ends
 * the process. OnShutdown withdraws both announcements before it stops the servers.
 */
using System;
using System.Net;
using System.Text;
using System.Windows;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Collections;
using System.Resources;
using Microsoft.Win32;
using ZeroconfService;
using System.Windows.Media.Animation;
using Aerodrom.Views;
using System.Windows.Threading;

namespace Aerodrom
{
    public sealed partial class App : System.Windows.Application
    {
#region Public data members

        public static bool IsDemoMode                       = false;
        /// <summary>
        /// Set to true only after both servers have started and both services have been handed to
        /// Bonjour for publishing.
        /// </summary>
        public static bool IsStarted                        = false;

        private NetService m_AirPlayMDNS                    = null;
        /// <summary>
        /// Holds the NetworkPort1 value minus 83; StreamServer gets this value and the
        /// "_airplay._tcp" announcement adds the 83 back.
        /// </summary>
        private int m_NetworkPortMirroring                  = 0;
        /// <summary>
        /// The stream server shared by the photo, video and album windows; it stays null until
        /// OnStartup gets past the Bonjour check.
        /// </summary>
        public static StreamServer session                  = null;
        #endregion

#region Private data members
        
        // used for identifying device
        private String m_NetworkAdapter                     = null;
        private String m_DeviceName                         = null;
        private string m_FairplayVersion                    = null;
        private String m_ServerVersion                      = null;
        
        /// <summary>
        /// The "_raop._tcp" announcement, stopped by EndAirPlayService.
        /// </summary>
        private NetService m_AirTunesMDNS                   = null;
        /// <summary>
        /// Holds the NetworkPort2 value minus 83; AirPlayServer gets this value and
        /// RegisterAirTunesService adds the 83 back.
        /// </summary>
        private int m_NetworkPortAirPlay                    = 0;

        public static AirPlayServer airTunesSession         = null;

        private string m_Password                           = null;
        /// <summary>
        /// Both servers receive this flag and m_Password, and the RAOP TXT record turns the flag
        /// into "pw" = "true" or "false".
        /// </summary>
        private bool   m_HasPassword                        = false;
        private DispatcherTimer m_MirrorStopWatch           = null;
        /// <summary>
        /// Source of every localized dialog text; OnStartup creates it before any path that can
        /// show an error.
        /// </summary>
        private ResourceManager m_ResourceManager           = null;
        
#endregion
        /// <summary>
        /// Passed to the tray icon and both servers, while m_DeviceName names the mDNS services.
        /// </summary>
        public string deviceName;

        /// <summary>
        /// The trace log, in the user's temp folder.
        /// </summary>
        public static readonly string TraceLogPath = Path.Combine(Path.GetTempPath(), "Aerodrom.log");

        #region AetherWindows Method

        /// <summary>
        /// The window and popup fields start null. OnStartup fills the two popups first and the
        /// three windows only after the stream server exists, so a getter called earlier returns
        /// null.
        /// </summary>
        private static PhotoWindow _photoWindow;
        public static PhotoWindow GetPhotoWindow() { return _photoWindow; }
        public static void SetPhotoWindow(PhotoWindow value) { _photoWindow = value; }

        private static VideoWindow _videoWindow;
        public static VideoWindow GetVideoWindow() { return _videoWindow; }
        public static void SetVideoWindow(VideoWindow value) { _videoWindow = value; }

        private static AlbumInfoWindow _albumInfoWindow;
        public static AlbumInfoWindow GetAlbumInfoWindow() { return _albumInfoWindow; }
        public static void SetAlbumInfoWindow(AlbumInfoWindow value) { _albumInfoWindow = value; }

        private static PopupNotify _popupNotify;
        public static PopupNotify GetNotifyPopup() { return _popupNotify; }
        public static void SetNotifyPopup(PopupNotify value) { _popupNotify = value; }

        private static PopupAlbumInfo _popupAlbumInfo;
        public static PopupAlbumInfo GetAlbumInfoPopup() { return _popupAlbumInfo; }
        public static void SetAlbumInfoPopup(PopupAlbumInfo value) { _popupAlbumInfo = value; }
        
        #endregion

        /// <summary>
        /// Startup order matters. The popups and the resource manager come first because every
        /// error dialog below reads its text through m_ResourceManager. The splash screen, unless
        /// the preferences hide it, is shown before the slow WMI adapter query.
        /// </summary>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            // The trace log, which StreamServer writes its requests to and DebugOutput shows. It
            // is shared, so an instance that is still closing does not keep this one out.
            FileStream traceLog = new FileStream(TraceLogPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            // AutoFlush writes each trace line to the file at once. The stream is never closed
            // here, so it stays open for the whole process.
            Trace.Listeners.Add(new TimestampTraceListener { Writer = new StreamWriter(traceLog) { AutoFlush = true } });

            // The popups are created before any step that can fail.
            SetNotifyPopup(new PopupNotify());
            SetAlbumInfoPopup(new PopupAlbumInfo());

            this.m_ResourceManager = new ResourceManager("Aerodrom.Properties.Resources", Assembly.GetExecutingAssembly());

            // Option read/write registry entries
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\funkyf@ctory Development\\Aerodrom\\", true);
            // The key is opened writable and is created when it does not exist yet, so every later
            // GetValue falls back to its default.
            if (registryKey == null)
            {
                registryKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\funkyf@ctory Development\\Aerodrom\\");
            }

            // show splash screen with closing animation, unless the preferences hide it
            if (!Convert.ToBoolean(registryKey.GetValue("hideSplashScreen", false)))
            {
                // Show(true) lets WPF close the splash by itself once the application has finished
                // loading.
                SplashScreen splashScreen = new SplashScreen(".\\Resources\\SplashScreen.png");
                splashScreen.Show(true);
            }

            // The name stored in the preferences, else the computer name.
            this.m_DeviceName = (string)registryKey.GetValue("PublishName", System.Windows.Forms.SystemInformation.ComputerName);

            // retrieve network adapter configuration from registry
            // if none is available, you cycle through and return the first valid one
            // users can change it through the registry: NetworkAdapter:String = {Index from WMI}
            // With no value, the ports that the preferences window shows are taken, so the two
            // servers never share one port.
            object nwport2 = registryKey.GetValue("NetworkPort2", 7000);
            // GetValue is given a default, so this check and the one below always pass. With the
            // defaults, NetworkPort2 7000 is stored as 6917 and announced as 7000.
            if (nwport2 != null)
            {
                // The port fields hold the registry value minus 83, and the service registration
                // adds 83 back. For example, a NetworkPort2 of 5000 gives 4917 here and 5000 in
                // the announcement.
                this.m_NetworkPortAirPlay = Convert.ToInt32(nwport2) - 83;
            }
            // With the default NetworkPort1 of 5000, 4917 is stored here and 5000 is announced.
            object nwport = registryKey.GetValue("NetworkPort1", 5000);
            if (nwport != null)
            {
                this.m_NetworkPortMirroring = Convert.ToInt32(nwport) - 83;
            }
            object nwAdapter = registryKey.GetValue("NetworkAdapter");
            registryKey.Close();
            // A stored value equal to the localized "Default" string is treated as if none were
            // set, and the WMI scan below runs.
            if (nwAdapter != null && !nwAdapter.Equals(m_ResourceManager.GetString("Default")))
            {
                this.m_NetworkAdapter = (String)nwAdapter;
            }
            else
            {
                // The first adapter configuration that is IP-enabled and has a non-null IPAddress
                // wins, and its WMI Index is kept as a string. An entry that throws while being
                // read is skipped. If none qualifies, m_NetworkAdapter stays null.
                using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                {
                    var moc = mc.GetInstances();

                    foreach (var mo in moc)
                    {
                        if (mo != null)
                        {
                            try
                            {
                                if ((bool)mo["IPEnabled"] == false)
                                    continue;

                                if (mo["IPAddress"] != null)
                                {
                                    this.m_NetworkAdapter = mo["Index"].ToString();
                                    break;
                                }
                            }
                            catch (Exception ) { }
                        }
                    }
                } // using
            } // else
            
            // quit if launched more than once
            try
            {
                // When more than one process has this assembly's name, every other one is killed
                // and the new launch keeps running.
                if (Process.GetProcessesByName(System.Windows.Application.ResourceAssembly.GetName().Name).Length > 1)
                {
                    var instances = Process.GetProcessesByName(System.Windows.Application.ResourceAssembly.GetName().Name);
                    foreach (var instance in instances)
                    {
                        if (instance.Id != Process.GetCurrentProcess().Id)
                            instance.Kill();
                    }
                }

                // The tray icon is set up before the Bonjour check and before either server
                // exists.
                TrayIcon.InitializeWindows(deviceName);

                // check if Bonjour is installed
                if (CheckBonjour())
                {
                    // Both servers are started before either service is published, so the
                    // announced ports are already bound to listeners.
                    airTunesSession = new AirPlayServer(m_NetworkPortAirPlay, m_ServerVersion, deviceName, m_NetworkAdapter, m_DeviceName);
                    airTunesSession.StartListeners(m_HasPassword, m_Password);

                    // Create airplay video window
                    session = new StreamServer(m_NetworkPortMirroring, deviceName, m_NetworkAdapter, m_HasPassword, m_Password, m_DeviceName);
                    session.StartApp();
                    SetPhotoWindow(new PhotoWindow(session));
                    SetVideoWindow(new VideoWindow(session));
                    SetAlbumInfoWindow(new AlbumInfoWindow(session));

                    // Register AirTunes/RAOP service
                    RegisterAirTunesService();

                    // Register AirPlay service
                    RegisterAirPlayService();

                    // Reached only when nothing above has thrown; a failure in publishing is
                    // reported later through Publisher_DidNotPublishService.
                    IsStarted = true;
                }
                else
                {
                    // CheckBonjour has already shown its dialog, so the process exits here without
                    // a further message.
                    System.Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                // The localized "StartError" text gets the exception message as {0}. This covers
                // failures while killing processes, creating the tray icon, starting the servers
                // or registering the services.
                MessageBox.Show(string.Format(m_ResourceManager.GetString("StartError"), ex.Message), m_ResourceManager.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Announcements are withdrawn first, then the audio listeners and the stream server are
        /// stopped.
        /// </summary>
        private void OnShutdown(object sender, ExitEventArgs e)
        {
            // Cleanup
            EndAirPlayService();
            airTunesSession.StopListeners();
            session.EndApp();
        }



        #region Bonjour registering

        /// <summary>
        /// The service name is the adapter MAC without colons, then '@', then the device name,
        /// for example "AABBCCDDEEFF@OFFICE-PC". The published port adds 83 back to the stored
        /// value.
        /// </summary>
        private void RegisterAirTunesService()
        {
            // Passed as the first NetService argument, as the mDNS domain.
            string strIFaceIndex = "local";
            string strServType = "_raop._tcp"; // Remote Audio Output Protocol
            // The MAC of the chosen adapter with its colons removed forms the front of the service
            // name.
            string macAddress = NetworkHelper.GetMacByIndex(m_NetworkAdapter).Replace(":", "");
            string strServName = String.Format("{0}@{1}", macAddress, m_DeviceName);

            m_AirTunesMDNS = new NetService(strIFaceIndex, strServType, strServName, m_NetworkPortAirPlay + 83);
            // Publish callbacks may arrive on threads other than the UI thread.
            m_AirTunesMDNS.AllowMultithreadedCallbacks = true;

            m_AirTunesMDNS.DidPublishService += this.m_AirTunesMDNS_DidPublishService;
            m_AirTunesMDNS.DidNotPublishService += this.Publisher_DidNotPublishService;

            Hashtable service = new Hashtable();

            // "aed" carries the assembly version; the remaining entries are fixed values, apart
            // from "pw" and "vs".
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            service.Add("aed", version.ToString());
            service.Add("fv", "76000.14");
            service.Add("ek", "1");
            service.Add("et", "0,1");
            service.Add("cn", "0,1,2");
            service.Add("sv", "false");
            service.Add("ch", "2");
            service.Add("ss", "16");
            service.Add("sr", "44100");
            service.Add("tp", "UDP");
            service.Add("pw", (m_HasPassword == true) ? "true" : "false");
            service.Add("da", "true");

            service.Add("vn", "3");
            service.Add("vs", m_FairplayVersion);
            service.Add("am", "Aerodrom,1");
            service.Add("sf", "0x4");    // service flags
            service.Add("md", "0,1,2");  // metadata information
            service.Add("txtvers", "1");

            // The TXT data is set before Publish, so the first announcement already carries it.
            m_AirTunesMDNS.TXTRecordData = NetService.DataFromTXTRecordDictionary(service);
            m_AirTunesMDNS.Publish();
        }
        
        /// <summary>
        /// Unlike the RAOP name, this service name is the plain device name, and deviceid keeps
        /// the MAC with its colons.
        /// </summary>
        void RegisterAirPlayService()
        { 
            string strIFaceIndex = "local";
            string strServType = "_airplay._tcp";
            // Read again for this service, and used with its colons for "deviceid".
            string macAddress = NetworkHelper.GetMacByIndex(m_NetworkAdapter);
            String strServName = String.Format("{0}", m_DeviceName);

            this.m_AirPlayMDNS = new NetService(strIFaceIndex, strServType, strServName, m_NetworkPortMirroring + 83);
            this.m_AirPlayMDNS.AllowMultithreadedCallbacks = true;

            // Both services share the same success and failure handlers.
            this.m_AirPlayMDNS.DidPublishService += this.m_AirTunesMDNS_DidPublishService;
            this.m_AirPlayMDNS.DidNotPublishService += this.Publisher_DidNotPublishService;
            
            Hashtable service = new Hashtable();
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            service.Add("aed", version.ToString());
            service.Add("model", "Aerodrom,1");
            service.Add("features", "77");
            
            service.Add("deviceid", macAddress);
            service.Add("srcvers", m_FairplayVersion);

            m_AirPlayMDNS.TXTRecordData = NetService.DataFromTXTRecordDictionary(service);
            this.m_AirPlayMDNS.Publish();
        }
        
        private void EndAirPlayService()
        {
            // Each announcement is stopped only if it was created, because startup can end before
            // registration.
            if (null != m_AirPlayMDNS)
                m_AirPlayMDNS.Stop();
            if (null != m_AirTunesMDNS)
                m_AirTunesMDNS.Stop();
        }

        /// <summary>
        /// Successful publishing needs no action.
        /// </summary>
        private void m_AirTunesMDNS_DidPublishService(NetService service)
        {
        }

        /// <summary>
        /// A failure of either registration shows the localized "DNSServiceException" text with the
        /// exception message, then shuts the application down, which runs OnShutdown.
        /// </summary>
        private void Publisher_DidNotPublishService(NetService service, DNSServiceException ex)
        {
            String msg = string.Format(m_ResourceManager.GetString("DNSServiceException"), ex.Message);
            System.Windows.MessageBox.Show(msg, m_ResourceManager.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            System.Windows.Application.Current.Shutdown();
        }

        #endregion
        #region Stuff

        /// <summary>
        /// Returns true only when Bonjour reports a version whose MajorRevision is not 0. A
        /// DNSServiceException shows the localized Bonjour hint, and any other exception shows its
        /// own message; both appear under the "CriticalError" title.
        /// </summary>
        private Boolean CheckBonjour()
        {
            try
            {
                //Check if Bonjour is installed
                Version bonjourVersion = DNSService.DaemonVersion;
                if ((bonjourVersion == null) || (bonjourVersion.MajorRevision == 0))
                {
                    System.Windows.MessageBox.Show(m_ResourceManager.GetString("BonjourInfo"), m_ResourceManager.GetString("BonjourError"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            catch (Exception ex)
            {
                String strMessage = ex.Message;
                if (ex is DNSServiceException)
                {
                    strMessage = m_ResourceManager.GetString("BonjourInfo");
                }
                System.Windows.MessageBox.Show(strMessage, m_ResourceManager.GetString("CriticalError"), MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            return true;
        }
#endregion
    }
}
