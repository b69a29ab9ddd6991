/*
 * Edits one layout component, whose behaviour depends on its subtype name. OnAfterEntityOpened
 * creates the validator, runs the matching InitFor… setup for that subtype, then sets the preview
 * token. GetFieldsOnTab uses the same subtype flags to map tab indexes to the form contexts bound
 * on those tabs. OnBeforeEntitySave runs subtype checks that can cancel the save, then adjusts the
 * entity before the base save. Closing disposes the preview form contexts, and saving rebuilds or
 * resets GHS and conditional-text state.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Management.Common;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class LayoutComponentEditViewModel 
    : EditViewModelBase<LayoutComponent>
    , IHasTabIndexValidation
    , IHasVersionLinkedToProduct
    , IHasIncludedProductionOrders
{
    #region Properties

    /// <summary>
    /// Stays null until OnInitialized builds it from ClientContext.
    /// </summary>
    private ApplicationSettings _appSettings;
    private INorrorelSequencer _contextSequencer;
    private IList<ListUnit> _availableUnits;
    private IList<ListNutrient> _availableNutrients;
    private string _contentConditionalText;
    private string _contentText;

    // --- Preview ---

    private NorrorelTranslateToken _previewSettingsToken;

    /// <summary>
    /// Set by SetPreviewSettingsToken at the end of OnAfterEntityOpened; the setter compares with
    /// Equals, so assigning an equal token raises no change notification.
    /// </summary>
    public NorrorelTranslateToken PreviewSettingsToken
    {
        get => _previewSettingsToken;
        set
        {
            if (Equals(_previewSettingsToken, value))
            {
                return;
            }
            _previewSettingsToken = value;
            OnPropertyChanged(nameof(PreviewSettingsToken));
        }
    }

    private string _previewText;

    /// <summary>
    /// string.Equals is an ordinal comparison, so re-assigning identical text (or null over null)
    /// does not notify the view.
    /// </summary>
    public string PreviewText
    {
        get => _previewText;
        set
        {
            if (string.Equals(_previewText, value))
            {
                return;
            }
            _previewText = value;
            OnPropertyChanged(nameof(PreviewText));
        }
    }

    private bool _showAsXml;

    public bool ShowAsXml
    {
        get => _showAsXml;
        set
        {
            if (_showAsXml == value)
            {
                return;
            }
            _showAsXml = value;
            OnPropertyChanged(nameof(ShowAsXml));
        }
    }

    private bool _showPreviewPane;
    public bool ShowPreviewPane
    {
        get => _showPreviewPane;
        set
        {
            if (_showPreviewPane == value)
            {
                return;
            }
            _showPreviewPane = value;
            OnPropertyChanged(nameof(ShowPreviewPane));
        }
    }

    // --- TabPersistence ---

    private int _selectedTabIndex;

    /// <summary>
    /// OnAfterEntityRefreshed reads this value: a conditional-text component refreshed while tab 10
    /// is selected rebuilds its used-entities grid.
    /// </summary>
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value)
            {
                return;
            }
            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    /// <summary>
    /// Returns the names of the fields bound on a tab, so validation errors can be matched to that
    /// tab. Tab 0 (the header) applies to every subtype. Other indexes count only when the entity
    /// has the matching subtype; for example, tab 5 on an analysis component falls through every
    /// branch. Any index with no match returns an empty list. For a composition component, tab 5
    /// returns the bound composition value fields plus the rounding-factors name.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        if (tabIndex == 0)
        {
            return TabValidator.GetBoundFields(HeaderFormContext);
        }

        if (IsAnalysisLayoutComponent)
        {
            if (tabIndex == 2)
            {
                return TabValidator.GetBoundFields(AnalysisValueSettingsFormContext);
            }
            if (tabIndex == 28)
            {
                return TabValidator.GetBoundFields(AnalysisPreviewSettingsFormContext);
            }
        }

        if (IsCompositionLayoutComponent)
        {
            if (tabIndex == 5)
            {
                var fields = TabValidator.GetBoundFields(CompositionValueSettingsFormContext);
                // Added by name because it is not among the bound fields, yet errors on it must
                // still point the user to tab 5. OnBeforeEntitySave also checks these rounding
                // factors.
                fields.Add("LayoutSettingsComposition.RoundingFactors");
                return fields;
            }
            if (tabIndex == 29)
            {
                return TabValidator.GetBoundFields(CompositionPreviewSettingsFormContext);
            }
        }

        if (IsConditionalTextLayoutComponent)
        {
            if (tabIndex == 8)
            {
                return TabValidator.GetBoundFields(ConditionalTextLanguageFormContext);
            }
            if (tabIndex == 9)
            {
                // The conditions tab holds a query control rather than a form, so one fixed field
                // name stands for the whole tab.
                return ["ConditionsFilter"];
            }
            if (tabIndex == 27)
            {
                return TabValidator.GetBoundFields(ConditionalTextPreviewSettingsFormContext);
            }
        }

        if (IsCombinationLayoutComponent && tabIndex == 30)
        {
            return TabValidator.GetBoundFields(CombinationPreviewSettingsFormContext);
        }

        if (IsGhsLayoutComponent && tabIndex == 31)
        {
            return TabValidator.GetBoundFields(GhsPreviewSettingsFormContext);
        }

        if (IsAllergensLayoutComponent)
        {
            if (tabIndex == 17)
            {
                return TabValidator.GetBoundFields(AllergensValueSettingsFormContext);
            }
            if (tabIndex == 33)
            {
                return TabValidator.GetBoundFields(AllergensPreviewSettingsFormContext);
            }
        }

        if (IsServingLayoutComponent)
        {
            if (tabIndex == 20)
            {
                return TabValidator.GetBoundFields(ServingValueSettingsFormContext);
            }
            if (tabIndex == 34)
            {
                return TabValidator.GetBoundFields(ServingPreviewSettingsFormContext);
            }
        }

        if (IsClaimLayoutComponent)
        {
            if (tabIndex == 23)
            {
                return TabValidator.GetBoundFields(ClaimValueSettingsFormContext);
            }
            if (tabIndex == 35)
            {
                return TabValidator.GetBoundFields(ClaimPreviewSettingsFormContext);
            }
        }

        if (IsPackagingLayoutComponent && tabIndex == 36)
        {
            return TabValidator.GetBoundFields(PackagingPreviewSettingsFormContext);
        }

        // An empty list rather than null, so callers can iterate the result without a null check.
        return [];
    }

    // --- GridUserSettings ---

    private IControlUserSetting _mainGridUserSettings;

    /// <summary>
    /// Loaded or created once in OnInitialized under the main-grid key for this editor.
    /// </summary>
    public IControlUserSetting MainGridUserSettings
    {
        get => _mainGridUserSettings;
        set
        {
            if (Equals(_mainGridUserSettings, value))
            {
                return;
            }
            _mainGridUserSettings = value;
            OnPropertyChanged(nameof(MainGridUserSettings));
        }
    }
    #endregion

    #region Base Overrides

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Runs after the base initialisation has finished.
        MainGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
            UserSettingKey.LayoutComponent_Edit_MainGrid);
        _appSettings = new ApplicationSettings(ClientContext);
    }

    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();
        // Built fresh for each opened entity; OnBeforeEntitySave calls it directly for
        // conditional-text components.
        Validator = new LayoutComponentValidator(this, ApiClient.ListObjectCache, Permissions);

        // Picks the setup from the subtype name string. A name not listed here throws
        // ApplicationException, so the editor never opens without a subtype-specific setup.
        switch (Entity.DomainSubTypeName)
        {
            case "LayoutComponentAnalysis":
                await InitForAnalysisLayout();
                break;
            case "LayoutComponentComposition":
                await InitForCompositionLayout();
                break;
            case "LayoutComponentText":
                await InitForTextLayout();
                break;
            case "LayoutComponentConditionalText":
                await InitForConditionalTextLayout();
                break;
            case "LayoutComponentCombination":
                await InitForCombinationLayout();
                break;
            case "LayoutComponentGhs":
                await InitForGhsLayout();
                break;
            case "LayoutComponentCompendium":
                await InitForCompendiumLayout();
                break;
            case "LayoutComponentAllergens":
                await InitForAllergensLayout();
                break;
            case "LayoutComponentServing":
                await InitForServingLayout();
                break;
            case "LayoutComponentClaim":
                await InitForClaimLayout();
                break;
            case "LayoutComponentPackaging":
                await InitForPackagingLayout();
                break;
            default:
                throw new ApplicationException($"Not yet supported LayoutComponentType '{Entity.DomainSubTypeName}'");
        }

        // Runs after the subtype setup, and only when the subtype was recognised.
        SetPreviewSettingsToken();
    }

    public override async Task OnAfterEntitySaved()
    {
        await base.OnAfterEntitySaved();

        if (IsGhsLayoutComponent)
        {
            // The GHS type form is rebuilt from the newly saved entity.
            GhsTypeFormContext = BuildGhsTypeFormContext();
        }

        if (IsConditionalTextLayoutComponent)
        {
            // Marks the query control as unchanged, so the conditions just saved no longer show as
            // pending edits.
            ConditionsQueryDefinitionControlViewModel.SetStateToNoChanges();
        }
    }

    public override async Task OnAfterEntityRefreshed()
    {
        await base.OnAfterEntityRefreshed();

        if (IsConditionalTextLayoutComponent && SelectedTabIndex == 10)
        {
            SetUsedEntitiesAndCreateGridContext();
        }
    }

    public override async Task OnBeforeEntityClosed()
    {
        // The null-conditional calls skip any preview context that was never created. This step
        // runs before the base close.
        AnalysisPreviewSettingsFormContext?.Dispose();
        CompositionPreviewSettingsFormContext?.Dispose();
        CombinationPreviewSettingsFormContext?.Dispose();
        ConditionalTextPreviewSettingsFormContext?.Dispose();
        GhsPreviewSettingsFormContext?.Dispose();
        await base.OnBeforeEntityClosed();
    }

    /// <summary>
    /// Returning false cancels the save. The checks run in this order: rounding factors,
    /// conditional-text parameters, full validation, and only then the data changes below.
    /// </summary>
    public override async Task<bool> OnBeforeEntitySave()
    {
        if (IsCompositionLayoutComponent)
        {
            // Rounding-factor errors block the save with a value-settings message before anything
            // else is checked.
            if (LayoutSettingsComposition.HasRoundingFactorErrors())
            {
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_SaveValueSettingsNotPossible,
                    NorrorelTranslateToken.MsgBox_SaveFailedTitle);
                return false;
            }
        }

        if (IsConditionalTextLayoutComponent)
        {
            // The parameter check runs before validation, so a bad parameter setup gets its own
            // message.
            if (!ValidateConditionalTextParametersBeforeSaveAndPreview())
            {
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_ParameterRestrictionsIncorrectMsg,
                    BestmixToken.MsgBox_ParameterSetupIncorrect);
                return false;
            }

            // Validation is awaited here so HasValidationErrors reflects the current entity. An
            // incomplete query gets a dedicated message; other errors use the general save-failed
            // dialog.
            await Validator.Validate(Entity);
            if (HasValidationErrors)
            {
                if (Entity.FieldErrors.Any(
                        eve => eve.ErrorTokenName == BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete.Name))
                {
                    DialogProvider.ShowMessageBox(
                        this,
                        BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete,
                        NorrorelTranslateToken.MsgBox_SaveFailedTitle);
                }
                else
                {
                    ShowSaveFailedMessage(Entity);
                }

                return false;
            }
        }

        // Column orders are synced only after every check has passed, so a cancelled save leaves
        // them unchanged.
        if (IsCompositionLayoutComponent)
        {
            SyncParameterColumnOrders();
        }

        // Empty languages are cleaned up and pre tags added just before the base save, once the
        // save can no longer be cancelled here.
        CleanupEmptyLanguages();
        SurroundWithPreTagsIfNecessary();
        return await base.OnBeforeEntitySave();
    }

    #endregion

    #region Header

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<LayoutComponent> formContext)
    {
        // Shows the subtype's display value as a read-only, one-way field, so the subtype cannot
        // be changed from the header.
        formContext.AddFieldText(
                NorrorelTranslateToken.Field_Type,
                n => n.DomainSubType.DisplayValue,
                displayWidth: DisplayWidth.Large)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true);

        // Gives the async override an awaited task; no other asynchronous work is done.
        await Task.FromResult(true);
    }

    private IList<ListDataLanguage> _allDataLanguages;

    /// <summary>
    /// Only this class can assign it, and it raises a change notification only when the new list
    /// differs by Equals.
    /// </summary>
    public IList<ListDataLanguage> AllDataLanguages
    {
        get => _allDataLanguages;
        private set
        {
            if (Equals(_allDataLanguages, value))
            {
                return;
            }

            _allDataLanguages = value;
            OnPropertyChanged(nameof(AllDataLanguages));
        }
    }

    #endregion
}
