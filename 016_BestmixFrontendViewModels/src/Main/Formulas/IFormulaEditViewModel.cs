/*
 * Declares the formula edit view model, which combines the framework view model with image
 * tooltip, validity, tab, pin, visibility and pop-out abilities. It exposes child views for extra
 * information, composition, price comparison, allergens and claims. Its async hooks cover
 * optimizing, refreshing related data, updating included recipes and products, and reacting to
 * edits, executed formula functions and analysis value changes.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial interface IFormulaEditViewModel : INorrorelViewModel,
                                             IHasImageWithToolTip,
                                             IHasValidity,
                                             ITabProperties,
                                             IPinnable,
                                             IHasVisibility,
                                             ICanPopOut
    {
        IFormulaExtraInformationViewModel ExtraInformationViewModel { get; }
        
        IFormulaCompositionViewModel FormulaCompositionViewModel { get; }

        IPriceComparisonViewModel PriceComparisonViewModel { get; }

        IFormulaAllergensViewModel FormulaAllergensViewModel { get; }

        IFormulaClaimsViewModel FormulaClaimsViewModel { get; }

        Task OnOptimizeClicked();

        Task RefreshAfterOptimize();

        /// <summary>
        /// Takes the included sub-recipes and sub-products as overwritable collections, together
        /// with the formula they belong to. UpdateIncludedProducts takes the same kind of products
        /// collection but no recipes.
        /// </summary>
        Task UpdateIncludedRecipes(OverwritableCollection<Domain.DomainObjects.Formulas.Recipe> includedSubRecipes, OverwritableCollection<Domain.DomainObjects.Formulas.Product> includedSubProducts, Domain.DomainObjects.Formulas.Formula formula);

        Task RefreshRelatedData();

        Task UpdateIncludedProducts(OverwritableCollection<Domain.DomainObjects.Formulas.Product> includedSubProducts, Domain.DomainObjects.Formulas.Formula formula);

        Task OnAfterIncludedIngredientEdited(int ingredientId);

        Task OnAfterIncludedMaterialEdited();

        void ReportUnavailableAndUnusedMaterials();

        void OnFeedingSheetBalanceChanged();

        Task OnAfterExecutedFormulaFunction(ExecutedFormulaFunctionResult result);

        Task OnAfterAnalysisValueChanged();
    }
}
