/*
 * Builds the create-new menu button for ration templates from the given or domain-level subtypes,
 * sorted by display value, limited to subtypes with all their features, and enabled by create
 * access. Each item's image and label are then adjusted.
 */
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management.FormulaTemplates;

[UseViewFrom(typeof(OverviewViewModel<ListRationTemplate>))]
public class RationTemplateOverviewViewModel : BestmixOverviewViewModel<ListRationTemplate>
{
	protected override NorrorelMenuItem CreateNewButton()
	{
		var button = ButtonBuilder.CreateNewButton(this, (PossibleDomainSubTypes ?? DomainType.PossibleDomainSubTypes).OrderBy(x => x.DisplayValue).Where(HasAllFeaturesForSubType).ToList(), () => HasAccessCreate);
		button.Items = new NorrorelMenuItemCollection(button.Items.Select(e =>
		{
			// Items share the objects in button.Items, so one image cleared earlier in this pass
			// also clears the images of all later items.
			if (DomainType.Image.Equals(e.Image) || button.Items.Any(a => a.Image == null))
			{
				e.Image = null;
			}

			// Only the percentual subtype gets the percentual label. Every other subtype is
			// labelled absolute.
			e.DynamicToken = e.Token == BestmixRationSubType.PercentualRation.TranslateToken ? () => BestmixToken.UiLabel_Percentual : () => BestmixToken.UiLabel_Absolute;
			return e;
		}));

		return button;
	}
}
