/*
 * Re-parents a composition row under a carrier row. It finds the matching entry in the unfiltered
 * collection, rewrites its hierarchical key beneath the carrier and replaces the recipe's
 * dosing-place entry for the ingredient. It then starts a composition and analysis refresh without
 * awaiting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;
using CalveTix.ApiClient;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase,IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler
where TFormula : Formula
{
    public void MoveProductToCarrier(CompositionRow compositionRow, CompositionRow carrierRow)
    {
        // Matches on MaterialTypedId and takes only the first hit; with no match the method does
        // nothing.
        var updatedRow = FormulaCompositionViewModel.UnfilteredReferenceCollection.FirstOrDefault(x => x.MaterialTypedId == compositionRow.MaterialTypedId);

        if (updatedRow == null) return;

        // Copying the Guid first makes the new key below end with the moved row's own Guid.
        updatedRow.Guid = compositionRow.Guid;

        // The parent key is the key minus its last segment: "A/B/C" gives "A/B", while a single
        // segment "C" gives null.
        var parentHierarchicalKeys = compositionRow.HierarchicalKey.Split('/');
        string parentHierarchicalKey;
        if (parentHierarchicalKeys.Length > 1)
        {
            parentHierarchicalKey = string.Join('/', parentHierarchicalKeys.SkipLast(1));
        }
        else
        {
            parentHierarchicalKey = null;
        }


        // Rows whose key equals the derived parent key are dropped from the collection.
        FormulaCompositionViewModel.UnfilteredReferenceCollection.Remove(s => s.HierarchicalKey == parentHierarchicalKey);

        // For carrier key "X" and Guid g the row becomes "X/g".
        var newKey = carrierRow.HierarchicalKey + "/" + updatedRow.Guid;

        updatedRow.HierarchicalKey = newKey;

        var recipe = (RecipeBase)this.Formula;

        // Only the first existing dosing entry for this ingredient is removed.
        var blobRow = recipe.DosingPlaces.FirstOrDefault(x => x.IngredientId == compositionRow.Id);

        if (blobRow != null)
        {
            recipe.DosingPlaces.Remove(blobRow);
        }

        // A positive country id adds one entry assigning 100 percent to that country.
        if (compositionRow.CountryOfOriginId > 0)
        {
            recipe.DosingPlaces.Add(new IngredientDosingPlaceValue(){IngredientId = compositionRow.Id, DosingPlaceValues = [new DosingPlaceValue { CountryId = compositionRow.CountryOfOriginId, CountryName = compositionRow.CountryOfOriginName, Percent = 100}]});
        }

        // The flag is true when the recipe's parent formula id equals this view model's
        // FormulaTypedId; failures go to the shell error handler.
        this.FormulaCompositionViewModel.RefreshCompositionAndAnalysis(
            object.Equals(
                ((RecipeBase)this.Formula).GetParentFormulaTypedId(),
                this.FormulaCompositionViewModel.FormulaTypedId)).FireAndForgetSafeAsync(this.ShellViewModel.ErrorHandler);
    }
}
