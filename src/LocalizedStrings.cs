/// <summary>
/// Gives static access to localized UI strings from the application's Properties.Resources
/// resources. GetResourceManager creates the ResourceManager on first use and caches it in
/// resourceMan. Every accessor then looks up its key with resourceCulture, which stays null until
/// SetCulture is called, so lookups use the current UI culture by default. Most accessors use a key
/// equal to their own name, but some differ: DefaultLabel reads Default and FairPlaySetupError
/// reads fpsetupError.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
public sealed class LocalizedStrings {
    
    /// <summary>
    /// Null until the first GetResourceManager call. The null check and the assignment are not
    /// locked, so concurrent first calls may each build a manager, and the last assignment is the
    /// one kept.
    /// </summary>
    private static global::System.Resources.ResourceManager resourceMan;
    
    /// <summary>
    /// Null means each GetString uses the calling thread's CurrentUICulture; SetCulture overrides
    /// that for every accessor in this class.
    /// </summary>
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    public static global::System.Resources.ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
        {
            // The base name must match the embedded resource name. A wrong name does not fail
            // here; it makes the first GetString throw MissingManifestResourceException.
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Aerodrom.Properties.Resources", typeof(LocalizedStrings).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    public static global::System.Globalization.CultureInfo GetCulture()
    {
        return resourceCulture;
    }
    
    /// <summary>
    /// Takes effect on the next accessor call; strings already fetched are not refreshed.
    /// </summary>
    public static void SetCulture(global::System.Globalization.CultureInfo value)
    {
        resourceCulture = value;
    }
    
    /// <summary>
    /// Each accessor returns null if the key is in neither the chosen culture's resources nor the
    /// neutral ones.
    /// </summary>
    public static string About()
    {
        return GetResourceManager().GetString("About", resourceCulture);
    }
    
    public static string AirPlayPort()
    {
        return GetResourceManager().GetString("AirPlayPort", resourceCulture);
    }
    
    public static string AirPortPort()
    {
        return GetResourceManager().GetString("AirPortPort", resourceCulture);
    }
    
    public static string BeFairDontCrack()
    {
        return GetResourceManager().GetString("BeFairDontCrack", resourceCulture);
    }
    
    public static string BonjourError()
    {
        return GetResourceManager().GetString("BonjourError", resourceCulture);
    }
    
    public static string BonjourInfo()
    {
        return GetResourceManager().GetString("BonjourInfo", resourceCulture);
    }
    
    public static string Buffering()
    {
        return GetResourceManager().GetString("Buffering", resourceCulture);
    }
    
    public static string ButtonDebug()
    {
        return GetResourceManager().GetString("ButtonDebug", resourceCulture);
    }
    
    public static string CheckUpdate()
    {
        return GetResourceManager().GetString("CheckUpdate", resourceCulture);
    }
    
    public static string CriticalError()
    {
        return GetResourceManager().GetString("CriticalError", resourceCulture);
    }
    
    public static string DebugOutput()
    {
        return GetResourceManager().GetString("DebugOutput", resourceCulture);
    }
    
    public static string DefaultLabel()
    {
        // The key is Default, not DefaultLabel; ErrorTitle (Error) and ExitLabel (Exit) are
        // renamed the same way.
        return GetResourceManager().GetString("Default", resourceCulture);
    }
    
    public static string DnsServiceException()
    {
        // The key is spelled DNSServiceException. Lookups are case-sensitive, so the accessor's
        // own casing would not match.
        return GetResourceManager().GetString("DNSServiceException", resourceCulture);
    }
    
    public static string ErrorTitle()
    {
        // AirPlayServer reads the same Error and ErrorStartServer keys through its own
        // ResourceManager, which ignores resourceCulture.
        return GetResourceManager().GetString("Error", resourceCulture);
    }
    
    public static string ErrorAlac()
    {
        return GetResourceManager().GetString("ErrorALAC", resourceCulture);
    }
    
    public static string ErrorDrm()
    {
        return GetResourceManager().GetString("ErrorDRM", resourceCulture);
    }
    
    public static string ErrorStartServer()
    {
        return GetResourceManager().GetString("ErrorStartServer", resourceCulture);
    }
    
    public static string ExitLabel()
    {
        return GetResourceManager().GetString("Exit", resourceCulture);
    }
    
    public static string Experimental()
    {
        return GetResourceManager().GetString("Experimental", resourceCulture);
    }
    
    public static string FairPlaySetupError()
    {
        // The lowercase key fpsetupError is the same one Handle_RTSP_Request shows for /fp-setup.
        return GetResourceManager().GetString("fpsetupError", resourceCulture);
    }
    
    public static string FullscreenAlbumInfo()
    {
        return GetResourceManager().GetString("FullscreenAlbumInfo", resourceCulture);
    }
    
    public static string GroupText1()
    {
        return GetResourceManager().GetString("GroupText1", resourceCulture);
    }
    
    public static string GroupText2()
    {
        return GetResourceManager().GetString("GroupText2", resourceCulture);
    }
    
    public static string HideSplashScreen()
    {
        return GetResourceManager().GetString("HideSplashScreen", resourceCulture);
    }
    
    public static string LaunchAerodromWebsite()
    {
        return GetResourceManager().GetString("LaunchAerodromWebsite", resourceCulture);
    }
    
    public static string MediaCenterIntegration()
    {
        return GetResourceManager().GetString("MediaCenterIntegration", resourceCulture);
    }
    
    public static string NetworkAdapter()
    {
        return GetResourceManager().GetString("NetworkAdapter", resourceCulture);
    }
    
    public static string NotInDemo()
    {
        // The key starts with a lowercase n; AirPlayServer shows it for every declined request.
        return GetResourceManager().GetString("notInDemo", resourceCulture);
    }
    
    public static string NoUpdateRequired()
    {
        return GetResourceManager().GetString("NoUpdateRequired", resourceCulture);
    }
    
    public static string Password()
    {
        return GetResourceManager().GetString("Password", resourceCulture);
    }
    
    public static string Paused()
    {
        return GetResourceManager().GetString("Paused", resourceCulture);
    }
    
    public static string PopupAlbumInfo()
    {
        return GetResourceManager().GetString("PopupAlbumInfo", resourceCulture);
    }
    
    public static string PopupHeaderDemo()
    {
        return GetResourceManager().GetString("PopupHeaderDemo", resourceCulture);
    }
    
    public static string PopupHeaderError()
    {
        return GetResourceManager().GetString("PopupHeaderError", resourceCulture);
    }
    
    public static string PopupHeaderInfo()
    {
        return GetResourceManager().GetString("PopupHeaderInfo", resourceCulture);
    }
    
    public static string Preferences()
    {
        return GetResourceManager().GetString("Preferences", resourceCulture);
    }
    
    public static string PublishName()
    {
        return GetResourceManager().GetString("PublishName", resourceCulture);
    }
    
    public static string Restart()
    {
        return GetResourceManager().GetString("Restart", resourceCulture);
    }
    
    public static string Searching()
    {
        return GetResourceManager().GetString("Searching", resourceCulture);
    }
    
    public static string SelectScreen()
    {
        return GetResourceManager().GetString("SelectScreen", resourceCulture);
    }
    
    public static string SoundDevice()
    {
        return GetResourceManager().GetString("SoundDevice", resourceCulture);
    }
    
    public static string StartError()
    {
        return GetResourceManager().GetString("StartError", resourceCulture);
    }
    
    public static string StartOnSystemStartup()
    {
        return GetResourceManager().GetString("StartOnSystemStartup", resourceCulture);
    }
    
    public static string TimeSyncSetting()
    {
        return GetResourceManager().GetString("TimeSync", resourceCulture);
    }
    
    public static string TraceError()
    {
        return GetResourceManager().GetString("TraceError", resourceCulture);
    }
    
    public static string UnknownArtist()
    {
        return GetResourceManager().GetString("UnknownArtist", resourceCulture);
    }
    
    public static string UnknownTitle()
    {
        return GetResourceManager().GetString("UnknownTitle", resourceCulture);
    }
    
    public static string UsePasswordForAudio()
    {
        return GetResourceManager().GetString("UsePasswordForAudio", resourceCulture);
    }
    
    public static string VideoError()
    {
        return GetResourceManager().GetString("VideoError", resourceCulture);
    }
    
    public static string VideoFailed()
    {
        return GetResourceManager().GetString("VideoFailed", resourceCulture);
    }
    
    public static string WindowAbout()
    {
        return GetResourceManager().GetString("WindowAbout", resourceCulture);
    }
    
    public static string Windowed()
    {
        return GetResourceManager().GetString("Windowed", resourceCulture);
    }
    
    public static string WindowPreferences()
    {
        return GetResourceManager().GetString("WindowPreferences", resourceCulture);
    }
}
