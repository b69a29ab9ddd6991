namespace Norrorel.Framework.Frontend.ViewModels.CommonControls;

using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;

using Caliburn.Micro;

/// <summary>
/// Represents the view model for a popped-out tab control container.
/// </summary>
public class PoppedOutTabControlContainerViewModel : EntityManagementViewModelBase, IPoppedOutContainerViewModel
{
	/// <summary>
	/// Initializes a new instance of the <see cref="PoppedOutTabControlContainerViewModel"/> class.
	/// </summary>
	/// <param name="tabManager">The tab manager.</param>
	public PoppedOutTabControlContainerViewModel(ITabManager tabManager)
	{
		// The tab manager is stored so that tabs in the popped-out window are managed by the same
		// manager.
		this.TabManager = tabManager;
	}

	/// <summary>
	/// The explicit interface members expose the conductor's own Items and ActiveItem, so the
	/// container can be used through IPoppedOutContainerViewModel.
	/// </summary>
	IObservableCollection<IScreen> IPoppedOutContainerViewModel.Items => this.Items;

	IScreen IPoppedOutContainerViewModel.ActiveItem
	{
		get => this.ActiveItem;
		set => this.ActiveItem = value;
	}
}
