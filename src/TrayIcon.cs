using System;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Media;
using Aerodrom.Views;

/// <summary>
/// The Tray. Responsible for showing Aerodroms menu in the notification area and opening its windows on demand.
/// </summary>
public static class TrayIcon
{

	// Notifyicon is the unmanaged peice that puts us on the system tray.
	private static NotifyIcon TrayNotifyIcon;
	// Version text handed to the About window
	private static string CurrentiTunesVersion = "";

	// Preference Windows
	private static About AboutWindow = null;
	private static Configuration ConfigWindow = null;

	// Localized menu texts
	private static ResourceManager resourceManager;

	/// <summary>
	/// Called when Windows decides we're allowed to take some of their resources to visually offend users with. Sets-up Aerodrom's UI.
	/// </summary>
	static TrayIcon()
	{
		// Static constructor, so the icon and menu are built on first use of TrayIcon. The icon is
		// assigned before Visible is set so the tray entry never appears without an image.
		TrayNotifyIcon = new NotifyIcon();

		// Explain what we are
		TrayNotifyIcon.Text = "Aerodrom";

		// Show us on the tray
		if (Environment.OSVersion.Version.Major < 6)
			TrayNotifyIcon.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/AerodromXP.ico")).Stream);
		else
			TrayNotifyIcon.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Aerodrom.ico")).Stream);

		TrayNotifyIcon.Visible = true;

		// This is to create the menu options -- Check Assembly for culture based Resources
		Assembly assembly = Assembly.GetExecutingAssembly();

        // The base name must match the embedded resources. GetString uses the current UI culture
        // and falls back to the neutral resources.
        resourceManager = new ResourceManager("Aerodrom.Properties.Resources", assembly);
        // We're just being accurate in contruction of our menu. Otherwise localization failes.
        MenuItem[] MenuItems = new MenuItem[] {
			new MenuItem(resourceManager.GetString("LaunchAerodromWebsite"),new EventHandler(MenuItemHandlerLaunchWebsite)),
			new MenuItem("-"),
			new MenuItem(resourceManager.GetString("Preferences"),new EventHandler(MenuItemHandlerConfiguration)),
			new MenuItem("-"),
			new MenuItem(resourceManager.GetString("About"),new EventHandler(MenuItemHandlerAbout)),
			new MenuItem("-"),
			new MenuItem(resourceManager.GetString("Restart"),new EventHandler(MenuItemHandlerRestart)),
			new MenuItem(resourceManager.GetString("Exit"),new EventHandler(MenuItemHandlerExit))
		};
		// A MenuItem whose text is "-" is drawn as a separator line, not as a clickable item.
		ContextMenu Menu = new ContextMenu(MenuItems);

		// Remember to reset the cursor when the menu pops up. Otherwise "The Wait/Busy Cursor of Death" problem returns.
		Menu.Popup += delegate(Object sender, EventArgs e)
		{
			// Runs each time the menu opens and forces the arrow cursor while the menu is shown.
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
		};

		// Create the menu
		TrayNotifyIcon.ContextMenu = Menu;
	}


	/// <summary>
	/// Indicates whether the DataContext of the specified element is set through a binding.
	/// </summary>
	/// <param name="element">A reference to the element.</param>
	/// <returns>Indicates whether the DataContext of the element is bound.</returns>
	public static bool HasDataContextBinding(FrameworkElement element)
	{
		// A null element throws instead of returning false.
		if (null == element)
		{
			throw new ArgumentNullException("element");
		}
		// True only when DataContext comes from a binding expression, not when it is assigned
		// directly or inherited.
		return (element.GetBindingExpression(FrameworkElement.DataContextProperty) != null);
	}

    /// <summary>
    /// Must run before Preferences or About is clicked, because those handlers call Show on these
    /// fields. A second call replaces both windows with new instances.
    /// </summary>
    public static void InitializeWindows(string version)
    {
		CurrentiTunesVersion = version;
		AboutWindow = new About(CurrentiTunesVersion);
		Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
		ConfigWindow = new Configuration();
    }

	#region Click Event Handlers

	/// <summary>
	/// What happens when we hit restart
	/// </summary>
	private static void MenuItemHandlerRestart(Object sender, EventArgs e)
	{
		// Reboot Aerodrom
		Process.Start(System.Windows.Application.ResourceAssembly.Location);
		// The new instance is started before shutdown, so for a short time both processes run.
		System.Windows.Application.Current.Shutdown();
	}

	/// <summary>
	/// Youch. Opens Preference Window.
	/// </summary>
	private static void MenuItemHandlerConfiguration(Object sender, EventArgs e)
	{
		ConfigWindow.Show();
	}

	/// <summary>
	/// Opens the About window.
	/// </summary>
	private static void MenuItemHandlerAbout(Object sender, EventArgs e)
	{
		// display mouse properly
		Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
		AboutWindow.Show();
	}

	/// <summary>
	/// Opens the Aerodrom website.
	/// </summary>
	private static void MenuItemHandlerLaunchWebsite(Object sender, EventArgs e)
	{
		// Process.Start with a URL goes through the shell, which opens the default browser.
		Process.Start("http://www.aerodrom.example/");
	}

	/// <summary>
	/// What happens when we hit exit
	/// </summary>
	private static void MenuItemHandlerExit(Object sender, EventArgs e)
	{
		// Disposing first removes the icon at once. Otherwise it can stay in the tray after exit
		// until the mouse passes over it.
		TrayNotifyIcon.Dispose();
		// quits entire process
		System.Windows.Application.Current.Shutdown();
	}

	#endregion

} 	// End of TrayIcon Class
