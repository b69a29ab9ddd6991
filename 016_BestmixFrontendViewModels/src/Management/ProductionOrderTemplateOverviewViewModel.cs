/*
 * Overview list for production order templates that builds its own create button. The button lists
 * the permitted subtypes in display order. Each entry's image is then cleared under a shared rule.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management
{
  [UseViewFromAttribute(typeof(OverviewViewModel<ListProductionOrderTemplate>))]
  public class ProductionOrderTemplateOverviewViewModel : BestmixOverviewViewModel<ListProductionOrderTemplate>
  {
    protected override NorrorelMenuItem CreateNewButton()
    {
      // Subtypes come from PossibleDomainSubTypes, or from the domain type when that is null. They
      // are sorted by DisplaySequence and kept only if HasAllFeaturesForSubType holds. Creation
      // access is checked lazily through HasAccessCreate.
      var button = ButtonBuilder.CreateNewButton(this, (PossibleDomainSubTypes ?? DomainType.PossibleDomainSubTypes).OrderBy(x => x.DisplaySequence).Where(HasAllFeaturesForSubType).ToList(), () => HasAccessCreate);

      ((NorrorelMenuItem)button).Items = new NorrorelMenuItemCollection(((NorrorelMenuItem)button).Items
        .Select(e =>
        {
          // An entry loses its image when it shows the domain type's own image, or when some entry
          // in the button's list already has no image.
          if ((DomainType.Image.Equals(e.Image) || ((NorrorelMenuItem)button).Items.Any(a => a.Image == null)))
          {
            e.Image = null;
          }
          return e;
        }));

      return button;
    }
  }
}
