/*
 * Lets the user choose which parts of a multiblend project to save, and writes the choices back
 * into the RecipeMultiblendSaveDialogResult it was given. The constructor copies flags from that
 * result into bindable properties that enable or show options, and reads the remembered average
 * price list id from user settings. OnInitialized builds a form with a price list lookup and
 * preselects the remembered list. Confirm requires a price list when average prices are saved,
 * stores its id in user settings and copies the local constraint and swing choices onto the
 * result. OnDeactivated then either restores or trims the reason for change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Dialogs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public class RecipeMultiblendSaveDialogViewModel : DialogViewModelBase,
                                                   ICanConfirm,
                                                   ICanCancel,
                                                   IHasWindowUserSetting,
                                                   IHasFieldErrors
{
    private bool _hasGlobalConstraintChanges;
    private bool _hasResultChanges;
    private bool _canChangeLocalConstraints;
    private bool _canChangeSwing;
    private bool _showSwing;
    private bool _hasForecastChanges;
    private bool _isPriceEnabled;
    private bool _isAveragePriceEnabled;
    private RecipeMultiblendSaveDialogResult _saveDialogResult;

    /// <summary>
    /// Set only by a successful Confirm; OnDeactivated uses it to decide whether the edited reason
    /// is kept.
    /// </summary>
    private bool _confirmed;

    private RecipeMultiblend _entity;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_SaveChangesForMultiblendProject.WithParams(_entity.DisplayValue);

    /// <summary>
    /// Like the flags below, this is filled from the save dialog result and raises a change only
    /// when the value differs.
    /// </summary>
    public bool HasGlobalConstraintChanges
    {
        get => _hasGlobalConstraintChanges;
        set
        {
            if (_hasGlobalConstraintChanges == value)
            {
                return;
            }

            _hasGlobalConstraintChanges = value;
            OnPropertyChanged();
        }
    }

    public bool HasResultChanges
    {
        get => _hasResultChanges;
        set
        {
            if (_hasResultChanges == value)
            {
                return;
            }

            _hasResultChanges = value;
            OnPropertyChanged();
        }
    }

    public bool CanChangeLocalConstraints
    {
        get => _canChangeLocalConstraints;
        set
        {
            if (_canChangeLocalConstraints == value)
            {
                return;
            }

            _canChangeLocalConstraints = value;
            OnPropertyChanged();
        }
    }

    public bool CanChangeSwing
    {
        get => _canChangeSwing;
        set
        {
            if (_canChangeSwing == value)
            {
                return;
            }

            _canChangeSwing = value;
            OnPropertyChanged();
        }
    }

    public bool ShowSwing
    {
        get => _showSwing;
        set
        {
            if (_showSwing == value)
            {
                return;
            }

            _showSwing = value;
            OnPropertyChanged();
        }
    }

    public bool HasForecastChanges
    {
        get => _hasForecastChanges;
        set
        {
            if (_hasForecastChanges == value)
            {
                return;
            }

            _hasForecastChanges = value;
            OnPropertyChanged();
        }
    }

    public bool IsPriceEnabled
    {
        get => _isPriceEnabled;
        set
        {
            if (_isPriceEnabled == value)
            {
                return;
            }

            _isPriceEnabled = value;
            OnPropertyChanged();
        }
    }

    public bool IsAveragePriceEnabled
    {
        get => _isAveragePriceEnabled;
        set
        {
            if (_isAveragePriceEnabled == value)
            {
                return;
            }

            _isAveragePriceEnabled = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Reads live from SaveDialogResult; its change notice is raised from the SaveDialogResult
    /// setter.
    /// </summary>
    public bool PriceListVisible => SaveDialogResult.SaveAveragePrices;

    public RecipeMultiblendSaveDialogResult SaveDialogResult
    {
        get => _saveDialogResult;
        set
        {
            if (Equals(_saveDialogResult, value))
            {
                return;
            }

            _saveDialogResult = value;
            // PriceListVisible, ReasonForChangeVisible and CanConfirm all read SaveDialogResult,
            // so they are re-announced whenever it is replaced.
            OnPropertyChanged(nameof(PriceListVisible));
            OnPropertyChanged(nameof(ReasonForChangeVisible));
            OnPropertyChanged(nameof(CanConfirm));
            OnPropertyChanged();
        }
    }

    public NorrorelTranslateToken SelectChangesToSave => BestmixToken.UILabel_SelectChangesToSave;

    public string GlobalConstraints => BestmixToken.UILabel_GlobalConstraints.TokenTranslatedValue;

    public string Results => BestmixToken.UILabel_Results.TokenTranslatedValue;

    public string LocalConstraints => BestmixToken.UILabel_LocalConstraints.TokenTranslatedValue;

    public string Forecasts => BestmixToken.UILabel_Forecasts.TokenTranslatedValue;

    public string OverviewParameters => BestmixToken.UILabel_OverviewParameters.TokenTranslatedValue;

    private AuditTrailReasonForChange _reasonForChange;

    public AuditTrailReasonForChange ReasonForChange
    {
        get => _reasonForChange;
        set
        {
            if (Equals(_reasonForChange, value))
            {
                return;
            }

            _reasonForChange = value;
            OnPropertyChanged(nameof(CanConfirm));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Confirm is allowed when the reason text is not blank, or when the reason field is hidden.
    /// For example, with SaveLocalConstraints false the field is hidden, so an empty reason passes.
    /// ReasonForChange must not be null when this is read.
    /// </summary>
    public override bool CanConfirm => !string.IsNullOrWhiteSpace(ReasonForChange.ReasonForChange) || ReasonForChangeVisible == false;

    public IList<NorrorelTranslateToken> Errors { get; } = new NorrorelObservableCollection<NorrorelTranslateToken>();

    public NorrorelFieldErrors FieldErrors { get; } = new NorrorelFieldErrors();

    /// <summary>
    /// A reason is demanded only when local constraints are being saved and the result asks for a
    /// reason.
    /// </summary>
    public bool ReasonForChangeVisible => SaveLocalConstraints && SaveDialogResult.ShowReasonForChange;

    /// <summary>
    /// Remembered average price list id, or null when no value is stored.
    /// </summary>
    public int? PricelistSetting { get; }

    private bool _saveLocalConstraints;

    public bool SaveLocalConstraints
    {
        get => _saveLocalConstraints;
        set
        {
            // Turning this off also turns off SaveSwing. This cannot loop, because SaveSwing
            // touches this property only when it becomes true.
            if (_saveLocalConstraints != value)
            {
                _saveLocalConstraints = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ReasonForChangeVisible));
                OnPropertyChanged(nameof(CanConfirm));
                if (!_saveLocalConstraints)
                {
                    SaveSwing = false;
                }
            }
        }
    }

    private bool _saveSwing;

    public bool SaveSwing
    {
        get => _saveSwing;
        set
        {
            // Turning swing on forces local constraints on. Turning it off leaves local
            // constraints as they are.
            if (_saveSwing != value)
            {
                _saveSwing = value;
                OnPropertyChanged();
                if (_saveSwing)
                {
                    SaveLocalConstraints = true;
                }
            }
        }
    }

    private NorrorelFormContext<RecipeMultiblendSaveDialogViewModel> _averagePriceFormContext;

    public NorrorelFormContext<RecipeMultiblendSaveDialogViewModel> AveragePriceFormContext
    {
        get => _averagePriceFormContext;
        set
        {
            if (Equals(_averagePriceFormContext, value))
            {
                return;
            }

            _averagePriceFormContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Reason text as it was when the dialog opened, put back in OnDeactivated unless the dialog
    /// was confirmed with the reason visible.
    /// </summary>
    private readonly string _oldReasonForChange;

    public RecipeMultiblendSaveDialogViewModel(
        RecipeMultiblendSaveDialogResult saveDialogResult,
        RecipeMultiblend entity,
        AuditTrailReasonForChange reasonForChange)
    {
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelEnums.UserSettingKey.RecipeMultiblendProject_SaveDialog, 750, 300);
        var pricelist = UserSettingsService.Data.GetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsRecipeMultiblend_AveragePriceListId.Name);
        // The stored value is JSON and is parsed to an int.
        PricelistSetting = pricelist == null ? null : pricelist.FromJson<int>();
        UseModernStyle = false;
        _entity = entity;
        HasGlobalConstraintChanges = saveDialogResult.SaveGlobalConstraints;
        HasResultChanges = saveDialogResult.SaveResults;
        // Written to the backing field so the linked SaveSwing logic does not run during
        // construction; _saveSwing below is set the same way.
        _saveLocalConstraints = saveDialogResult.SaveLocalConstraints;
        // The local constraint choice is editable only when there are local changes and the result
        // allows changing that choice.
        CanChangeLocalConstraints = saveDialogResult.HasLocalConstraintChanges && saveDialogResult.CanChangeLocalConstraintSaving;
        HasForecastChanges = saveDialogResult.SaveForecasts;
        // The price option is enabled only for price changes with an on-request saving mode,
        // either default no or default yes; any other mode leaves it disabled.
        IsPriceEnabled = saveDialogResult.HasPriceChanges && (saveDialogResult.BestmixPriceSaving == BestmixPriceSaving.OnRequestDefaultNo
            || saveDialogResult.BestmixPriceSaving == BestmixPriceSaving.OnRequestDefaultYes);
        IsAveragePriceEnabled = saveDialogResult.IsSaveAveragePricesEnabled;
        _saveSwing = saveDialogResult.SaveSwing;
        ShowSwing = saveDialogResult.ShowSwing;
        CanChangeSwing = saveDialogResult.HasSwingChanges && saveDialogResult.CanChangeSwingSaving;
        SaveDialogResult = saveDialogResult;
        ReasonForChange = reasonForChange;
        // reasonForChange must not be null; its text is kept so it can be restored.
        _oldReasonForChange = reasonForChange.ReasonForChange;
    }

    public override async Task OnInitialized()
    {
        // The price list form and lookup are built before the base initialization runs.
        await CreateAveragePricesFormContext();
        await base.OnInitialized();
    }

    private void Validate()
    {
        // Earlier errors are cleared first. A price list is required only when average prices are
        // being saved.
        FieldErrors?.Clear();
        if (SaveDialogResult.SaveAveragePrices && SaveDialogResult.Pricelist == null)
        {
            // The error is keyed by the property path the lookup field is bound to.
            FieldErrors.AddError(this, "SaveDialogResult.Pricelist", BestmixToken.ErrMsg_RequiredValue);
        }
    }

    public override async Task<bool> Confirm()
    {
        Validate();
        if (FieldErrors.Any())
        {
            return false;
        }

        // Creates the user setting when no stored value was found on open, before any value is
        // written to it.
        if (PricelistSetting == null)
        {
            UserSettingsService.Data.CreateDataUserSetting(NorrorelEnums.UserSettingKey.UserSettingsRecipeMultiblend_AveragePriceListId, NorrorelDataType.NumericInt);
        }

        // The remembered list id is updated only when average prices are saved; Validate has
        // already made sure Pricelist is not null.
        if (SaveDialogResult.SaveAveragePrices)
        {
            UserSettingsService.Data.SetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsRecipeMultiblend_AveragePriceListId.Name, SaveDialogResult.Pricelist.Id.ToString());
        }

        // The linked choices reach the result only on confirm, so cancelling leaves the result's
        // own values unchanged.
        SaveDialogResult.SaveLocalConstraints = SaveLocalConstraints;
        SaveDialogResult.SaveSwing = SaveSwing;

        _confirmed = true;
        return await base.Confirm();
    }

    public override Task OnDeactivated(bool close)
    {
        //If the reason for change has been edited but not confirmed, the original value is restored.
        if (!_confirmed || !ReasonForChangeVisible)
        {
            ReasonForChange.ReasonForChange = _oldReasonForChange;
        }
        else
        {
            ReasonForChange.ReasonForChange = ReasonForChange.ReasonForChange?.TrimEnd();
        }

        return base.OnDeactivated(close);
    }

    public async Task CreateAveragePricesFormContext()
    {
        AveragePriceFormContext = new NorrorelFormContext<RecipeMultiblendSaveDialogViewModel>
        {
            Entity = this
        };

        var apiFilter = new ApiFilter();
        // Only price lists the user may update are loaded.
        apiFilter.Add("HasUpdatePermission", "True");
        var priceLists = await ApiClient.GetListObjects<ListIngredientPricelist>(apiFilter);
        // The lookup is bound to SaveDialogResult.Pricelist and limited to base and
        // customer-specific lists for the project. It is visible only while SaveAveragePrices is
        // true. Its required state is fixed from IsAveragePriceEnabled when the form is built.
        AveragePriceFormContext.AddFieldForeignKeyLookup(null,
            this,
            BestmixToken.Field_Pricelist,
            x => x.SaveDialogResult.Pricelist,
            priceLists,
            CommonFilters.CreateBaseAndSpecificCustomerFilter<ListIngredientPricelist>(_entity, true),
            null,
            SetPriceList)
            .WithDynamicIsVisible(() => SaveDialogResult.SaveAveragePrices)
            .WithIsRequired(IsAveragePriceEnabled)
            .WithIndentation(25)
            .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W300);
        // Preselects the remembered list; when no id was stored or no loaded list matches it,
        // Pricelist stays null.
        if (SaveDialogResult.Pricelist == null)
        {
            var priceList = priceLists.FirstOrDefault(x => x.Id == PricelistSetting);
            SaveDialogResult.Pricelist = priceList;
        }
    }

    /// <summary>
    /// Selection callback that writes the chosen list into the result and completes at once.
    /// </summary>
    private Task SetPriceList(ListIngredientPricelist selectedPricelist)
    {
        SaveDialogResult.Pricelist = selectedPricelist;
        return Task.CompletedTask;
    }
}
