/*
 * Hosts a WebView2 browser whose user data folder is the system temp directory, and watches each
 * response it receives. When a response's request URI contains URLFilter, a 200 status sets
 * IsConfirmed to true, and a bubbling RequestEnded event is raised whatever the status. The
 * response handler can only be attached after the asynchronous browser setup finishes. It is
 * detached, and the browser disposed, when the browser control unloads.
 */
using System;
using System.IO;
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Microsoft.Web.WebView2.Core;

namespace Norrorel.Framework.Frontend.Views.CommonControls;

public partial class HostBrowserView : NorrorelUserControl
{
    /// <summary>
    /// Starts false and is only ever set to true here, by a matching response with status 200.
    /// </summary>
    public static readonly DependencyProperty IsConfirmedProperty =
        DependencyProperty.Register(nameof(IsConfirmed), typeof(bool), typeof(HostBrowserView), new PropertyMetadata(false));

    public static readonly DependencyProperty URLProperty =
        DependencyProperty.Register(nameof(URL), typeof(string), typeof(HostBrowserView), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Case-sensitive substring that a request URI must contain before its response is considered.
    /// </summary>
    public static readonly DependencyProperty URLFilterProperty =
        DependencyProperty.Register(nameof(URLFilter), typeof(string), typeof(HostBrowserView), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Bubbles, so any ancestor element can react when a matching request ends.
    /// </summary>
    public static readonly RoutedEvent RequestEndedEvent =
        EventManager.RegisterRoutedEvent(nameof(RequestEnded), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HostBrowserView));

    public HostBrowserView()
    {
        InitializeComponent();
        // The constructor does not wait for this async void call, so CoreWebView2 and the response
        // subscription exist only once EnsureCoreWebView2Async has completed.
        InitializeAsync();
    }

    private async void InitializeAsync()
    {
        // A null browser folder selects the installed WebView2 runtime, and the temp path becomes
        // the user data folder.
        var environment = await CoreWebView2Environment.CreateAsync(null, Path.GetTempPath());
        await webView.EnsureCoreWebView2Async(environment);
        webView.CoreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceived;
        webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
    }

    private void CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
    {
        // With the default empty URLFilter, Contains returns true for every URI, so every response
        // passes this check.
        if (!e.Request.Uri.Contains(URLFilter)) return;
        // Nothing here resets IsConfirmed, so a later failed response leaves an earlier
        // confirmation in place.
        if (e.Response.StatusCode == 200)
        {
            IsConfirmed = true;
        }
        // Raised for failed matches too, so listeners read IsConfirmed to learn the outcome.
        RaiseEvent(new RoutedEventArgs(RequestEndedEvent));
    }

    private void webView_Unloaded(object sender, RoutedEventArgs e)
    {
        // The handler is detached before the browser is disposed.
        webView.CoreWebView2.WebResourceResponseReceived -= CoreWebView2_WebResourceResponseReceived;
        webView.Dispose();
    }

    public string URL
    {
        get => (string)GetValue(URLProperty);
        set => SetValue(URLProperty, value);
    }

    public bool IsConfirmed
    {
        get => (bool)GetValue(IsConfirmedProperty);
        set => SetValue(IsConfirmedProperty, value);
    }

    public string URLFilter
    {
        get => (string)GetValue(URLFilterProperty);
        set => SetValue(URLFilterProperty, value);
    }

    public event RoutedEventHandler RequestEnded
    {
        add => AddHandler(RequestEndedEvent, value);
        remove => RemoveHandler(RequestEndedEvent, value);
    }
}
