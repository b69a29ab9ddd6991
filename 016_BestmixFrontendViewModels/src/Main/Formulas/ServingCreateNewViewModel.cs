/*
 * Creation variant of the serving editor that reuses ServingEditViewModel with its own display
 * label. For recipes that are not liquid, portion choices are limited to those whose unit type is
 * not the volume unit.
 */
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.ListObjects;
using Autofac;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class ServingCreateNewViewModel : ServingEditViewModel
{
  public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_CreateNewServing;

  public ServingCreateNewViewModel(RecipeServingViewModel parentViewModel) : base(parentViewModel)
  {
    // Entity is dereferenced with the null-forgiving operator, so the parent must already hold an
    // entity.
    if (!parentViewModel.Entity!.LiquidRecipe)
    {
      PortionFilter = new NorrorelFilter<ListPortion>(x => x.UnitTypeName, NorrorelFilterOperator.NotEqual, BestmixUnitType.VolumeUnit.Name);
    }
  }
}
