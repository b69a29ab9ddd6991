/*
 * Holds the state for a licence-agreement dialog: the address to display, a fixed filter string
 * exposed to the view, and a confirmation flag. The dialog has no title token and shows a logo
 * image. It closes itself whenever the view reports that a request has ended.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Threading.Tasks;
using System.Windows;

namespace Bestmix.Frontend.ViewModels.Startup;

public class EULAViewModel : DialogViewModelBase
{
    private const string _urlFilter = "acceptEULA";

    private string _url;

    private bool _isConfirmed;

    public override NorrorelTranslateToken DisplayToken
    {
        get { return NorrorelTranslateToken.Empty; }
    }

    public override NorrorelImage Image
    {
        get { return NorrorelImage.BestmixLogo; }
    }

    public string Url
    {
        get { return _url; }
        set
        {
            // string.Equals compares ordinally, so only an exact change raises the notification.
            if (string.Equals(_url, value))
            {
                return;
            }

            _url = value;
            OnPropertyChanged(nameof(Url));
        }
    }

    public string UrlFilter
    {
        get { return _urlFilter; }
    }

    public bool IsConfirmed
    {
        get { return _isConfirmed; }
        set
        {
            if (_isConfirmed == value)
            {
                return;
            }

            _isConfirmed = value;
            OnPropertyChanged(nameof(IsConfirmed));
        }
    }

    public EULAViewModel(string url)
    {
        Url = url;
    }

    public async Task RequestEnded(RoutedEventArgs e)
    {
        // Closes regardless of the event arguments or the value of IsConfirmed.
        await TryCloseAsync();
    }
}
