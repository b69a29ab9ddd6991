/*
 * Customizes the create button of the overview of production order project template list objects
 * by building its subtype entries and clearing entry images under the rules below.
 */
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Management
{
    [UseViewFrom(typeof(OverviewViewModel<ListProductionOrderProjectTemplate>))]
    public class ProductionOrderProjectTemplateOverviewViewModel : BestmixOverviewViewModel<ListProductionOrderProjectTemplate>
    {
        protected override NorrorelMenuItem CreateNewButton()
        {
            // Entries come from this model's own subtypes, or the domain type's when none are set,
            // ordered by DisplaySequence and limited to those passing HasAllFeaturesForSubType;
            // HasAccessCreate gates creation.
            var button = ButtonBuilder.CreateNewButton(this, (PossibleDomainSubTypes ?? DomainType.PossibleDomainSubTypes).OrderBy(x => x.DisplaySequence).Where(HasAllFeaturesForSubType).ToList(), () => HasAccessCreate);

            button.Items = new NorrorelMenuItemCollection(button.Items.Select(e =>
            {
                // An entry loses its image when it matches the domain type's image, or when any
                // entry lacks one.
                if (DomainType.Image.Equals(e.Image) || button.Items.Any(a => a.Image == null))
                {
                    e.Image = null;
                }

                return e;
            }));

            return button;
        }
    }
}
