using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.FormulaCompare;
using Bestmix.Frontend.ViewModels.Helpers.IngredientReports;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendConsumptionReport;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendPricesReport;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.Query;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic;

/// <summary>
/// Represents the control responsible for the Spreadsheet functionality such as showing the Spreadsheet Preview (Report)
/// </summary>
/// <typeparam name="TSpreadsheetState"> the Spreadsheetstate that implementes ISpreadsheetState </typeparam>
public class SpreadsheetControlViewModel<TSpreadsheetState> : WizardPageViewModelBase, IWizardDynamicFinisher
    where TSpreadsheetState : class, ISpreadsheetState
{
    /// <summary>
    /// The ShardState
    /// </summary>
    private readonly TSpreadsheetState _spreadsheetState;

    /// <summary>
    /// Gets the shared State.
    /// </summary>
    public TSpreadsheetState SpreadsheetState
    {
        get { return _spreadsheetState; }
    }

    /// <summary>
    /// Gets the context-dependent display title for the spreadsheet preview tab.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken
    {
        get
        {
            // Check if we're in UsedInRecipe mode
            if (_spreadsheetState is UsedInRecipeSharedState)
            {
                return BestmixToken.UILabel_Results;
            }
            // Default title for other report types
            return BestmixToken.Navigation_ReportPreview;
        }
    }

    #region _BackingFields

    /// <summary>
    /// Holds the backingfield for <see cref="Sheets"/>
    /// </summary>
    private List<NorrorelSpreadsheetSheet> _sheets;

    /// <summary>
    /// Holds the backingfield for <see cref="Layout"/>
    /// </summary>
    private string _layout;

    /// <summary>
    /// Holds the backingfield for <see cref="TriggerSave"/>
    /// </summary>
    private bool _triggerSave;

    /// <summary>
    /// Holds the backingfield for <see cref="ExportFilename"/>
    /// </summary>
    private string _exportFilename;

    /// <summary>
    /// Holds the backingfield for <see cref="IsSwitchingFinisher"/>
    /// </summary>
    private bool _isSwitchingFinisher; // Indicates that a new finisher is being created

    #endregion _BackingFields

    #region Properties

    /// <summary>
    /// Gets or sets the list of sheets in the spreadsheet preview
    /// </summary>
    public List<NorrorelSpreadsheetSheet> Sheets
    {
        get { return _sheets; }
        set
        {
            if (Equals(_sheets, value))
            {
                return;
            }
            _sheets = value;
            OnPropertyChanged(nameof(Sheets));
        }
    }

    /// <summary>
    /// Gets or sets the XML layout for the spreadsheet preview, loaded from a <see cref="SpreadsheetDefinition"/>.
    /// </summary>
    public string Layout
    {
        get
        {
            return _layout;
        }
        set
        {
            if (string.Equals(_layout, value, StringComparison.Ordinal))
                return;

            _layout = value;
            OnPropertyChanged(nameof(Layout));
        }
    }

    /// <summary>
    /// The TriggerSave property,
    /// if is true, the bindable Save method is triggerd on the View,
    /// see Toogle commands
    /// </summary>
    public bool TriggerSave
    {
        get
        {
            return _triggerSave;
        }
        set
        {
            if (_triggerSave == value)
            {
                return;
            }
            _triggerSave = value;
            OnPropertyChanged(nameof(TriggerSave));
        }
    }

    ///<inheritdoc />
    public string ExportFilename
    {
        get
        {
            return _exportFilename;
        }
        set
        {
            if (string.Equals(_exportFilename, value, StringComparison.Ordinal))
                return;

            _exportFilename = value;
            OnPropertyChanged(nameof(ExportFilename));
        }
    }

    #endregion Properties

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="SpreadsheetControlViewModel{TSpreadsheetState}"/> class
    /// </summary>
    /// <param name="spreadsheetState"> the Sharedstate </param>
    public SpreadsheetControlViewModel(TSpreadsheetState spreadsheetState)
    {
        _spreadsheetState = spreadsheetState;
    }

    #endregion Construction

    #region OnStart

    ///<inheritdoc/>
    public override async Task OnActivated()
    {
        // Only update spreadsheet if user has made changes OR manually reloaded.
        if (_spreadsheetState.IndividualSelectionChanged || _spreadsheetState.HasPendingChanges)
        {
            // The layout is loaded before the sheets are built, so Layout and the state's Layout
            // are set before any sheet arrives in Sheets. A null definition id leaves both as an
            // empty string rather than null.
            await LoadSpreadsheetDefinition(_spreadsheetState.SpreadsheetDefinitionId);
            switch (_spreadsheetState)
            {
                case ISharedRecipeConsumption conConfig:
                    // Prices are shown only when all four conditions hold: the configuration is
                    // the recipe material consumption list report, a price list is set, ShowPrices
                    // is on, and the user holds the show-prices permission. Any other consumption
                    // configuration never shows prices, whatever the permission.
                    bool showPrice = conConfig.Configuration.ConfigurationComposedTypeName ==
                                     BestmixConfigurationComposedType.ListReportRecipeMaterialConsumption.Name &&
                                     conConfig.Configuration.Settings.PriceList != null &&
                                     ShowPrices &&
                                     ClientContext.Permissions.HasFunctionPermission(
                                         BestmixFunctionPermission
                                             .RecipeFunction_ShowPrices,
                                         false);
                    AddDataSheetsToLayout(
                        await new RecipeConsumptionReportPreviewHelper(this, conConfig, showPrice).CreateDataSheets());
                    break;
                // This case and the multiblend prices case take their helper from the state
                // instead of creating one with this view model, so the helper's lifetime belongs
                // to the state.
                case SharedMultiblendConsumptionReport sharedMultiblendConsumptionReport:
                    var sheets =
                        await sharedMultiblendConsumptionReport.ConsumptionReportHelper
                            .CreateDataSheets(sharedMultiblendConsumptionReport);
                    AddDataSheetsToLayout(sheets);
                    break;


                // Order matters for the interface cases: a state matching several cases takes the
                // first one that fits. Moving this case or the consumption case changes which
                // helper runs for such a state.
                case ISharedPOProjectComposition conGeneric:
                    AddDataSheetsToLayout(
                        await new ProductionOrderProjectPreviewHelper(this, conGeneric).CreateDataSheets());
                    break;
                case SharedIngredientAnalysis sharedIngredientAnalysis:
                    AddDataSheetsToLayout(await new IngredientAnalysisPreviewHelper(this, sharedIngredientAnalysis)
                        .CreateDataSheets());
                    break;
                case SharedProductCompare sharedProductCompare:
                    AddDataSheetsToLayout(await new ProductComparePreviewHelper(this, sharedProductCompare)
                        .CreateDataSheets());
                    break;
                case SharedFormulaCompare sharedFormulaCompare:
                    // Only the ration compare configuration uses the ration helper; any other
                    // formula compare configuration, including an unknown one, falls back to the
                    // recipe compare helper.
                    if (sharedFormulaCompare.Configuration.ConfigurationComposedTypeName ==
                        BestmixConfigurationComposedType.ListReportRationCompare.Name)
                    {
                        AddDataSheetsToLayout(await new RationComparePreviewHelper(this, sharedFormulaCompare)
                            .CreateDataSheets());
                    }
                    else
                    {
                        AddDataSheetsToLayout(await new RecipeComparePreviewHelper(this, sharedFormulaCompare)
                            .CreateDataSheets());
                    }

                    break;
                case SharedRecipePrices sharedRecipePrices:
                    AddDataSheetsToLayout(await new RecipePricesPreviewHelper(this, sharedRecipePrices)
                        .CreateDataSheets());
                    break;
                case SharedMultiblendPricesReport sharedMBM:
                    var resultsheets = await sharedMBM.PricesReportHelper.CreateDataSheets();
                    AddDataSheetsToLayout(resultsheets);
                    break;
                case SharedProductPrices sharedProductPrices:
                    AddDataSheetsToLayout(await new ProductPricesPreviewHelper(this, sharedProductPrices)
                        .CreateDataSheets());
                    break;
                case SharedLotAnalysis sharedLotAnalysis:
                    AddDataSheetsToLayout(await new LotAnalysisPreviewHelper(this, sharedLotAnalysis)
                        .CreateDataSheets());
                    break;
                case SharedIngredientPrices sharedIngredientPrices:
                    AddDataSheetsToLayout(await new IngredientPricesPreviewHelper(this, sharedIngredientPrices)
                        .CreateDataSheets());
                    break;
                case UsedInRecipeSharedState usedInRecipeSharedState:
                    AddDataSheetsToLayout(await new UsedInRecipePreviewHelper(this, usedInRecipeSharedState)
                        .CreateDataSheets());
                    break;
                case SharedForecastListCompare sharedForecastListCompare:
                    AddDataSheetsToLayout(await new ForecastListComparePreviewHelper(this, sharedForecastListCompare)
                        .CreateDataSheets());
                    break;
                case SharedIngredientDeclaration sharedIngredientDeclaration:
                    AddDataSheetsToLayout(
                        await new IngredientDeclarationPreviewHelper(this, sharedIngredientDeclaration)
                            .CreateDataSheets());
                    break;
                case SharedIngredientAllergensAndClaims sharedIngredientAllergens:
                    AddDataSheetsToLayout(
                        await new IngredientAllergensAndClaimsPreviewHelper(this, sharedIngredientAllergens)
                            .CreateDataSheets());
                    break;
                // Every state type needs a case here; a missing one fails on activation, not at
                // construction, and only once a selection or pending change makes the switch run.
                default:
                    throw new NotImplementedException(
                        $"This type {_spreadsheetState.GetType()} has not yet been implemented, please extend the Viewmodel with this type.");
            }
        }
    }

    /// <summary>
    /// Switching pages destroys this viewmodel.
    /// Indicate here though if back switching is possible or not,
    /// based on preferences set by the user during the current switching session.
    /// </summary>
    public override Task<bool> CanClose()
    {
        // Returning false while a finisher switch is in progress keeps this page alive until the
        // finisher has taken over the flow.
        if (IsSwitchingFinisher)
        {
            return Task.FromResult(false); // Flow control handled by finisher, other wizard page should not be closed.
        }

        return base.CanClose();
    }

    #endregion OnStart

    #region Methods

    /// <summary>
    /// Adds data sheets to <see cref="Sheets"/> list.
    /// </summary>
    /// <param name="sheets">The sheets added</param>
    public virtual void AddDataSheetsToLayout(List<NorrorelSpreadsheetSheet> sheets)
    {
        // The given list replaces Sheets instead of being merged into it; passing the same list
        // instance raises no change notification because of the equality check in the setter.
        Sheets = sheets;
    }

    /// <summary>
    /// Gets the layout (XML) to apply to the Spreadsheet Preview from (and save to) the <see cref="SpreadsheetDefinition"/> object.
    /// If property spreadsheetDefinitionId is null, no spreadsheet layout is applied during execution and a new spreadsheet layout will be created when saving.
    /// </summary>
    /// <param name="spreadsheetDefinitionId">Id to use for retrieving the <see cref="SpreadsheetDefinition"/> object from the database.</param>
    public virtual async Task LoadSpreadsheetDefinition(int? spreadsheetDefinitionId)
    {
        if (spreadsheetDefinitionId != null)
        {
            var spreadsheetDefinition =
                await ApiClient.Get<SpreadsheetDefinition>(spreadsheetDefinitionId.Value, false);
            // The chained assignment stores the same layout string on both the state and this view
            // model, so a layout saved from the state matches what the preview shows.
            _spreadsheetState.Layout = Layout = spreadsheetDefinition.Layout;
        }
        else
        {
            _spreadsheetState.Layout = Layout = "";
        }
    }

    #endregion Methods

    #region IWizardFinisher

    /// <summary>
    /// Gets the text to show on the "GoToFinish" button.
    /// Returns the value of DisplayToken
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText
    {
        get { return DisplayToken; }
    }

    /// <summary>
    /// Gets the text for the button Finish.
    /// Default close, if you want something else override this
    /// </summary>
    public virtual NorrorelTranslateToken FinishButtonText
    {
        get { return NorrorelTranslateToken.Button_Close; }
    }


    /// <summary>
    /// Gets a value indicating whether if true the button is visible and can be pressed at any time
    /// E.G: X out of Y required fields have been filled.
    /// </summary>
    public bool FinishFast
    {
        get
        {
            return false;
        }
    }

    /// <inheritdoc/>
    public bool CanSave
    {
        get { return true; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether a new finisher is being switched to;
    /// while set, this page cannot be closed.
    /// </summary>
    public bool IsSwitchingFinisher
    {
        get { return _isSwitchingFinisher; }
        set
        {
            if (_isSwitchingFinisher == value)
            {
                return;
            }
            _isSwitchingFinisher = value;
            OnPropertyChanged(nameof(IsSwitchingFinisher));
        }
    }

    /// <summary>
    /// Save this report as an Excel file.
    /// </summary>
    public virtual Task<bool> OnFinish()
    {
        var sharedState = _spreadsheetState as ISharedConfiguration;
        var config = sharedState?.Configuration;
        // A null configuration, null settings path or empty export path skips the export and
        // leaves ExportFilename unchanged. This happens, for example, when the state does not
        // implement ISharedConfiguration.
        if (config?.Settings.ExportFile?.Length > 0)
        {
            var copyLocation = ApplyLabelPlaceHolders(config.Settings.ExportFile);
            // Check if file exists, show error dialog if file is in use
            if (FileHelper.IsFileInUse(copyLocation))
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.ErrMsg_CannotSaveReportBecauseIsOpen,
                    null,
                    MsgBoxButton.OK,
                    MsgBoxImage.INFO,
                    false,
                    false, MsgBoxResult.OK);
                // Returning true still lets the wizard finish after the message. ExportFilename
                // keeps its previous value, so no new export is started.
                return Task.FromResult(true);
            }

            // Setting ExportFilename raises a change notification only when the resolved path
            // differs from the last one. Finishing twice within the same second with the same path
            // does not notify a second time.
            ExportFilename = copyLocation;
        }

        return Task.FromResult(true);
    }

    #endregion IWizardFinisher

    /// <summary>
    /// By implementing this ICanSave interface, the close button is added to the tab
    /// No further implementation is needed
    /// </summary>
    public Task<bool> Save()
    {
        return Task.FromResult(true);
    }

    /// <summary>
    /// Apply Keyword values to the file name to save e.g. For the Label you can use %Name% for the UserFullName,
    /// %Date% for the current date ("yyyyMMdd"), %Time% for the time ("HHmmss"), and %WindowsUser% for the current WindowsUsername.
    /// </summary>
    private string ApplyLabelPlaceHolders(string exportFilePath)
    {
        // Check if we need to apply placeholders
        if (!exportFilePath.Contains("%"))
        {
            // Paths without a percent sign skip all replacements, which also avoids reading the
            // clock and the session.
            return exportFilePath;
        }

        var result = exportFilePath;

        // Apply Windows user placeholder
        result = FileHelper.ApplyPlaceholder(result, "%WindowsUser%",
            Environment.UserName);

        // Apply time placeholder
        result = FileHelper.ApplyPlaceholder(result, "%Time%",
            DateTime.Now.ToString("HHmmss"));

        // Apply date placeholder
        result = FileHelper.ApplyPlaceholder(result, "%Date%",
            DateTime.Now.ToString("yyyyMMdd"));

        // Apply user name placeholder
        result = FileHelper.ApplyPlaceholder(result, "%Name%",
            ClientContext.Session.UserFullname);

        return result;
    }
}
