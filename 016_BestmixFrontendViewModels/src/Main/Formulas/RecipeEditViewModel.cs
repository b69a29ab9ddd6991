/*
 * View model for editing a recipe, built on the generic formula edit view model and using that
 * base's view. The constructor sets up shared business services, settings and an audit session
 * helper, and sets up the recipe versions combo and switch state only when versions apply to the
 * context the formula was opened from. Each tab visibility property checks a function permission,
 * sometimes a feature flag, the recipe template's tab settings, and for some tabs the opening
 * context. Two version event handlers keep the versions combo, the entity locks and the
 * manage-versions dialog in step. OnInitialized awaits the base initialization and then builds the
 * swing visual value helper around a nutrient unit converter.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.AuditTrail;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;
using Bestmix.Frontend.ViewModels.Main.Formulas.Workflow;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    [UseViewFromAttribute(typeof(FormulaEditViewModel<>))]
    public partial class RecipeEditViewModel : FormulaEditViewModel<Recipe>, ICanSaveAs
    {
        #region Private Fields

        /// <summary>
        /// Taken from the shared services in the constructor; its UseRecipeVersions and
        /// UseRecipeStatuses flags drive ShouldShowRecipeVersionControl and
        /// EnableRecipeStatusControlDisplay.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Wraps the base class's SharedBusinessServices and is also handed to the unit converter
        /// factory in OnInitialized.
        /// </summary>
        private readonly BestmixSharedBusinessServices _bxSharedBusinessServices;
        private readonly AuditSessionHelper _auditSessionHelper;
        private Task _startAuditSessionTask;
        /// <summary>
        /// Stays null until OnInitialized has awaited the nutrient converter it needs.
        /// </summary>
        private RecipeSwingVisualValueHelper _swingVisualValueHelper;
        /// <summary>
        /// OnRecipeVersionsChanged uses it to lock newly added version entities and release locks
        /// on removed ones.
        /// </summary>
        public EntityLockHelper _entityLockHelper;

        /// <summary>
        /// Backing field; the setter raises a change notification only when the new string differs
        /// by ordinal comparison, and two nulls count as equal.
        /// </summary>
        private string _SavedDomainKey;
        private bool _ShouldShowRecipeStatusControl;
        private SelectFromComboFormContext _RecipeStatusComboFormContext;
        private bool _RecipeVersionsSubscribed = false;
        private RecipeVersionsManageDialogViewModel _manageRecipeVersionsDialogViewModel;
        private List<int> _recipeVersionIds = new List<int>();
        private ICommand _WorkflowChangeStatus_Command;
        private WorkflowVisualizationViewModel _workflowVisualizationViewModel;
        private WorkflowViewModelHelper _workflowViewModelHelper;
        private bool _nonManageTabsVisibilityInitialized;
        private bool _manageTabsVisibilityInitialized;
        private bool _inititializeManageTabsVisibilityWhenNonManageTabsInitialized;
        private bool _isStandardVisibilityInitialized;
        private bool _settingsInitialized;
        private bool _versionInitialized;
        private CompareRecipeDialogViewModel _compareRecipeDialogViewModel;
        #endregion Private Fields

        #region Public Constructors

        public RecipeEditViewModel(FormulaOpenedFrom formulaOpenedFrom) : base(formulaOpenedFrom)
        {
            // These three steps must run before the versions check below, because
            // ShouldShowRecipeVersionControl reads _applicationSettings and would fail on a null
            // field.
            _bxSharedBusinessServices = new BestmixSharedBusinessServices(SharedBusinessServices);
            _applicationSettings = _bxSharedBusinessServices.ApplicationSettings;
            _auditSessionHelper = new AuditSessionHelper(ApiClient, _applicationSettings);

            if (ShouldShowRecipeVersionControl)
            {
                RecipeVersionsComboFormContext = CreateVersionsComboFormContext();

                // The false argument is passed as the default when the permission check has no
                // answer.
                var ignoreBlockedPermission = ClientContext.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false);

                // Built only in this branch, so when versions are not shown both
                // RecipeVersionsSwitchState and RecipeVersionsComboFormContext stay null, and the
                // version handlers depend on them being set.
                RecipeVersionsSwitchState = new RecipeVersionsSwitchState(this, ignoreBlockedPermission);
            }
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// A null template stays null and every tab check below then reads as hidden; a non-null
        /// template of another type makes the cast throw.
        /// </summary>
        public RecipeTemplate RecipeTemplate => (RecipeTemplate)FormulaRelatedTemplate;

        public RecipeVersionsSwitchState RecipeVersionsSwitchState { get; }

        public bool HasFunctionCopyRecipeToNewVersion => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageVersions_CopyRecipeToNewVersion, false);

        public bool HasFunctionCopyRecipeAndSubRecipeToNewVersion => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageVersions_CopyRecipeAndSubRecipeToNewVersion, false);

        /// <summary>
        /// The copy-to-new-version button shows when either of the two copy permissions is granted.
        /// </summary>
        public bool ShowCopyToNewVersionButton => HasFunctionCopyRecipeToNewVersion || HasFunctionCopyRecipeAndSubRecipeToNewVersion;

        /// <summary>
        /// Pattern shared by the tab properties: the permission must be granted and the template's
        /// tab settings must mark the tab visible; a missing template, settings or tab settings
        /// yields false through the ?? false.
        /// </summary>
        public override bool IsParametersVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_Parameters, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Parameters.Name) ?? false);

        public override bool IsCompositionVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_Composition, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Composition.Name) ?? false);

        public override bool IsConsolidatedVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_ConsComposition, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Consolidated.Name) ?? false);

        public override bool IsInternalConstraintsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_InternalConstraints, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.InternalConstraints.Name) ?? false);

        public override bool IsConsolidatedInternalConstraintsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_ConsInternalConstraints, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.ConsolidatedInternalConstraints.Name) ?? false);

        public override bool IsExternalConstraintsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_ExternalConstraints, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.ExternalConstraints.Name) ?? false);

        /// <summary>
        /// Swing also requires RecipeSwingHelper.CalculateSwingConstraintsEnabled, so it stays
        /// hidden when swing constraint calculation is off even with permission and tab settings.
        /// </summary>
        public override bool IsSwingVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_Swing, false) && RecipeSwingHelper.CalculateSwingConstraintsEnabled && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Swing.Name) ?? false);

        public override bool IsCostConstraintsVisible => Permissions.HasFeature(BestmixFeature.CostConstraintOptimization, false) && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_CostConstraints, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.CostConstraints.Name) ?? false);

        public override bool IsNutrientDeviationVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_NutrientDeviation, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.NutrientDeviation.Name) ?? false);

        public override bool IsGhsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_Ghs, false) && Permissions.HasFeature(BestmixFeature.GHS, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.GHS.Name) ?? false);

        public override bool IsProductMastersVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_ProductMasters, false) && Permissions.HasFeature(BestmixFeature.UseProducts, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.ProductMasters.Name) ?? false);

        /// <summary>
        /// Besides permission, feature and tab setting, the Declaration tab is hidden when the
        /// recipe was opened from Project or as a Multiblend sub-recipe.
        /// </summary>
        public override bool IsDeclarationVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_Declaration, false) && Permissions.HasFeature(BestmixFeature.UseDeclaration, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Declaration.Name) ?? false) && FormulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Project, FormulaOpenedFrom.Multiblend_SubRecipe);

        public override bool IsPackagingSetsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_PackagingSets, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.PackagingSets.Name) ?? false);

        /// <summary>
        /// Fixed to false, so this tab never shows for recipes whatever the permissions are.
        /// </summary>
        public override bool IsGeneralConstraintsVisible => false;

        /// <summary>
        /// Hidden in both Multiblend contexts, main recipe and sub-recipe alike.
        /// </summary>
        public override bool IsLoadingSheetVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_LoadingSheet, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.LoadingSheet.Name) ?? false) && FormulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);

        public override bool IsFeedingSheetVisible => false;

        public override bool IsProductCommunicationStatusVisible => false;

        public override bool IsMeasuresVisible => Permissions.HasFeature(BestmixFeature.Food, false) && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_Measures, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Measures.Name) ?? false);

        public override bool IsLibraryVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_Library, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Library.Name) ?? false) && FormulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);

        public override bool IsLinksVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_Links, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Links.Name) ?? false);

        /// <summary>
        /// Also needs a loaded entity with a PushPullFrameworkId; for example, a recipe whose
        /// framework id is null hides the tab even with full permission.
        /// </summary>
        public override bool IsFrameworkVisible => (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_Framework, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Framework.Name) ?? false)) && Entity != null && Entity.PushPullFrameworkId.HasValue;

        public override bool IsAllergensVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_Allergens, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Allergens.Name) ?? false);

        public override bool IsClaimsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_Claims, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Claims.Name) ?? false);

        public override bool IsServingsVisible => Permissions.HasFeature(BestmixFeature.FoodOrPetFood, false) && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_Servings, false) && (RecipeTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Servings.Name) ?? false);

        /// <summary>
        /// ?? binds tighter than ?:, so this reads as manual ? manual image : (fixed ? fixed image
        /// : recipe image); a recipe flagged both manual and fixed shows the manual image, and a
        /// null entity gets the plain recipe image.
        /// </summary>
        public override NorrorelImage Image => Entity?.IsManual ?? false ? BestmixImage.RecipeManual : Entity?.IsFixed ?? false ? BestmixImage.FixedRecipe : BestmixDomainType.Recipe.Image;

        #endregion Public Properties

        #region Private Properties

        private string SavedDomainKey
        {
            get => _SavedDomainKey;
            set
            {
                if (string.Equals(_SavedDomainKey, value)) return;
                _SavedDomainKey = value;
                OnPropertyChanged(nameof(SavedDomainKey));
            }
        }

        /// <summary>
        /// Returns false when statuses are off, the user lacks update access or a workflow is
        /// attached; otherwise the result depends on the opening context.
        /// </summary>
        private bool EnableRecipeStatusControlDisplay()
        {
            if (!_applicationSettings.UseRecipeStatuses) return false;
            if (!HasAccessUpdate) return false;
            if (Entity.HasWorkflowAttached) return false;

            var enabled = FormulaOpenedFrom switch
            {
                FormulaOpenedFrom.Formula => true,
                FormulaOpenedFrom.ManageSubRecipe => true,
                FormulaOpenedFrom.ManageMsrSrView => true,
                FormulaOpenedFrom.ManageMsrSrViewRecipeLevelCompsView => true,
                _ => false
            };
            // Trace: opened from Formula makes enabled true, so this returns false; opened from
            // Project falls to the default arm, enabled is false and this returns true.
            return !enabled;
        }

        private bool ShouldShowRecipeStatusControl
        {
            get => _ShouldShowRecipeStatusControl;
            set
            {
                if (_ShouldShowRecipeStatusControl == value) return;
                _ShouldShowRecipeStatusControl = value;
                // StatusFormContext is notified as well, so anything bound to it re-reads when
                // this flag changes.
                OnPropertyChanged(nameof(StatusFormContext));
                OnPropertyChanged(nameof(ShouldShowRecipeStatusControl));
            }
        }

        /// <summary>
        /// Example: with UseRecipeVersions on, opening from Project gives true, while opening from
        /// Formula or ManageSubRecipe gives false whatever the setting is.
        /// </summary>
        protected bool ShouldShowRecipeVersionControl => _applicationSettings.UseRecipeVersions && FormulaOpenedFrom is not (
                    FormulaOpenedFrom.Formula or
                    FormulaOpenedFrom.ManageSubRecipe);

        /// <summary>
        /// Compare recipe and the deviation report below both need their function permission and
        /// are hidden in the Formula, Project, ManageSubRecipe and Copy contexts.
        /// </summary>
        private bool ShowCompareRecipe => HasFunctionCompareRecipe && !FormulaOpenedFrom.IsIn(FormulaOpenedFrom.Formula, FormulaOpenedFrom.Project, FormulaOpenedFrom.ManageSubRecipe, FormulaOpenedFrom.Copy);

        private bool ShowDeviationReport => HasFunctionDeviationReport && !FormulaOpenedFrom.IsIn(FormulaOpenedFrom.Formula, FormulaOpenedFrom.Project, FormulaOpenedFrom.ManageSubRecipe, FormulaOpenedFrom.Copy);

        public SelectFromComboFormContext RecipeStatusComboFormContext
        {
            get => _RecipeStatusComboFormContext;
            set
            {
                // Equals compares through the object's own equality, so assigning an equal context
                // raises no notification.
                if (Equals(_RecipeStatusComboFormContext, value)) return;
                _RecipeStatusComboFormContext = value;
                OnPropertyChanged(nameof(StatusFormContext));
                OnPropertyChanged(nameof(RecipeStatusComboFormContext));
            }
        }


        public SelectFromComboFormContext RecipeVersionsComboFormContext { get; }

        /// <summary>
        /// The combo is rebuilt with the current version preselected by id before an open
        /// manage-versions dialog is told about the new current version.
        /// </summary>
        private async void OnCurrentRecipeVersionChanged(object sender, VersionChangedEventArgs e)
        {
            await RecipeVersionsComboFormContext.SetItems(RecipeVersionsSwitchState.GetComboItems(), RecipeVersionsSwitchState.CurrentVersion.Id);
            if (IsManageRecipeVersionsShown) _manageRecipeVersionsDialogViewModel.OnCurrentVersionChanged(RecipeVersionsSwitchState.CurrentVersion);
        }

        private async void OnRecipeVersionsChanged(object sender, VersionCollectionChangedEventArgs e)
        {
            if (e.NewEntityId.HasValue)
            {
                // Typed ids pair this view model's domain type name with the entity id, the form
                // the lock helper works with.
                var typedId = new NorrorelTypedId()
                {
                    DomainTypeName = DomainType.Name,
                    Id = e.NewEntityId.Value
                };

                // Locks the newly created version for editing-recipe, in the same lock group as
                // this view model.
                await _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.EditingRecipe, new List<NorrorelTypedId>() { typedId }, this, true);
            }

            if (e.RemovedEntityIds.IsNotNullOrEmpty())
            {
                // Each removed id becomes a typed id with the same domain type name, and all of
                // them are released in one call.
                var typedIds = e.RemovedEntityIds.Select(x => new NorrorelTypedId() { DomainTypeName = DomainType.Name, Id = x }).ToList();
                await _entityLockHelper.RemoveLocks(typedIds);
            }

            // The combo is refreshed only when a current version exists, because its id is passed
            // as the selection.
            if (RecipeVersionsSwitchState.CurrentVersion != null) await RecipeVersionsComboFormContext.SetItems(RecipeVersionsSwitchState.GetComboItems(), RecipeVersionsSwitchState.CurrentVersion.Id);
            // An open manage-versions dialog receives the full updated version list, not just the
            // added or removed ids.
            if (IsManageRecipeVersionsShown) _manageRecipeVersionsDialogViewModel.OnVersionsChanged(RecipeVersionsSwitchState.Versions);
        }

        /// <summary>
        /// Version actions need a loaded entity and are blocked in view mode.
        /// </summary>
        private bool CanVersionExecute => Entity != null && !IsViewMode;

        /// <summary>
        /// True only when the reference recipe has an active product master id equal to the linked
        /// active product's; a missing reference recipe, a null id or no linked product gives
        /// false.
        /// </summary>
        protected bool ActiveProductIsFromReference => Entity.ReferenceRecipe?.ActiveProductProductMasterId != null
                && Entity.ReferenceRecipe.ActiveProductProductMasterId == LinkedActiveProduct?.ProductMasterId;

        #endregion Private Properties

        public override async Task OnInitialized()
        {
            // The base initialization is awaited first, so the helper is built only after it
            // completes.
            await base.OnInitialized();

            // A null unit system id is passed to the factory as 0.
            var unitConversionLibrary = Wds.UnitSystemId ?? 0;
            var nutrientsConverter = await UnitConverterFactory.BuildUnitNutrientConverter(_bxSharedBusinessServices, unitConversionLibrary);
            _swingVisualValueHelper = new (this, UserSettingsService, nutrientsConverter);
        }
    }
}
