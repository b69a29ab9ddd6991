/*
 * Shows a product's formula composition by reusing the generic formula composition view model in a
 * read-only form. Every editing, merging, replacing, limit and optimization function is switched
 * off. Only price display remains, gated on the product show-prices permission. The first
 * constructor assigns the product as Entity and calls SetCurrentView at once; the second does
 * neither.
 */
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Products
{
    /// <summary>
    /// The attribute makes this view model render with the view of the generic base instead of a
    /// view of its own.
    /// </summary>
    [UseViewFrom(typeof(FormulaCompositionViewModel<>))]
    public sealed class ProductCompositionViewModel : FormulaCompositionViewModel<Product>
    {
        /// <summary>
        /// Passes null for the second and fourth base arguments and assigns the product afterwards,
        /// before SetCurrentView builds the view state.
        /// </summary>
        public ProductCompositionViewModel(IFormulaCompositionController controller, Product product, FormulaOpenedFrom formulaOpenedFrom) : base(controller, null, formulaOpenedFrom, null)
        {
            Entity = product;
            SetCurrentView();
        }

        public ProductCompositionViewModel(IFormulaCompositionController controller, FormulaOpenedFrom formulaOpenedFrom) : base(controller, null, formulaOpenedFrom, null)
        {
        }

        //Functions
        protected override bool HasFunctionMakeAllAvailable => false;
        protected override bool HasFunctionMakeMaterialAvailable => false;
        protected override bool HasFunctionMakeMaterialUnAvailable => false;
        protected override bool HasFunctionNutrientControl => false;
        protected override bool HasFunctionEnzymeEvaluation => false;
        protected override bool HasFunctionCreateNewRecipe => false;
        protected override bool HasFunctionCreateCustomerSpecificSubRecipe => false;
        protected override bool HasFunctionUpdateRecipe => false;
        protected override bool HasFunctionMergeToNewSubRecipe => false;
        protected override bool HasFunctionMergeToCustomerSpecificSubRecipe => false;
        protected override bool HasFunctionMergeToExistingSubRecipe => false;
        protected override bool HasFunctionEditMaterial => false;
        protected override bool HasFunctionEditIngredientOverlay => false;
        protected override bool HasFunctionReplaceByIngredient => false;
        protected override bool HasFunctionReplaceByRecipe => false;
        protected override bool HasFunctionCopyAndAddSubRecipe => false;
        protected override bool HasFunctionCopyAndReplaceSubRecipe => false;
        protected override bool HasFunctionRemoveMaterial => false;
        protected override bool HasFunctionManageLowerAndUpperLimits => false;
        /// <summary>
        /// The only function that can be on, and only when the user holds the product show-prices
        /// function permission.
        /// </summary>
        protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices);
        protected override bool HasFunctionManageNutrientTargets => false;
        protected override bool HasFunctionAddMaterialsProportionally => false;
        protected override bool HasFunctionRemoveMaterialsProportionally => false;

        /// <summary>
        /// Root optimization options and root min/max management are hidden as well.
        /// </summary>
        protected override bool HasFunctionOptionRootOptimization => false;
        protected override bool HasFunctionManageRootMinMax => false;
    }
}
