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
    private NorrorelGridContext<TabSettingRow>? bycv;
    public NorrorelGridContext<TabSettingRow>? PostProcessingProductTabsGridContext
    {
        get => bycv;
        set
        {
            if (Equals(bycv, value))
            {
                return;
            }

            bycv = value;
            OnPropertyChanged();
        }
    }

    private bool bycw;
    public bool PriceModeIsEnabled
    {
        get => bycw;
        private set
        {
            if (bycw == value)
            {
                return;
            }

            bycw = value;
            OnPropertyChanged();
        }
    }

    private bool bycx;
    public bool PostProcessingAnalysisSiteVisible
    {
        get => bycx;
        set
        {
            if (bycx == value)
            {
                return;
            }

            bycx = value;
            OnPropertyChanged();
        }
    }

    private bool bycy;
    public bool PostProcessingPriceSiteVisible
    {
        get => bycy;
        set
        {
            if (bycy == value)
            {
                return;
            }

            bycy = value;
            OnPropertyChanged();
        }
    }

    private INorrorelFilter? bycz;
    public INorrorelFilter? PostProcessingActionsFilter
    {
        get => bycz;
        set
        {
            if (Equals(bycz, value))
            {
                return;
            }

            bycz = value;
            OnPropertyChanged();
        }
    }

    private bool byda;
    public bool IsPPMBMainGenerateRecipeItemReportsChecked
    {
        get => byda;
        private set
        {
            if (byda == value)
            {
                return;
            }

            byda = value;
            OnPropertyChanged();
        }
    }

    private bool bydb;
    public bool IsPPMBSubGenerateRecipeItemReportsChecked
    {
        get => bydb;
        private set
        {
            if (bydb == value)
            {
                return;
            }

            bydb = value;
            OnPropertyChanged();
        }
    }

    private bool bydc;
    public bool IsPPMBGenerateRecipePricesReportsChecked
    {
        get => bydc;
        private set
        {
            if (bydc == value)
            {
                return;
            }

            bydc = value;
            OnPropertyChanged();
        }
    }

    private bool bydd;
    public bool IsPPMBGenerateConsumptionReportsChecked
    {
        get => bydd;
        private set
        {
            if (bydd == value)
            {
                return;
            }

            bydd = value;
            OnPropertyChanged();
        }
    }

    private bool byde;
    public bool IsPPMBSaveAsIngredientPriceChecked
    {
        get => byde;
        private set
        {
            if (byde == value)
            {
                return;
            }

            byde = value;
            OnPropertyChanged();
        }
    }

    private bool bydf;
    public bool IsPPMBSubSaveAsIngredientPriceChecked
    {
        get => bydf;
        private set
        {
            if (bydf == value)
            {
                return;
            }

            bydf = value;
            OnPropertyChanged();
        }
    }

    private bool bydg;
    public bool IsPPMBSaveRecipePriceChecked
    {
        get => bydg;
        private set
        {
            if (bydg == value)
            {
                return;
            }

            bydg = value;
            OnPropertyChanged();
        }
    }

    private bool bydh;
    public bool IsPPMBSaveSubRecipePriceChecked
    {
        get => bydh;
        private set
        {
            if (bydh == value)
            {
                return;
            }

            bydh = value;
            OnPropertyChanged();
        }
    }

    private bool bydi;
    public bool IsPPMBSaveAsIngredientChecked
    {
        get => bydi;
        private set
        {
            if (bydi == value)
            {
                return;
            }

            bydi = value;
            OnPropertyChanged();
        }
    }

    private bool bydj;
    public bool IsPPMBSubSaveAsIngredientChecked
    {
        get => bydj;
        private set
        {
            if (bydj == value)
            {
                return;
            }

            bydj = value;
            OnPropertyChanged();
        }
    }

    private bool bydk;
    public bool IsPPMBExportMultiblendProjectChecked
    {
        get => bydk;
        private set
        {
            if (bydk == value)
            {
                return;
            }

            bydk = value;
            OnPropertyChanged();
        }
    }

    private List<BestmixIngredientSaveAs>? bydl;
    public List<BestmixIngredientSaveAs>? AnalysisModes
    {
        get => bydl;
        set
        {
            if (Equals(bydl, value))
            {
                return;
            }

            bydl = value;
            OnPropertyChanged();
        }
    }

    private List<BestmixIngredientSaveAs>? bydm;
    public List<BestmixIngredientSaveAs>? PriceModes
    {
        get => bydm;
        set
        {
            if (Equals(bydm, value))
            {
                return;
            }

            bydm = value;
            OnPropertyChanged();
        }
    }

    private bool bydn;
    /// <summary>
    /// Settings about export configuration of importing MB
    /// </summary>
    public bool OnlyJson
    {
        get => bydn;
        set
        {
            if (bydn == value)
            {
                return;
            }

            bydn = value;
            // Raises NotOnlyJson before OnlyJson; bindings to either side see the new value
            // because NotOnlyJson is computed from the field just set.
            OnPropertyChanged(nameof(NotOnlyJson));
            OnPropertyChanged(nameof(OnlyJson));
        }
    }

    /// <summary>
    /// Inverse of OnlyJson with no field of its own; it is notified only from the OnlyJson setter,
    /// so OnlyJson must not be changed by writing its field directly.
    /// </summary>
    public bool NotOnlyJson => !OnlyJson;

    /// <summary>
    /// Computed value; it is notified only when FieldIsRequired changes, so a change of
    /// IsOpenedFromWizard alone does not refresh it here.
    /// </summary>
    public bool FieldIsRequiredWizard => FieldIsRequired && IsOpenedFromWizard;

    private bool bydo;
    public bool FieldIsRequired
    {
        get => bydo;
        private set
        {
            if (bydo == value)
            {
                return;
            }

            bydo = value;
            // FieldIsRequired feeds several computed properties (required flags, CreateNew and the
            // template visibilities), so each is notified here. A new property computed from
            // FieldIsRequired or CreateNew must be added to this list or its binding goes stale.
            OnPropertyChanged(nameof(FieldIsRequiredWizard));
            OnPropertyChanged(nameof(AnimalTypeIsRequired));
            OnPropertyChanged(nameof(StatusIsRequired));
            OnPropertyChanged(nameof(AbsoluteRecipeTemplateIsRequired));
            // CreateNew only mirrors FieldIsRequired, and ShowAbsoluteRecipeTemplate and
            // ShowPercentualRecipeTemplate depend on CreateNew, so all three change together.
            OnPropertyChanged(nameof(CreateNew));
            OnPropertyChanged(nameof(ShowAbsoluteRecipeTemplate));
            OnPropertyChanged(nameof(ShowPercentualRecipeTemplate));
            OnPropertyChanged(nameof(FieldIsRequired));
        }
    }

    private bool bydp;
    public bool SecondFieldIsRequired
    {
        get => bydp;
        private set
        {
            if (bydp == value)
            {
                return;
            }

            bydp = value;
            // CreateSecondNew mirrors this flag and has no setter of its own, so it is notified
            // here.
            OnPropertyChanged(nameof(CreateSecondNew));
            OnPropertyChanged(nameof(SecondFieldIsRequired));
        }
    }

    private bool bydq;
    public bool LanguageIsRequired
    {
        get => bydq;
        private set
        {
            if (bydq == value)
            {
                return;
            }

            bydq = value;
            // LanguageIsReadOnly and ShowLanguage are computed from this flag and must be
            // refreshed with it.
            OnPropertyChanged(nameof(LanguageIsReadOnly));
            OnPropertyChanged(nameof(ShowLanguage));
            OnPropertyChanged(nameof(LanguageIsRequired));
        }
    }

    /// <summary>
    /// Requires all three conditions; outside the wizard the field is never required, whatever the
    /// layout.
    /// </summary>
    public bool AnimalTypeIsRequired => FieldIsRequired && IsExpLayout && IsOpenedFromWizard;

    /// <summary>
    /// Status is required only for the JSON and simple XML import layouts, and only in the wizard.
    /// </summary>
    public bool StatusIsRequired => FieldIsRequired && (IsJsonLayout || IsXmlSimpleLayout) && IsOpenedFromWizard;

    /// <summary>
    /// Unlike the other required flags, this one does not depend on FieldIsRequired; the site is
    /// required for every simple XML import opened from the wizard.
    /// </summary>
    public bool SiteIsRequired => IsXmlSimpleLayout && IsOpenedFromWizard;

    public bool AbsoluteRecipeTemplateIsRequired => FieldIsRequired && IsXmlSimpleLayout && IsOpenedFromWizard;

    private bool bydr;
    public bool IsUpdateDescriptionsNotAvailable
    {
        get => bydr;
        private set
        {
            if (bydr == value)
            {
                return;
            }

            bydr = value;
            OnPropertyChanged();
        }
    }

    private bool byds;
    public bool UpdateSubDescriptionsUncheckedManually
    {
        get => byds;
        private set
        {
            if (byds == value)
            {
                return;
            }

            byds = value;
            OnPropertyChanged();
        }
    }

    public bool CreateNew => FieldIsRequired;

    /// <summary>
    /// The absolute template is hidden for EXP and XF1 layouts even when CreateNew is true.
    /// </summary>
    public bool ShowAbsoluteRecipeTemplate => !IsExpLayout && !IsXF1Layout && CreateNew;

    /// <summary>
    /// The percentual template is hidden for the simple XML layout, which uses the absolute
    /// template instead.
    /// </summary>
    public bool ShowPercentualRecipeTemplate => !IsXmlSimpleLayout && CreateNew;

    public bool ShowSite => IsXmlSimpleLayout;

    public bool CreateSecondNew => SecondFieldIsRequired;

    public bool LanguageIsReadOnly => !LanguageIsRequired;

    private bool bydt;
    public bool DeleteParametersIsEnabled
    {
        get => bydt;
        set
        {
            if (bydt == value)
            {
                return;
            }

            bydt = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The layout check repeats ShowUnitSystem, so this is true only when the unit system is shown
    /// and the screen came from the wizard.
    /// </summary>
    public bool UnitSystemRequired => ShowUnitSystem && (IsExpLayout || IsXmlSimpleLayout || IsXF1Layout) && IsOpenedFromWizard;

    public bool ShowUnitSystem => IsXF1Layout || IsExpLayout || IsXmlSimpleLayout;

    /// <summary>
    /// Layout flags compare layout names, not objects. When Settings is null, the comparison is
    /// null against a name and gives false, so no layout flag is true.
    /// </summary>
    public bool IsJsonLayout => Entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name;

    public bool IsCSVLayout => Entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name;

    public bool IsExpLayout => Entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name;

    public bool IsXmlLayout => Entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXML.Name;

    public bool IsXmlSimpleLayout => Entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXMLSimple.Name;

    public bool IsXF1Layout => Entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name;

    /// <summary>
    /// Unlike the other layout flags, this one checks the export layout name, through the layout
    /// type's own helper.
    /// </summary>
    public bool IsBestmixConnectLayout => BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(Entity.Settings?.ExportFileLayoutName);

    public bool IsNotBestmixConnectLayout => !IsBestmixConnectLayout;

    public bool ShowRecipeMaterialConstraintType => IsExpLayout || IsXmlLayout || IsXF1Layout;

    public bool ShowUpdateConstraints => !IsXmlSimpleLayout;

    public bool ShowRecipeNutrientConstraintType => IsExpLayout || IsXF1Layout;

    public bool ShowProductMaterialConstraintType => IsExpLayout || IsXF1Layout;

    public bool ShowLanguage => (IsExpLayout || IsCSVLayout || IsXF1Layout) && LanguageIsRequired;

    public bool ShowExportLanguage => IsCSVLayout || IsExpLayout || IsXF1Layout;

    public bool ShowAnalysisBase => IsExpLayout || IsXF1Layout || IsCSVLayout;

    /// <summary>
    /// Shown only for an XF1 import whose material constraint type is Amount; for any other
    /// constraint type, the field stays hidden even for XF1.
    /// </summary>
    public bool ShowConstraintsInFile => IsXF1Layout && Entity.Settings?.MaterialConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name;

    /// <summary>
    /// These export flags check ExportFileLayoutName, while the unsuffixed Is...Layout flags check
    /// the import layout.
    /// </summary>
    public bool IsXF1ExportLayout => Entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name;

    public bool IsJsonExportLayout => Entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name;

    public bool IsJsonOrBestmixConnectExportLayout => IsJsonExportLayout || IsBestmixConnectLayout;

    private bool bydu;
    public bool ShowProductConstraintsImport
    {
        get => bydu;
        set
        {
            if (bydu == value)
            {
                return;
            }

            bydu = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Any one of the three Multiblend feature levels is enough.
    /// </summary>
    public bool HasRequiredMultiblendOption =>
        Permissions.HasFeature(BestmixFeature.MultiblendSilver) ||
        Permissions.HasFeature(BestmixFeature.MultiblendGold) ||
        Permissions.HasFeature(BestmixFeature.MultiblendPlatinum);

    /// <summary>
    /// The ingredient price list import fields need a Multiblend feature and a JSON or CSV import
    /// layout.
    /// </summary>
    public bool ShowImportIngredientPricelistFields => HasRequiredMultiblendOption && (IsJsonLayout || IsCSVLayout);

    public bool CanDeleteCustomerAnalysisValues => !IsCSVLayout;

    /// <summary>
    /// Requires the recipe import type and a JSON import layout. Entity is accessed with null
    /// checks here, but Settings is dereferenced without one.
    /// </summary>
    public bool ImportParameterSettingsAreVisible =>
        Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRecipes.Name &&
        Entity?.Settings.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name;

    /// <summary>
    /// True for every configuration type except the compendium rules import, including when Entity
    /// is null, because null differs from the name.
    /// </summary>
    public bool IncludeRegionalCulture => Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ImportCompendiumRules.Name;

    public bool HasDeleteForecastValuesPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.ForecastListFunction_Import_DeleteForecastValues);

    public bool HasDeleteIngredientGeneralPricesPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_Import_DeleteGeneralIngredientPrices);

    public bool HasDeleteIngredientSitePricesPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_Import_DeleteSiteIngredientPrices);

    public bool HasDeleteIngredientCustomerPricesPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_Import_DeleteCustomerIngredientPrices);

    public bool HasDeleteConsumptionConstraintsPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_Import_DeleteConsumptionConstraints);

    /// <summary>
    /// These default to false when Settings is null, so the single-language options stay hidden.
    /// </summary>
    public bool ShowMainUseOneLanguageForAll => Entity.Settings?.ImportUpdateGeneralDescriptions ?? false;

    public bool ShowSubUseOneLanguageForAll => Entity.Settings?.ImportUpdateDescriptions ?? false;

    /// <summary>
    /// When forecasts are merged into the recipe, the import-forecast option becomes read-only.
    /// </summary>
    public bool ImportForecastOnIsReadOnly => Entity.Settings?.MergeForecastsInRecipe ?? false;

    private bool bydv;
    public bool IsGenerateReportChecked
    {
        get => bydv;
        private set
        {
            if (bydv == value)
            {
                return;
            }

            bydv = value;
            OnPropertyChanged();
        }
    }

    private bool bydw;
    public bool IsExportChecked
    {
        get => bydw;
        private set
        {
            if (bydw == value)
            {
                return;
            }

            bydw = value;
            OnPropertyChanged();
        }
    }

    private bool bydx;
    public bool IsGeneralReportReadOnly    
    {
        get => bydx;
        private set
        {
            if (bydx == value)
            {
                return;
            }

            bydx = value;
            OnPropertyChanged();
        }
    }

    private bool bydy;
    public bool IsExportReadOnly
    {
        get => bydy;
        private set
        {
            if (bydy == value)
            {
                return;
            }

            bydy = value;
            OnPropertyChanged();
        }
    }

    private bool bydz;
    public bool ConsumptionSettingsFormVisible
    {
        get => bydz;
        private set
        {
            if (bydz == value)
            {
                return;
            }

            bydz = value;
            OnPropertyChanged();
        }
    }

    private IConfigurationSettingTabViewModel byea;
    public IConfigurationSettingTabViewModel SettingsViewModel
    {
        get => byea;
        private set
        {
            if (Equals(byea, value))
            {
                return;
            }

            byea = value;
            OnPropertyChanged();
        }
    }

    private INorrorelFormContext byeb;
    public INorrorelFormContext ConsumptionSettingsFormContext
    {
        get => byeb;
        private set
        {
            if (Equals(byeb, value))
            {
                return;
            }

            byeb = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Price visibility needs both the general ShowPrices flag and the function permission for the
    /// recipe or product.
    /// </summary>
    public bool ShowRecipePrices => ShowPrices && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices);

    public bool ShowProductPrices => ShowPrices && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices);

    private bool byec;
    public bool IsUpdateRecipesWithExceedingDeviationsChecked
    {
        get => byec;
        private set
        {
            if (byec == value)
            {
                return;
            }

            byec = value;
            // IsSelectionRequired is computed from this flag and from IsOpenedFromWizard, so it is
            // refreshed before this property.
            OnPropertyChanged(nameof(IsSelectionRequired));
            OnPropertyChanged();
        }
    }

    public bool IsSelectionRequired => IsUpdateRecipesWithExceedingDeviationsChecked && IsOpenedFromWizard;

    private bool byed;
    public bool BatchWeightNumericInputVisible
    {
        get => byed;
        private set
        {
            if (byed == value)
            {
                return;
            }

            byed = value;
            OnPropertyChanged();
        }
    }

    private ListSite? byee;
    public ListSite? Site
    {
        get => byee;
        set
        {
            if (Equals(byee, value))
            {
                return;
            }

            byee = value;
            OnPropertyChanged();
        }
    }

    private bool byef;
    public bool RecursiveUpdateRecalculateRecipePricesRequired
    {
        get => byef;
        private set
        {
            if (byef == value)
            {
                return;
            }
            byef = value;
            // Visibility and the wizard-required flag depend on this value and are notified with
            // it. They also depend on RecursiveUpdateSettingsVisible, so a change there needs its
            // own notifications.
            OnPropertyChanged(nameof(RecursiveUpdateRecalculateRecipePricesVisible));
            OnPropertyChanged(nameof(RecursiveUpdateRecalculateRecipePricesRequiredFromWizard));
            OnPropertyChanged();
        }
    }

    public bool RecursiveUpdateRecalculateRecipePricesVisible => RecursiveUpdateSettingsVisible && RecursiveUpdateRecalculateRecipePricesRequired;

    private bool byeg;
    public bool UpdateIngredientPricelistRequired
    {
        get => byeg;
        private set
        {
            if (byeg == value)
            {
                return;
            }
            byeg = value;
            // Same pattern as the recalculate flag above: dependent visibility and wizard flags
            // are refreshed along with this one.
            OnPropertyChanged(nameof(UpdateIngredientPriceListVisible));
            OnPropertyChanged(nameof(UpdateIngredientPricelistRequiredFromWizard));
            OnPropertyChanged();
        }
    }

    public bool UpdateIngredientPriceListVisible => RecursiveUpdateSettingsVisible && UpdateIngredientPricelistRequired;

    private bool byeh;
    public bool RecursiveUpdateSaveIngredientPriceRequired
    {
        get => byeh;
        private set
        {
            if (byeh == value)
            {
                return;
            }

            byeh = value;

            // Only the visibility property depends on this flag; unlike the two flags above, it
            // has no wizard-specific variant to notify.
            OnPropertyChanged(nameof(RecursiveUpdateSaveIngredientPriceVisible));
            OnPropertyChanged(nameof(RecursiveUpdateSaveIngredientPriceRequired));
        }
    }

    public bool RecursiveUpdateSaveIngredientPriceVisible => RecursiveUpdateSettingsVisible && RecursiveUpdateSaveIngredientPriceRequired;

    private bool byei;
    public bool UpdateIsSaveIngredientPricesEnabled
    {
        get => byei;
        set
        {
            if (byei == value)
            {
                return;
            }

            byei = value;
            OnPropertyChanged();
        }
    }
}
