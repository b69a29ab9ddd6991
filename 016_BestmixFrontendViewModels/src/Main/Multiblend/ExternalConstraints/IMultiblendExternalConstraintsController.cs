/*
 * Declares the controller for external sum and ratio constraints in multiblend. It implements the
 * detail-per-recipe controller twice, once for sum rows and once for ratio rows, both with extra
 * material constraint types. Overview builders receive the caller's collection, while detail
 * builders return a new collection for one constraint typed id. Each edit handler has a matching
 * event, and two flags control the swing constraint columns.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints
{
    public interface IMultiblendExternalConstraintsController :
        IMaterialDetailPerRecipeController<RecipeMultiblendExternalSumDetailPerRecipeRow,
            RecipeMultiblendExternalSumDetailPerRecipeRowCollection,
            BestmixFormulaExtraMaterialConstraintType>,
        IMaterialDetailPerRecipeController<RecipeMultiblendExternalRatioDetailPerRecipeRow,
            RecipeMultiblendExternalRatioDetailPerRecipeRowCollection,
            BestmixFormulaExtraMaterialConstraintType>
    {
        Task OnGlobalExternalSumConstraintValueEdited(RecipeMultiblendSetGlobalExternalSumConstraintValueArg
            setGlobalMaterialConstraintValueArg);
        Task BuildExternalSumOverviewRows(RecipeMultiblendExternalSumOverviewRowCollection externalSumRows);
        Task BuildExternalRatioOverviewRows(RecipeMultiblendExternalRatioOverviewRowCollection externalRatioRows);
        /// <summary>
        /// Returns the rows instead of filling a given collection, since detail rows depend on the
        /// chosen constraint typed id.
        /// </summary>
        Task<RecipeMultiblendExternalSumDetailPerRecipeRowCollection> BuildExternalSumDetailRows(NorrorelTypedId constraintTypedId);
        Task<RecipeMultiblendExternalRatioDetailPerRecipeRowCollection> BuildExternalRatioDetailRows(NorrorelTypedId constraintTypedId);
        /// <summary>
        /// Takes the same event argument types that the FormulaExternalConstraintTypeEdited and
        /// FormulaExternalConstraintValueEdited events carry.
        /// </summary>
        Task OnFormulaExternalConstraintTypeEdited(FormulaExternalConstraintTypeChangedEventArgs setConstraintTypeArg);
        Task OnFormulaExternalConstraintValueEdited(FormulaExternalConstraintValueChangedEventArgs setMaterialConstraintValueArg);
        /// <summary>
        /// Takes a function argument, whereas the related event uses its own
        /// ExternalMaterialSwingActiveValueChangedEventArgs type.
        /// </summary>
        Task OnExternalMaterialSwingActiveValueEdited(FormulaDataSetExternalMaterialSwingActiveValueArg setExternalMaterialSwingActiveValueArg);
        bool ShowCompositionSwingMinConstraintColumn { get; }
        bool ShowCompositionSwingMaxConstraintColumn { get; }
        event System.EventHandler<FormulaExternalConstraintTypeChangedEventArgs> FormulaExternalConstraintTypeEdited;
        event System.EventHandler<FormulaExternalConstraintValueChangedEventArgs> FormulaExternalConstraintValueEdited;
        event System.EventHandler<ExternalMaterialSwingActiveValueChangedEventArgs> ExternalMaterialSwingActiveValueEdited;
        event System.EventHandler<GlobalExternalSumConstraintValueChangedEventArgs> GlobalExternalSumConstraintValueEdited;
    }
}
