/*
 * Base dialog view model for choosing how an entity is copied: to a new entity, to a new
 * customer-specific one, or to an existing one, plus full or selective copy for some domain types.
 * The constructor decides which buttons exist and sets the flags their conditions read. Each
 * button runs the abstract Copy with its own copy method. On initialization, recipes, rations and
 * ingredients load the last full or selective choice from user settings. Changes made through
 * SelectiveCopyChanged are kept in a field and written back when the dialog is deactivated.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
public abstract class SelectCopyMethodBaseDialogViewModel : ButtonBarDialogViewModelBase
{
	public string FullCopyAutomationId => BestmixSelectiveCopy.Full.TranslateToken.TokenDefaultValue;
	public string SelectiveCopyAutomationId => BestmixSelectiveCopy.Selective.TranslateToken.TokenDefaultValue;

	private bool _canCopyToNew;
	/// <summary>
	/// Read by the condition lambda of the matching button; like the other setters here, it raises
	/// a change notification only when the value actually changes.
	/// </summary>
	public bool CanCopyToNew
	{
		get => _canCopyToNew;
		set
		{
			if (_canCopyToNew == value) 
				return;
			
			_canCopyToNew = value;
			OnPropertyChanged(nameof(CanCopyToNew));
		}
	}
	
	private bool _canCopyToNewCustomer;
	public bool CanCopyToNewCustomer
	{
		get => _canCopyToNewCustomer;
		set
		{
			if (_canCopyToNewCustomer == value) 
				return;
			
			_canCopyToNewCustomer = value;
			OnPropertyChanged(nameof(CanCopyToNewCustomer));
		}
	}
	
	private bool _canCopyToExisting;
	public bool CanCopyToExisting
	{
		get => _canCopyToExisting;
		set
		{
			if (_canCopyToExisting == value) 
				return;
			
			_canCopyToExisting = value;
			OnPropertyChanged(nameof(CanCopyToExisting));
		}
	}
	
	public NorrorelTranslateToken FullOrSelectiveToken => BestmixToken.UILabel_HowDoYouWantToCopy;
	public string FullCopy => BestmixSelectiveCopy.Full.TranslateToken.TokenTranslatedValue;
	public string SelectiveCopy => BestmixSelectiveCopy.Selective.TranslateToken.TokenTranslatedValue;
	public NorrorelDomainType DomainType { get; }
	
	private bool _isSelectiveCopy;
	/// <summary>
	/// Set both by ApplyUserSetting and by SelectiveCopyChanged, whereas BestmixSelectiveCopy is
	/// set only from the stored setting.
	/// </summary>
	public bool IsSelectiveCopy
	{
		get => _isSelectiveCopy;
		set
		{
			if (_isSelectiveCopy == value) 
				return;
			
			_isSelectiveCopy = value;
			OnPropertyChanged(nameof(IsSelectiveCopy));
		}
	}
	
	private bool _showRadioButtonsForSelectiveCopy;
	public bool ShowRadioButtonsForSelectiveCopy
	{
		get => _showRadioButtonsForSelectiveCopy;
		set
		{
			if (_showRadioButtonsForSelectiveCopy == value) 
				return;
			
			_showRadioButtonsForSelectiveCopy = value;
			OnPropertyChanged(nameof(ShowRadioButtonsForSelectiveCopy));
		}
	}

	private BestmixSelectiveCopy _bestmixSelectiveCopy;
	public BestmixSelectiveCopy BestmixSelectiveCopy
	{
		get => _bestmixSelectiveCopy;
		set
		{
			if (Equals(_bestmixSelectiveCopy, value))
				return;
			
			_bestmixSelectiveCopy = value;
			OnPropertyChanged(nameof(BestmixSelectiveCopy));
		}
	}
	
	private string _fullOrSelectiveCopyUserSettingsKey;
	/// <summary>
	/// Assigned in OnInitialized only when the radio buttons are shown, so for other domain types
	/// it stays null.
	/// </summary>
	protected string FullOrSelectiveCopyUserSettingsKey
	{
		get => _fullOrSelectiveCopyUserSettingsKey;
		set
		{
			if (string.Equals(_fullOrSelectiveCopyUserSettingsKey, value, StringComparison.Ordinal)) 
				return; 
			
			_fullOrSelectiveCopyUserSettingsKey = value;
			OnPropertyChanged(nameof(FullOrSelectiveCopyUserSettingsKey));
		}
	}
	
	/// <summary>
	/// Compared by domain type name; only Recipe, Ration and Ingredient give true, and every other
	/// type hides the radio buttons.
	/// </summary>
	public bool IsSelectiveCopyExecutable
	{
		get
		{
			return DomainType.Name switch
			{
				nameof(BestmixDomainType.Recipe) => true,
				nameof(BestmixDomainType.Ration) => true,
				nameof(BestmixDomainType.Ingredient) => true,
				_ => false
			};
		}
	}

	/// <summary>
	/// Recipe and Ration share the formula setting key, so a choice made for one preselects the
	/// other; any other type gets null.
	/// </summary>
	public string SelectiveUserSettingsKey
	{
		get
		{
			return DomainType.Name switch
			{
				nameof(BestmixDomainType.Recipe) => UserSettingKey.UserSettingsFormula_FullOrSelectiveCopy.Name,
				nameof(BestmixDomainType.Ration) => UserSettingKey.UserSettingsFormula_FullOrSelectiveCopy.Name,
				nameof(BestmixDomainType.Ingredient) => UserSettingKey.UserSettingsIngredient_FullOrSelectiveCopy.Name,
				_ => null
			};
		}
	}
	
	/// <summary>
	/// Last choice: true for selective, false for full, and null when nothing has been loaded or
	/// chosen; OnDeactivated stores it.
	/// </summary>
	private bool? _fullOrSelectiveCopyUserSetting;
	
	protected SelectCopyMethodBaseDialogViewModel(NorrorelDomainType domainType, bool canCopyToNew, bool canCopyToNewCustomerSpecific, bool canCopyToExisting, bool allowCopyToNew, bool allowCopyToNewCustomer, bool allowCopyToExisting) : base()
	{
		DomainType = domainType;
		WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.CopyMethod_Dialog, 400, 200);
		Icon = NorrorelImage.Copy;
		// Decided once from the domain type and read later by OnInitialized.
		ShowRadioButtonsForSelectiveCopy = IsSelectiveCopyExecutable;
		
		CanCopyToNew = canCopyToNew; 
		CanCopyToNewCustomer = canCopyToNewCustomerSpecific;
		CanCopyToExisting = canCopyToExisting;

		// The allow flags decide which buttons exist, while the can flags set just above back the
		// conditions passed with them.
		Buttons = CreateButtons(allowCopyToNew, allowCopyToNewCustomer, allowCopyToExisting);
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		if (ShowRadioButtonsForSelectiveCopy)
		{
			// The key must be set first because ApplyUserSetting reads it.
			FullOrSelectiveCopyUserSettingsKey = SelectiveUserSettingsKey;
			ApplyUserSetting();
		}
	} 

	private void ApplyUserSetting()
	{
		_fullOrSelectiveCopyUserSetting = UserSettingsService.Data.GetValueForKey(FullOrSelectiveCopyUserSettingsKey).FromJson<bool?>();
		// Only a stored true selects selective copy; false or null falls back to full copy.
		if (_fullOrSelectiveCopyUserSetting == true)
		{
			IsSelectiveCopy = true;
			BestmixSelectiveCopy = BestmixSelectiveCopy.Selective;
		}
		else
		{
			IsSelectiveCopy = false;
			BestmixSelectiveCopy = BestmixSelectiveCopy.Full;
		}
	}

	protected NorrorelMenuItemCollection CreateButtons(bool allowCopyToNew, bool allowCopyToNewCustomer, bool allowCopyToExisting)
	{
		NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();
		if (allowCopyToNew)
		{
			// The lambda reads CanCopyToNew each time it is evaluated, so later changes through
			// the setter are seen.
			buttons.Add(new NorrorelMenuButton(NorrorelTranslateToken.UiLabel_ToNew, NorrorelImage.Copy, CommandBuilder.CreateAsync(o=>Copy(CopyMethod.CopyToNew)), () => CanCopyToNew));
		}
		
		if (allowCopyToNewCustomer)
		{
			buttons.Add(new NorrorelMenuButton(NorrorelTranslateToken.UiLabel_ToCustomerSpecific, BestmixImage.CopyToCustomerSpecific, CommandBuilder.CreateAsync(o=>Copy(CopyMethod.CopyToNewCustomerSpecific)), () => CanCopyToNewCustomer));
		}
		
		if (allowCopyToExisting)
		{
			buttons.Add(new NorrorelMenuButton(NorrorelTranslateToken.UiLabel_ToExisting, NorrorelImage.CopyToExisting, CommandBuilder.CreateAsync(o=>Copy(CopyMethod.CopyToExisting)), () => CanCopyToExisting));
		}

		return buttons;
	}

	/// <summary>
	/// Records the chosen option in the field that OnDeactivated stores, and completes
	/// synchronously.
	/// </summary>
	public Task SelectiveCopyChanged(BestmixSelectiveCopy copyType)
	{
		if (copyType == BestmixSelectiveCopy.Selective)
		{
			IsSelectiveCopy = true;
			_fullOrSelectiveCopyUserSetting = true;
		}
		else
		{
			IsSelectiveCopy = false;
			_fullOrSelectiveCopyUserSetting = false;
		}

		return Task.CompletedTask;
	}
	
	public override async Task OnDeactivated(bool close)
	{
		await base.OnDeactivated(close);
		// Stores the choice after base deactivation, under whatever key OnInitialized set.
		UserSettingsService.Data.SetValueForKey(FullOrSelectiveCopyUserSettingsKey, _fullOrSelectiveCopyUserSetting.ToJson(), false);
	}

	/// <summary>
	/// Derived dialogs carry out the copy for the method of the button that was pressed.
	/// </summary>
	protected abstract Task Copy(CopyMethod copyMethod);
}
