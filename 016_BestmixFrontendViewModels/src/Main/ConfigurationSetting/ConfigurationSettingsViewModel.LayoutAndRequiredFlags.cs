/*
 * Holds the bindable state of the configuration settings screen: flags that decide which fields
 * are shown, required or read-only, based on the import and export file layouts in
 * Entity.Settings, the user's feature and function permissions, and whether the view was opened
 * from a wizard. Stored flags share one setter pattern: return early when the value is unchanged,
 * otherwise store it and raise PropertyChanged. Computed properties have no backing field and are
 * re-evaluated on every read, so a bound control only refreshes them when some setter raises a
 * change for their name. Several setters therefore also notify the computed properties that read
 * them. Most setters are private, so only the class itself can change those flags.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using System.Collections.Generic;
using Size = System.Windows.Size;
using static System.Net.Mime.MediaTypeNames;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Backing field for the grid context of the post-processing product tabs, whose rows are
    /// TabSettingRow items.
    /// </summary>
    private NorrorelGridContext<TabSettingRow>? _postProcessingProductTabsGridContext;
    public NorrorelGridContext<TabSettingRow>? PostProcessingProductTabsGridContext
    {
        get => _postProcessingProductTabsGridContext;
        set
        {
            // Returning early on an equal value means no PropertyChanged is raised when nothing
            // changed, so bindings do not re-read and change handlers do not run again.
            if (Equals(_postProcessingProductTabsGridContext, value))
            {
                return;
            }

            _postProcessingProductTabsGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The private setter means only the class can enable or disable the price mode; the view can
    /// only read and bind to it.
    /// </summary>
    private bool _priceModeIsEnabled;
    public bool PriceModeIsEnabled
    {
        get => _priceModeIsEnabled;
        private set
        {
            if (_priceModeIsEnabled == value)
            {
                return;
            }

            _priceModeIsEnabled = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Visibility flags for the analysis and price sites in post-processing; unlike most flags
    /// here, both have public setters.
    /// </summary>
    private bool _postProcessingAnalysisSiteVisible;
    public bool PostProcessingAnalysisSiteVisible
    {
        get => _postProcessingAnalysisSiteVisible;
        set
        {
            if (_postProcessingAnalysisSiteVisible == value)
            {
                return;
            }

            _postProcessingAnalysisSiteVisible = value;
            OnPropertyChanged();
        }
    }

    private bool _postProcessingPriceSiteVisible;
    public bool PostProcessingPriceSiteVisible
    {
        get => _postProcessingPriceSiteVisible;
        set
        {
            if (_postProcessingPriceSiteVisible == value)
            {
                return;
            }

            _postProcessingPriceSiteVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Filter applied to the post-processing actions; any reference change, including a switch to
    /// or from null, raises PropertyChanged.
    /// </summary>
    private INorrorelFilter? _postProcessingActionsFilter;
    public INorrorelFilter? PostProcessingActionsFilter
    {
        get => _postProcessingActionsFilter;
        set
        {
            if (Equals(_postProcessingActionsFilter, value))
            {
                return;
            }

            _postProcessingActionsFilter = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Each IsPPMB flag below follows the same shape: a private setter that raises PropertyChanged
    /// only for its own name. None of them is read by a computed property in this part of the
    /// class.
    /// </summary>
    private bool _isPPMBMainGenerateRecipeItemReportsChecked;
    public bool IsPPMBMainGenerateRecipeItemReportsChecked
    {
        get => _isPPMBMainGenerateRecipeItemReportsChecked;
        private set
        {
            if (_isPPMBMainGenerateRecipeItemReportsChecked == value)
            {
                return;
            }

            _isPPMBMainGenerateRecipeItemReportsChecked = value;
            OnPropertyChanged();
        }
    }

    private bool _isPPMBSubGenerateRecipeItemReportsChecked;
    public bool IsPPMBSubGenerateRecipeItemReportsChecked
    {
        get => _isPPMBSubGenerateRecipeItemReportsChecked;
        private set
        {
            if (_isPPMBSubGenerateRecipeItemReportsChecked == value)
            {
                return;
            }

            _isPPMBSubGenerateRecipeItemReportsChecked = value;
            OnPropertyChanged();
        }
    }

    private bool _isPPMBGenerateRecipePricesReportsChecked;
    public bool IsPPMBGenerateRecipePricesReportsChecked
    {
        get => _isPPMBGenerateRecipePricesReportsChecked;
        private set
        {
            if (_isPPMBGenerateRecipePricesReportsChecked == value)
            {
                return;
            }

            _isPPMBGenerateRecipePricesReportsChecked = value;
            OnPropertyChanged();
        }
    }

    private bool _isPPMBGenerateConsumptionReportsChecked;
    public bool IsPPMBGenerateConsumptionReportsChecked
    {
        get => _isPPMBGenerateConsumptionReportsChecked;
        private set
        {
            if (_isPPMBGenerateConsumptionReportsChecked == value)
            {
                return;
            }

            _isPPMBGenerateConsumptionReportsChecked = value;
            OnPropertyChanged();
        }
    }

    private bool _isPPMBSaveAsIngredientPriceChecked;
    public bool IsPPMBSaveAsIngredientPriceChecked
    {
        get => _isPPMBSaveAsIngredientPriceChecked;
        private set
        {
            if (_isPPMBSaveAsIngredientPriceChecked == value)
            {
                return;
            }

            _isPPMBSaveAsIngredientPriceChecked = value;
            OnPropertyChanged();
        }
    }

    private bool _isPPMBSubSaveAsIngredientPriceChecked;
    public bool IsPPMBSubSaveAsIngredientPriceChecked
    {
        get => _isPPMBSubSaveAsIngredientPriceChecked;
        private set
        {
            if (_isPPMBSubSaveAsIngredientPriceChecked == value)
            {
                return;
            }

            _isPPMBSubSaveAsIngredientPriceChecked = value;
            OnPropertyChanged();
        }
    }

    private bool _isPPMBSaveRecipePriceChecked;
    public bool IsPPMBSaveRecipePriceChecked
    {
        get => _isPPMBSaveRecipePriceChecked;
        private set
        {
            if (_isPPMBSaveRecipePriceChecked == value)
            {
                return;
            }

            _isPPMBSaveRecipePriceChecked = value;
            OnPropertyChanged();
        }
    }

    private bool _isPPMBSaveSubRecipePriceChecked;
    public bool IsPPMBSaveSubRecipePriceChecked
    {
        get => _isPPMBSaveSubRecipePriceChecked;
        private set
        {
            if (_isPPMBSaveSubRecipePriceChecked == value)
            {
                return;
            }

            _isPPMBSaveSubRecipePriceChecked = value;
            OnPropertyChanged();
        }
    }

    private bool _isPPMBSaveAsIngredientChecked;
    public bool IsPPMBSaveAsIngredientChecked
    {
        get => _isPPMBSaveAsIngredientChecked;
        private set
        {
            if (_isPPMBSaveAsIngredientChecked == value)
            {
                return;
            }

            _isPPMBSaveAsIngredientChecked = value;
            OnPropertyChanged();
        }
    }

    private bool _isPPMBSubSaveAsIngredientChecked;
    public bool IsPPMBSubSaveAsIngredientChecked
    {
        get => _isPPMBSubSaveAsIngredientChecked;
        private set
        {
            if (_isPPMBSubSaveAsIngredientChecked == value)
            {
                return;
            }

            _isPPMBSubSaveAsIngredientChecked = value;
            OnPropertyChanged();
        }
    }

    private bool _isPPMBExportMultiblendProjectChecked;
    public bool IsPPMBExportMultiblendProjectChecked
    {
        get => _isPPMBExportMultiblendProjectChecked;
        private set
        {
            if (_isPPMBExportMultiblendProjectChecked == value)
            {
                return;
            }

            _isPPMBExportMultiblendProjectChecked = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// List&lt;T&gt; does not override Equals, so this check compares references. Assigning a new
    /// list with the same items still raises PropertyChanged, while adding or removing items in the
    /// current list raises nothing.
    /// </summary>
    private List<BestmixIngredientSaveAs>? _analysisModes;
    public List<BestmixIngredientSaveAs>? AnalysisModes
    {
        get => _analysisModes;
        set
        {
            if (Equals(_analysisModes, value))
            {
                return;
            }

            _analysisModes = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Price modes follow the same reference rule as AnalysisModes: only assigning another list
    /// instance notifies bindings.
    /// </summary>
    private List<BestmixIngredientSaveAs>? _priceModes;
    public List<BestmixIngredientSaveAs>? PriceModes
    {
        get => _priceModes;
        set
        {
            if (Equals(_priceModes, value))
            {
                return;
            }

            _priceModes = value;
            OnPropertyChanged();
        }
    }

    private bool _onlyJson;
    /// <summary>
    /// Settings about export configuration of importing MB
    /// </summary>
    public bool OnlyJson
    {
        get => _onlyJson;
        // Both names are notified because NotOnlyJson is computed from this field; without the
        // first call, controls bound to NotOnlyJson would keep their old state.
        set
        {
            if (_onlyJson == value)
            {
                return;
            }

            _onlyJson = value;
            OnPropertyChanged(nameof(NotOnlyJson));
            OnPropertyChanged(nameof(OnlyJson));
        }
    }

    /// <summary>
    /// Inverse of OnlyJson, for bindings that need the negated flag without a converter.
    /// </summary>
    public bool NotOnlyJson => !OnlyJson;

    /// <summary>
    /// True only when the field is required and the view came from a wizard; for example,
    /// FieldIsRequired true with IsOpenedFromWizard false gives false.
    /// </summary>
    public bool FieldIsRequiredWizard => FieldIsRequired && IsOpenedFromWizard;

    private bool _fieldIsRequired;
    public bool FieldIsRequired
    {
        get => _fieldIsRequired;
        // Seven computed properties read this flag, directly or through CreateNew, and each is
        // notified here before the flag itself. Any new property that reads FieldIsRequired or
        // CreateNew must be added to this list, or its binding will not refresh.
        private set
        {
            if (_fieldIsRequired == value)
            {
                return;
            }

            _fieldIsRequired = value;
            OnPropertyChanged(nameof(FieldIsRequiredWizard));
            OnPropertyChanged(nameof(AnimalTypeIsRequired));
            OnPropertyChanged(nameof(StatusIsRequired));
            OnPropertyChanged(nameof(AbsoluteRecipeTemplateIsRequired));
            OnPropertyChanged(nameof(CreateNew));
            OnPropertyChanged(nameof(ShowAbsoluteRecipeTemplate));
            OnPropertyChanged(nameof(ShowPercentualRecipeTemplate));
            OnPropertyChanged(nameof(FieldIsRequired));
        }
    }

    private bool _secondFieldIsRequired;
    public bool SecondFieldIsRequired
    {
        get => _secondFieldIsRequired;
        // CreateSecondNew simply returns this flag, so it is notified together with it.
        private set
        {
            if (_secondFieldIsRequired == value)
            {
                return;
            }

            _secondFieldIsRequired = value;
            OnPropertyChanged(nameof(CreateSecondNew));
            OnPropertyChanged(nameof(SecondFieldIsRequired));
        }
    }

    private bool _languageIsRequired;
    public bool LanguageIsRequired
    {
        get => _languageIsRequired;
        // LanguageIsReadOnly and ShowLanguage both read this flag and are refreshed here;
        // ShowLanguage still needs an EXP, CSV or XF1 import layout to be true.
        private set
        {
            if (_languageIsRequired == value)
            {
                return;
            }

            _languageIsRequired = value;
            OnPropertyChanged(nameof(LanguageIsReadOnly));
            OnPropertyChanged(nameof(ShowLanguage));
            OnPropertyChanged(nameof(LanguageIsRequired));
        }
    }

    /// <summary>
    /// All three conditions must hold. For example, with the EXP import layout, FieldIsRequired
    /// true and the view opened from a wizard, the result is true; the same case outside a wizard
    /// gives false.
    /// </summary>
    public bool AnimalTypeIsRequired => FieldIsRequired && IsExpLayout && IsOpenedFromWizard;

    /// <summary>
    /// Applies to the JSON and simple XML import layouts; any other layout gives false even when
    /// the field is required in a wizard.
    /// </summary>
    public bool StatusIsRequired => FieldIsRequired && (IsJsonLayout || IsXmlSimpleLayout) && IsOpenedFromWizard;

    /// <summary>
    /// Does not read FieldIsRequired, so the FieldIsRequired setter does not notify it; it depends
    /// only on the simple XML layout and the wizard flag.
    /// </summary>
    public bool SiteIsRequired => IsXmlSimpleLayout && IsOpenedFromWizard;

    /// <summary>
    /// Required only for the simple XML import layout in a wizard, and only while FieldIsRequired
    /// is set.
    /// </summary>
    public bool AbsoluteRecipeTemplateIsRequired => FieldIsRequired && IsXmlSimpleLayout && IsOpenedFromWizard;

    private bool _isUpdateDescriptionsNotAvailable;
    public bool IsUpdateDescriptionsNotAvailable
    {
        get => _isUpdateDescriptionsNotAvailable;
        // Private setter: only the class marks description updates as unavailable.
        private set
        {
            if (_isUpdateDescriptionsNotAvailable == value)
            {
                return;
            }

            _isUpdateDescriptionsNotAvailable = value;
            OnPropertyChanged();
        }
    }

    private bool _updateSubDescriptionsUncheckedManually;
    public bool UpdateSubDescriptionsUncheckedManually
    {
        get => _updateSubDescriptionsUncheckedManually;
        // Records whether the sub-description update was switched off by the user rather than by
        // code; only the class can set it.
        private set
        {
            if (_updateSubDescriptionsUncheckedManually == value)
            {
                return;
            }

            _updateSubDescriptionsUncheckedManually = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Same value as FieldIsRequired, exposed under a second name; the FieldIsRequired setter
    /// notifies it.
    /// </summary>
    public bool CreateNew => FieldIsRequired;

    /// <summary>
    /// Hidden for the EXP and XF1 import layouts whatever CreateNew is; for example, JSON with
    /// FieldIsRequired true gives true, and XF1 with FieldIsRequired true gives false.
    /// </summary>
    public bool ShowAbsoluteRecipeTemplate => !IsExpLayout && !IsXF1Layout && CreateNew;

    /// <summary>
    /// Hidden only for the simple XML import layout; all other layouts follow CreateNew.
    /// </summary>
    public bool ShowPercentualRecipeTemplate => !IsXmlSimpleLayout && CreateNew;

    /// <summary>
    /// The site selector appears only for the simple XML import layout, matching the layout
    /// condition of SiteIsRequired.
    /// </summary>
    public bool ShowSite => IsXmlSimpleLayout;

    public bool CreateSecondNew => SecondFieldIsRequired;

    /// <summary>
    /// Language is editable exactly when it is required, so this is the negation of
    /// LanguageIsRequired and is notified by its setter.
    /// </summary>
    public bool LanguageIsReadOnly => !LanguageIsRequired;

    private bool _deleteParametersIsEnabled;
    /// <summary>
    /// Public setter, so the view can toggle whether deleting parameters is allowed.
    /// </summary>
    public bool DeleteParametersIsEnabled
    {
        get => _deleteParametersIsEnabled;
        set
        {
            if (_deleteParametersIsEnabled == value)
            {
                return;
            }

            _deleteParametersIsEnabled = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// ShowUnitSystem already requires one of these three layouts, so the result equals
    /// ShowUnitSystem &amp;&amp; IsOpenedFromWizard; for example, XF1 outside a wizard gives false.
    /// </summary>
    public bool UnitSystemRequired => ShowUnitSystem && (IsExpLayout || IsXmlSimpleLayout || IsXF1Layout) && IsOpenedFromWizard;

    public bool ShowUnitSystem => IsXF1Layout || IsExpLayout || IsXmlSimpleLayout;

    /// <summary>
    /// The layout checks compare the import layout name in Entity.Settings with each layout type's
    /// Name string. A null Settings gives a null name, which matches no non-null layout Name, so
    /// every check is then false.
    /// </summary>
    public bool IsJsonLayout => Entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name;

    public bool IsCSVLayout => Entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name;

    public bool IsExpLayout => Entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name;

    public bool IsXmlLayout => Entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXML.Name;

    public bool IsXmlSimpleLayout => Entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXMLSimple.Name;

    public bool IsXF1Layout => Entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name;

    /// <summary>
    /// Unlike the import checks above, this reads the export layout name and may pass null to
    /// HasBestmixConnectFileLayout when Settings is null.
    /// </summary>
    public bool IsBestmixConnectLayout => BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(Entity.Settings?.ExportFileLayoutName);

    public bool IsNotBestmixConnectLayout => !IsBestmixConnectLayout;

    /// <summary>
    /// Constraint-type selectors depend only on the import layout: material constraints show for
    /// EXP, full XML and XF1, while nutrient and product constraints show only for EXP and XF1.
    /// </summary>
    public bool ShowRecipeMaterialConstraintType => IsExpLayout || IsXmlLayout || IsXF1Layout;

    public bool ShowUpdateConstraints => !IsXmlSimpleLayout;

    public bool ShowRecipeNutrientConstraintType => IsExpLayout || IsXF1Layout;

    public bool ShowProductMaterialConstraintType => IsExpLayout || IsXF1Layout;

    /// <summary>
    /// Needs a layout that carries a language and the LanguageIsRequired flag; for example, CSV
    /// with LanguageIsRequired false gives false.
    /// </summary>
    public bool ShowLanguage => (IsExpLayout || IsCSVLayout || IsXF1Layout) && LanguageIsRequired;

    /// <summary>
    /// Export language shows for the same three layouts as ShowLanguage, but regardless of
    /// LanguageIsRequired.
    /// </summary>
    public bool ShowExportLanguage => IsCSVLayout || IsExpLayout || IsXF1Layout;

    public bool ShowAnalysisBase => IsExpLayout || IsXF1Layout || IsCSVLayout;

    /// <summary>
    /// True only for the XF1 import layout when the material constraint type in Settings is Amount;
    /// any other constraint type, or null Settings, hides it.
    /// </summary>
    public bool ShowConstraintsInFile => IsXF1Layout && Entity.Settings?.MaterialConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name;

    /// <summary>
    /// These two read the export layout name, not the import one, so an XF1 import paired with a
    /// JSON export gives IsXF1ExportLayout false and IsJsonExportLayout true.
    /// </summary>
    public bool IsXF1ExportLayout => Entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name;

    public bool IsJsonExportLayout => Entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name;

    /// <summary>
    /// True for a JSON export layout or any layout that HasBestmixConnectFileLayout accepts.
    /// </summary>
    public bool IsJsonOrBestmixConnectExportLayout => IsJsonExportLayout || IsBestmixConnectLayout;

    private bool _showProductConstraintsImport;
    public bool ShowProductConstraintsImport
    {
        get => _showProductConstraintsImport;
        set
        {
            if (_showProductConstraintsImport == value)
            {
                return;
            }

            _showProductConstraintsImport = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Any one of the three Multiblend feature levels is enough; none of them gives false.
    /// </summary>
    public bool HasRequiredMultiblendOption =>
        Permissions.HasFeature(BestmixFeature.MultiblendSilver) ||
        Permissions.HasFeature(BestmixFeature.MultiblendGold) ||
        Permissions.HasFeature(BestmixFeature.MultiblendPlatinum);

    /// <summary>
    /// For example, a user with MultiblendGold and the CSV import layout sees the pricelist fields;
    /// the same user with the XF1 layout does not.
    /// </summary>
    public bool ShowImportIngredientPricelistFields => HasRequiredMultiblendOption && (IsJsonLayout || IsCSVLayout);

    /// <summary>
    /// Deleting customer analysis values is offered for every import layout except CSV, including
    /// when Settings is null.
    /// </summary>
    public bool CanDeleteCustomerAnalysisValues => !IsCSVLayout;

    /// <summary>
    /// Both must hold: the configuration is a recipe import and its import layout is JSON.
    /// </summary>
    public bool ImportParameterSettingsAreVisible =>
        Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRecipes.Name &&
        Entity?.Settings.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name;

    /// <summary>
    /// True for every composed type except ImportCompendiumRules; a null Entity gives a null name,
    /// which also differs from that Name and so yields true.
    /// </summary>
    public bool IncludeRegionalCulture => Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ImportCompendiumRules.Name;

    /// <summary>
    /// Each permission property queries Permissions on every read, so its value reflects the
    /// permissions at the time the binding reads it.
    /// </summary>
    public bool HasDeleteForecastValuesPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.ForecastListFunction_Import_DeleteForecastValues);

    public bool HasDeleteIngredientGeneralPricesPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_Import_DeleteGeneralIngredientPrices);

    public bool HasDeleteIngredientSitePricesPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_Import_DeleteSiteIngredientPrices);

    public bool HasDeleteIngredientCustomerPricesPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_Import_DeleteCustomerIngredientPrices);

    public bool HasDeleteConsumptionConstraintsPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_Import_DeleteConsumptionConstraints);

    /// <summary>
    /// A missing Settings object counts as unchecked, so both use-one-language options stay hidden.
    /// </summary>
    public bool ShowMainUseOneLanguageForAll => Entity.Settings?.ImportUpdateGeneralDescriptions ?? false;

    public bool ShowSubUseOneLanguageForAll => Entity.Settings?.ImportUpdateDescriptions ?? false;

    /// <summary>
    /// Forecast import becomes read-only while forecasts are merged into the recipe; without
    /// Settings it stays editable.
    /// </summary>
    public bool ImportForecastOnIsReadOnly => Entity.Settings?.MergeForecastsInRecipe ?? false;

    private bool _isGenerateReportChecked;
    public bool IsGenerateReportChecked
    {
        get => _isGenerateReportChecked;
        private set
        {
            if (_isGenerateReportChecked == value)
            {
                return;
            }

            _isGenerateReportChecked = value;
            OnPropertyChanged();
        }
    }

    private bool _isExportChecked;
    public bool IsExportChecked
    {
        get => _isExportChecked;
        private set
        {
            if (_isExportChecked == value)
            {
                return;
            }

            _isExportChecked = value;
            OnPropertyChanged();
        }
    }

    private bool _isGeneralReportReadOnly;
    /// <summary>
    /// Read-only states for the report and export options; only the class sets them.
    /// </summary>
    public bool IsGeneralReportReadOnly    
    {
        get => _isGeneralReportReadOnly;
        private set
        {
            if (_isGeneralReportReadOnly == value)
            {
                return;
            }

            _isGeneralReportReadOnly = value;
            OnPropertyChanged();
        }
    }

    private bool _isExportReadOnly;
    public bool IsExportReadOnly
    {
        get => _isExportReadOnly;
        private set
        {
            if (_isExportReadOnly == value)
            {
                return;
            }

            _isExportReadOnly = value;
            OnPropertyChanged();
        }
    }

    private bool _consumptionSettingsFormVisible;
    /// <summary>
    /// Visibility of the consumption settings form, paired with ConsumptionSettingsFormContext
    /// below.
    /// </summary>
    public bool ConsumptionSettingsFormVisible
    {
        get => _consumptionSettingsFormVisible;
        private set
        {
            if (_consumptionSettingsFormVisible == value)
            {
                return;
            }

            _consumptionSettingsFormVisible = value;
            OnPropertyChanged();
        }
    }

    private IConfigurationSettingTabViewModel _settingsViewModel;
    /// <summary>
    /// Tab view model for the configuration settings; a new instance raises PropertyChanged so the
    /// bound content is replaced.
    /// </summary>
    public IConfigurationSettingTabViewModel SettingsViewModel
    {
        get => _settingsViewModel;
        private set
        {
            if (Equals(_settingsViewModel, value))
            {
                return;
            }

            _settingsViewModel = value;
            OnPropertyChanged();
        }
    }

    private INorrorelFormContext _consumptionSettingsFormContext;
    public INorrorelFormContext ConsumptionSettingsFormContext
    {
        get => _consumptionSettingsFormContext;
        private set
        {
            if (Equals(_consumptionSettingsFormContext, value))
            {
                return;
            }

            _consumptionSettingsFormContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Prices appear only when ShowPrices is true and the user holds the matching show-prices
    /// function permission, checked separately for recipes and products.
    /// </summary>
    public bool ShowRecipePrices => ShowPrices && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices);

    public bool ShowProductPrices => ShowPrices && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices);

    private bool _isUpdateRecipesWithExceedingDeviationsChecked;
    public bool IsUpdateRecipesWithExceedingDeviationsChecked
    {
        get => _isUpdateRecipesWithExceedingDeviationsChecked;
        // IsSelectionRequired reads this flag, so it is notified before the flag itself.
        private set
        {
            if (_isUpdateRecipesWithExceedingDeviationsChecked == value)
            {
                return;
            }

            _isUpdateRecipesWithExceedingDeviationsChecked = value;
            OnPropertyChanged(nameof(IsSelectionRequired));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// For example, a checked flag outside a wizard gives false; only both together make the
    /// selection required.
    /// </summary>
    public bool IsSelectionRequired => IsUpdateRecipesWithExceedingDeviationsChecked && IsOpenedFromWizard;

    private bool _batchWeightNumericInputVisible;
    public bool BatchWeightNumericInputVisible
    {
        get => _batchWeightNumericInputVisible;
        private set
        {
            if (_batchWeightNumericInputVisible == value)
            {
                return;
            }

            _batchWeightNumericInputVisible = value;
            OnPropertyChanged();
        }
    }

    private ListSite? _site;
    /// <summary>
    /// Selected site; any reference change, including to or from null, raises PropertyChanged.
    /// </summary>
    public ListSite? Site
    {
        get => _site;
        set
        {
            if (Equals(_site, value))
            {
                return;
            }

            _site = value;
            OnPropertyChanged();
        }
    }

    private bool _recursiveUpdateRecalculateRecipePricesRequired;
    public bool RecursiveUpdateRecalculateRecipePricesRequired
    {
        get => _recursiveUpdateRecalculateRecipePricesRequired;
        // Notifies the visible and from-wizard properties because both are computed from this
        // flag.
        private set
        {
            if (_recursiveUpdateRecalculateRecipePricesRequired == value)
            {
                return;
            }
            _recursiveUpdateRecalculateRecipePricesRequired = value;
            OnPropertyChanged(nameof(RecursiveUpdateRecalculateRecipePricesVisible));
            OnPropertyChanged(nameof(RecursiveUpdateRecalculateRecipePricesRequiredFromWizard));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Needs both the recursive update settings to be visible and this option to be required; for
    /// example, visible settings with the flag false hide it.
    /// </summary>
    public bool RecursiveUpdateRecalculateRecipePricesVisible => RecursiveUpdateSettingsVisible && RecursiveUpdateRecalculateRecipePricesRequired;

    private bool _updateIngredientPricelistRequired;
    public bool UpdateIngredientPricelistRequired
    {
        get => _updateIngredientPricelistRequired;
        // Like the recipe price flag above, it also notifies the visible and from-wizard
        // properties that read it.
        private set
        {
            if (_updateIngredientPricelistRequired == value)
            {
                return;
            }
            _updateIngredientPricelistRequired = value;
            OnPropertyChanged(nameof(UpdateIngredientPriceListVisible));
            OnPropertyChanged(nameof(UpdateIngredientPricelistRequiredFromWizard));
            OnPropertyChanged();
        }
    }

    public bool UpdateIngredientPriceListVisible => RecursiveUpdateSettingsVisible && UpdateIngredientPricelistRequired;

    private bool _recursiveUpdateSaveIngredientPriceRequired;
    public bool RecursiveUpdateSaveIngredientPriceRequired
    {
        get => _recursiveUpdateSaveIngredientPriceRequired;
        // Only the matching visible property is refreshed here, along with the flag itself.
        private set
        {
            if (_recursiveUpdateSaveIngredientPriceRequired == value)
            {
                return;
            }

            _recursiveUpdateSaveIngredientPriceRequired = value;

            OnPropertyChanged(nameof(RecursiveUpdateSaveIngredientPriceVisible));
            OnPropertyChanged(nameof(RecursiveUpdateSaveIngredientPriceRequired));
        }
    }

    /// <summary>
    /// Shown only while the recursive update settings are visible and saving ingredient prices is
    /// required.
    /// </summary>
    public bool RecursiveUpdateSaveIngredientPriceVisible => RecursiveUpdateSettingsVisible && RecursiveUpdateSaveIngredientPriceRequired;

    private bool _updateIsSaveIngredientPricesEnabled;
    public bool UpdateIsSaveIngredientPricesEnabled
    {
        get => _updateIsSaveIngredientPricesEnabled;
        // Public setter, so the view can directly switch whether ingredient prices are saved.
        set
        {
            if (_updateIsSaveIngredientPricesEnabled == value)
            {
                return;
            }

            _updateIsSaveIngredientPricesEnabled = value;
            OnPropertyChanged();
        }
    }
}
