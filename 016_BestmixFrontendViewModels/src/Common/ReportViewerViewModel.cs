/*
 * Wraps a report for display in a dialog, with a live preview flag the view can bind to and
 * change. An optional callback passed to the constructor runs when the dialog is deactivated with
 * close set to true, not on a deactivation that keeps it open. The title token comes from the
 * report itself, and only when the report implements IHasDisplayToken.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;

namespace Bestmix.Frontend.ViewModels.Common
{
    public class ReportViewerViewModel : DialogViewModelBase
    {
        private readonly System.Action _closeCallback;

        public INorrorelReport Report { get; }

        private bool _useLivePreview;
        public bool UseLivePreview
        {
            get { return _useLivePreview; }
            set
            {
                if (_useLivePreview == value)
                {
                    return;
                }
                _useLivePreview = value;
                OnPropertyChanged(nameof(UseLivePreview));
            }
        }

        /// <summary>
        /// This is null when the report is null or does not implement IHasDisplayToken.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => (Report as Norrorel.Framework.DomainObjectInterfaces.IHasDisplayToken)?.DisplayToken;

        public override NorrorelImage Image => NorrorelImage.PrintPreview;

        public ReportViewerViewModel(INorrorelReport report, bool useLivePreview = false, System.Action closeCallback = null)
        {
            Report = report;
            UseLivePreview = useLivePreview;
            _closeCallback = closeCallback;
        }

        public override async Task OnDeactivated(bool close)
        {
            // The base deactivation is awaited first, so the callback runs only after it
            // completes.
            await base.OnDeactivated(close);

            if (close)
            {
                // A null callback is skipped.
                _closeCallback?.Invoke();
            }
        }
    }
}
