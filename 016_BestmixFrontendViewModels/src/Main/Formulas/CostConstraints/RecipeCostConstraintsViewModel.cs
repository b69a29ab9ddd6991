/*
 * Hosts the cost-constraint tab of a recipe edit screen as a conductor with up to two child tabs,
 * one for materials and one for nutrients. At construction the recipe template's sub-tab settings
 * decide which children are created and which one opens first. A hidden child is never created,
 * and its field stays null. When an entity is opened, the base handling runs first, and then each
 * created child is given the entity, nutrients before materials.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

using Caliburn.Micro;

using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CostConstraints;

public sealed class RecipeCostConstraintsViewModel : FormulaEditViewModelPartBase<Recipe>
{
      private readonly bool _isMaterialsVisible;
      private readonly bool _isNutrientsVisible;
      private readonly string _defaultSubTabName;

      private RecipeMaterialCostConstraintsViewModel _materialCostConstraintsViewModel;
      private RecipeNutrientCostConstraintsViewModel _nutrientCostConstraintsViewModel;

      public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CostConstraints;

      public RecipeCostConstraintsViewModel(FormulaEditController controller)
      {
            // The cast throws InvalidCastException if the controller's template is not a
            // RecipeTemplate.
            var template = (RecipeTemplate)controller.FormulaRelatedTemplate;
            // The null-conditional chain yields a bool?, and comparing it with true turns a
            // missing settings object into false, so without settings neither child is shown.
            _isMaterialsVisible = template.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.CostConstraintsMaterials.Name) == true;
            _isNutrientsVisible = template.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.CostConstraintsNutrients.Name) == true;
            _defaultSubTabName = template.TemplateSettings?.SubTabSettings?.GetDefaultSubTabName(FormulaTabKey.CostConstraints.Name);

            // AddSubTabs must run first because ActivateDefaultSubTab reads the fields it creates.
            AddSubTabs(controller);
            ActivateDefaultSubTab();
      }

      protected override async Task OnAfterEntityOpen()
      {
            await base.OnAfterEntityOpen();

            // Each call is guarded by its visibility flag because the matching child exists only
            // when its tab is visible.
            if (_isNutrientsVisible)
            {
                  await _nutrientCostConstraintsViewModel.OnAfterEntityOpen(Entity);
            }

            if (_isMaterialsVisible)
            {
                  await _materialCostConstraintsViewModel.OnAfterEntityOpen(Entity);
            }
      }

      private void AddSubTabs(FormulaEditController controller)
      {
            if (_isMaterialsVisible)
            {
                  _materialCostConstraintsViewModel = new RecipeMaterialCostConstraintsViewModel(controller);
                  // Materials is added before nutrients, which sets their order in Items.
                  Items.Add(_materialCostConstraintsViewModel);
            }

            if (_isNutrientsVisible)
            {
                  _nutrientCostConstraintsViewModel = new RecipeNutrientCostConstraintsViewModel(controller);
                  Items.Add(_nutrientCostConstraintsViewModel);
            }
      }

      private void ActivateDefaultSubTab()
      {
            // The case labels are the member names produced by nameof, so the settings must return
            // exactly that text. A null or unknown name falls to the default and picks materials.
            // If the chosen child is hidden, its field is null and ActiveItem is set to null.
            switch (_defaultSubTabName)
            {
                  case nameof(FormulaSubTabKey.CostConstraintsMaterials):
                        ActiveItem = _materialCostConstraintsViewModel;
                        break;

                  case nameof(FormulaSubTabKey.CostConstraintsNutrients):
                        ActiveItem = _nutrientCostConstraintsViewModel;
                        break;

                  default:
                        ActiveItem = _materialCostConstraintsViewModel;
                        break;
            }
      }
}
