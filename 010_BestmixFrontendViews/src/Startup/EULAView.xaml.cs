using System.Windows;
using System.Windows.Navigation;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Frontend.ViewModels.Startup;

namespace Bestmix.Frontend.Views.Startup;

/// <summary>
/// EULAView: shows the licence agreement page; the page accepts by navigating to a URL that holds
/// the view model's UrlFilter.
/// </summary>
public partial class EULAView : NorrorelUserControl
{
    private async void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
    {
        if (DataContext is not EULAViewModel viewModel || e.Uri == null || !e.Uri.ToString().Contains(viewModel.UrlFilter))
            return;

        e.Cancel = true;
        viewModel.IsConfirmed = true;
        await viewModel.RequestEnded(new RoutedEventArgs());
    }
}
