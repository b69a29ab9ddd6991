// Other-generation declarations of ConfigurationSettingsViewModel members, moved here unchanged from the pieces .AddRecursiveUpdateSettings,
// .DoChangeHandlers, .PostProcessingForms and .ExportFileLayout (each block is marked with its piece); this file is left out of the build. Each piece declared its own
// IsOpenedFromWizard, wizard visibility/required flags, layout flags and fields; the compiled class keeps one declaration
// of each (mostly in .LayoutAndRequiredFlags/.ShowValueFlags/.OnInitialized, with notifying setters and the RecursiveUpdate*Required flags), so these duplicates with
// their own bodies could not build beside them. .ExportFileLayout's IsNotBestmixConnectLayout is built on
// BestmixImportExportFileLayoutType.IsNotBestmixConnectFileLayout, which exists nowhere.
// The main piece's (ConfigurationSettingsViewModel.cs) UseSharedFunctions, read from _sharedState.UseSharedSettings (which
// exists nowhere), is kept here too; the compiled class takes it from the constructor's useSharedFunctions (.ShowValueFlags).
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Form.Fields.FieldTypes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.Columns;
using Norrorel.Framework.Frontend.Commands;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.ViewModels.Enums;
using Norrorel.Framework.Frontend.ViewModels.Messaging;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dialogs;
using Bestmix.Frontend.ViewModels.ListObjectDialogs;
using Bestmix.Frontend.ViewModels.Wizard.ProductAnalysis;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Blobs;
using System;
using System.Collections;
using System.Collections.Generic;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.Core;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Classes.Wizard.Page;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Validators;
using Bestmix.Domain.Builders;
using Bestmix.Domain.Enums;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel
    {
        // From ConfigurationSettingsViewModel.AddRecursiveUpdateSettings.cs:
        /// <summary>
        /// Holds the UseTags switch and the default product tag folder id used when the user has no
        /// folder setting of their own.
        /// </summary>
        private readonly ApplicationSettings _appSettings;

        #region Properties

        public bool IsOpenedFromWizard { get; set; }

        public bool RecursiveUpdateRecalculateRecipePricesVisible
        {
            get => IsOpenedFromWizard || EntityOrListObject.IsRecursiveUpdateRecalculateRecipePrices;
        }

        public bool UpdateIngredientPriceListVisible
        {
            get => IsOpenedFromWizard || EntityOrListObject.IsUpdateIngredientPrices;
        }

        public bool RecursiveUpdateSaveIngredientPriceVisible
        {
            // Shown either with the recursive settings or, from the wizard, once ingredient prices
            // are being updated.
            get => RecursiveUpdateSettingsVisible || (IsOpenedFromWizard && EntityOrListObject.IsUpdateIngredientPrices);
        }

        public bool UpdateIsSaveIngredientPricesEnabled { get; set; }

        public bool UpdateIngredientPricelistRequiredFromWizard
        {
            get => IsOpenedFromWizard && EntityOrListObject.IsUpdateIngredientPrices;
        }

        public bool RecursiveUpdateRecalculateRecipePricesRequiredFromWizard
        {
            // Required only when the field is visible from the wizard and recipe price
            // recalculation is ticked, so a hidden field never blocks saving.
            get => IsOpenedFromWizard && UpdateIngredientPriceListVisible &&
                   EntityOrListObject.IsRecursiveUpdateRecalculateRecipePrices;
        }

        public bool RecursiveUpdatePostProcessingRequiredFromWizard
        {
            // From the wizard a post-processing configuration must be chosen as soon as recipe
            // prices or analyses are recalculated.
            get => IsOpenedFromWizard &&
                   (EntityOrListObject.IsRecursiveUpdateRecalculateRecipePrices || UpdateAnalysisFieldsVisible);
        }

        public bool RecursiveUpdatePostProcessingVisible
        {
            get => IsOpenedFromWizard || UpdateAnalysisFieldsVisible;
        }

        public bool UpdateAnalysisFieldsVisible
        {
            // Unlike the price flags this is false outside the wizard, so the analysis save option
            // and refresh checkbox are hidden there.
            get => IsOpenedFromWizard && EntityOrListObject.IsUpdateAnalysis;
        }

        public bool RecursiveUpdateSettingsVisible { get; set; }

        public NorrorelFilter<ListIngredientPricelist> UpdateIngredientPricelistsFilter { get; set; }

        public SharedProductTagsViewModelHelper SharedProductTags { get; set; }

        #endregion

        // From ConfigurationSettingsViewModel.DoChangeHandlers.cs:
        public bool IsOpenedFromWizard { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the field to save ingredient prices is enabled.
        /// </summary>
        public bool UpdateIsSaveIngredientPricesEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the field RecursiveUpdatePostProcessingRequired is required.
        /// </summary>
        public bool RecursiveUpdatePostProcessingRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the field UpdateAnalysisFieldsRequired is required.
        /// </summary>
        public bool UpdateAnalysisFieldsRequired { get; set; }

        public NorrorelFilter<ListIngredientPricelist> UpdateIngredientPricelistsFilter { get; set; } = null!;

        // From ConfigurationSettingsViewModel.PostProcessingForms.cs:
        /// <summary>
        /// Flags read by the dynamic visibility of the site lookups; both start hidden until a mode
        /// handler sets them.
        /// </summary>
        public bool PostProcessingAnalysisSiteVisible { get; set; } = false;
        public bool PostProcessingPriceSiteVisible { get; set; } = false;

        // From ConfigurationSettingsViewModel.ExportFileLayout.cs:
        private readonly WorkingDataSet _wds;
        private readonly INorrorelViewModel _parentViewModel;
        private readonly ISharedConfiguration _sharedState;

        private NorrorelFormField<ListUnit> _exportCurrency;
        private NorrorelFormField<ListUnit> _exportPriceWeightUnit;

        public bool IsOpenedFromWizard { get; set; }
        public bool OnlyJson { get; set; }
        public bool IsCSVLayout => Entity?.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.CSV.Name;
        public bool IsExpLayout => Entity?.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Export.Name;
        public bool IsXmlLayout => Entity?.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XML.Name;
        public bool IsXF1Layout => Entity?.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name;

        public bool IsBestmixConnectLayout => BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(Entity?.Settings?.ImportFileLayoutName) ||
                                              BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(Entity?.Settings?.ExportFileLayoutName);

        public bool IsNotBestmixConnectLayout => BestmixImportExportFileLayoutType.IsNotBestmixConnectFileLayout(Entity?.Settings?.ImportFileLayoutName) ||
                                                 BestmixImportExportFileLayoutType.IsNotBestmixConnectFileLayout(Entity?.Settings?.ExportFileLayoutName);


        public bool ShowExportLanguage => IsOpenedFromWizard ||
                                          IsExportCSVLayout ||
                                          IsExpLayout ||
                                          IsXmlLayout ||
                                          IsXF1Layout;

        public bool IsXF1ExportLayout => Entity?.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name;

        public bool IsJsonExportLayout => Entity?.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name;

        public bool ShowSiteAnalysisValuesExport { get; set; }
        public bool ShowCustomerAnalysisValuesExport { get; set; }

        public bool IsExportCSVLayout => Entity?.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.CSV.Name;

        // From ConfigurationSettingsViewModel.cs:
        /// <summary>
        /// True only when a shared configuration state was supplied and it asks for shared
        /// settings; a null shared state counts as not shared, so callers need no separate null
        /// check.
        /// </summary>
        private bool UseSharedFunctions => (_sharedState != null && _sharedState.UseSharedSettings);
    }
}
