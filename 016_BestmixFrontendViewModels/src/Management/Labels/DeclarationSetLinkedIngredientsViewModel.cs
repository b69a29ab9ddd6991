/*
 * Edit part that shows a declaration set's linked ingredients in a tab. On first initialization it
 * builds a LinkedIngredientsViewModel for the entity. On later initializations it reactivates that
 * same instance instead of creating a new one. Grid and navigation settings come from the user
 * settings service.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using AutoMapper;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public class DeclarationSetLinkedIngredientsViewModel : EditViewModelPartBase<DeclarationSet>
{
	private LinkedIngredientsViewModel _linkedIngredientsViewModel;
	/// <summary>
	/// Raises change notification only when a different instance is assigned.
	/// </summary>
	public LinkedIngredientsViewModel LinkedIngredientsViewModel { get => _linkedIngredientsViewModel; set { if (Equals(_linkedIngredientsViewModel, value)) return; _linkedIngredientsViewModel = value; OnPropertyChanged(); } }


	/// <summary>
	/// Each read fetches the setting by key from the user settings service, creating it if it does
	/// not exist yet.
	/// </summary>
	public IControlUserSetting LinkedIngredientsGridUserSetting => UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeclarationSet_Edit_Tab_LinkedIngredientsGrid);
	public IControlUserSetting LinkedIngredientsGridViewUserSetting => UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeclarationSet_Edit_Tab_LinkedIngredientsGridView);
	public IControlUserSetting DeclarationIngredientsNavigationUserSetting => UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeclarationSet_Edit_Tab_DeclarationIngredientsNavigation);



	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		// Without an entity there is nothing to link, so no child view model is created or
		// activated.
		if (Entity is null)
			return;

		if (LinkedIngredientsViewModel == null)
		{
			// Passes this part, the entity, the tab origin, the grid setting and the navigation
			// setting. The grid-view setting is not passed here.
			LinkedIngredientsViewModel = new LinkedIngredientsViewModel(this, Entity, LinkedIngredientsViewModel.ViewModelOrigin.Tab, LinkedIngredientsGridUserSetting, DeclarationIngredientsNavigationUserSetting);
			await LinkedIngredientsViewModel.OnInitialized();
		}
		else
		{
			// The instance already exists, so it is activated rather than initialized again, and
			// its state is kept.
			await LinkedIngredientsViewModel.OnActivated();
		}
	}
}
