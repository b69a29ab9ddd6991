/*
 * Flyout view model that exposes a grid context for selecting data and can close its own flyout.
 * The flyout provider is handed in afterwards through SetFlyoutProvider, which must happen before
 * CloseFlyout is called.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls
{
    public class SelectDataFromGridControlFlyoutViewModel : ViewModelBase, IFlyoutAware
    {
        #region Private Members

        private IFlyoutProvider? _flyoutProvider;
        private INorrorelGridContext? _dataGridContext;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves DataGridContext null until it is assigned.
        /// </summary>
        public SelectDataFromGridControlFlyoutViewModel()
        {

        }

        public SelectDataFromGridControlFlyoutViewModel(INorrorelGridContext dataGridContext)
        {
            DataGridContext = dataGridContext;
        }

        #endregion

        #region Public methods

        public INorrorelGridContext? DataGridContext
        {
            get => _dataGridContext;
            set
            {
                _dataGridContext = value;
                NotifyOfPropertyChange(nameof(DataGridContext));
            }
        }

        public void SetFlyoutProvider(IFlyoutProvider flyoutProvider)
        {
            _flyoutProvider = flyoutProvider;
        }

        public void CloseFlyout()
        {
            // Throws if SetFlyoutProvider has not been called yet or if the provider returns no
            // flyout.
            _flyoutProvider!.GetFlyout()!.Close();
        }

        #endregion
    }
}
