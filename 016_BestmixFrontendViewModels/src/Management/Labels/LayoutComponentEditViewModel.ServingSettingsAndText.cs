/*
 * Builds the edit forms for a layout component's serving-value settings, text-layout language and
 * serving preview settings, and keeps the view-model properties those forms read in sync.
 * InitForTextLayout prepares text layouts in a set order: it sets the flags, loads and sorts the
 * data languages, builds the language form, applies the current language through
 * TextContentLanguageSelected, and only then builds the preview form. Selection callbacks write
 * ids back onto LayoutSettingsServing or onto a LabelPrintSettings passed in by the caller. The
 * unit lookups are filtered from _availableUnits into weight units and volume units.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel : 
        EditViewModelBase<LayoutComponent>, 
        IHasTabIndexValidation,
        IHasVersionLinkedToProduct,
        IHasIncludedProductionOrders
    {
        /// <summary>
        /// Binds to Entity at access time. Holds the value selection, a required weight-unit
        /// lookup, a volume-base checkbox, a volume-unit lookup that depends on that checkbox, and
        /// the empty/zero display options.
        /// </summary>
        private INorrorelFormContext BuildServingValueSettingsFormContext()
        {
            // Indentation applied to the weight-unit field only; the volume-unit field uses its
            // own literal indentation.
            var nameColumnWidth = 40;
            var context = new NorrorelFormContext<LayoutComponent>();
            context.AddFieldTokenCheckedComboBox(NorrorelTranslateToken.Field_Value, x => x.LayoutSettingsServing.ValueSelectionEnums, DisplayWidth.Md, () => NorrorelEnum.GetAll<LayoutComponentServingValue>(),
                    (arg) =>
                    {
                        // A null selection becomes an empty list, so ValueSelectionEnums is never
                        // set to null, and OfType drops any item that is not a
                        // LayoutComponentServingValue.
                        LayoutSettingsServing.ValueSelectionEnums = arg?.OfType<LayoutComponentServingValue>().ToList() ?? new List<LayoutComponentServingValue>();
                        return Task.FromResult(true);
                    });
            // The lambda reads FilteredUnits each time it is invoked, so a later reassignment by
            // SetServingFilteredUnits is what the lookup sees.
            var unitContext = GridContextBuilder.CreateLookupEditContext(() => FilteredUnits)
                .WithSelectFromListButton(ServingLayoutUnitSelected);
            // Chained assignment sets all three hide flags to true.
            unitContext.HideEntitiesBlockedBySecurity
                = unitContext.HideLookupEditValueWhenNoPermission
                    = unitContext.HideSystemEntities = true;
            
            context.AddFieldLookupedit(BestmixToken.Field_AnalysisWeightUnit, x => x.LayoutSettingsServing.Unit, unitContext, 
                    DisplayWidth.Sm, ServingLayoutUnitSelected)
                .WithIndentation(nameColumnWidth)
                .WithIsRequired(true);
            
            context.AddFieldCheckBox(BestmixToken.Field_CalculateNutrientValuesOnVolumeBase, x => x.LayoutSettingsServing.CalculateOnVolumeBase, OnServingCalculateVolumeBaseChanged);
            
            // Unlike the weight-unit list, this list is computed once when the form is built, so
            // later changes to _availableUnits are not reflected in it.
            var filteredVolumeUnits = _availableUnits.Where(x => x.UnitType == BestmixUnitType.VolumeUnit).ToList();
            var volumeUnitContext = GridContextBuilder.CreateLookupEditContext(() => filteredVolumeUnits)
                .WithSelectFromListButton(ServingAnalysisLayoutAnalysisVolumeUnitSelected);
            volumeUnitContext.HideEntitiesBlockedBySecurity
                = volumeUnitContext.HideLookupEditValueWhenNoPermission
                    = volumeUnitContext.HideSystemEntities = true;
            
            // Visibility and the required rule use the same flag, so the volume unit is required
            // only while the field is shown.
            context.AddFieldLookupedit(BestmixToken.Field_AnalysisVolumeUnit, x => x.LayoutSettingsServing.AnalysisVolumeUnit, volumeUnitContext, 
                    DisplayWidth.Sm, ServingAnalysisLayoutAnalysisVolumeUnitSelected)
                .WithDynamicIsVisible(() => ServingAnalysisVolumeUnitIsVisible)
                .WithIndentation(25)
                .WithDynamicIsRequired(() => ServingAnalysisVolumeUnitIsVisible);
            
            context.AddFieldCheckBox(BestmixToken.Field_ShowNutrientsWithValueZero, x => x.LayoutSettingsServing.ShowNutrientsWithValueZero);
            context.AddFieldCheckBox(BestmixToken.Field_ShowNutrientsWithEmptyValues, x => x.LayoutSettingsServing.ShowNutrientsWithEmptyValues);
            context.AddFieldText(BestmixToken.Field_ReplaceEmptyValuesWith, x => x.LayoutSettingsServing.ReplaceEmptyValuesWith)
                .WithMaxLength(60);
            // Resolved lazily, so the form follows whichever instance Entity holds when it is
            // read.
            context.DynamicEntity = () => Entity;
            return context;
        }

        /// <summary>
        /// Turning volume base on fills AnalysisVolumeUnitId with the unit system's
        /// AnalysisVolumeUnitId from a new WorkingDataSet for the client context. Turning it off
        /// sets the id to null.
        /// </summary>
        private Task OnServingCalculateVolumeBaseChanged(bool arg)
        {
            LayoutSettingsServing.CalculateOnVolumeBase = arg;
            // Reads the value stored on the line above, so the flag has to be assigned first.
            LayoutSettingsServing.AnalysisVolumeUnitId = LayoutSettingsServing.CalculateOnVolumeBase
                ? new WorkingDataSet(ClientContext).UnitSystem.AnalysisVolumeUnitId
                : null;
            // Tells bindings that depend on ServingAnalysisVolumeUnitIsVisible to refresh, which
            // drives the visibility and required state of the volume-unit field.
            NotifyOfPropertyChange(nameof(ServingAnalysisVolumeUnitIsVisible));
            return Task.CompletedTask;
        }

        private bool _isTextLayoutComponent;
        public bool IsTextLayoutComponent
        {
            get => _isTextLayoutComponent;
            // Changes are also raised for CommandBarStyleType and IsTextContentTabVisible, because
            // IsTextContentTabVisible is computed from this flag.
            set
            {
                if (_isTextLayoutComponent == value) return;
                _isTextLayoutComponent = value;
                OnPropertyChanged(nameof(CommandBarStyleType));
                OnPropertyChanged(nameof(IsTextContentTabVisible));
                OnPropertyChanged(nameof(IsTextLayoutComponent));
            }
        }

        /// <summary>
        /// True only when the component is a text layout and the LayoutComponent_Tab_Content
        /// function permission is granted.
        /// </summary>
        public bool IsTextContentTabVisible => IsTextLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Content, false);

        private Task ServingAnalysisLayoutAnalysisVolumeUnitSelected(ListUnit arg)
        {
            // A null selection stores 0, not null.
            LayoutSettingsServing.AnalysisVolumeUnitId = arg?.Id ?? 0;
            return Task.CompletedTask;
        }

        private INorrorelFormContext _textLanguageFormContext;
        public INorrorelFormContext TextLanguageFormContext
        {
            get => _textLanguageFormContext;
            set
            {
                if (Equals(_textLanguageFormContext, value)) return;
                _textLanguageFormContext = value;
                OnPropertyChanged(nameof(TextLanguageFormContext));
            }
        }
        
        /// <summary>
        /// IsTextLayoutComponent is set before SelectedTabIndex because the tab choice reads
        /// IsTextContentTabVisible. A new entity, or one without the content-tab permission, opens
        /// on tab 0; otherwise it opens on tab 7.
        /// </summary>
        private async Task InitForTextLayout()
        {
            IsTextLayoutComponent = true;
            ShowPreviewPane = NorrorelApplication.CurrentApplication.IsInternalScope;
            SelectedTabIndex = Entity.IsNew || !IsTextContentTabVisible ? 0 : 7;
            LayoutSettingsText = Entity.LayoutSettingsText;
            // Creates preview settings when they are missing, so the entity and the
            // PreviewSettingsText property share one non-null instance.
            Entity.PreviewSettingsText ??= new PreviewSettingsText();
            PreviewSettingsText = Entity.PreviewSettingsText;
            var userLanguageIdOrDataSetLanguageId = ClientContext.CurrentDataLanguageId;
            // The text language is overwritten with the client's current data language on every
            // initialisation, whatever the entity held before.
            LayoutSettingsText.LanguageId = userLanguageIdOrDataSetLanguageId;
            
            var allLanguages = await ApiClient.GetListObjects<ListDataLanguage>(null, false);
            // Languages are ordered by DescriptionOrNoDescription, and the language lookups list
            // them in that order.
            AllDataLanguages = allLanguages.OrderBy(x => x.DescriptionOrNoDescription).ToList();
            TextLanguageFormContext = BuildTextLanguageFormContext();
            // Runs after the language form exists and before the preview form is built, using the
            // language left on LayoutSettingsText.
            await TextContentLanguageSelected(LayoutSettingsText.Language!);
            TextPreviewSettingsFormContext = BuildTextPreviewSettingsFormContext();
        }

        private LayoutSettingsText _layoutSettingsText;
        public LayoutSettingsText LayoutSettingsText 
        {
            get => _layoutSettingsText;
            set
            {
                if (Equals(_layoutSettingsText, value)) return;
                _layoutSettingsText = value;
                OnPropertyChanged(nameof(CommandBarStyleType));
                OnPropertyChanged(nameof(LayoutSettingsText));
            }
        }

        private PreviewSettingsText _previewSettingsText;
        public PreviewSettingsText PreviewSettingsText 
        {
            get => _previewSettingsText;
            set
            {
                if (Equals(_previewSettingsText, value)) return;
                _previewSettingsText = value;
                OnPropertyChanged(nameof(PreviewSettingsText));
            }
        }
        
        /// <summary>
        /// Binds to LayoutSettingsText rather than Entity. It holds a font-source enum lookup
        /// handled by OnUseFontFromTextEdited and a language lookup that calls
        /// TextContentLanguageSelected.
        /// </summary>
        private INorrorelFormContext BuildTextLanguageFormContext()
        {
            var context = new NorrorelFormContext<LayoutSettingsText>();

            context.AddFieldEnumLookup(BestmixToken.Field_UseFontFrom, 
                x => x.UseFontFromName, NorrorelEnum.GetAll<LayoutComponentUseFontFrom>(), 
                OnUseFontFromTextEdited, DisplayWidth.Sm, false);
            var filteredLanguagesGridContext = GridContextBuilder.CreateLookupEditContext(() => AllDataLanguages);
            context.AddFieldLookupedit(NorrorelTranslateToken.Field_Language, x => x.Language, filteredLanguagesGridContext,
                DisplayWidth.Sm, TextContentLanguageSelected)
                .WithHideClear();

            context.DynamicEntity = () => LayoutSettingsText;
            return context;
        }

        private INorrorelFormContext _textPreviewSettingsFormContext;
        public INorrorelFormContext TextPreviewSettingsFormContext 
        {
            get => _textPreviewSettingsFormContext;
            // Only this class can replace the context; changes are announced only when a different
            // instance is assigned.
            private set
            {
                if (Equals(_textPreviewSettingsFormContext, value)) return;
                _textPreviewSettingsFormContext = value;
                OnPropertyChanged(nameof(TextPreviewSettingsFormContext));
            }
        }

        /// <summary>
        /// NorrorelFormContext2 binds to the view model itself, so field paths start at x.Entity or
        /// x.PreviewSettingsServing. Every selection callback receives the PreviewSettingsServing
        /// property. The method is async because the product and version fields are added through
        /// an awaited call.
        /// </summary>
        private async Task<INorrorelFormContext> BuildServingPreviewSettingsFormContext()
        {
            var ctx = new NorrorelFormContext2<LayoutComponentEditViewModel>(this);

            // One lookup context serves both the nutrient set field and the RI nutrient set field.
            var nutrientSetLookupContext = GridContextBuilder.CreateLookupEditContext(() => AllNutrientSets)
                .WithSelectFromListButton((x) => NutrientSetSelected(x, PreviewSettingsServing));

            nutrientSetLookupContext.HideEntitiesBlockedBySecurity
                = nutrientSetLookupContext.HideLookupEditValueWhenNoPermission
                    = nutrientSetLookupContext.HideSystemEntities = true;

                ctx.AddFieldLookupedit(BestmixToken.Field_NutrientSet, x => x.Entity.PreviewSettingsServing.NutrientSet, nutrientSetLookupContext,
                    DisplayWidth.Sm,
                    true, x => NutrientSetSelected(x, PreviewSettingsServing));

                ctx.AddFieldLookupedit(BestmixToken.Field_NutrientSetForRi, x => x.Entity.PreviewSettingsServing.NutrientSetForRi, nutrientSetLookupContext,
                    DisplayWidth.Sm, false, x => NutrientSetForRiSelected(x, PreviewSettingsServing))
                    .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.LayoutComponent, 
                        BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_NutrientSetForRi), 
                        BestmixToken.Field_NutrientSetForRiInfo,
                        this));

                var productInfo = await ctx.AddGenericProductSelectionFields<LayoutComponentEditViewModel, LayoutComponent>(
                this, 
                x => x.Entity.PreviewSettingsServing.ProductMaster, 
                x => ProductMasterSelected(x, PreviewSettingsServing), 
                    x => VersionSelected(x, PreviewSettingsServing));
                // Widens the first field returned by the product selection helper.
                productInfo.Item1.DisplayWidth = DisplayWidth.Md;

                // Servings are shown by code and are required. The selection is written as ids
                // through ServingsSelected.
                ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_Serving, x => x.PreviewSettingsServing.Servings, DisplayWidth.Md,
                    () => AllServings, x => ServingsSelected(x, PreviewSettingsServing))
                    .WithDisplayMember(nameof(ListServing.Code))
                    .WithIsRequired();

                var filteredLanguagesGridContext = GridContextBuilder.CreateLookupEditContext(() => AllDataLanguages);
                
                ctx.AddFieldLookupedit(BestmixToken.Field_MainLanguage, x => x.Entity.PreviewSettingsServing.Language1, filteredLanguagesGridContext,
                    DisplayWidth.Sm,
                    true, x => Language1Selected(x, PreviewSettingsServing));
                
                ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages, x => x.Entity.PreviewSettingsServing.ExtraLanguages, DisplayWidth.Md,
                        () => AllDataLanguages, x => ExtraLanguagesSelected(x, PreviewSettingsServing))
                    .WithDisplayMember(nameof(ListDataLanguage.DescriptionOrNoDescription));
                ctx.AddFieldText(BestmixToken.Field_LanguageSeparator, x => x.PreviewSettingsServing.LanguageSeparator, DisplayWidth.Sm);
                ctx.AddFieldCheckBox(BestmixToken.Field_MarkMissingTranslations, x => x.PreviewSettingsServing.MarkMissingTranslations);
                // The decimal sign offers only GetOnlyDecimalSigns, while the thousand separator
                // below offers every BestmixDecimalSign; both are set to non-one-way binding.
                ctx.AddFieldEnumLookup(BestmixToken.Field_DecimalSign, x => x.PreviewSettingsServing.DecimalSign,
                    BestmixDecimalSign.GetOnlyDecimalSigns(), null, DisplayWidth.Sm)
                    .WithIsOneWayBinding(false);
                ctx.AddFieldEnumLookup(BestmixToken.Field_ThousandSeparator, x => x.PreviewSettingsServing.ThousandSeparator,
                        BestmixDecimalSign.GetAll(), null, DisplayWidth.Sm)
                    .WithIsOneWayBinding(false);
                return ctx;
        }

        /// <summary>
        /// Static, so it changes only the settings passed in. A null list gives an empty id
        /// collection and null items are skipped; for example, servings with ids 3 and 5 give [3,
        /// 5]. EntityIds is replaced with a new collection rather than changed in place.
        /// </summary>
        private static Task ServingsSelected(IEnumerable list, LabelPrintSettings previewSettings)
        {
            var servingIds = list?.Cast<ListServing>().Where(x => x != null).Select(x => x.Id).ToList();
            previewSettings.ServingIds.EntityIds = new NorrorelObservableCollection<int>(servingIds ?? new List<int>());
            return Task.CompletedTask;
        }

        private Task ServingLayoutUnitSelected(ListUnit arg)
        {
            // A null selection stores 0 as the unit id.
            LayoutSettingsServing.UnitId = arg?.Id ?? 0;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Keeps only weight units for the serving unit lookup; volume units are filtered
        /// separately when the form is built.
        /// </summary>
        private void SetServingFilteredUnits()
        {
            FilteredUnits = _availableUnits.Where(x => x.UnitType == BestmixUnitType.WeightUnit).ToList();
        }

        public string ContentText
        {
            get => _contentText;
            set
            {
                // Returns early when the value is unchanged, so no notification is raised and
                // nothing is written.
                if (string.Equals(_contentText, value)) return;
                _contentText = value;
                OnPropertyChanged(nameof(ContentText));
                // Writes to Content only when the value differs from the text already stored for
                // the current LanguageId. The write passes forceCopyToOthers as false and targets
                // only that language.
                if (value != LayoutSettingsText.Content.GetText(LayoutSettingsText.LanguageId))
                    LayoutSettingsText.Content.SetText(LayoutSettingsText.LanguageId, value, forceCopyToOthers: false);
            }
        }
    }
}
