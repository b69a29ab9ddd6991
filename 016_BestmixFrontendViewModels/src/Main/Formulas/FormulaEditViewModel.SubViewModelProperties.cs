/*
 * Holds the sub-view-model slots for the tabs and panels of a generic formula edit screen, plus
 * the flags and derived values the screen shows or checks. Every slot and flag is a property whose
 * setter does nothing when the same value is assigned again and otherwise stores it and calls
 * OnPropertyChanged. Virtual members default to null, false or an empty context so that formula
 * kinds can override them. Read-only values such as the header detail line, the swing warning and
 * the lock decision are worked out from Entity, Permissions and the helpers on each read.
 * OnInitialized initializes the base screen first and then reads the user's saving settings;
 * TryLoadCompositionViewModel initializes the general tab before the composition tab.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Products;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Collections.Immutable;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.DomainObjects.Dtos;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>, ISharedFormula, IFormulaCompositionViewModelConductor<TFormula>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
        where TFormula:Formula
    {
        #region SubVariables
        /// <summary>
        /// Backing field for one tab's part. The setter below compares with the static Equals, so
        /// assigning the same instance again, or null over null, raises no notification; the
        /// sibling slots follow the same pattern.
        /// </summary>
        private FormulaEditViewModelPartBase<TFormula> _formulaConsolidatedInternalConstraintsViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaConsolidatedInternalConstraintsViewModel
        {
            get => _formulaConsolidatedInternalConstraintsViewModel;
            set
            {
                if (Equals(_formulaConsolidatedInternalConstraintsViewModel, value)) return;
                _formulaConsolidatedInternalConstraintsViewModel = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> _formulaExternalConstraintsViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaExternalConstraintsViewModel
        {
            get => _formulaExternalConstraintsViewModel;
            set
            {
                if (Equals(_formulaExternalConstraintsViewModel, value)) return;
                _formulaExternalConstraintsViewModel = value;
                OnPropertyChanged();
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> _formulaSwingViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaSwingViewModel
        {
            get => _formulaSwingViewModel;
            set
            {
                if (Equals(_formulaSwingViewModel, value)) return;
                _formulaSwingViewModel = value;
                OnPropertyChanged();
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> _formulaCostConstraintsViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaCostConstraintsViewModel
        {
            get => _formulaCostConstraintsViewModel;
            set
            {
                if (Equals(_formulaCostConstraintsViewModel, value)) return;
                _formulaCostConstraintsViewModel = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> _formulaNutrientDeviationViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaNutrientDeviationViewModel
        {
            get => _formulaNutrientDeviationViewModel;
            set
            {
                if (Equals(_formulaNutrientDeviationViewModel, value)) return;
                _formulaNutrientDeviationViewModel = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> _formulaGhsViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaGhsViewModel
        {
            get => _formulaGhsViewModel;
            set
            {
                if (Equals(_formulaGhsViewModel, value)) return;
                _formulaGhsViewModel = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> _formulaGeneralConstraintsViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaGeneralConstraintsViewModel
        {
            get => _formulaGeneralConstraintsViewModel;
            set
            {
                if (Equals(_formulaGeneralConstraintsViewModel, value)) return;
                _formulaGeneralConstraintsViewModel = value;
                OnPropertyChanged();
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> _formulaServingsViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaServingsViewModel
        {
            get => _formulaServingsViewModel;
            set
            {
                if (Equals(_formulaServingsViewModel, value)) return;
                _formulaServingsViewModel = value;
                OnPropertyChanged();
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> _formulaAllergensViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaAllergensViewModel
        {
            get => _formulaAllergensViewModel;
            set
            {
                if (Equals(_formulaAllergensViewModel, value)) return;
                _formulaAllergensViewModel = value;
                // Besides its own name, the allergens setter also raises
                // FormulaCompositionViewModel, so anything bound through the composition property
                // re-reads when this part is swapped.
                OnPropertyChanged(nameof(FormulaCompositionViewModel));
                OnPropertyChanged(nameof(FormulaAllergensViewModel));
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> _formulaClaimsViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaClaimsViewModel
        {
            get => _formulaClaimsViewModel;
            set
            {
                if (Equals(_formulaClaimsViewModel, value)) return;
                _formulaClaimsViewModel = value;
                // As with allergens, replacing the claims part also raises
                // FormulaCompositionViewModel before its own name.
                OnPropertyChanged(nameof(FormulaCompositionViewModel));
                OnPropertyChanged(nameof(FormulaClaimsViewModel));
            }
        }

        private FormulaEditViewModelPartBase<TFormula> _formulaProductMastersViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaProductMastersViewModel
        {
            get => _formulaProductMastersViewModel;
            set
            {
                if (Equals(_formulaProductMastersViewModel, value)) return;
                _formulaProductMastersViewModel = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> _formulaDeclarationViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaDeclarationViewModel
        {
            get => _formulaDeclarationViewModel;
            set
            {
                if (Equals(_formulaDeclarationViewModel, value)) return;
                _formulaDeclarationViewModel = value;
                OnPropertyChanged();
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> _formulaPackagingSetsViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaPackagingSetsViewModel
        {
            get => _formulaPackagingSetsViewModel;
            set
            {
                if (Equals(_formulaPackagingSetsViewModel, value)) return;
                _formulaPackagingSetsViewModel = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> _formulaFeedingSheetViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaFeedingSheetViewModel
        {
            get => _formulaFeedingSheetViewModel;
            set
            {
                if (Equals(_formulaFeedingSheetViewModel, value)) return;
                _formulaFeedingSheetViewModel = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> _formulaCommunicationStatusViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaCommunicationStatusViewModel
        {
            get => _formulaCommunicationStatusViewModel;
            set
            {
                if (Equals(_formulaCommunicationStatusViewModel, value)) return;
                _formulaCommunicationStatusViewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike its siblings this slot has a concrete approval type; the base
        /// GetProductApprovalStatusViewModel returns null, so it may stay null for formula kinds
        /// that do not override that method.
        /// </summary>
        private ProductApprovalStatusViewModel _productApprovalStatusViewModel;
        public ProductApprovalStatusViewModel ProductApprovalStatusViewModel
        {
            get => _productApprovalStatusViewModel;
            set
            {
                if (Equals(_productApprovalStatusViewModel, value)) return;
                _productApprovalStatusViewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Typed as the wider EditViewModelPartBase rather than FormulaEditViewModelPartBase, so it
        /// can hold a part that is not formula-specific.
        /// </summary>
        private EditViewModelPartBase<TFormula> _measuresViewModel;
        public EditViewModelPartBase<TFormula> MeasuresViewModel
        {
            get => _measuresViewModel;
            set
            {
                if (Equals(_measuresViewModel, value)) return;
                _measuresViewModel = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> _formulaLibraryValuesViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaLibraryValuesViewModel
        {
            get => _formulaLibraryValuesViewModel;
            set
            {
                if (Equals(_formulaLibraryValuesViewModel, value)) return;
                _formulaLibraryValuesViewModel = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> _formulaLinkValuesViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaLinkValuesViewModel
        {
            get => _formulaLinkValuesViewModel;
            set
            {
                if (Equals(_formulaLinkValuesViewModel, value)) return;
                _formulaLinkValuesViewModel = value;
                OnPropertyChanged();
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> _frameworkViewModel;
        public FormulaEditViewModelPartBase<TFormula> FrameworkViewModel
        {
            get => _frameworkViewModel;
            set
            {
                if (Equals(_frameworkViewModel, value)) return;
                _frameworkViewModel = value;
                OnPropertyChanged();
            }
        }
        #endregion
        
        #region Classes
        #region Local Functions
        /// <summary>
        /// Default factory for the general tab, built from FormulaOpenedFrom with null as the
        /// second argument; derived screens can override it to supply their own general part.
        /// </summary>
        public virtual FormulaGeneralViewModel<TFormula> GetFormulaGeneralViewModel()
        {
            return new FormulaGeneralViewModel<TFormula>(FormulaOpenedFrom, null);
        }
        
        /// <summary>
        /// Returns null in this base, so callers must handle a missing approval status part.
        /// </summary>
        public virtual ProductApprovalStatusViewModel GetProductApprovalStatusViewModel()
        {
            return null;
        }

        private List<int> _ingredientIdsAssignedToSite;
        /// <summary>
        /// Equals on a List compares references: assigning a new list with the same ids still
        /// notifies, while adding to or removing from the current list in place raises nothing.
        /// </summary>
        public virtual List<int> IngredientIdsAssignedToSite
        {
            get => _ingredientIdsAssignedToSite;
            set
            {
                if (Equals(_ingredientIdsAssignedToSite, value)) return;
                _ingredientIdsAssignedToSite = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both combo contexts default to Empty; only overriding screens supply real status or
        /// version choices.
        /// </summary>
        public virtual SelectFromComboFormContext StatusFormContext => SelectFromComboFormContext.Empty;

        public virtual SelectFromComboFormContext VersionFormContext => SelectFromComboFormContext.Empty;

        /// <summary>
        /// No workflow by default; derived kinds override this when one can be attached.
        /// </summary>
        public virtual bool HasWorkflowAttached => false;

        #endregion

        #region Properties
        /// <summary>
        /// Get-only auto properties, so they can only be set during construction; IsProduct
        /// controls the version part of the detail line and IsRecipe the swing check in
        /// OnInitialized.
        /// </summary>
        private bool IsProduct { get; }
        private bool IsRecipe { get; }
        private bool IsRation { get; }

        /// <summary>
        /// True only when the UseEquations feature is licensed and at least one of the three
        /// equation functions is available; with the feature off it is false whatever the function
        /// flags say.
        /// </summary>
        protected bool HasEquationFunctions => (Permissions.HasFeature(BestmixFeature.UseEquations) && (HasFunctionRequirementsEquation || HasFunctionEvaluationEquation || HasFunctionFinancialEquation));

        private PriceComparisonViewModel _priceComparisonViewModel;
        public PriceComparisonViewModel PriceComparisonViewModel
        {
            get => _priceComparisonViewModel;
            // The setter is private, so only this class replaces the comparison part; it raises
            // FormulaCompositionViewModel first, then its own name.
            private set
            {
                if (Equals(_priceComparisonViewModel, value)) return;
                _priceComparisonViewModel = value;
                OnPropertyChanged(nameof(FormulaCompositionViewModel));
                OnPropertyChanged();
            }
        }

        private FormulaExtraInformationViewModel<TFormula> _extraInformationViewModel;
        public FormulaExtraInformationViewModel<TFormula> ExtraInformationViewModel
        {
            get => _extraInformationViewModel;
            // Same as the price comparison: private setter, and it notifies the composition
            // property as well as itself.
            private set
            {
                if (Equals(_extraInformationViewModel, value)) return;
                _extraInformationViewModel = value;
                OnPropertyChanged(nameof(FormulaCompositionViewModel));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Explicit interface members expose the typed parts through IFormulaEditViewModel without
        /// adding public members.
        /// </summary>
        IFormulaExtraInformationViewModel IFormulaEditViewModel.ExtraInformationViewModel => ExtraInformationViewModel;

        IFormulaCompositionViewModel IFormulaEditViewModel.FormulaCompositionViewModel => FormulaCompositionViewModel;

        /// <summary>
        /// The as-cast yields null instead of throwing when the stored allergens part does not
        /// implement IFormulaAllergensViewModel; the claims member below behaves the same way.
        /// </summary>
        IFormulaAllergensViewModel IFormulaEditViewModel.FormulaAllergensViewModel => FormulaAllergensViewModel as IFormulaAllergensViewModel;

        IFormulaClaimsViewModel IFormulaEditViewModel.FormulaClaimsViewModel => FormulaClaimsViewModel as IFormulaClaimsViewModel;

        IPriceComparisonViewModel IFormulaEditViewModel.PriceComparisonViewModel => PriceComparisonViewModel;

        /// <summary>
        /// Null while the composition part has not been created, because of the null-conditional
        /// access.
        /// </summary>
        public FormulaAnalysisControlViewModel<TFormula> FormulaAnalysisControl => FormulaCompositionViewModel?.FormulaAnalysisControl;

        #endregion


        /// <summary>
        /// load the composition and if the composition is null create the overview to get there
        /// as this is what happens in the desktop as well.
        /// </summary>
        /// <returns></returns>
        public async Task TryLoadCompositionViewModel()
        {
            // A composition part that already exists ends the method at once, even if it has not
            // been initialized yet.
            if (FormulaCompositionViewModel != null)
            {
                return;
            }
            // Load general tab first, so you do not get stuck with the other all allergens. A part
            // is loaded by initializing it when it was not initialized yet.
            if (!FormulaGeneralViewModel.IsInitialized)
            {
                // The general tab is initialized at most once here, guarded by its IsInitialized
                // flag.
                await FormulaGeneralViewModel.OnInitialized();
            }
            // FormulaCompositionViewModel was null at the guard above and nothing in this method
            // assigns it, so it is only loaded when loading the general tab set it as a side
            // effect. It is one of the edit parts, which receive the screen's messages.
            if (FormulaCompositionViewModel is { IsInitialized: false })
            {
                // The property pattern fails on null, so when the general tab did not create the
                // composition part the method ends with it still null.
                await FormulaCompositionViewModel.OnInitialized();
            }
        }

        #endregion

        #region Properties
        #region PropertyHelpers
        #region FormulaViewModelHelper
        private FormulaViewModelHelper<TFormula> _formulaViewModelHelper;
        /// <summary>
        /// Helper for the formula view logic; assigning the same instance again raises no
        /// notification.
        /// </summary>
        public FormulaViewModelHelper<TFormula> FormulaViewModelHelper
        {
            get => _formulaViewModelHelper;
            set
            {
                if (Equals(_formulaViewModelHelper, value)) return;
                _formulaViewModelHelper = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #endregion

        #region FormulaRelatedTemplate
        /// <summary>
        /// Read from Controller on every access and never raised through OnPropertyChanged, so
        /// bindings see a new template only when something else makes them read it again.
        /// </summary>
        public IFormulaRelatedTemplate FormulaRelatedTemplate => Controller.FormulaRelatedTemplate;
        #endregion

        #region IsVisibleShowReference
        private bool _isVisibleShowReference;
        /// <summary>
        /// Private setter, so only this class toggles the show-reference button; the hide-reference
        /// flag below is kept the same way.
        /// </summary>
        public bool IsVisibleShowReference
        {
            get => _isVisibleShowReference;
            private set
            {
                if (_isVisibleShowReference == value)
                {
                    return;
                }

                _isVisibleShowReference = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region IsVisibleHideReference
        private bool _isVisibleHideReference;
        public bool IsVisibleHideReference
        {
            get => _isVisibleHideReference;
            private set
            {
                if (_isVisibleHideReference == value)
                {
                    return;
                }

                _isVisibleHideReference = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ReferenceWasSet
        private bool _referenceWasSet;
        /// <summary>
        /// Public setter, unlike the two visibility flags above, so parts outside this class can
        /// record that a reference was set.
        /// </summary>
        public bool ReferenceWasSet
        {
            get => _referenceWasSet;
            set
            {
                if (_referenceWasSet == value)
                {
                    return;
                }

                _referenceWasSet = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region EnableButtons
        private bool _enableButtons;
        /// <summary>
        /// Plain boolean flag; equal values are ignored, so repeated assignments raise no
        /// notification.
        /// </summary>
        public bool EnableButtons
        {
            get => _enableButtons;
            set
            {
                if (_enableButtons == value)
                {
                    return;
                }

                _enableButtons = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region IsApprovalStatusVisible
        /// <summary>
        /// Approval status is hidden unless a derived screen overrides this.
        /// </summary>
        public virtual bool IsApprovalStatusVisible => false;
        #endregion
        

        #region HasAccessSaveInDimension
        /// <summary>
        /// Defaults to false; when an override returns true, ShouldLockEntities is true as well.
        /// </summary>
        public virtual bool HasAccessSaveInDimension => false;
        protected virtual bool HasFunctionSaveInDimension => false;
        #endregion
        #region  HasFunctionApprove
        /// <summary>
        /// Approve and reject functions are unavailable by default and exist only through
        /// overrides.
        /// </summary>
        protected virtual bool HasFunctionApprove => false;
        #endregion
        #region  HasFunctionReject
        protected virtual bool HasFunctionReject => false;
        #endregion


        #region AutomaticRunEvaluationEquation
        private bool _automaticRunEvaluationEquation;
        /// <summary>
        /// Holds whether the evaluation equation runs automatically; the financial flag below works
        /// the same way.
        /// </summary>
        public bool AutomaticRunEvaluationEquation
        {
            get => _automaticRunEvaluationEquation;

            set
            {
                if (_automaticRunEvaluationEquation == value) return;
                _automaticRunEvaluationEquation = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region AutomaticRunFinancialEquation
        private bool _automaticRunFinancialEquation;
        public bool AutomaticRunFinancialEquation
        {
            get => _automaticRunFinancialEquation;
            set
            {
                if (_automaticRunFinancialEquation == value)
                {
                    return;
                }

                _automaticRunFinancialEquation = value;
                OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Builds the header line as markup: bold code and description, an optional version, the
        /// translated site label with the site description, and, only when CustomerId is not -1,
        /// the customer label and description in italics. Example: a product with code F1,
        /// description Feed, version 3, site North and CustomerId -1 gives "&lt;b&gt;F1 -
        /// Feed&lt;/b&gt; - Version 3 | Site North", with the two labels taken from the translated
        /// tokens.
        /// </summary>
        protected override string DetailLine
        {
            get
            {
                var result = string.Empty;
                // A null Site or Customer adds an empty description after its label through the
                // null-conditional access, rather than failing.
                result += @"<b>" + Entity.Code + @" - " + Entity.DescriptionOrNoDescription + @"</b>" + VersionForDetailLine + $@" | {BestmixToken.Field_Site.TokenTranslatedValue} {Entity.Site?.DescriptionOrNoDescription}" + (Entity.CustomerId != -1
                    ? $@"<i> ({BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.Customer?.DescriptionOrNoDescription})</i>"
                    : string.Empty);

                return result;
            }
        }
        /// <summary>
        /// The version appears only for products whose Version is non-zero; for recipes, rations or
        /// version 0 this adds nothing.
        /// </summary>
        private string VersionForDetailLine => IsProduct && Entity.Version != 0 ? $@" - {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Entity.Version}" : string.Empty;


        #endregion

        #region Fields
        private RecipeSwingHelper _recipeSwingHelper;
        /// <summary>
        /// Replacing the swing helper also raises ShowSwingOptimizeWarning and OptimizeImage,
        /// because both depend on it; its setter is private.
        /// </summary>
        protected RecipeSwingHelper RecipeSwingHelper
        {
            get => _recipeSwingHelper;
            private set
            {
                if (Equals(_recipeSwingHelper, value)) return;
                _recipeSwingHelper = value;
                OnPropertyChanged(nameof(ShowSwingOptimizeWarning));
                OnPropertyChanged(nameof(OptimizeImage));
                OnPropertyChanged();
            }
        }

        private Product _linkedActiveProduct;
        /// <summary>
        /// The active product linked to this formula; only this class and derived screens can read
        /// or set it.
        /// </summary>
        protected Product LinkedActiveProduct
        {
            get => _linkedActiveProduct;
            set
            {
                if (Equals(_linkedActiveProduct, value)) return;
                _linkedActiveProduct = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ShouldLockEntities
        /// <summary>
        /// Worked out on each read: entities are locked when the lock helper says so for this
        /// entity, permissions and view mode, or when HasAccessSaveInDimension is true.
        /// </summary>
        public bool ShouldLockEntities
        {
            get
            {
                return EntityLockHelper.ShouldLockEntities(Entity, Permissions, IsViewMode) || HasAccessSaveInDimension;
            }
        }
        #endregion

        /// <summary>
        /// True only when a swing helper exists with swing constraint calculation enabled and the
        /// formula's SwingUseConstraints is false. With no helper, or a null Entity, it is false.
        /// </summary>
        protected bool ShowSwingOptimizeWarning => (RecipeSwingHelper?.CalculateSwingConstraintsEnabled ?? false) && !( Entity as Formula)?.SwingUseConstraints == true;

        /// <summary>
        /// Needs the IntegerOptimization feature; "!= false" means a null Wds counts as allowed, so
        /// only an explicit false in Wds turns it off.
        /// </summary>
        protected bool OptimizeWithIntegerConstraints => Permissions.HasFeature(BestmixFeature.IntegerOptimization) && Wds?.ApplyIntegerConstraintsDuringOptimization != false;

        #region ReasonForChange
        private AuditTrailReasonForChange _reasonForChange;
        /// <summary>
        /// Reason for change for the audit trail; equal values are ignored by the setter.
        /// </summary>
        public AuditTrailReasonForChange ReasonForChange
        {
            get => _reasonForChange;
            set
            {
                if (Equals(_reasonForChange, value)) return;
                _reasonForChange = value;
                OnPropertyChanged();
            }
        }
        #endregion

        public override async Task OnInitialized()
        {
            // Records a timing mark named after the concrete screen type before any initialization
            // work starts.
            FormulaPerformanceTimer.Report($"{GetType().Name}-OnInitialized");
            // The base screen (buttons, navigation, header form and window settings) is
            // initialized before the settings are read, as in every other edit screen.
            await base.OnInitialized();

            // A stored setting is read as a JSON string; when that gives null the Always name is
            // used, so a user without the setting saves constraints always.
            var constraintSaving = UserSettingsService.Data.GetValueForKey(UserSettingKey.ConstraintSaving.Name).FromJson<string>()
                                   ?? BestmixConstraintSaving.Always.Name;
            // Only the Always option sets the flag; every other saving option leaves it false.
            AlwaysSaveConstraints = BestmixConstraintSaving.GetByName(constraintSaving) == BestmixConstraintSaving.Always;
            // For recipes the flag can only be narrowed: "&=" lets the swing setting turn true
            // into false but never false into true. Example: constraint saving Always and a swing
            // setting for which SaveAlwaysSwingConstraints returns false gives false.
            if (IsRecipe)
            {
                var swingSaving = UserSettingsService.Data.GetValueForKey(UserSettingKey.SwingSaving.Name).FromJson<string>()
                                  ?? BestmixSwingSaving.UseConstraintSettings.Name;
                AlwaysSaveConstraints &= BestmixSwingSaving.SaveAlwaysSwingConstraints(BestmixConstraintSaving.GetByName(constraintSaving), BestmixSwingSaving.GetByName(swingSaving));
            }
        }

        #region Override methods
        
        #region HasPendingChanges
        /// <summary>
        /// Because "||" short-circuits, the base check is awaited only when HasChangesGuard reports
        /// no changes.
        /// </summary>
        public override async Task<bool> HasPendingChanges()
        {
            // The sub-views record their edits on the entity (its change tracker and the
            // checkpoint it is compared with), which HasChangesGuard reads; the base check runs last.
            return await HasChangesGuard()
                || (await base.HasPendingChanges());
        }
        #endregion
        #endregion
    }
}
