/*
 * Declares the controller behind the consolidated materials screens. It closes the generic
 * detail-per-recipe controller over consolidated detail rows and material constraint types, and
 * also implements the non-generic form. Edits arrive as argument objects, row update methods
 * receive the caller's collections, and each kind of edit has a matching event. These events use
 * the same argument types that the consumption view's handlers accept.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials
{
    /// <summary>
    /// Provides all functionality for the ConsolidatedMaterials and the DetailPerRecipe user screens
    /// </summary>
    public interface IMultiblendConsolidatedMaterialsController : 
        IMaterialDetailPerRecipeController<RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow,
        RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection,
        BestmixFormulaMaterialConstraintType>, IMaterialDetailPerRecipeController
    {
        Task<bool> SyncDataForOptimization();
        Task OnConsolidatedMaterialConstraintValueEdited(RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValueArg setConsolidatedMaterialConstraintValueArg);
        Task OnConsolidatedMaterialMarketPriceValueEdited(RecipeMultiblendSetGlobalMaterialMarketPriceValueArg setGlobalMaterialMarketPriceValueArg);
        Task UpdateConsolidatedMaterialRows(RecipeMultiblendConsolidatedMaterialOverviewRowCollection consolidatedMaterialsRows);
        Task UpdateConsolidatedMaterialConsumptionOverviewRows(RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection consolidatedMaterialsOverviewRows);
        Task OnMaterialConstraintTypeEdited(FormulaDataSetMaterialConstraintTypeFromConsolidatedDetailPerRecipeArg setConstraintTypeArg);
        /// <summary>
        /// Unlike the constraint type edit, this returns a result object that the caller receives
        /// after the value is set.
        /// </summary>
        Task<FormulaDataSetMaterialConstraintValueResult> OnMaterialConstraintValueEdited(FormulaDataSetMaterialConstraintValueFromConsolidatedDetailPerRecipeArg setMaterialConstraintValueArg);
        /// <summary>
        /// Takes both the focused section, overview or detail per recipe, and the grid context that
        /// belongs to it.
        /// </summary>
        void SetGridFocus(ConsolidatedMaterialsTabFocusedScreenSection screenSection, INorrorelGridContext gridContext);
        /// <summary>
        /// Follows the Try pattern: the out argument is meaningful only when true is returned for
        /// the given dimension and site.
        /// </summary>
        bool TryGetValidParametericsArg(int dimensionId, int siteId, out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg);
        event System.EventHandler<MaterialConstraintTypeChangedEventArgs> MaterialConstraintTypeEdited;
        event System.EventHandler<MaterialConstraintValueChangedEventArgs> MaterialConstraintValueEdited;
        event System.EventHandler<ConsolidatedMaterialConstraintValueChangedEventArgs> ConsolidatedMaterialConstraintValueEdited;
        event System.EventHandler<GlobalMaterialMarketPriceValueEditedEventArgs> ConsolidatedMaterialMarketPriceValueEdited;
    }
}
