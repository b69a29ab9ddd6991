/*
 * Holds the packaging-layout state of the layout component editor and builds the GHS parameter and
 * preview forms. The settable properties use equality guards and also raise change notifications
 * for the computed visibility and format flags that read them, because those flags have no setters
 * of their own. BuildGhsParametersFormContext picks one of three field sets from the GHS option
 * flags, and its edit callbacks write straight into Entity.LayoutSettingsGhs. SetGshTypeName
 * changes the sub-type through an API function and then rebuilds that form. InitForPackagingLayout
 * sets the flags, settings, forms, languages and grid in a fixed order, since later steps read
 * values set by earlier ones.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel :
        EditViewModelBase<LayoutComponent>,
        IHasTabIndexValidation,
        IHasVersionLinkedToProduct,
        IHasIncludedProductionOrders
    {
        private bool _isPackagingLayoutComponent;
        public bool IsPackagingLayoutComponent
        {
            get => _isPackagingLayoutComponent;
            set
            {
                // The equality guard stops bindings from getting change events when nothing
                // changed.
                if (_isPackagingLayoutComponent == value)
                    return;
                _isPackagingLayoutComponent = value;
                // These computed properties read this flag but have no setters, so they are
                // notified here. Without this, the packaging tabs and grid would keep their old
                // visibility.
                OnPropertyChanged(nameof(IsPackagingParametersTabVisible));
                OnPropertyChanged(nameof(IsPackagingColumnOrderGridVisible));
                OnPropertyChanged(nameof(IsPackagingFontTabVisible));
                OnPropertyChanged(nameof(IsPackagingLayoutComponent));
            }
        }

        private LayoutSettingsPackaging? _layoutSettingsPackaging;
        public LayoutSettingsPackaging? LayoutSettingsPackaging
        {
            get => _layoutSettingsPackaging;
            set
            {
                // The static object.Equals accepts null on either side. It uses the settings
                // type's own Equals if it has one, and reference equality otherwise.
                if (Equals(_layoutSettingsPackaging, value))
                    return;
                _layoutSettingsPackaging = value;
                // The format flags and the column order grid visibility are read from these
                // settings, so they are refreshed whenever the settings object is replaced.
                OnPropertyChanged(nameof(IsPackagingContinuousFormat));
                OnPropertyChanged(nameof(IsPackagingColumnsFormat));
                OnPropertyChanged(nameof(IsPackagingColumnOrderGridVisible));
                OnPropertyChanged(nameof(LayoutSettingsPackaging));
            }
        }

        private PreviewSettingsPackaging? _previewSettingsPackaging;
        public PreviewSettingsPackaging? PreviewSettingsPackaging
        {
            get => _previewSettingsPackaging;
            set
            {
                if (Equals(_previewSettingsPackaging, value))
                    return;
                _previewSettingsPackaging = value;
                OnPropertyChanged(nameof(PreviewSettingsPackaging));
            }
        }

        /// <summary>
        /// Needs both the packaging flag and the tab permission. A non-packaging component never
        /// shows this tab, whatever permissions it has.
        /// </summary>
        public bool IsPackagingParametersTabVisible =>
            IsPackagingLayoutComponent &&
            Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Parameters);

        public bool IsPackagingFontTabVisible =>
            IsPackagingLayoutComponent &&
            Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Font);

        /// <summary>
        /// Example: a packaging component with the parameters permission but Continuous format
        /// gives false, so the column order grid stays hidden.
        /// </summary>
        public bool IsPackagingColumnOrderGridVisible =>
            IsPackagingParametersTabVisible && IsPackagingColumnsFormat;

        private INorrorelFormContext? _packagingParametersFormContext;
        public INorrorelFormContext? PackagingParametersFormContext
        {
            get => _packagingParametersFormContext;
            // The setter is private, so only this class swaps the form. Bindings learn of a new
            // context through the notification.
            private set
            {
                if (Equals(_packagingParametersFormContext, value))
                    return;
                _packagingParametersFormContext = value;
                OnPropertyChanged(nameof(PackagingParametersFormContext));
            }
        }

        private INorrorelFormContext? _packagingFontFormContext;
        public INorrorelFormContext? PackagingFontFormContext
        {
            get => _packagingFontFormContext;
            private set
            {
                if (Equals(_packagingFontFormContext, value))
                    return;
                _packagingFontFormContext = value;
                OnPropertyChanged(nameof(PackagingFontFormContext));
            }
        }

        private NorrorelGridContext<LayoutComponentColumnOrder>? _packagingColumnOrderGridContext;
        public NorrorelGridContext<LayoutComponentColumnOrder>? PackagingColumnOrderGridContext
        {
            get => _packagingColumnOrderGridContext;
            private set
            {
                if (Equals(_packagingColumnOrderGridContext, value))
                    return;
                _packagingColumnOrderGridContext = value;
                OnPropertyChanged(nameof(PackagingColumnOrderGridContext));
            }
        }

        private INorrorelFormContext? _packagingPreviewSettingsFormContext;
        public INorrorelFormContext? PackagingPreviewSettingsFormContext
        {
            get => _packagingPreviewSettingsFormContext;
            private set
            {
                if (Equals(_packagingPreviewSettingsFormContext, value))
                    return;
                _packagingPreviewSettingsFormContext = value;
                OnPropertyChanged(nameof(PackagingPreviewSettingsFormContext));
            }
        }

        /// <summary>
        /// When LayoutSettingsPackaging is null, the left side is null, so this is false for any
        /// non-null format name.
        /// </summary>
        public bool IsPackagingContinuousFormat =>
            LayoutSettingsPackaging?.Format == LayoutComponentFormat.Continuous.Name;

        public bool IsPackagingColumnsFormat =>
            LayoutSettingsPackaging?.Format == LayoutComponentFormat.Columns.Name;

        /// <summary>
        /// The branches are checked in order, and only the first true option flag adds its fields.
        /// If none is true, the form has no fields but still gets its entity source.
        /// </summary>
        private INorrorelFormContext BuildGhsParametersFormContext()
        {
            // Bounds for every column-count spin editor in this form, stepping by 1 from 1 to 10.
            const int minNumberOfColumns = 1;
            const int maxNumberOfColumns = 10;

            var ctx = new NorrorelFormContext<LayoutComponent>();

            // Label statements settings
            if (LabelStatementOptionsVisible)
            {
                // Checkbox changes go through the UserEdited callbacks, which write the value to
                // Entity.LayoutSettingsGhs as soon as it is edited.
                ctx.AddFieldCheckBox(BestmixToken.Field_HStatements,
                        x => x.LayoutSettingsGhs.HStatements, HStatementsUserEdited)
                    .WithIndentation(25d);
                ctx.AddFieldCheckBox(BestmixToken.Field_PStatements,
                        x => x.LayoutSettingsGhs.PStatements, PStatementsUserEdited)
                    .WithIndentation(25d);
                // Visibility is read from the flag each time the form checks it, not only when the
                // form is built.
                ctx.AddFieldCheckBox(BestmixToken.Field_EUHStatements,
                        x => x.LayoutSettingsGhs.EUHStatements, EuhStatementsUserEdited)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => LabelStatementOptionsVisible);
                // Changing the format runs SetLabelStatementFormat, which raises the continuous
                // and columns flags. That toggles the fields below that use WithDynamicIsVisible.
                ctx.AddFieldEnumLookup(BestmixToken.Field_Format,
                        x => x.LayoutSettingsGhs.Format,
                        NorrorelEnum.GetAll<LayoutComponentFormat>(),
                        SetLabelStatementFormat,
                        DisplayWidth.Medium);
                // ShowStatementCode is added twice, once for continuous format here and once for
                // columns format further down. Each copy has its own visibility condition.
                ctx.AddFieldCheckBox(BestmixToken.Field_ShowStatementCodeText,
                        x => x.LayoutSettingsGhs.ShowStatementCode)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsGhsContinuousFormat);
                ctx.AddFieldText(BestmixToken.Field_Delimiter,
                        x => x.LayoutSettingsGhs.Delimiter)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsGhsContinuousFormat);
                ctx.AddFieldMultiLanguage(BestmixToken.Field_EndDelimiter,
                        x => x.LayoutSettingsGhs.EndDelimiter)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsGhsContinuousFormat);
                ctx.AddFieldText(BestmixToken.Field_EndCharacter,
                        x => x.LayoutSettingsGhs.EndCharacter)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsGhsContinuousFormat);
                ctx.AddFieldNumericSpin(BestmixToken.Field_NumberOfColumns,
                        x => x.LayoutSettingsGhs.NumberOfColumns, DisplayWidth.Tiny,
                        minNumberOfColumns, maxNumberOfColumns, 1m)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsGhsColumnsFormat);
                ctx.AddFieldCheckBox(BestmixToken.Field_ShowStatementCodeText,
                        x => x.LayoutSettingsGhs.ShowStatementCode)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsGhsColumnsFormat);
                ctx.AddFieldCheckBox(BestmixToken.Field_SeparateLanguageColumns,
                        x => x.LayoutSettingsGhs.SeparateLanguageColumns)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsGhsColumnsFormat);
            }
            else if (LabelStatementsPerIngredientOptionsVisible)
            {
                ctx.AddFieldCheckBox(BestmixToken.Field_SeparateLanguageColumns,
                        x => x.LayoutSettingsGhs.SeparateLanguageColumns)
                    .WithIndentation(25d);
                // In the per-ingredient branch the format is only shown. The field is one-way and
                // read-only and binds to FormatDisplayValue, not to Format.
                ctx.AddFieldText(BestmixToken.Field_Format,
                        x => x.LayoutSettingsGhs.FormatDisplayValue)
                    .WithIsOneWayBinding(true)
                    .WithIsReadOnly(true);
                ctx.AddFieldNumericSpin(BestmixToken.Field_NumberOfColumns,
                        x => x.LayoutSettingsGhs.NumberOfColumns, DisplayWidth.Tiny,
                        minNumberOfColumns, maxNumberOfColumns, 1m)
                    .WithIndentation(25d);
                ctx.AddFieldCheckBox(BestmixToken.Field_ShowHeader,
                        x => x.LayoutSettingsGhs.ShowHeader, ShowHeaderUserEdited)
                    .WithIndentation(25d);
            }
            else if (SignalWordsOptionsVisible)
            {
                // Signal words use the same format lookup and callback as label statements, but
                // with fewer continuous and columns fields.
                ctx.AddFieldEnumLookup(BestmixToken.Field_Format,
                        x => x.LayoutSettingsGhs.Format,
                        NorrorelEnum.GetAll<LayoutComponentFormat>(),
                        SetLabelStatementFormat,
                        DisplayWidth.Medium);
                ctx.AddFieldText(BestmixToken.Field_Delimiter,
                        x => x.LayoutSettingsGhs.Delimiter)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsGhsContinuousFormat);
                ctx.AddFieldText(BestmixToken.Field_EndCharacter,
                        x => x.LayoutSettingsGhs.EndCharacter)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsGhsContinuousFormat);
                ctx.AddFieldNumericSpin(BestmixToken.Field_NumberOfColumns,
                        x => x.LayoutSettingsGhs.NumberOfColumns, DisplayWidth.Tiny,
                        minNumberOfColumns, maxNumberOfColumns, 1m)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsGhsColumnsFormat);
                ctx.AddFieldCheckBox(BestmixToken.Field_SeparateLanguageColumns,
                        x => x.LayoutSettingsGhs.SeparateLanguageColumns)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsGhsColumnsFormat);
            }

            // The lambda reads Entity each time it runs, so the form follows the current entity
            // instead of the one present at build time.
            ctx.DynamicEntity = () => Entity;
            return ctx;
        }

        /// <summary>
        /// These callbacks run synchronously and return a completed task to fit the asynchronous
        /// callback signature.
        /// </summary>
        private Task HStatementsUserEdited(bool arg)
        {
            Entity.LayoutSettingsGhs.HStatements = arg;
            return Task.CompletedTask;
        }

        private Task PStatementsUserEdited(bool arg)
        {
            Entity.LayoutSettingsGhs.PStatements = arg;
            return Task.CompletedTask;
        }

        private Task EuhStatementsUserEdited(bool arg)
        {
            Entity.LayoutSettingsGhs.EUHStatements = arg;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Every toggle, on or off, resets the header font name, colour and size to these fixed
        /// values. Any header font choices made earlier are overwritten.
        /// </summary>
        private Task ShowHeaderUserEdited(bool arg)
        {
            Entity.LayoutSettingsGhs.ShowHeader = arg;
            Entity.LayoutSettingsGhs.HeaderFontName = "Times New Roman";
            Entity.LayoutSettingsGhs.HeaderFontColorName = "Black";
            Entity.LayoutSettingsGhs.HeaderFontSize = 12;
            // Makes the header font form appear or disappear according to the new ShowHeader
            // value.
            NotifyOfPropertyChange(() => IsHeaderFontFormContextVisible);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Looks up the sub-type enum by its name and runs the API function on Entity. It then
        /// refreshes the flags that depend on the sub-type and rebuilds the parameters form.
        /// </summary>
        private async Task SetGshTypeName(string arg)
        {
            var bestmixGhsLayoutComponentType = BestmixGhsLayoutComponentType.GetByName(arg);
            await ExecuteFunction(ApiFunction.SetGhsLayoutComponentSubType, Entity,
                new Norrorel.Framework.Core.FunctionArgument().WithEnum(bestmixGhsLayoutComponentType));

            NotifyOfPropertyChange(() => IsGhsColumnOrderGridVisible);
            NotifyOfPropertyChange(() => LabelStatementsPerIngredientOptionsVisible);
            // The form is cleared and rebuilt because BuildGhsParametersFormContext picks its
            // field set from the option flags, and LabelStatementsPerIngredientOptionsVisible is
            // refreshed just above.
            GhsParametersFormContext = null;
            GhsParametersFormContext = BuildGhsParametersFormContext();

            // Only newly created entities reload the current culture properties after a sub-type
            // change.
            if (IsNewlyCreatedEntity)
                await LoadCurrentCultureProperties();
        }

        /// <summary>
        /// Stores the chosen format name on the entity. It then raises both format flags so the
        /// dependent fields show or hide.
        /// </summary>
        private Task SetLabelStatementFormat(string arg)
        {
            Entity.LayoutSettingsGhs.Format = arg;
            NotifyOfPropertyChange(() => IsGhsContinuousFormat);
            NotifyOfPropertyChange(() => IsGhsColumnsFormat);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This form binds to the view model itself, so field paths go through x.Entity. Selection
        /// callbacks receive PreviewSettingsGhs, not the entity's preview settings.
        /// </summary>
        private async Task<INorrorelFormContext> BuildGhsPreviewSettingsFormContext()
        {
            var ctx = new NorrorelFormContext2<LayoutComponentEditViewModel>(this);
            (await ctx.AddGenericProductSelectionFields<LayoutComponentEditViewModel, LayoutComponent>(this,
                x => x.Entity.PreviewSettingsGhs.ProductMaster,
                x => ProductMasterSelected(x, PreviewSettingsGhs),
                x => VersionSelected(x, PreviewSettingsGhs))).Item1.DisplayWidth = DisplayWidth.Large;

            // The lookup reads AllDataLanguages through a lambda at the time of use. So the list
            // must be loaded before the lookup opens.
            var dataLanguagesGridCtx = GridContextBuilder.CreateLookupEditContext(() => AllDataLanguages);
            ctx.AddFieldLookupedit(BestmixToken.Field_MainLanguage,
                    x => x.Entity.PreviewSettingsGhs.Language1, dataLanguagesGridCtx,
                    DisplayWidth.Medium,
                    true,
                    x => Language1Selected(x, PreviewSettingsGhs));
            // Extra languages are shown by DescriptionOrNoDescription, the same key
            // InitForPackagingLayout uses to sort AllDataLanguages.
            ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages,
                    x => x.Entity.PreviewSettingsGhs.ExtraLanguages, DisplayWidth.Large, () => AllDataLanguages,
                    x => ExtraLanguagesSelected(x, PreviewSettingsGhs))
                .WithDisplayMember(nameof(ListDataLanguage.DescriptionOrNoDescription));
            ctx.AddFieldText(BestmixToken.Field_LanguageSeparator,
                x => x.Entity.PreviewSettingsGhs.LanguageSeparator, DisplayWidth.Medium);
            ctx.AddFieldCheckBox(BestmixToken.Field_MarkMissingTranslations,
                x => x.Entity.PreviewSettingsGhs.MarkMissingTranslations);
            // The decimal sign uses two-way binding and is shown only while the per-ingredient
            // options are visible.
            ctx.AddFieldEnumLookup(BestmixToken.Field_DecimalSign,
                x => x.Entity.PreviewSettingsGhs.DecimalSign,
                BestmixDecimalSign.GetOnlyDecimalSigns(),
                null, displayWidth: DisplayWidth.Medium)
                .WithIsOneWayBinding(false)
                .WithDynamicIsVisible(() => LabelStatementsPerIngredientOptionsVisible);
            return ctx;
        }

        /// <summary>
        /// Called to set up a packaging component. The order of steps matters: the visibility flags
        /// read IsPackagingLayoutComponent and LayoutSettingsPackaging, so both are set before
        /// anything asks for tab visibility.
        /// </summary>
        private async Task InitForPackagingLayout()
        {
            IsPackagingLayoutComponent = true;
            LayoutSettingsPackaging = Entity.LayoutSettingsPackaging;
            PreviewSettingsPackaging = Entity.PreviewSettingsPackaging;

            // Example: a new entity, or a user without the parameters tab, opens tab 0. An
            // existing entity whose parameters tab is visible opens tab 25.
            SelectedTabIndex = Entity.IsNew || !IsPackagingParametersTabVisible ? 0 : 25;
            PackagingParametersFormContext = BuildPackagingParametersFormContext();
            PackagingColumnOrderGridContext = BuildPackagingColumnOrderGridContext();
            // The font form is built from the packaging layout settings assigned just above.
            PackagingFontFormContext = BuildFontFormContext(LayoutSettingsPackaging);

            // Languages are loaded and sorted by DescriptionOrNoDescription before the preview
            // form is built, because that form's language fields read AllDataLanguages.
            var dataLanguages = await ApiClient.GetListObjects<ListDataLanguage>(null, false);
            AllDataLanguages = dataLanguages.OrderBy(x => x.DescriptionOrNoDescription).ToList();
            if (IsNewlyCreatedEntity)
                await LoadCurrentCultureProperties();
            PackagingPreviewSettingsFormContext = await BuildPackagingPreviewSettingsFormContext();
            // Column orders are filled after PackagingColumnOrderGridContext exists. The buttons
            // are then created on that same grid context.
            PopulateColumnOrdersPackaging();
            CreateColumnOrderButtons(PackagingColumnOrderGridContext);
            // The versions lookup is filled last, using the packaging preview settings assigned
            // earlier in this method.
            await FillVersionsLookup(PreviewSettingsPackaging);
        }
    }
}
