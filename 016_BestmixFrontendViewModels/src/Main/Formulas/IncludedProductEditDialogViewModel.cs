/*
 * Edits a product that is included as a sub-formula of a parent formula, in a dialog that reuses
 * the formula edit view. OnViewLoaded asks a shared function to resolve the included formula by
 * typed id against the parent. It then opens the returned product, or shows the failure reason.
 * After a successful base save, Save refreshes the included-products list through this controller
 * and its parent controller, so both levels receive the edited product.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Products;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    [UseViewFrom(typeof(FormulaEditViewModel<>))]
    public class IncludedProductEditDialogViewModel : ProductEditViewModel, IHasWindowUserSetting
    {
        private readonly Formula _parentFormula;
        private readonly NorrorelTypedId _includedFormulaTypedId;
        public override NorrorelImage Image => ((NorrorelEnum)Bestmix.Domain.DomainTypes.BestmixDomainType.Product).Image;

        public IncludedProductEditDialogViewModel(Formula parentFormula, NorrorelTypedId includedFormulaTypedId, FormulaOpenedFrom openedFrom, ITabManager tabManager) : base(openedFrom, tabManager)
        {
            _parentFormula = parentFormula;
            _includedFormulaTypedId = includedFormulaTypedId;
            
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Formula_Edit_IncludedRecipe, 800, 600);
        }

        public override async Task OnViewLoaded()
        {
            var response = await ExecuteSharedFunction<Formula>(Bestmix.Domain.SharedFunctions.SharedFunction.FormulaEditIncludedSubFormula, _parentFormula, new FunctionArgument().WithTypedId(_includedFormulaTypedId));
            if (response.Success)
            {
                // The product to edit arrives as the response's pass-through object.
                var includedRecipe = (Product)response.Result.PassThroughObject;
                await OpenEntity(includedRecipe);
            }
            else
            {
                DialogProvider.ShowMessageBox(this, response.ReasonFailure.ToTranslateToken());
            }
        }

        public override async Task<bool> Save()
        {
            if (!await base.Save())
            {
                return false;
            }

            // The list is cloned so the copy can be changed and handed to the controllers without
            // altering Entity's own list.
            var includedSubProducts = NorrorelCloner.Clone(Entity.IncludedSubProducts);
            var matchingProduct = includedSubProducts.FirstOrDefault(x => x.Id == Entity.Id);
            if (matchingProduct != null)
            {
                // The matching entry takes Entity's current values and rebuilds its internal
                // lists. If no entry has Entity's id, nothing is overwritten and null is passed on
                // as the formula.
                matchingProduct.OverwriteFrom(Entity, false);
                matchingProduct.InitializeInternalLists();
            }

            await UpdateIncludedProductsUpperLevels(includedSubProducts, matchingProduct);
            return true;
        }

        private async Task UpdateIncludedProductsUpperLevels(OverwritableCollection<Product> includedSubProducts, Formula formula)
        {
            // This controller is updated before its parent, so the current level holds the new
            // list first.
            await Controller.UpdateIncludedProducts(includedSubProducts, formula);
            await Controller.ParentController.UpdateIncludedProducts(includedSubProducts, formula);
        }
    }
}
