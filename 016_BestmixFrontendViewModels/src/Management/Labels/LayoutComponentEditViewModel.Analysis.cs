/*
 * Sets up the analysis-format and allergen-preview parts of the layout component edit view model:
 * form and grid contexts for parameters, value settings, font, column order and preview settings,
 * plus the flags that decide which tabs and fields are visible. InitForAnalysisLayout drives the
 * setup. It switches analysis mode on, copies the entity's analysis settings into view-model
 * properties, loads lookup lists through ApiClient, builds the contexts, and then fills column
 * orders and version lookups. Visibility properties are computed from the mode flag, function
 * permissions and the stored format strings. Setters and selection callbacks raise change
 * notifications for every property derived from the value they change, so bound controls re-read
 * them.
 */
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using System.Linq.Expressions;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Frontend.ViewModels.Builders;
using Jaldatia.Launcher.Shared;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation, IHasVersionLinkedToProduct, IHasIncludedProductionOrders
    {
        private async Task<INorrorelFormContext> BuildAllergensPreviewSettingsFormContext()
        {
            // The context is typed on the view model itself, so its field lambdas reach the entity
            // through x.Entity while the last two fields bind to the view model's
            // PreviewSettingsAllergens property directly.
            var ctx = new NorrorelFormContext2<LayoutComponentEditViewModel>(this);
            // The allergen sets are passed as a delegate, not as a list. The same
            // AllergenSetSelected handler serves both the select-from-list button and the field's
            // change callback below.
            NorrorelGridContext<ListAllergenSet> allergenSetGridContext = GridContextBuilder.CreateLookupEditContext<ListAllergenSet>(() => AllAllergenSets).WithSelectFromListButton(AllergenSetSelected);
            ctx.AddFieldLookupedit(BestmixToken.Field_AllergenSet, x => x.Entity.PreviewSettingsAllergens.AllergenSet, allergenSetGridContext, DisplayWidth.W300, true, AllergenSetSelected);
            // The product and version callbacks receive PreviewSettingsAllergens as their target.
            // Item1 of the returned tuple is the product field, which is widened to W600 after it
            // is created.
            var productFields = await ctx.AddGenericProductSelectionFields<LayoutComponentEditViewModel, LayoutComponent>(this, x => x.Entity.PreviewSettingsAllergens.ProductMaster, x => ProductMasterSelected(x, PreviewSettingsAllergens), x => VersionSelected(x, PreviewSettingsAllergens));
            productFields.Item1.DisplayWidth = DisplayWidth.W600;

            NorrorelGridContext<ListDataLanguage> dataLanguageGridContext = GridContextBuilder.CreateLookupEditContext<ListDataLanguage>(() => AllDataLanguages);
            ctx.AddFieldLookupedit(BestmixToken.Field_MainLanguage, x => x.Entity.PreviewSettingsAllergens.Language1, dataLanguageGridContext, DisplayWidth.W300, true, x => Language1Selected(x, PreviewSettingsAllergens));
            // Extra languages use a checked combo box over the same AllDataLanguages source as the
            // main language and are shown by DescriptionOrNoDescription.
            ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages, x => x.Entity.PreviewSettingsAllergens.ExtraLanguages, DisplayWidth.W600, () => AllDataLanguages, x => ExtraLanguagesSelected(x, PreviewSettingsAllergens)).WithDisplayMember(nameof(ListDataLanguage.DescriptionOrNoDescription));

            ctx.AddFieldText(BestmixToken.Field_LanguageSeparator, x => x.PreviewSettingsAllergens.LanguageSeparator);
            ctx.AddFieldCheckBox(BestmixToken.Field_MarkMissingTranslations, x => x.PreviewSettingsAllergens.MarkMissingTranslations);
            return ctx;
        }

        private Task AllergenSetSelected(ListAllergenSet arg)
        {
            // A cleared selection arrives as null and is stored as id 0. Picking a set with Id 7
            // stores 7.
            PreviewSettingsAllergens.AllergenSetId = arg?.Id ?? 0;
            return Task.CompletedTask;
        }

        // ── Analysis-Format ──────────────────────────────────────────────────────

        private bool _isAnalysisLayoutComponent;
        /// <summary>
        /// Turning analysis mode on or off changes every tab visibility flag, because each one
        /// starts with a check of this value. The early return on an unchanged value suppresses
        /// redundant notifications.
        /// </summary>
        public bool IsAnalysisLayoutComponent
        {
            get => _isAnalysisLayoutComponent;
            set
            {
                if (_isAnalysisLayoutComponent == value) return;
                _isAnalysisLayoutComponent = value;
                NotifyOfPropertyChange(() => IsAnalysisParametersTabVisible);
                NotifyOfPropertyChange(() => IsAnalysisColumnOrderGridVisible);
                NotifyOfPropertyChange(() => IsAnalysisValueSettingsTabVisible);
                NotifyOfPropertyChange(() => IsAnalysisFontTabVisible);
                NotifyOfPropertyChange(() => IsAnalysisLayoutComponent);
            }
        }

        private LayoutSettingsAnalysis _layoutSettingsAnalysis;
        /// <summary>
        /// Replacing the settings object notifies every derived property that reads from it. Edits
        /// made inside the existing object raise nothing here; SetAnalysisFormat and
        /// OnPrintGuaranteedAnalysisChanged notify for those.
        /// </summary>
        public LayoutSettingsAnalysis LayoutSettingsAnalysis
        {
            get => _layoutSettingsAnalysis;
            set
            {
                if (Equals(_layoutSettingsAnalysis, value)) return;
                _layoutSettingsAnalysis = value;
                NotifyOfPropertyChange(() => IsNutrientFieldVisible);
                NotifyOfPropertyChange(() => IsAnalysisContinuousFormat);
                NotifyOfPropertyChange(() => IsAnalysisColumnsFormat);
                NotifyOfPropertyChange(() => IsAnalysisColumnOrderGridVisible);
                NotifyOfPropertyChange(() => ShowGuaranteedExtraText);
                NotifyOfPropertyChange(() => AnalysisVolumeUnitIsVisible);
                NotifyOfPropertyChange(() => LayoutSettingsAnalysis);
            }
        }

        private PreviewSettingsAnalysis _previewSettingsAnalysis;
        /// <summary>
        /// Only RecognitionNumberFieldsVisible depends on this object, so it is the only derived
        /// property notified.
        /// </summary>
        public PreviewSettingsAnalysis PreviewSettingsAnalysis
        {
            get => _previewSettingsAnalysis;
            set
            {
                if (Equals(_previewSettingsAnalysis, value)) return;
                _previewSettingsAnalysis = value;
                NotifyOfPropertyChange(() => RecognitionNumberFieldsVisible);
                NotifyOfPropertyChange(() => PreviewSettingsAnalysis);
            }
        }

        /// <summary>
        /// Analysis mode alone is not enough; the user also needs the function permission for the
        /// parameters tab.
        /// </summary>
        public bool IsAnalysisParametersTabVisible
        {
            get => IsAnalysisLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Parameters, false);
        }

        public bool IsAnalysisValueSettingsTabVisible
        {
            get => IsAnalysisLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_ValueSettings, false);
        }

        public bool IsAnalysisFontTabVisible
        {
            get => IsAnalysisLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Font, false);
        }

        public bool IsAnalysisColumnOrderGridVisible
        {
            // The column order grid requires both the parameters tab and the Columns format. For
            // example, if the permission is missing, the grid stays hidden even in Columns format.
            get => IsAnalysisParametersTabVisible && IsAnalysisColumnsFormat;
        }

        private List<ListUnit> _filteredUnits;
        /// <summary>
        /// Assigning a new list always notifies, even when its contents match, because
        /// List&lt;T&gt; equality compares references.
        /// </summary>
        public List<ListUnit> FilteredUnits
        {
            get => _filteredUnits;
            private set
            {
                if (Equals(_filteredUnits, value)) return;
                _filteredUnits = value;
                NotifyOfPropertyChange(() => FilteredUnits);
            }
        }

        private INorrorelFormContext _analysisParametersFormContext;
        /// <summary>
        /// The form and grid context properties have private setters and notify on replacement, so
        /// the view picks up contexts assigned during InitForAnalysisLayout.
        /// </summary>
        public INorrorelFormContext AnalysisParametersFormContext
        {
            get => _analysisParametersFormContext;
            private set
            {
                if (Equals(_analysisParametersFormContext, value)) return;
                _analysisParametersFormContext = value;
                NotifyOfPropertyChange(() => AnalysisParametersFormContext);
            }
        }

        private INorrorelFormContext _analysisValueSettingsFormContext;
        public INorrorelFormContext AnalysisValueSettingsFormContext
        {
            get => _analysisValueSettingsFormContext;
            private set
            {
                if (Equals(_analysisValueSettingsFormContext, value)) return;
                _analysisValueSettingsFormContext = value;
                NotifyOfPropertyChange(() => AnalysisValueSettingsFormContext);
            }
        }

        private INorrorelFormContext _analysisFontFormContext;
        public INorrorelFormContext AnalysisFontFormContext
        {
            get => _analysisFontFormContext;
            private set
            {
                if (Equals(_analysisFontFormContext, value)) return;
                _analysisFontFormContext = value;
                NotifyOfPropertyChange(() => AnalysisFontFormContext);
            }
        }

        private NorrorelGridContext<LayoutComponentColumnOrder> _analysisColumnOrderGridContext;
        public NorrorelGridContext<LayoutComponentColumnOrder> AnalysisColumnOrderGridContext
        {
            get => _analysisColumnOrderGridContext;
            private set
            {
                if (Equals(_analysisColumnOrderGridContext, value)) return;
                _analysisColumnOrderGridContext = value;
                NotifyOfPropertyChange(() => AnalysisColumnOrderGridContext);
            }
        }

        private INorrorelFormContext _analysisPreviewSettingsFormContext;
        public INorrorelFormContext AnalysisPreviewSettingsFormContext
        {
            get => _analysisPreviewSettingsFormContext;
            private set
            {
                if (Equals(_analysisPreviewSettingsFormContext, value)) return;
                _analysisPreviewSettingsFormContext = value;
                NotifyOfPropertyChange(() => AnalysisPreviewSettingsFormContext);
            }
        }

        /// <summary>
        /// The format flags compare stored name strings with the Name of the matching enum-like
        /// value. A null settings object makes the left-hand side null.
        /// </summary>
        public bool IsNutrientFieldVisible { get => LayoutSettingsAnalysis?.NutrientBase == LayoutComponentNutrientBase.PerNutrient.Name; }
        public bool IsAnalysisContinuousFormat { get => LayoutSettingsAnalysis?.Format == LayoutComponentFormat.Continuous.Name; }
        public bool IsAnalysisColumnsFormat { get => LayoutSettingsAnalysis?.Format == LayoutComponentFormat.Columns.Name; }
        /// <summary>
        /// The guaranteed extra texts appear only when PrintGuaranteedAnalysis is InOneColumn and
        /// the format is Columns. InOneColumn with the Continuous format yields false.
        /// </summary>
        public bool ShowGuaranteedExtraText { get => LayoutSettingsAnalysis?.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InOneColumn.Name && IsAnalysisColumnsFormat; }
        /// <summary>
        /// These two flags read a boolean from the current settings objects directly, with no
        /// null-conditional access.
        /// </summary>
        public bool AnalysisVolumeUnitIsVisible { get => LayoutSettingsAnalysis.CalculateOnVolumeBase; }
        public bool RecognitionNumberFieldsVisible { get => PreviewSettingsAnalysis.PrintRecognitionNumber; }

        /// <summary>
        /// The order of steps matters. The lists are loaded before the contexts are built and
        /// before SetFilteredUnits runs, and the column order grid context exists before its orders
        /// and buttons are set up.
        /// </summary>
        private async Task InitForAnalysisLayout()
        {
            // The flag is set before the tab index is chosen, because that choice reads
            // IsAnalysisParametersTabVisible. A new entity, or a user without the tab permission,
            // starts on tab 0; otherwise tab 1 is selected.
            IsAnalysisLayoutComponent = true;
            // These assignments go through the property setters, which raise the visibility
            // notifications for the loaded settings.
            LayoutSettingsAnalysis = Entity.LayoutSettingsAnalysis;
            PreviewSettingsAnalysis = Entity.PreviewSettingsAnalysis;

            // Parameters-Tab ist zuerst sichtbar, wenn er sichtbar sein soll; sonst ein anderer Tab
            SelectedTabIndex = (Entity.IsNew || !IsAnalysisParametersTabVisible) ? 0 : 1;

            // Units, nutrients and nutrient sets are fetched one after another, each awaited
            // before the next request starts.
            _availableUnits = await ApiClient.GetListObjects<ListUnit>();
            _availableNutrients = await ApiClient.GetListObjects<ListNutrient>();
            AllNutrientSets = await ApiClient.GetListObjects<ListNutrientSet>();

            AnalysisParametersFormContext = BuildAnalysisParametersFormContext();
            AnalysisColumnOrderGridContext = BuildAnalysisColumnOrderGridContext();
            AnalysisValueSettingsFormContext = BuildAnalysisValueSettingsFormContext();
            // The font context is built from LayoutSettingsAnalysis, so it relies on the
            // assignment made a few lines above.
            AnalysisFontFormContext = this.BuildFontFormContext(LayoutSettingsAnalysis);

            SetFilteredUnits();

            // Culture properties are loaded only for a newly created entity.
            if (IsNewlyCreatedEntity)
                await LoadCurrentCultureProperties();

            IList<ListDataLanguage> list = await ApiClient.GetListObjects<ListDataLanguage>();
            // The languages are sorted by DescriptionOrNoDescription before the preview settings
            // form is built on top of them.
            AllDataLanguages = list.OrderBy(x => x.DescriptionOrNoDescription).ToList();
            AnalysisPreviewSettingsFormContext = await BuildAnalysisPreviewSettingsFormContext();

            PopulateColumnOrdersAnalysis();
            // The buttons are attached to the grid context created above, after the column orders
            // have been populated.
            CreateColumnOrderButtons(AnalysisColumnOrderGridContext);
            // The versions lookup is filled for the analysis preview settings, just as the
            // allergen form routes its callbacks to PreviewSettingsAllergens.
            await FillVersionsLookup(PreviewSettingsAnalysis);
        }

        /// <summary>
        /// The form binds to LayoutComponent, with field paths through
        /// Entity.LayoutSettingsAnalysis. Its dynamic visibility lambdas read the view-model flags
        /// each time they are evaluated, so dependent fields show or hide with the chosen format.
        /// </summary>
        private INorrorelFormContext BuildAnalysisParametersFormContext()
        {
            // The column count spin accepts 1 to 10. Every format-dependent field is indented by
            // 25 to set it under the field that controls it.
            int minNumberOfColumns = 1;
            int maxNumberOfColumns = 10;
            int indent = 25;

            var ctx = new NorrorelFormContext<LayoutComponent>();
            // Changing the format goes through SetAnalysisFormat, which stores the name and
            // notifies the dependent flags.
            ctx.AddFieldEnumLookup<LayoutComponent, LayoutComponentFormat>(
                label: BestmixToken.Field_Format,
                enumNameProperty: x => x.LayoutSettingsAnalysis.Format,
                enumList: LayoutComponentFormat.GetAll<LayoutComponentFormat>(),
                selectedItemChanged: SetAnalysisFormat, displayWidth: DisplayWidth.Auto);
            // Felder, die sichtbar sind, wenn durchlaufendes Format gesetzt ist
            ctx.AddFieldText(BestmixToken.Field_Delimiter, x => x.LayoutSettingsAnalysis.Delimiter)
                .WithIndentation(indent)
                .WithDynamicIsVisible(() => IsAnalysisContinuousFormat);
            // The end delimiter is multi-language, unlike the plain-text delimiter and end
            // character fields around it.
            ctx.AddFieldMultiLanguage(BestmixToken.Field_EndDelimiter, x => x.LayoutSettingsAnalysis.EndDelimiter)
                .WithIndentation(indent)
                .WithDynamicIsVisible(() => IsAnalysisContinuousFormat);
            ctx.AddFieldText(BestmixToken.Field_EndCharacter, x => x.LayoutSettingsAnalysis.EndCharacter)
                .WithIndentation(indent)
                .WithDynamicIsVisible(() => IsAnalysisContinuousFormat);
            // Field order has no selection callback. WithIsOneWayBinding(false) is set on it, as
            // it is on the nutrient description lookup.
            ctx.AddFieldEnumLookup<LayoutComponent, LayoutComponentFieldOrder>(
                    label: BestmixToken.Field_FieldOrder,
                    enumNameProperty: x => x.LayoutSettingsAnalysis.FieldOrder,
                    enumList: LayoutComponentFieldOrder.GetAll<LayoutComponentFieldOrder>(), selectedItemChanged: null, displayWidth: DisplayWidth.Auto)
                .WithIndentation(indent)
                .WithDynamicIsVisible(() => IsAnalysisContinuousFormat)
                .WithIsOneWayBinding(false);

            // Felder, die sichtbar sind, wenn tabellarisches Format gesetzt ist
            ctx.AddFieldNumericSpin(BestmixToken.Field_NumberOfColumns, x => x.LayoutSettingsAnalysis.NumberOfColumns,
                    Norrorel.Framework.Enums.DisplayWidth.Small, minValue: minNumberOfColumns, maxValue: maxNumberOfColumns)
                .WithIndentation(indent)
                .WithDynamicIsVisible(() => IsAnalysisColumnsFormat);
            // Separate language columns, like the column count, is shown only in the Columns
            // format.
            ctx.AddFieldCheckBox(BestmixToken.Field_SeparateLanguageColumns, x => x.LayoutSettingsAnalysis.SeparateLanguageColumns)
                .WithIndentation(indent)
                .WithDynamicIsVisible(() => IsAnalysisColumnsFormat);
            // The form resolves its entity through this delegate, so each evaluation sees whatever
            // Entity holds at that moment.
            ctx.DynamicEntity = () => Entity;

            ctx.AddFieldEnumLookup<LayoutComponent, LayoutComponentNutrientDescription>(BestmixToken.Field_NutrientDescription, x => x.LayoutSettingsAnalysis.NutrientDescription,
                LayoutComponentNutrientDescription.GetAll<LayoutComponentNutrientDescription>(), null, DisplayWidth.Auto).WithIsOneWayBinding(false);
            // The guaranteed-analysis choice goes through OnPrintGuaranteedAnalysisChanged,
            // because it also affects the column orders.
            ctx.AddFieldEnumLookup<LayoutComponent, LayoutComponentPrintGuaranteedAnalysis>(BestmixToken.Field_PrintGuaranteedAnalysis, x => x.LayoutSettingsAnalysis.PrintGuaranteedAnalysis,
                 LayoutComponentPrintGuaranteedAnalysis.GetAll<LayoutComponentPrintGuaranteedAnalysis>(), OnPrintGuaranteedAnalysisChanged, DisplayWidth.Auto)
                .WithDynamicIsVisible(() => IsAnalysisColumnsFormat);
            // The minimum and maximum extra texts follow ShowGuaranteedExtraText, so they need
            // both InOneColumn and the Columns format.
            ctx.AddFieldMultiLanguage(BestmixToken.Field_MinGuaranteedExtraText, x => x.LayoutSettingsAnalysis.MinGuaranteedExtraText)
                .WithIndentation(indent)
                .WithDynamicIsVisible(() => ShowGuaranteedExtraText);
            ctx.AddFieldMultiLanguage(BestmixToken.Field_MaxGuaranteedExtraText, x => x.LayoutSettingsAnalysis.MaxGuaranteedExtraText)
                .WithIndentation(indent)
                .WithDynamicIsVisible(() => ShowGuaranteedExtraText);
            // Declaring nutrient values is offered only in the Continuous format.
            ctx.AddFieldCheckBox(BestmixToken.Field_DeclareNutrientValues, x => x.LayoutSettingsAnalysis.DeclareNutrientValues)
                .WithDynamicIsVisible(() => IsAnalysisContinuousFormat);
            return ctx;
        }
        /// <summary>
        /// The new value is written to Entity.LayoutSettingsAnalysis, while the Show flags are
        /// cleared on the view-model settings object.
        /// </summary>
        private Task OnPrintGuaranteedAnalysisChanged(string printGuaranteedAnalysis)
        {
            Entity.LayoutSettingsAnalysis.PrintGuaranteedAnalysis = printGuaranteedAnalysis;
            // Any choice other than InTwoColumns hides both the guaranteed minimum and maximum
            // column orders. For example, choosing InOneColumn sets both Show flags to false
            // before the column orders are repopulated.
            if (printGuaranteedAnalysis != LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name)
            {
                LayoutSettingsAnalysis.GuaranteedMinimumColumnOrder.Show = false;
                LayoutSettingsAnalysis.GuaranteedMaximumColumnOrder.Show = false;
            }
            NotifyOfPropertyChange(() => ShowGuaranteedExtraText);
            // The column orders are rebuilt so the grid reflects the changed Show flags.
            PopulateColumnOrdersAnalysis();
            return Task.CompletedTask;
        }
        /// <summary>
        /// The format change notifies all four properties derived from Format, including the column
        /// order grid visibility and the guaranteed extra text flag.
        /// </summary>
        private Task SetAnalysisFormat(string format)
        {
            LayoutSettingsAnalysis.Format = format;
            NotifyOfPropertyChange(() => IsAnalysisContinuousFormat);
            NotifyOfPropertyChange(() => IsAnalysisColumnsFormat);
            NotifyOfPropertyChange(() => IsAnalysisColumnOrderGridVisible);
            NotifyOfPropertyChange(() => ShowGuaranteedExtraText);
            return Task.CompletedTask;
        }
    }
}
