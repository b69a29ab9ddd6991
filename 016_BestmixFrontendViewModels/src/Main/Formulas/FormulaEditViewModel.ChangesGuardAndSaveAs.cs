/*
 * Decides whether a formula edit screen holds unsaved work, and opens the dialog for saving a
 * formula as an ingredient. The change guard runs a fixed sequence of checks, each of which can
 * return at once: view mode, the copy-wizard origin, a new entity, changed prices, constraint
 * changes, dirty general formula changes, and packaging-set changes. Only when none of these
 * decides, and the user may update, does it fall back to an asynchronous comparison against the
 * checkpoint. The save-as method first works out two create permissions and a scenario, then
 * passes them with both callbacks into the dialog view model.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Events;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Trackers;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;
using Jaldatia.Shared.Environment;
using Caliburn.Micro;
using Constants = Norrorel.Framework.Constants;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract partial class FormulaEditViewModel<TFormula>
    : EditViewModelBase<TFormula>, ISharedFormula, IFormulaCompositionViewModelConductor<TFormula>, IFormulaEditViewModel,
        IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
    where TFormula : Formula
{
    /// <summary>
    /// Returns true when leaving would lose work. The cheap in-memory flags are checked before the
    /// awaited checkpoint comparison, so the busy indicator appears only when no flag has decided
    /// the answer.
    /// </summary>
    public async Task<bool> HasChangesGuard()
    {
        // A screen in view mode never reports changes, whatever the entity's flags say.
        if (IsViewMode) return false;

        // A formula opened from the copy wizard without saving is treated as changed even if no
        // field was touched.
        if (FormulaOpenedFrom == FormulaOpenedFrom.CopyWizardWithoutSaving) return true;

        if (Entity is DomainObject { IsNew: true }) return true; // A new formula needs to be saved

        if ((Entity as Formula)?.HasChangedPrices() == true)
        {
            // The user has changed costing, sales or other prices, and by exiting the formula with unsaved
            // changes, he may loose his field selections in costing.
            return true;
        }

        // #7579 FLAW : Formula Optimization is triggered even if nothing is changed in simulation  tab.
        if (IsSavedAsState)
        {
            // Constraint changes count only in the saved-as state; in any other state this flag
            // alone does not block leaving.
            if ((Entity as Formula)?.ChangeManagement.ConstraintsChanged == true)
            {
                return true;
            }
        }

        // Tests the dirty state of the General group of formula changes on the change management.
        if ((Entity as Formula)?.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges
                .General) == true)
        {
            return true;
        }
        
        if ((Entity as Formula)?.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges
                .General) == true)
        {
            return true;
        }

        // WB-2317 Supplementary Order: Make checking formula for changes aware of the types formulationType and information level
        if (FormulaPackagingSetsViewModel is RecipePackagingSetsViewModel { } packagingSetsViewModel &&
            packagingSetsViewModel.HasChanges())
        {
            return true;
        }

        // With a null entity, or without update access outside the dimension view, nothing can be
        // saved, so the guard answers false. With no update access but inside the dimension view,
        // the code goes on to the checkpoint comparison.
        if (Entity == null || (!HasAccessUpdate && !IsInDimensionView) || IsViewMode)
        {
            return false;
        }

        // The using block disposes the busy indicator when the comparison completes or throws.
        using (new BusyIndicator(this))
        {
            return await AreThereChangesSinceCheckpoint();
        }
    }

    /// <summary>
    /// Returns the dialog's own result. The two callbacks are not called here; they are passed
    /// unchanged to the dialog view model.
    /// </summary>
    public async Task<bool> OpenSaveAsIngredientModalScreen(Func<Task> saveAsExistingIngredient, Func<bool, bool, Task> saveAsNewIngredient, NorrorelTranslateToken displayToken)
    {
        /* WB-1810 Recipe Intermediate should be possible even with different internal and external revision */
        if(FormulaDeclarationViewModel is RecipeDeclarationViewModel formulaDeclarationViewModel)
        {
            // The ingredient list is loaded before the dialog opens, and only when the declaration
            // view model is a recipe declaration.
            await formulaDeclarationViewModel.InitializeListOfIngredients();
        }

        // Checks the ingredient create permission for the General permission version, with no
        // data-level check on the formula's customer.
        var hasCreateNewFromExistingPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient,
            EntityPermission.Create, false,
            new HashSet<string>()
            {
                PermissionVersions.HasCustomerPermissionVersion.General.Name
            });

        // Actual permission done in HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey.
        // Creating from existing is only allowed for the current customer. WB-1929

        // Valid these conditions, in the correct order.
        // 1. has customer permission
        // 2. is it a general formula (customerId == -1), we dont validate
        var hasCreateForCustomerPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient,
            EntityPermission.Create, false,
            new HashSet<string>()
            {
                PermissionVersions.HasCustomerPermissionVersion.Customer.Name
            })
                                             &&
                                             (Entity.CustomerId == -1 ||
                                              Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey
                                              (Entity.Customer, BestmixDomainType.Ingredient, nameof(Formula.CustomerId),
                                                  Entity.CustomerId.ToString(),
                                                  EntityPermission.Create, false, false,
                                                  new HashSet<string>()
                                                  {
                                                      PermissionVersions.HasCustomerPermissionVersion.Customer
                                                          .Name
                                                  }));

        // An already linked ingredient with a positive Id gives Existing. Otherwise CustomerId -1
        // gives New, and any other customer gives CustomerSpecific. For example, SaveAsIngredient
        // with Id 5 gives Existing, and null with CustomerId 7 gives CustomerSpecific.
        var scenario = Entity.SaveAsIngredient is { Id: > 0 }
            ? EProcessToIngredient.Existing
            : Entity.CustomerId == -1
                ? EProcessToIngredient.New
                : EProcessToIngredient.CustomerSpecific;

        // The constructor receives both permission results, both callbacks, the display token, a
        // flag set when Wds.CustomerId is above -1, and the scenario chosen above.
        var dialogViewModel = new SaveAsIngredientIntermediateDialogViewModel<TFormula>(true,
            hasCreateNewFromExistingPermission, hasCreateForCustomerPermission,
            saveAsExistingIngredient,
            saveAsNewIngredient,
            displayToken,
            Wds.CustomerId > -1,
            scenario);

        var result = await DialogProvider.ShowDialog(dialogViewModel);

        return result;
    }
}
