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
        private FormulaEditViewModelPartBase<TFormula> bjqo;
        public FormulaEditViewModelPartBase<TFormula> FormulaConsolidatedInternalConstraintsViewModel
        {
            get => bjqo;
            set
            {
                // Every setter returns early when the value is the same, so a view never raises a
                // property change unless its value actually changed.
                if (Equals(bjqo, value)) return;
                bjqo = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> bjqp;
        public FormulaEditViewModelPartBase<TFormula> FormulaExternalConstraintsViewModel
        {
            get => bjqp;
            set
            {
                if (Equals(bjqp, value)) return;
                bjqp = value;
                OnPropertyChanged();
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> bjqq;
        public FormulaEditViewModelPartBase<TFormula> FormulaSwingViewModel
        {
            get => bjqq;
            set
            {
                if (Equals(bjqq, value)) return;
                bjqq = value;
                OnPropertyChanged();
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> bjqr;
        public FormulaEditViewModelPartBase<TFormula> FormulaCostConstraintsViewModel
        {
            get => bjqr;
            set
            {
                if (Equals(bjqr, value)) return;
                bjqr = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> bjqs;
        public FormulaEditViewModelPartBase<TFormula> FormulaNutrientDeviationViewModel
        {
            get => bjqs;
            set
            {
                if (Equals(bjqs, value)) return;
                bjqs = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> bjqt;
        public FormulaEditViewModelPartBase<TFormula> FormulaGhsViewModel
        {
            get => bjqt;
            set
            {
                if (Equals(bjqt, value)) return;
                bjqt = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> bjqu;
        public FormulaEditViewModelPartBase<TFormula> FormulaGeneralConstraintsViewModel
        {
            get => bjqu;
            set
            {
                if (Equals(bjqu, value)) return;
                bjqu = value;
                OnPropertyChanged();
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> bjqv;
        public FormulaEditViewModelPartBase<TFormula> FormulaServingsViewModel
        {
            get => bjqv;
            set
            {
                if (Equals(bjqv, value)) return;
                bjqv = value;
                OnPropertyChanged();
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> bjqw;
        public FormulaEditViewModelPartBase<TFormula> FormulaAllergensViewModel
        {
            get => bjqw;
            set
            {
                if (Equals(bjqw, value)) return;
                bjqw = value;
                // Setting the allergens view also raises a change for FormulaCompositionViewModel
                // so bindings that reach the allergens through the composition refresh too.
                OnPropertyChanged(nameof(FormulaCompositionViewModel));
                OnPropertyChanged(nameof(FormulaAllergensViewModel));
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> bjqx;
        public FormulaEditViewModelPartBase<TFormula> FormulaClaimsViewModel
        {
            get => bjqx;
            set
            {
                if (Equals(bjqx, value)) return;
                bjqx = value;
                // Setting the claims view also raises a change for FormulaCompositionViewModel so
                // bindings that go through the composition refresh as well.
                OnPropertyChanged(nameof(FormulaCompositionViewModel));
                OnPropertyChanged(nameof(FormulaClaimsViewModel));
            }
        }

        private FormulaEditViewModelPartBase<TFormula> bjqy;
        public FormulaEditViewModelPartBase<TFormula> FormulaProductMastersViewModel
        {
            get => bjqy;
            set
            {
                if (Equals(bjqy, value)) return;
                bjqy = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> bjqz;
        public FormulaEditViewModelPartBase<TFormula> FormulaDeclarationViewModel
        {
            get => bjqz;
            set
            {
                if (Equals(bjqz, value)) return;
                bjqz = value;
                OnPropertyChanged();
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> bjra;
        public FormulaEditViewModelPartBase<TFormula> FormulaPackagingSetsViewModel
        {
            get => bjra;
            set
            {
                if (Equals(bjra, value)) return;
                bjra = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> bjrb;
        public FormulaEditViewModelPartBase<TFormula> FormulaFeedingSheetViewModel
        {
            get => bjrb;
            set
            {
                if (Equals(bjrb, value)) return;
                bjrb = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> bjrc;
        public FormulaEditViewModelPartBase<TFormula> FormulaCommunicationStatusViewModel
        {
            get => bjrc;
            set
            {
                if (Equals(bjrc, value)) return;
                bjrc = value;
                OnPropertyChanged();
            }
        }

        private ProductApprovalStatusViewModel bjrd;
        public ProductApprovalStatusViewModel ProductApprovalStatusViewModel
        {
            get => bjrd;
            set
            {
                if (Equals(bjrd, value)) return;
                bjrd = value;
                OnPropertyChanged();
            }
        }

        private EditViewModelPartBase<TFormula> bjre;
        public EditViewModelPartBase<TFormula> MeasuresViewModel
        {
            get => bjre;
            set
            {
                if (Equals(bjre, value)) return;
                bjre = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> bjrf;
        public FormulaEditViewModelPartBase<TFormula> FormulaLibraryValuesViewModel
        {
            get => bjrf;
            set
            {
                if (Equals(bjrf, value)) return;
                bjrf = value;
                OnPropertyChanged();
            }
        }

        private FormulaEditViewModelPartBase<TFormula> bjrg;
        public FormulaEditViewModelPartBase<TFormula> FormulaLinkValuesViewModel
        {
            get => bjrg;
            set
            {
                if (Equals(bjrg, value)) return;
                bjrg = value;
                OnPropertyChanged();
            }
        }
        
        private FormulaEditViewModelPartBase<TFormula> bjrh;
        public FormulaEditViewModelPartBase<TFormula> FrameworkViewModel
        {
            get => bjrh;
            set
            {
                if (Equals(bjrh, value)) return;
                bjrh = value;
                OnPropertyChanged();
            }
        }
        #endregion
        
        #region Classes
        #region Local Functions
        public virtual FormulaGeneralViewModel<TFormula> GetFormulaGeneralViewModel()
        {
            // The second argument is passed as null here; derived types override this to build the
            // general tab differently.
            return new FormulaGeneralViewModel<TFormula>(FormulaOpenedFrom, null);
        }
        
        /// <summary>
        /// The base returns null, so ProductApprovalStatusViewModel is empty unless a derived type
        /// supplies one; the pending-changes check allows for that.
        /// </summary>
        public virtual ProductApprovalStatusViewModel GetProductApprovalStatusViewModel()
        {
            return null;
        }

        private List<int> bjri;
        public virtual List<int> IngredientIdsAssignedToSite
        {
            get => bjri;
            set
            {
                if (Equals(bjri, value)) return;
                bjri = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The base has no status choices; derived types supply them.
        /// </summary>
        public virtual SelectFromComboFormContext StatusFormContext => SelectFromComboFormContext.Empty;

        public virtual SelectFromComboFormContext VersionFormContext => SelectFromComboFormContext.Empty;

        public virtual bool HasWorkflowAttached => false;

        #endregion

        #region Properties
        private bool IsProduct { get; }
        private bool IsRecipe { get; }
        private bool IsRation { get; }

        /// <summary>
        /// Equation functions count only with the UseEquations feature and at least one of the
        /// requirements, evaluation or financial equation functions.
        /// </summary>
        protected bool HasEquationFunctions => (Permissions.HasFeature(BestmixFeature.UseEquations) && (HasFunctionRequirementsEquation || HasFunctionEvaluationEquation || HasFunctionFinancialEquation));

        private PriceComparisonViewModel bjrj;
        public PriceComparisonViewModel PriceComparisonViewModel
        {
            get => bjrj;
            private set
            {
                if (Equals(bjrj, value)) return;
                bjrj = value;
                // Setting the price comparison view also raises a change for
                // FormulaCompositionViewModel so bindings that depend on it refresh.
                OnPropertyChanged(nameof(FormulaCompositionViewModel));
                OnPropertyChanged();
            }
        }

        private FormulaExtraInformationViewModel<TFormula> bjrk;
        public FormulaExtraInformationViewModel<TFormula> ExtraInformationViewModel
        {
            get => bjrk;
            private set
            {
                if (Equals(bjrk, value)) return;
                bjrk = value;
                // Setting the extra information view also raises a change for
                // FormulaCompositionViewModel so bindings that depend on it refresh.
                OnPropertyChanged(nameof(FormulaCompositionViewModel));
                OnPropertyChanged();
            }
        }

        IFormulaExtraInformationViewModel IFormulaEditViewModel.ExtraInformationViewModel => ExtraInformationViewModel;

        IFormulaCompositionViewModel IFormulaEditViewModel.FormulaCompositionViewModel => FormulaCompositionViewModel;

        /// <summary>
        /// The interface returns null when the allergens tab is not an IFormulaAllergensViewModel,
        /// because the as cast gives null instead of throwing.
        /// </summary>
        IFormulaAllergensViewModel IFormulaEditViewModel.FormulaAllergensViewModel => FormulaAllergensViewModel as IFormulaAllergensViewModel;

        /// <summary>
        /// As with allergens, a claims tab of another type shows up as null through the interface.
        /// </summary>
        IFormulaClaimsViewModel IFormulaEditViewModel.FormulaClaimsViewModel => FormulaClaimsViewModel as IFormulaClaimsViewModel;

        IPriceComparisonViewModel IFormulaEditViewModel.PriceComparisonViewModel => PriceComparisonViewModel;

        /// <summary>
        /// This is null until the composition view model exists.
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
            // An already loaded composition is left as it is, so calling this again never reloads
            // or replaces it.
            if (FormulaCompositionViewModel != null)
            {
                return;
            }
            // Load general tab first, so you do not get stuck with the other all allergens. A part
            // is loaded by initializing it when it was not initialized yet.
            if (!FormulaGeneralViewModel.IsInitialized)
            {
                await FormulaGeneralViewModel.OnInitialized();
            }
            // FormulaCompositionViewModel was null at the guard above and nothing in this method
            // assigns it, so it is only loaded when loading the general tab set it as a side
            // effect. It is one of the edit parts, which receive the screen's messages.
            if (FormulaCompositionViewModel is { IsInitialized: false })
            {
                await FormulaCompositionViewModel.OnInitialized();
            }
        }

        #endregion

        #region Properties
        #region PropertyHelpers
        #region FormulaViewModelHelper
        private FormulaViewModelHelper<TFormula> bjrl;
        public FormulaViewModelHelper<TFormula> FormulaViewModelHelper
        {
            get => bjrl;
            set
            {
                if (Equals(bjrl, value)) return;
                bjrl = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #endregion

        #region FormulaRelatedTemplate
        public IFormulaRelatedTemplate FormulaRelatedTemplate => Controller.FormulaRelatedTemplate;
        #endregion

        #region IsVisibleShowReference
        private bool bjrm;
        public bool IsVisibleShowReference
        {
            get => bjrm;
            private set
            {
                if (bjrm == value)
                {
                    return;
                }

                bjrm = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region IsVisibleHideReference
        private bool bjrn;
        public bool IsVisibleHideReference
        {
            get => bjrn;
            private set
            {
                if (bjrn == value)
                {
                    return;
                }

                bjrn = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ReferenceWasSet
        private bool bjro;
        public bool ReferenceWasSet
        {
            get => bjro;
            set
            {
                if (bjro == value)
                {
                    return;
                }

                bjro = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region EnableButtons
        private bool bjrp;
        public bool EnableButtons
        {
            get => bjrp;
            set
            {
                if (bjrp == value)
                {
                    return;
                }

                bjrp = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region IsApprovalStatusVisible
        public virtual bool IsApprovalStatusVisible => false;
        #endregion
        

        #region HasAccessSaveInDimension
        public virtual bool HasAccessSaveInDimension => false;
        protected virtual bool HasFunctionSaveInDimension => false;
        #endregion
        #region  HasFunctionApprove
        protected virtual bool HasFunctionApprove => false;
        #endregion
        #region  HasFunctionReject
        protected virtual bool HasFunctionReject => false;
        #endregion


        #region AutomaticRunEvaluationEquation
        private bool bjrq;
        public bool AutomaticRunEvaluationEquation
        {
            get => bjrq;

            set
            {
                if (bjrq == value) return;
                bjrq = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region AutomaticRunFinancialEquation
        private bool bjrr;
        public bool AutomaticRunFinancialEquation
        {
            get => bjrr;
            set
            {
                if (bjrr == value)
                {
                    return;
                }

                bjrr = value;
                OnPropertyChanged();
            }
        }
        #endregion

        protected override string DetailLine
        {
            get
            {
                var result = string.Empty;
                // The result is HTML-like markup: bold code and description, then version, site
                // and an italic customer part; a null site or customer leaves its description
                // empty rather than throwing.
                result += @"<b>" + Entity.Code + @" - " + Entity.DescriptionOrNoDescription + @"</b>" + VersionForDetailLine + $@" | {BestmixToken.Field_Site.TokenTranslatedValue} {Entity.Site?.DescriptionOrNoDescription}" + (Entity.CustomerId != -1
                    ? $@"<i> ({BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.Customer?.DescriptionOrNoDescription})</i>"
                    : string.Empty);

                return result;
            }
        }
        /// <summary>
        /// Only products show a version, and version 0 is treated as no version; for example a
        /// product at version 3 gets " - Version 3" added.
        /// </summary>
        private string VersionForDetailLine => IsProduct && Entity.Version != 0 ? $@" - {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Entity.Version}" : string.Empty;


        #endregion

        #region Fields
        private RecipeSwingHelper bjrs;
        protected RecipeSwingHelper RecipeSwingHelper
        {
            get => bjrs;
            private set
            {
                if (Equals(bjrs, value)) return;
                bjrs = value;
                // Replacing the swing helper changes the inputs of ShowSwingOptimizeWarning and
                // OptimizeImage, so both are raised along with the property itself.
                OnPropertyChanged(nameof(ShowSwingOptimizeWarning));
                OnPropertyChanged(nameof(OptimizeImage));
                OnPropertyChanged();
            }
        }

        private Product bjrt;
        protected Product LinkedActiveProduct
        {
            get => bjrt;
            set
            {
                if (Equals(bjrt, value)) return;
                bjrt = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ShouldLockEntities
        public bool ShouldLockEntities
        {
            get
            {
                // Entities are also locked whenever save-in-dimension access is granted, even if
                // the lock helper alone would not lock them.
                return EntityLockHelper.ShouldLockEntities(Entity, Permissions, IsViewMode) || HasAccessSaveInDimension;
            }
        }
        #endregion

        /// <summary>
        /// The warning shows only when the helper has swing constraint calculation switched on and
        /// the formula does not use swing constraints; a null helper or a non-formula entity counts
        /// as no warning.
        /// </summary>
        protected bool ShowSwingOptimizeWarning => (RecipeSwingHelper?.CalculateSwingConstraintsEnabled ?? false) && !( Entity as Formula)?.SwingUseConstraints == true;

        /// <summary>
        /// Integer constraints apply only with the IntegerOptimization feature; within that, a
        /// missing Wds counts as on, and only an explicit false turns them off.
        /// </summary>
        protected bool OptimizeWithIntegerConstraints => Permissions.HasFeature(BestmixFeature.IntegerOptimization) && Wds?.ApplyIntegerConstraintsDuringOptimization != false;

        #region ReasonForChange
        private AuditTrailReasonForChange bjru;
        public AuditTrailReasonForChange ReasonForChange
        {
            get => bjru;
            set
            {
                if (Equals(bjru, value)) return;
                bjru = value;
                OnPropertyChanged();
            }
        }
        #endregion

        public override async Task OnInitialized()
        {
            FormulaPerformanceTimer.Report($"{GetType().Name}-OnInitialized");
            // The base screen (buttons, navigation, header form and window settings) is
            // initialized before the settings are read, as in every other edit screen.
            await base.OnInitialized();

            // A missing setting falls back to Always, so constraints are saved by default until
            // the user picks another option.
            var constraintSaving = UserSettingsService.Data.GetValueForKey(UserSettingKey.ConstraintSaving.Name).FromJson<string>()
                                   ?? BestmixConstraintSaving.Always.Name;
            AlwaysSaveConstraints = BestmixConstraintSaving.GetByName(constraintSaving) == BestmixConstraintSaving.Always;
            // For recipes the swing saving choice can only narrow the result, because &= cannot
            // turn a false from the constraint setting back into true.
            if (IsRecipe)
            {
                // A missing swing setting falls back to UseConstraintSettings, so the swing choice
                // follows the general constraint setting unless the user sets it separately.
                var swingSaving = UserSettingsService.Data.GetValueForKey(UserSettingKey.SwingSaving.Name).FromJson<string>()
                                  ?? BestmixSwingSaving.UseConstraintSettings.Name;
                AlwaysSaveConstraints &= BestmixSwingSaving.SaveAlwaysSwingConstraints(BestmixConstraintSaving.GetByName(constraintSaving), BestmixSwingSaving.GetByName(swingSaving));
            }
        }

        #region Override methods
        
        #region HasPendingChanges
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
