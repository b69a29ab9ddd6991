/*
 * Edits and previews a conditional-text layout component and prepares the preview settings form
 * used for compositions. InitForConditionalTextLayout sets up the conditional-text state in a
 * fixed order: flag, tab, settings objects, language, languages list, form contexts, grid,
 * validator, conditions control, content and versions. The language form and the
 * ContentConditionalText property both read and write the text of
 * LayoutSettingsConditionalText.Content for the current LanguageId. The validator's BeforeValidate
 * handler copies the conditions filter into the entity before each validation. Composition preview
 * fields chain a declaration set choice into the list of alternative sets offered.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Management.Common;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using System.Collections;
using System.Windows;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation,
        IHasVersionLinkedToProduct, IHasIncludedProductionOrders
    {
        private bool _isConditionalTextLayoutComponent;
        /// <summary>
        /// Setting this also raises change notifications for CommandBarStyleType and both
        /// tab-visibility properties, because their values depend on this flag and the view would
        /// otherwise show stale tabs and styles.
        /// </summary>
        public bool IsConditionalTextLayoutComponent
        {
            get => _isConditionalTextLayoutComponent;
            set
            {
                if (_isConditionalTextLayoutComponent == value)
                    return;

                _isConditionalTextLayoutComponent = value;
                OnPropertyChanged(nameof(CommandBarStyleType));
                OnPropertyChanged(nameof(IsConditionalTextContentTabVisible));
                OnPropertyChanged(nameof(IsConditionalTextConditionsTabVisible));
                OnPropertyChanged(nameof(IsConditionalTextLayoutComponent));
            }
        }

        /// <summary>
        /// True only for a conditional-text component whose user holds the content-tab permission.
        /// Passing throwExceptionIfNoPermission false makes a missing permission yield false
        /// instead of an exception.
        /// </summary>
        public bool IsConditionalTextContentTabVisible => IsConditionalTextLayoutComponent &&
                                                          Permissions.HasFunctionPermission(
                                                              BestmixFunctionPermission.LayoutComponent_Tab_Content,
                                                              throwExceptionIfNoPermission: false);

        public bool IsConditionalTextConditionsTabVisible => IsConditionalTextLayoutComponent &&
                                                             Permissions.HasFunctionPermission(
                                                                 BestmixFunctionPermission
                                                                     .LayoutComponent_Tab_Conditions,
                                                                 throwExceptionIfNoPermission: false);

        /// <summary>
        /// Builds the form for PreviewSettingsComposition, binding each field to
        /// x.Entity.PreviewSettingsComposition. The declaration set lookup accepts null and, when
        /// the user edits it, refills AvailableAlternativeSets through
        /// CompositionDeclarationSetSelected. Both set lookups switch to read-only while
        /// ArePreviewDeclarationFieldsReadOnly is true.
        /// </summary>
        private async Task<INorrorelFormContext> BuildCompositionPreviewSettingsFormContext()
        {
            NorrorelFormContext2<LayoutComponentEditViewModel> ctx = new(this);

            // The items source is a lambda, so the lookup reads AllDeclarationSets each time it
            // needs items, not once when the form is built.
            NorrorelGridContext<ListDeclarationSet> declarationSetContext =
                GridContextBuilder.CreateLookupEditContext(() => AllDeclarationSets);
            declarationSetContext.HideSystemEntities = true;
            declarationSetContext.HideLookupEditValueWhenNoPermission = true;
            declarationSetContext.HideEntitiesBlockedBySecurity = true;

            ctx.AddFieldLookupedit(BestmixToken.Field_DeclarationSet,
                x => x.Entity.PreviewSettingsComposition.DeclarationSet,
                declarationSetContext,
                displayWidth: DisplayWidth.Standard,
                onFieldUserEdited: CompositionDeclarationSetSelected)
                .WithAllowNullInput(true)
                .WithDynamicIsReadOnly(() => ArePreviewDeclarationFieldsReadOnly);

            // The alternative set lookup reads AvailableAlternativeSets through a lambda, so the
            // list rebuilt by FillCompositionAlternativeSets shows up without rebuilding the form.
            NorrorelGridContext<ListAlternativeSet> alternativeSetContext =
                GridContextBuilder.CreateLookupEditContext(() => AvailableAlternativeSets);
            alternativeSetContext.HideSystemEntities = true;
            alternativeSetContext.HideLookupEditValueWhenNoPermission = true;
            alternativeSetContext.HideEntitiesBlockedBySecurity = true;

            ctx.AddFieldLookupedit(BestmixToken.Field_AlternativeSet,
                    x => x.Entity.PreviewSettingsComposition.AlternativeSet,
                    alternativeSetContext,
                    displayWidth: DisplayWidth.Standard, false,
                    onFieldUserEdited: CompositionAlternativeSetSelected)
                .WithDynamicIsReadOnly(() => ArePreviewDeclarationFieldsReadOnly);

            ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_Parameters,
                    x => x.Entity.PreviewSettingsComposition.Parameters,
                    displayWidth: DisplayWidth.Wide, itemsSource: () => Parameters,
                    ParametersSelected)
                .WithDisplayMember("DescriptionOrNoDescription");

            (await ctx.AddGenericProductSelectionFields<LayoutComponentEditViewModel, LayoutComponent>(this, x => x.Entity.PreviewSettingsComposition.ProductMaster,
                x => ProductMasterSelected(x, PreviewSettingsComposition),
                x => VersionSelected(x, PreviewSettingsComposition))).Item1.DisplayWidth = DisplayWidth.Wide;

            ctx.AddFieldLookupedit(BestmixToken.Field_MainLanguage,
                x => x.Entity.PreviewSettingsComposition.Language1,
                GridContextBuilder.CreateLookupEditContext(() => AllDataLanguages),
                displayWidth: DisplayWidth.Standard, true,
                onFieldUserEdited: x =>
                    Language1Selected(x, PreviewSettingsComposition));

            ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages,
                    x => x.Entity.PreviewSettingsComposition.ExtraLanguages,
                    displayWidth: DisplayWidth.Wide, itemsSource: () => AllDataLanguages,
                    x =>
                        ExtraLanguagesSelected(x,
                            PreviewSettingsComposition))
                .WithDisplayMember("DescriptionOrNoDescription");

            ctx.AddFieldText(BestmixToken.Field_LanguageSeparator,
                x => x.Entity.PreviewSettingsComposition.LanguageSeparator, DisplayWidth.Standard, false);
            ctx.AddFieldCheckBox(BestmixToken.Field_MarkMissingTranslations,
                x => x.Entity.PreviewSettingsComposition.MarkMissingTranslations);

            ctx.AddFieldEnumLookup(BestmixToken.Field_DecimalSign, x => x.Entity.PreviewSettingsComposition.DecimalSign,
                BestmixDecimalSign.GetOnlyDecimalSigns(), displayWidth: DisplayWidth.Standard)
                .WithIsOneWayBinding(false);

            return ctx;
        }

        /// <summary>
        /// Keeps only non-null ListParameter items and hands their ids to SetParameters. A null
        /// list passes null straight through, and an item of another type makes Cast throw.
        /// </summary>
        private Task ParametersSelected(IEnumerable? list)
        {
            IEnumerable<ListParameter>? selectedItems = list?.Cast<ListParameter>().Where(x => x != null);
            PreviewSettingsComposition.SetParameters(selectedItems?.Select(x => x.Id));
            return Task.CompletedTask;
        }

        /// <summary>
        /// A cleared lookup (null) stores 0 as the declaration set id. The alternative sets are
        /// then recomputed so they always follow the current declaration set.
        /// </summary>
        private async Task CompositionDeclarationSetSelected(ListDeclarationSet? arg)
        {
            PreviewSettingsComposition.DeclarationSetId = arg?.Id ?? 0;
            await FillCompositionAlternativeSets();
        }

        /// <summary>
        /// Id 0 means no declaration set, so no alternative sets are offered. Otherwise the
        /// declaration set is loaded and all alternative set list objects are fetched. Only those
        /// whose Id appears in the set's AvailableAlternativeSets.EntityIds are kept. Example:
        /// EntityIds {3, 7} against list items 1, 3, 5 keeps only 3. The result keeps the order of
        /// the fetched list.
        /// </summary>
        private async Task FillCompositionAlternativeSets()
        {
            if (PreviewSettingsComposition.DeclarationSetId == 0)
                AvailableAlternativeSets = new List<ListAlternativeSet>();
            else
            {
                DeclarationSet defaultdeclarationSet =
                    await ApiClient.Get<DeclarationSet>(PreviewSettingsComposition.DeclarationSetId);
                IList<ListAlternativeSet> usedAlternativeSets =
                    await ApiClient.GetListObjects<ListAlternativeSet>(null);
                HashSet<int>? altSetIds = new(defaultdeclarationSet.AvailableAlternativeSets.EntityIds);
                AvailableAlternativeSets = usedAlternativeSets.Where(x => altSetIds.Contains(x.Id)).ToList();
            }
        }

        /// <summary>
        /// Like the declaration set handler, a cleared selection stores 0 rather than null.
        /// </summary>
        private Task CompositionAlternativeSetSelected(ListAlternativeSet? arg)
        {
            PreviewSettingsComposition.AlternativeSetId = arg?.Id ?? 0;
            return Task.CompletedTask;
        }

        private INorrorelFormContext? _conditionalTextLanguageFormContext;
        public INorrorelFormContext? ConditionalTextLanguageFormContext
        {
            get => _conditionalTextLanguageFormContext;
            set
            {
                if (Equals(_conditionalTextLanguageFormContext, value))
                    return;

                _conditionalTextLanguageFormContext = value;
                OnPropertyChanged();
            }
        }

        private INorrorelGridContext? _usedEntitiesGridContext;
        public INorrorelGridContext? UsedEntitiesGridContext
        {
            get => _usedEntitiesGridContext;
            set
            {
                if (Equals(_usedEntitiesGridContext, value))
                    return;

                _usedEntitiesGridContext = value;
                OnPropertyChanged();
            }
        }

        private QueryDefinitionControlViewModel? _conditionsQueryDefinitionControlViewModel;
        public QueryDefinitionControlViewModel? ConditionsQueryDefinitionControlViewModel
        {
            get => _conditionsQueryDefinitionControlViewModel;
            set
            {
                if (Equals(_conditionsQueryDefinitionControlViewModel, value))
                    return;

                _conditionsQueryDefinitionControlViewModel = value;
                OnPropertyChanged();
            }
        }

        private INorrorelFormContext? _conditionalTextPreviewSettingsFormContext;
        public INorrorelFormContext? ConditionalTextPreviewSettingsFormContext
        {
            get => _conditionalTextPreviewSettingsFormContext;
            private set
            {
                if (Equals(_conditionalTextPreviewSettingsFormContext, value))
                    return;

                _conditionalTextPreviewSettingsFormContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises CommandBarStyleType as well, since swapping the settings object can change the
        /// command bar style.
        /// </summary>
        private LayoutSettingsConditionalText? _layoutSettingsConditionalText;
        public LayoutSettingsConditionalText? LayoutSettingsConditionalText
        {
            get => _layoutSettingsConditionalText;
            set
            {
                if (Equals(_layoutSettingsConditionalText, value))
                    return;

                _layoutSettingsConditionalText = value;
                OnPropertyChanged(nameof(CommandBarStyleType));
                OnPropertyChanged();
            }
        }

        private PreviewSettingsConditionalText? _previewSettingsConditionalText;
        public PreviewSettingsConditionalText? PreviewSettingsConditionalText
        {
            get => _previewSettingsConditionalText;
            set
            {
                if (Equals(_previewSettingsConditionalText, value))
                    return;

                _previewSettingsConditionalText = value;
                OnPropertyChanged();
            }
        }

        private EmbeddedParametersViewModel? _embeddedParametersViewModel;
        public EmbeddedParametersViewModel? EmbeddedParametersViewModel
        {
            get => _embeddedParametersViewModel;
            set
            {
                if (Equals(_embeddedParametersViewModel, value))
                    return;

                _embeddedParametersViewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Comparison is ordinal, so a case-only edit counts as a change. After storing, the value
        /// is written into Content for the current LanguageId only when it differs from the stored
        /// text. LayoutSettingsConditionalText must already be set, which
        /// InitForConditionalTextLayout does.
        /// </summary>
        public string? ContentConditionalText
        {
            get => _contentConditionalText;
            set
            {
                if (string.Equals(_contentConditionalText, value, StringComparison.Ordinal))
                    return;

                _contentConditionalText = value;
                OnPropertyChanged();

                if (value != LayoutSettingsConditionalText!.Content.GetText(LayoutSettingsConditionalText.LanguageId))
                    LayoutSettingsConditionalText.Content.SetText(LayoutSettingsConditionalText.LanguageId, value!, false);
            }
        }

        /// <summary>
        /// The flag is set first so the tab-visibility checks below see it. A new entity, or a user
        /// without the content tab, starts on tab 0; otherwise tab 8 opens.
        /// </summary>
        private async Task InitForConditionalTextLayout()
        {
            IsConditionalTextLayoutComponent = true;
            SelectedTabIndex = Entity.IsNew || !IsConditionalTextContentTabVisible ? 0 : 8;
            LayoutSettingsConditionalText = Entity.LayoutSettingsConditionalText;
            PreviewSettingsConditionalText = Entity.PreviewSettingsConditionalText;

            int defaultLanguageId = ClientContext.CurrentDataLanguageId;

            // The language id must be set before the language form and the content are loaded,
            // because both read text for this id.
            LayoutSettingsConditionalText.LanguageId = defaultLanguageId;

            IList<ListDataLanguage> allDataLanguages = await ApiClient.GetListObjects<ListDataLanguage>(null);
            AllDataLanguages = allDataLanguages.OrderBy(x => x.DescriptionOrNoDescription).ToList();

            // The embedded-parameters model gets the entity's own settings object, the same
            // instance assigned to LayoutSettingsConditionalText above.
            EmbeddedParametersViewModel = new EmbeddedParametersViewModel(Entity.LayoutSettingsConditionalText);

            ConditionalTextLanguageFormContext = BuildConditionalTextLanguageFormContext();
            ConditionalTextPreviewSettingsFormContext = await BuildConditionalTextPreviewSettingsFormContext();

            UsedEntitiesGridContext =
                LayoutSettingsConditionalText.UsedEntities.CreateUsedEntitiesGridContext(false);

            // This creates the validator and may show a message and request closing. The remaining
            // initialization steps below still run after it returns.
            await ValidateFilterItemsPermission();
            await LoadConditionsQueryDefinitionControl();

            // Loads the editable content for the settings' Language through the same handler the
            // language lookup uses. A null Language leaves the content unloaded.
            await ConditionalTextContentLanguageSelected(LayoutSettingsConditionalText.Language);

            await FillVersionsLookup(PreviewSettingsConditionalText);
        }

        /// <summary>
        /// Runs before every validation. It turns the conditions control's filter into an IFilter
        /// for the product query definition type and the selected customer-specific filter, and
        /// stores it as JSON on Entity, not on the layoutComponent argument. Validation then checks
        /// the current conditions. ConditionsQueryDefinitionControlViewModel must be loaded before
        /// validation runs.
        /// </summary>
        private void OnBeforeValidate(object? sender, LayoutComponent layoutComponent)
        {
            IFilter? filter = QueryDefinitionHelper.GetFilterBasedOnQueryDefinitionType(
                ConditionsQueryDefinitionControlViewModel!.GetFilterDto(),
                BestmixQueryDefinitionType.ProductQueryDefinition.Name,
                ConditionsQueryDefinitionControlViewModel.SelectedCustomerSpecificFilterName);
            Entity.LayoutSettingsConditionalText.SetConditionsFilterJson(filter);

            ConditionsQueryDefinitionControlViewModel.ShowValidationErrors();
        }

        /// <summary>
        /// Replaces Validator with a new LayoutComponentValidator and hooks OnBeforeValidate to it.
        /// It then checks the user's rights on the items in the saved conditions filter group.
        /// Lacking rights shows an information message and asks the view to close.
        /// </summary>
        private async Task ValidateFilterItemsPermission()
        {
            LayoutComponentValidator validator = new(this, ApiClient.ListObjectCache, Permissions);
            validator.BeforeValidate += OnBeforeValidate;
            Validator = validator;

            bool hasValidRights = await
                validator.ValidateSelectedItemsRights(Entity.LayoutSettingsConditionalText.ConditionsFilter
                    .FilterGroup);

            if (!hasValidRights)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.UiLabel_OpenLayoutComponentFilterEntitiesInsufficientRights,
                    BestmixDomainType.LayoutComponent.TranslateToken, MsgBoxButton.Ok, MsgBoxImage.Information);
                await TryCloseAsync();
            }
        }

        /// <summary>
        /// The form is created with no entity. DynamicEntity supplies LayoutSettingsConditionalText
        /// on demand, so the form follows whichever settings object is current. The language lookup
        /// hides its clear action, and an edit routes through
        /// ConditionalTextContentLanguageSelected.
        /// </summary>
        private INorrorelFormContext BuildConditionalTextLanguageFormContext()
        {
            NorrorelFormContext<LayoutSettingsConditionalText> ctx = new(null);

            ctx.AddFieldEnumLookup(
                    BestmixToken.Field_UseFontFrom,
                    x => x.UseFontFromName,
                    NorrorelEnum.GetAll<LayoutComponentUseFontFrom>(),
                    OnUseFontFromConditionalTextEdited,
                    DisplayWidth.Standard, false);

            ctx.AddFieldLookupedit(
                    NorrorelTranslateToken.Field_Language, x => x.Language,
                    GridContextBuilder.CreateLookupEditContext(() => AllDataLanguages),
                    displayWidth: DisplayWidth.Standard, onFieldUserEdited: ConditionalTextContentLanguageSelected)
                .WithHideClear(true);

            ctx.DynamicEntity = () => LayoutSettingsConditionalText;

            return ctx;
        }

        /// <summary>
        /// CommandBarStyleType is notified by hand because setting UseFontFromName directly raises
        /// no notification on this view model.
        /// </summary>
        private Task OnUseFontFromConditionalTextEdited(string? useFontFromName)
        {
            LayoutSettingsConditionalText!.UseFontFromName = useFontFromName;
            NotifyOfPropertyChange(() => CommandBarStyleType);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A null language is ignored, so LanguageId is never cleared here. The backing field is
        /// assigned directly, skipping the ContentConditionalText setter. That keeps the setter
        /// from writing the loaded text back into Content; the change notification is then raised
        /// by hand.
        /// </summary>
        private Task ConditionalTextContentLanguageSelected(ListDataLanguage? arg)
        {
            if (arg == null)
                return Task.CompletedTask;

            LayoutSettingsConditionalText!.LanguageId = arg.Id;
            // Runs after LanguageId is switched, and before the text for that language is read
            // below.
            SurroundWithPreTagsIfNecessary();

            _contentConditionalText = LayoutSettingsConditionalText.Content.GetText(arg.Id);
            NotifyOfPropertyChange(() => ContentConditionalText);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Delegates to the embedded-parameters model, checking the parameters embedded in the
        /// current Content. Both objects are created in InitForConditionalTextLayout, so calling
        /// this earlier dereferences null.
        /// </summary>
        public bool ValidateConditionalTextParametersBeforeSaveAndPreview()
        {
            return EmbeddedParametersViewModel!.ValidateEmbeddedParameters(LayoutSettingsConditionalText!.Content, false);
        }

        /// <summary>
        /// Rebuilds ParameterColumnOrders from scratch on every call. Only in the Columns format
        /// are parameter column orders copied, and only those with a ParameterPosition. For
        /// example, orders with positions 1, null and 2 add the first and third. Any other format
        /// leaves the list empty.
        /// </summary>
        private void SyncParameterColumnOrders()
        {
            LayoutSettingsComposition.ParameterColumnOrders.Clear();

            if (LayoutSettingsComposition.FormatParametersName == LayoutComponentFormat.Columns.Name)
                ColumnOrders.OfType<ParameterLayoutComponentColumnOrder>().Where(x => x.ParameterPosition.HasValue)
                    .ForEach(x => LayoutSettingsComposition.ParameterColumnOrders.Add(x));
        }
    }
}
