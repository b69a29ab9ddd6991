/*
 * Shows a EULA page in WebView2 and closes itself with a dialog result once a request whose URL
 * contains the accept filter gets a response.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;

namespace Jaldatia.Launcher.Views;

/// <summary>
/// Interaction logic for EulaView.xaml
/// </summary>
public partial class EulaView : Window
{
	private readonly string _url;
	private const string UrlFilter = "acceptEULA";
	public bool IsConfirmed { get; private set; }

	public EulaView(string url)
	{
		InitializeComponent();
		_url = url;
	}

	/// <summary>
	/// CoreWebView2 exists only after EnsureCoreWebView2Async, so the handler is attached after
	/// that call and before navigation starts.
	/// </summary>
	private async void Browser_Loaded(object sender, RoutedEventArgs e)
	{
		//Avoid creating a user data folder in a protected folder
		var environment = await CoreWebView2Environment.CreateAsync(null, Path.GetTempPath());
		await Browser.EnsureCoreWebView2Async(environment);
		Browser.CoreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceived;
		Browser.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
		Browser.Source = new Uri(_url);
	}

	private async void CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
	{
		if (!e.Request.Uri.Contains(UrlFilter, StringComparison.OrdinalIgnoreCase))
		{
			return;
		}
		await e.Response.GetContentAsync();
		// Only status 200 confirms; any other status on a matching request still closes the window
		// with a false result.
		if (e.Response.StatusCode == 200)
		{
			IsConfirmed = true;
		}
		DialogResult = IsConfirmed;
		Close();
	}

	protected override void OnClosed(EventArgs e)
	{
		// Skips cleanup when the browser never finished initializing.
		if (Browser?.CoreWebView2 != null)
		{
			Browser.CoreWebView2.WebResourceResponseReceived -= CoreWebView2_WebResourceResponseReceived;
			Browser.Dispose();
		}
		base.OnClosed(e);
	}
}
