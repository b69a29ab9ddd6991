/*
 * Handles three parts of editing a formula: making a checkpoint copy of the entity, getting edit
 * locks, and picking the first tab to show. The checkpoint is a copy of Entity without related
 * data, and any FormulaDimension is left out of it. Getting locks asks the controller's lock
 * strategy for either a dimension-only lock or the full formula locks. The result decides whether
 * the view closes, switches to view mode, or stays editable. View mode is set on both this view
 * model and Controller.
 */
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Validators.Common;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Formulas.Swing;
using Caliburn.Micro;
using Bestmix.Domain.DomainObjectInterfaces;


namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>, ISharedFormula,
        IFormulaCompositionViewModelConductor<TFormula>, IFormulaEditViewModel, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
        where TFormula : Formula    {

        protected virtual async Task<TFormula> CreateEntityCheckpoint()
        {
            TFormula checkpoint;
            if (Entity.FormulaDimension == null)
            {
                // With no dimension attached, a plain clone is enough.
                checkpoint =  Entity.CloneWithoutRelatedData<TFormula>();
            }
            else 
            {
                var currentDimensionData = Entity.FormulaDimension;
                // The Dimension is looked up before detaching because SetDimension needs both the
                // data and the Dimension to reattach it.
                var currentDimension = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<Dimension>(currentDimensionData.DimensionId);
                Entity.SetDimension(null, null); // Temporarly remove the FormulaDimension to clone without it
                checkpoint = Entity.CloneWithoutRelatedData<TFormula>();
                // The same FormulaDimension instance is reattached, so Entity ends up as it was
                // and only the checkpoint lacks it.
                Entity.SetDimension(currentDimensionData, currentDimension); // Restore the original FormulaDimension
            }

            return checkpoint;
        }

        public async Task<bool> TryGetLocks(bool withReadPermission = false)
        {
            // True only when read permission was not requested and the user cannot update the
            // entity.
            var lockDimensionOnly = !withReadPermission && !Permissions.HasDataPermission(Entity, EntityPermission.Update);

            LockResultWithViewMode lockResult;

            // Example: the user can save in dimension, has no update permission and
            // withReadPermission is false, so only the dimension is locked.
            if (HasAccessSaveInDimension && lockDimensionOnly)
            {
                lockResult = await Controller.FormulaEditLockStrategy?.TryGetLockOnFormulaDimensionEditViewOpened(Entity, this, withReadPermission);
            }
            else
            {
                lockResult = await Controller.FormulaEditLockStrategy?.TryGetLocksOnFormulaEditViewOpened(Entity, this, withReadPermission);
            }

            // CloseEditView returns false. GoToViewMode returns true in view mode. Any value not
            // handled here throws.
            switch (lockResult)
            {
                case LockResultWithViewMode.CloseEditView:
                    SetViewMode();
                    return false;
                case LockResultWithViewMode.GoToViewMode:
                    SetViewMode();
                    return true;
                case LockResultWithViewMode.EntitiesLocked:
                    // Uses the same condition that chose the dimension lock path, so the flag
                    // matches the lock that was taken.
                    IsInDimensionView = HasAccessSaveInDimension && lockDimensionOnly;
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SetViewMode()
        {
            // Both flags are set so the controller and this view model agree.
            IsViewMode = Controller.IsViewMode = true;
        }

        private async Task ShowInitialTab()
        {
            FormulaPerformanceTimer.Report($"{GetType().Name}-ShowInitialTab-start");

            // If Entity is null or parameters are hidden, the default tab is shown instead.
            if (IsParametersVisible &&
                (Entity != null && !ParameterValuesValidator.AreParametersValidAccordingToTemplate((IHasParameterSelectionValues)FormulaRelatedTemplate, Entity.ParameterValues, Wds.DataLanguageId)))
            {
                await ActivateItemAsync(FormulaParameterViewModel);
            }
            else
            {
                await ActivateDefaultTab();
            }

            FormulaPerformanceTimer.Report($"{GetType().Name}-ShowInitialTab-end");
        }
    }
}
