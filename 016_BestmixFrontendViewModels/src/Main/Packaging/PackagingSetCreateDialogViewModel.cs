/*
 * Creates a new packaging set for a recipe in a dialog, hosts its editing in a
 * PackagingSetIntermediateViewModel, and offers save and close buttons. CreateNew must run first,
 * because it creates the entity, the intermediate view model, the settings and the buttons that
 * the rest depends on. Save validates through the intermediate view model and, on success, only
 * marks the entity dirty. SaveAndClose closes the dialog only when Save succeeds, and CanClose
 * closes the entity through the API client before it allows closing.
 */
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Packaging;

public class PackagingSetCreateDialogViewModel : ViewModelBase, IHasEntity<PackagingSet>, IHasEntity, ICanSaveAndClose, ICanSave, ICanClose, IHasButtonBar, IHasButtonBarAutomationID, IHasWindowUserSetting
{
	/// <summary>
	/// Set from the constructor; when true, CreateNew marks the created set as the default.
	/// </summary>
	private bool _firstPackagingSet;

	private PackagingSet _entity;

	private bool _isNewlyCreatedEntity;

	private NorrorelMenuItemCollection _buttons;

	private PackagingSetIntermediateViewModel _packagingSetIntermediate;

	private IControlUserSetting _createNewGridUserSettings;

	private WindowUserSetting _windowUserSetting;

	public bool FirstPackagingSet
	{
		get
		{
			return _firstPackagingSet;
		}
		set
		{
			if (_firstPackagingSet != value)
			{
				_firstPackagingSet = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(FirstPackagingSet)));
			}
		}
	}

	IDomainObject IHasEntity.Entity => Entity;

	public PackagingSet Entity
	{
		get
		{
			return _entity;
		}
		set
		{
			if (!object.Equals(_entity, value))
			{
				_entity = value;
				// The change is also raised under the explicit IHasEntity.Entity name so bindings
				// through that interface update. The validation properties are raised as well
				// because they are derived from the entity.
				OnPropertyChanged(new PropertyChangedEventArgs("Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity.Entity"));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasValidationErrors)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ValidationErrors)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Entity)));
			}
		}
	}

	public bool IsNewlyCreatedEntity
	{
		get
		{
			return _isNewlyCreatedEntity;
		}
		set
		{
			if (_isNewlyCreatedEntity != value)
			{
				_isNewlyCreatedEntity = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNewlyCreatedEntity)));
			}
		}
	}

	public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CreateNew.WithParams(BestmixDomainType.PackagingSet.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

	public override NorrorelImage Image => BestmixImage.Packaging;

	public NorrorelMenuItemCollection Buttons
	{
		get
		{
			return _buttons;
		}
		set
		{
			if (!object.Equals(_buttons, value))
			{
				_buttons = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Buttons)));
			}
		}
	}

	public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

	public PackagingSetIntermediateViewModel PackagingSetIntermediate
	{
		get
		{
			return _packagingSetIntermediate;
		}
		set
		{
			if (!object.Equals(_packagingSetIntermediate, value))
			{
				_packagingSetIntermediate = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(PackagingSetIntermediate)));
			}
		}
	}

	public override void NotifyValidation()
	{
		// Validation changes are surfaced by a full Refresh rather than by single property
		// notifications.
		Refresh();
	}

	/// <summary>
	/// Also true when Entity is still null, that is before CreateNew has run.
	/// </summary>
	public override bool HasValidationErrors => Entity?.IsValid != true;

	public override NorrorelFieldErrors ValidationErrors => Entity?.FieldErrors;

	public IControlUserSetting CreateNewGridUserSettings
	{
		get
		{
			return _createNewGridUserSettings;
		}
		set
		{
			if (!object.Equals(_createNewGridUserSettings, value))
			{
				_createNewGridUserSettings = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(CreateNewGridUserSettings)));
			}
		}
	}

	public WindowUserSetting WindowUserSetting
	{
		get
		{
			return _windowUserSetting;
		}
		set
		{
			if (!object.Equals(_windowUserSetting, value))
			{
				_windowUserSetting = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(WindowUserSetting)));
			}
		}
	}

	public PackagingSetCreateDialogViewModel(bool firstPackagingSet)
	{
		// Every dialog built through this constructor starts as newly created.
		IsNewlyCreatedEntity = true;
		FirstPackagingSet = firstPackagingSet;
	}

	private NorrorelMenuItemCollection CreateButtons()
	{
		NorrorelMenuItemCollection norrorelMenuItemCollection = new NorrorelMenuItemCollection();
		// Both buttons get a condition that always returns true. The 10 and 50 are passed straight
		// to ButtonBuilder.
		norrorelMenuItemCollection.Add(base.ButtonBuilder.CreateSaveOpenButton(this, () => true, 10));
		norrorelMenuItemCollection.Add(base.ButtonBuilder.CreateCloseButton(this, () => true, 50));
		return norrorelMenuItemCollection;
	}

	public async Task CreateNew(int recipeId, bool isLiquidRecipe)
	{
		// The API create call is chained with PackagingSetSetRecipeId, which carries recipeId as
		// an int argument.
		ApiFunctionWithArgumentCollection apiFunction = new ApiFunctionWithArgumentCollection(new ApiFunctionWithArgument(ApiFunction.PackagingSetSetRecipeId, new FunctionArgument().WithInt(recipeId)));
		Entity = await base.ApiClient.Create<PackagingSet>(apiFunction.ComposeChainedFunctionArgument());
		// The GUID is assigned on the client after the API has returned the entity.
		Entity.PackagingSetGuid = Guid.NewGuid();
		// ValidationErrors returns this collection, so clearing it lets the dialog open with no
		// listed errors.
		Entity.FieldErrors.Clear();
		if (FirstPackagingSet)
		{
			Entity.Default = true;
		}
		// The set is passed with null as the third argument and editing enabled. Initialize is
		// awaited before the settings and buttons are built.
		PackagingSetIntermediate = new PackagingSetIntermediateViewModel(Entity, isLiquidRecipe, null, isEditable: true);
		await PackagingSetIntermediate.Initialize();
		// 900 by 500 is the window size passed for this dialog's window setting.
		WindowUserSetting = base.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.PackagingSet_Create_Dialog, 900.0, 500.0);
		CreateNewGridUserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.PackagingSet_Create_DialogGrid);
		// The buttons are built last, once Entity and the intermediate view model exist.
		Buttons = CreateButtons();
	}

	public override async Task<bool> CanClose()
	{
		// Every close, saved or not, closes the entity through the API, and closing is never
		// refused.
		await base.ApiClient.Close(Entity);
		return true;
	}

	public async Task<bool> Save()
	{
		// Validation runs first because HasValidationErrors reads Entity.IsValid, which this call
		// can change.
		await PackagingSetIntermediate.Validate();
		if (HasValidationErrors)
		{
			ShowSaveFailedMessage(Entity);
			return false;
		}
		// No API save happens here; the entity is only marked dirty.
		Entity.MakeDirty();
		return true;
	}

	public bool CanSave => true;

	public async Task SaveAndClose()
	{
		if (await Save())
		{
			// A failed Save leaves the dialog open with its failure message shown.
			await TryCloseAsync(true);
		}
	}
}
