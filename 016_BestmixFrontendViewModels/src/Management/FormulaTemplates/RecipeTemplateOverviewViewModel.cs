/*
 * Builds the recipe template overview, shown with the generic overview view, and customises its
 * create button. The button offers the allowed subtypes sorted by display value and filtered by
 * feature checks, then each entry may lose its icon and gets a percentual or absolute label.
 */
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Common;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Management.FormulaTemplates
{
    [UseViewFrom(typeof(OverviewViewModel<ListRecipeTemplate>))]
    public class RecipeTemplateOverviewViewModel : BestmixOverviewViewModel<ListRecipeTemplate>
    {
        protected override NorrorelMenuItem CreateNewButton()
        {
            // The view model's own subtype list wins when set, otherwise the domain type's list is
            // used.
            var button = ButtonBuilder.CreateNewButton(this, (PossibleDomainSubTypes ?? this.DomainType.PossibleDomainSubTypes).OrderBy(x => x.DisplayValue).Where(HasAllFeaturesForSubType).ToList(), () => this.HasAccessCreate);
            button.Items = new NorrorelMenuItemCollection(
                button.Items.Select
                    (e =>
                        {
                            // An entry loses its icon if it repeats the domain type's icon, or if
                            // any entry lacks an icon.
                            if (this.DomainType.Image.Equals(e.Image) || button.Items.Any(a => a.Image == null))
                            {
                                e.Image = null;
                            }
                            // Only the percentual subtype token is labelled Percentual; every
                            // other token is labelled Absolute.
                            e.DynamicToken = e.Token == BestmixRecipeSubType.PercentualRecipe.TranslateToken ? () => BestmixToken.UiLabel_Percentual : () => BestmixToken.UiLabel_Absolute;
                            return e;
                        }));
            return button;
        }
    }
}
