/*
 * Sets up the claim variant of the layout component editor and builds a preview-settings form for
 * the analysis variant, with input fields for nutrient set, product, languages, number formatting
 * and recognition-number markers. InitForClaimLayout drives the claim setup: it marks the
 * component as a claim component, takes the claim layout and preview settings from the entity,
 * picks the start tab, loads claim sets and data languages, and then builds the form and grid
 * contexts in a fixed order. The claim properties hold shared state for the view: setters of the
 * source values raise change notifications for every derived visibility or status property that
 * reads them, so bindings update without extra calls.
 */
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation,
        IHasVersionLinkedToProduct,
        IHasIncludedProductionOrders
    {
        /// <summary>
        /// Binds every field to the analysis preview settings; each selection callback gets
        /// PreviewSettingsAnalysis as an argument so the same handlers can update whichever
        /// settings object the caller passes.
        /// </summary>
        private async Task<INorrorelFormContext> BuildAnalysisPreviewSettingsFormContext()
        {
            var ctx = new NorrorelFormContext2<LayoutComponentEditViewModel>(this);

            // The lookup list is supplied as a lambda, so it reads AllNutrientSets when the grid
            // asks for data, not when the context is built.
            var nutrientSetGridContext = GridContextBuilder.CreateLookupEditContext(() => AllNutrientSets)
                .WithSelectFromListButton(x => NutrientSetSelected(x, PreviewSettingsAnalysis));
            // The chained assignment sets all three hiding flags to true in one statement.
            nutrientSetGridContext.HideLookupEditValueWhenNoPermission =
                nutrientSetGridContext.HideSystemEntities = nutrientSetGridContext.HideEntitiesBlockedBySecurity = true;

            ctx.AddFieldLookupedit(BestmixToken.Field_NutrientSet,
                x => x.Entity.PreviewSettingsAnalysis.NutrientSet, nutrientSetGridContext, DisplayWidth.Three, true,
                x => NutrientSetSelected(x, PreviewSettingsAnalysis));

            // Awaited because the product selection fields are added asynchronously; the same
            // setter pattern as the lookups routes product and version picks to handlers with
            // PreviewSettingsAnalysis.
            var productMasterContext = await ctx.AddGenericProductSelectionFields<LayoutComponentEditViewModel, LayoutComponent>(this,
                x => x.Entity.PreviewSettingsAnalysis.ProductMaster,
                x => ProductMasterSelected(x, PreviewSettingsAnalysis),
                x => VersionSelected(x, PreviewSettingsAnalysis));

            // The first item of the returned result is the product master field, widened to six
            // units after it was added.
            productMasterContext.Item1.DisplayWidth = DisplayWidth.Six;

            var mainLanguageGridContext = GridContextBuilder.CreateLookupEditContext(() => AllDataLanguages);
            ctx.AddFieldLookupedit(BestmixToken.Field_MainLanguage,
                x => x.Entity.PreviewSettingsAnalysis.Language1, mainLanguageGridContext, DisplayWidth.Three, true,
                x => Language1Selected(x, PreviewSettingsAnalysis));

            // The display member string must match the property name on the language items; the
            // same DescriptionOrNoDescription property is used to sort AllDataLanguages.
            ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages,
                    x => x.Entity.PreviewSettingsAnalysis.ExtraLanguages, DisplayWidth.Six, () => AllDataLanguages,
                    x => ExtraLanguagesSelected(x, PreviewSettingsAnalysis))
                .WithDisplayMember("DescriptionOrNoDescription");

            ctx.AddFieldText(BestmixToken.Field_LanguageSeparator,
                x => x.PreviewSettingsAnalysis.LanguageSeparator,
                DisplayWidth.Three);

            ctx.AddFieldCheckBox(BestmixToken.Field_MarkMissingTranslations,
                x => x.PreviewSettingsAnalysis.MarkMissingTranslations);

            // The decimal sign offers only the GetOnlyDecimalSigns values, while the thousand
            // separator offers the full GetAll list; both are created with
            // WithIsOneWayBinding(false).
            ctx.AddFieldEnumLookup(BestmixToken.Field_DecimalSign,
                x => x.PreviewSettingsAnalysis.DecimalSign, BestmixDecimalSign.GetOnlyDecimalSigns(), null, DisplayWidth.Auto)
                .WithIsOneWayBinding(false);
            ctx.AddFieldEnumLookup(BestmixToken.Field_ThousandSeparator,
                x => x.PreviewSettingsAnalysis.ThousandSeparator, BestmixDecimalSign.GetAll(), null, DisplayWidth.Auto).WithIsOneWayBinding(false);

            ctx.AddFieldCheckBox(BestmixToken.Field_UseNewXmlFormat,
                x => x.PreviewSettingsAnalysis.UseNewXmlFormat);

            // The change callback is what keeps the start and end character fields shown or hidden
            // in step with this checkbox.
            ctx.AddFieldCheckBox(BestmixToken.Field_PrintRecognitionNumber, x => x.PreviewSettingsAnalysis.PrintRecognitionNumber, OnPrintRecognitionNumberChanged);

            // Both marker fields are indented and re-check RecognitionNumberFieldsVisible on
            // demand rather than fixing visibility at build time.
            ctx.AddFieldText(BestmixToken.Field_StartCharacter, x => x.PreviewSettingsAnalysis.RecognitionNumberStartCharacter, DisplayWidth.Three)
                .WithIndentation(25).WithDynamicIsVisible(() => RecognitionNumberFieldsVisible);

            ctx.AddFieldText(BestmixToken.Field_EndCharacter, x => x.PreviewSettingsAnalysis.RecognitionNumberEndCharacter, DisplayWidth.Three)
                .WithIndentation(25).WithDynamicIsVisible(() => RecognitionNumberFieldsVisible);

            return ctx;
        }

        /// <summary>
        /// Writes the new value before raising the notification, so that when the view re-reads
        /// RecognitionNumberFieldsVisible it sees the updated flag.
        /// </summary>
        private async Task OnPrintRecognitionNumberChanged(bool arg)
        {
            PreviewSettingsAnalysis.PrintRecognitionNumber = arg;
            this.NotifyOfPropertyChange(() => RecognitionNumberFieldsVisible);
        }

        #region Claim

        private bool _isClaimLayoutComponent;
        /// <summary>
        /// Changing this flag raises notifications for the three claim tab visibilities and the
        /// column order grid, since all of them start with this flag; the equality guard stops
        /// repeated assignments from raising them again.
        /// </summary>
        public bool IsClaimLayoutComponent
        {
            get => _isClaimLayoutComponent;
            set
            {
                if (_isClaimLayoutComponent == value) return;
                _isClaimLayoutComponent = value;
                OnPropertyChanged(() => IsClaimParametersTabVisible);
                OnPropertyChanged(() => IsClaimColumnOrderGridVisible);
                OnPropertyChanged(() => IsClaimValueSettingsTabVisible);
                OnPropertyChanged(() => IsClaimFontTabVisible);
                OnPropertyChanged(() => IsClaimLayoutComponent);
            }
        }

        private LayoutSettingsClaim _layoutSettingsClaim;
        /// <summary>
        /// Raises notifications for every derived property that reads LayoutSettingsClaim; a new
        /// property derived from these settings needs its own line here, or the view keeps showing
        /// its old value.
        /// </summary>
        public LayoutSettingsClaim LayoutSettingsClaim
        {
            get => _layoutSettingsClaim;
            set
            {
                // Reassigning the same instance returns early and raises nothing, so changes made
                // inside the existing object do not reach the derived properties through this
                // setter.
                if (Equals(_layoutSettingsClaim, value)) return;
                _layoutSettingsClaim = value;
                OnPropertyChanged(() => IsClaimContinuousFormat);
                OnPropertyChanged(() => IsClaimColumnsFormat);
                OnPropertyChanged(() => IsClaimColumnOrderGridVisible);
                OnPropertyChanged(() => PrintClaimStatus);
                OnPropertyChanged(() => IsYesStatusRequired);
                OnPropertyChanged(() => IsNoStatusRequired);
                OnPropertyChanged(() => IsClaimUnknownStatusRequired);
                OnPropertyChanged(() => LayoutSettingsClaim);
            }
        }

        private PreviewSettingsClaim _previewSettingsClaim;
        public PreviewSettingsClaim PreviewSettingsClaim
        {
            get => _previewSettingsClaim;
            set
            {
                if (Equals(_previewSettingsClaim, value)) return;
                _previewSettingsClaim = value;
                OnPropertyChanged(() => PreviewSettingsClaim);
            }
        }

        /// <summary>
        /// Shown only when the component is a claim component and the user holds the parameters-tab
        /// permission; the value is computed on every read.
        /// </summary>
        public bool IsClaimParametersTabVisible
        {
            get
            {
                return IsClaimLayoutComponent &&
                       Permissions.HasFunctionPermission(BestmixFunctionPermission
                           .LayoutComponent_Tab_Parameters);
            }
        }

        public bool IsClaimValueSettingsTabVisible
        {
            get
            {
                return IsClaimLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission
                    .LayoutComponent_Tab_ValueSettings);
            }
        }

        public bool IsClaimFontTabVisible
        {
            get
            {
                return IsClaimLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission
                    .LayoutComponent_Tab_Font);
            }
        }

        /// <summary>
        /// For example, a claim component with parameters permission and Format equal to the
        /// Columns name gives true; the same component with the Continuous format gives false.
        /// </summary>
        public bool IsClaimColumnOrderGridVisible
        {
            get { return IsClaimParametersTabVisible && IsClaimColumnsFormat; }
        }

        /// <summary>
        /// The form and grid contexts below have private setters and are assigned from
        /// InitForClaimLayout; each setter notifies only when the reference changes.
        /// </summary>
        private INorrorelFormContext _claimParametersFormContext;
        public INorrorelFormContext ClaimParametersFormContext
        {
            get => _claimParametersFormContext;
            private set
            {
                if (Equals(_claimParametersFormContext, value)) return;
                _claimParametersFormContext = value;
                OnPropertyChanged(() => ClaimParametersFormContext);
            }
        }

        private INorrorelFormContext _claimValueSettingsFormContext;
        public INorrorelFormContext ClaimValueSettingsFormContext
        {
            get => _claimValueSettingsFormContext;
            private set
            {
                if (Equals(_claimValueSettingsFormContext, value)) return;
                _claimValueSettingsFormContext = value;
                OnPropertyChanged(() => ClaimValueSettingsFormContext);
            }
        }

        private INorrorelFormContext _claimFontFormContext;
        public INorrorelFormContext ClaimFontFormContext
        {
            get => _claimFontFormContext;
            private set
            {
                if (Equals(_claimFontFormContext, value)) return;
                _claimFontFormContext = value;
                OnPropertyChanged(() => ClaimFontFormContext);
            }
        }

        private NorrorelGridContext<LayoutComponentColumnOrder> _claimColumnOrderGridContext;
        public NorrorelGridContext<LayoutComponentColumnOrder> ClaimColumnOrderGridContext
        {
            get => _claimColumnOrderGridContext;
            private set
            {
                if (Equals(_claimColumnOrderGridContext, value)) return;
                _claimColumnOrderGridContext = value;
                OnPropertyChanged(() => ClaimColumnOrderGridContext);
            }
        }

        private INorrorelFormContext _claimPreviewSettingsFormContext;
        public INorrorelFormContext ClaimPreviewSettingsFormContext
        {
            get => _claimPreviewSettingsFormContext;
            private set
            {
                if (Equals(_claimPreviewSettingsFormContext, value)) return;
                _claimPreviewSettingsFormContext = value;
                OnPropertyChanged(() => ClaimPreviewSettingsFormContext);
            }
        }


        /// <summary>
        /// A null LayoutSettingsClaim gives false for both format checks, because the
        /// null-conditional result is null and does not equal either format name.
        /// </summary>
        public bool IsClaimContinuousFormat
        {
            get { return LayoutSettingsClaim?.Format == LayoutComponentFormat.Continuous.Name; }
        }

        public bool IsClaimColumnsFormat
        {
            get { return LayoutSettingsClaim?.Format == LayoutComponentFormat.Columns.Name; }
        }

        /// <summary>
        /// Treated as false while no claim layout settings are loaded.
        /// </summary>
        public bool PrintClaimStatus
        {
            get { return LayoutSettingsClaim?.PrintClaimStatus ?? false; }
        }

        /// <summary>
        /// Each status flag needs PrintClaimStatus as well as its own flag: PrintClaimStatus false
        /// with PrintClaimWhenYes true gives false, and both true gives true.
        /// </summary>
        public bool IsYesStatusRequired
        {
            get { return PrintClaimStatus && LayoutSettingsClaim?.PrintClaimWhenYes == true; }
        }

        public bool IsNoStatusRequired
        {
            get { return PrintClaimStatus && LayoutSettingsClaim?.PrintClaimWhenNo == true; }
        }

        public bool IsClaimUnknownStatusRequired
        {
            get { return PrintClaimStatus && LayoutSettingsClaim?.PrintClaimWhenUnknown == true; }
        }

        private IEnumerable<ListClaimSet> _allClaimSets;
        public IEnumerable<ListClaimSet> AllClaimSets
        {
            get => _allClaimSets;
            private set
            {
                if (Equals(_allClaimSets, value)) return;
                _allClaimSets = value;
                OnPropertyChanged(() => AllClaimSets);
            }
        }

        /// <summary>
        /// Step order matters: the claim flag and settings must be set before the start tab is
        /// chosen and before the font context is built from LayoutSettingsClaim, and the grid
        /// context must exist before its columns and buttons are filled.
        /// </summary>
        private async Task InitForClaimLayout()
        {
            // Setting the flag here raises the tab visibility notifications, and
            // IsClaimParametersTabVisible then reads true whenever the permission is held, which
            // the start tab choice below relies on.
            IsClaimLayoutComponent = true;
            LayoutSettingsClaim = Entity.LayoutSettingsClaim;
            PreviewSettingsClaim = Entity.PreviewSettingsClaim;
            // A new entity, or a user without the parameters-tab permission, always opens on the
            // general tab; only an existing entity with that permission opens on the claim
            // parameters tab, so the start tab never points at a hidden tab.
            SelectedTabIndex = Entity.IsNew || !IsClaimParametersTabVisible ? (int) TabIndexes.General : (int) TabIndexes.ClaimParameters;

            var allClaimSets = await ApiClient.GetListObjects<ListClaimSet>();
            // Claim sets without read permission are dropped; Where is deferred, so the filter
            // runs again each time AllClaimSets is enumerated.
            AllClaimSets = allClaimSets.Where(x => x.HasReadPermission);

            ClaimParametersFormContext = BuildClaimParametersFormContext();
            ClaimColumnOrderGridContext = BuildClaimColumnOrderGridContext();

            ClaimValueSettingsFormContext = BuildClaimValueSettingsFormContext();
            // Uses the claim layout settings assigned above; built after the value settings form.
            ClaimFontFormContext = this.BuildFontFormContext(LayoutSettingsClaim);

            // Culture properties are loaded only for an entity created in this session, so
            // existing entities keep their stored values.
            if (IsNewlyCreatedEntity)
            {
                //dobení property podle defaultní datové culture
                await LoadCurrentCultureProperties();
            }


            //dobení seznamu odkazovaných dataových culture pro Prev. settings
            var allDataLanguages = await ApiClient.GetListObjects<ListDataLanguage>();
            // Sorted by display text and materialised with ToList, so later reads do not repeat
            // the ordering.
            AllDataLanguages = allDataLanguages.OrderBy(x => x.DescriptionOrNoDescription).ToList();

            // Built after AllDataLanguages is set, so the language fields of the claim preview
            // form have their list available.
            ClaimPreviewSettingsFormContext = await BuildClaimPreviewSettingsFormContext();

            //naplneni sloupcu
            PopulateColumnOrdersClaim();
            // Buttons are created on the grid context built earlier, after its column orders have
            // been filled.
            CreateColumnOrderButtons(ClaimColumnOrderGridContext);

            // Runs last and is given the claim preview settings, so the version lookup follows the
            // product held there.
            await FillVersionsLookup(PreviewSettingsClaim);
        }

        #endregion
    }
}
