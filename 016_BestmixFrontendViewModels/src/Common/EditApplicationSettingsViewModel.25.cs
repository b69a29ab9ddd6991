using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common
{
	public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
	{
		/// <summary>
		/// Builds the connector settings form; the fields exist only while MyCvbVisible is true,
		/// otherwise the returned form has only its entity set.
		/// </summary>
		private async Task<NorrorelFormContext<ApplicationSettings>?> GetForm()
		{
			// Completes at once, so the method does no real waiting before the cross-reference
			// list is fetched.
			await Task.FromResult(true);
			var ctx = new NorrorelFormContext<ApplicationSettings>(this);

			if (MyCvbVisible)
			{
				ctx.AddFieldTitle(BestmixToken.Navigation_MyCVBConnector);
				ctx.AddFieldText(BestmixToken.Field_Connector_Url, x => x.MyCvbConnectorUrl, (DisplayWidth)600, t => this.AddExternalUrlComponent(t)).WithMaxLength(256);
				ctx.AddFieldText(BestmixToken.Field_MyAfzConnector_TenantGuid, x => x.MyCvbConnectorApiTenantGuid, (DisplayWidth)600, t => this.AddExternalUrlComponent(t)).WithMaxLength(256);
				ctx.AddFieldText(BestmixToken.Field_MyAfzConnector_PAT, x => x.MyCvbConnectorApiPersonalAccessToken, (DisplayWidth)600, t => this.AddExternalUrlComponent(t)).WithMaxLength(256);

				ctx.AddFieldLabel(BestmixToken.Navigation_CrossReferences);
				var relationTables = await this.ApiClient.GetListObjects<ListCrossReferenceTable>();
				// allRelationTables is filtered here, but the five fields below are added whatever
				// this query yields, including when it is empty.
				var allRelationTables = relationTables.Where(x => x.MyCvbConnectionOption != null);

				// The dictionary keys are only labels: the actions run in the order listed, so the
				// fields appear as ingredient, customer, site, nutrient, unit. A duplicate token
				// name would throw on construction.
				new Dictionary<string, Action>
				{
					{ BestmixToken.Field_Ingredient.Name, () => ctx.AddFieldText(BestmixToken.Field_Ingredient, x => x.GetMyCvbConnectorCrossReferenceTable(BestmixToken.Field_Ingredient), (DisplayWidth)600, t => this.AddExternalUrlComponent(t)).WithMaxLength(256) },
					{ BestmixToken.Field_Customer.Name, () => ctx.AddFieldText(BestmixToken.Field_Customer, x => x.GetMyCvbConnectorCrossReferenceTable(BestmixToken.Field_Customer), (DisplayWidth)600, t => this.AddExternalUrlComponent(t)).WithMaxLength(256) } ,
					{ BestmixToken.Field_Site.Name, () => ctx.AddFieldText(BestmixToken.Field_Site, x => x.GetMyCvbConnectorCrossReferenceTable(BestmixToken.Field_Site), (DisplayWidth)600, t => this.AddExternalUrlComponent(t)).WithMaxLength(256) },
					{ BestmixToken.Field_Nutrient.Name, () => ctx.AddFieldText(BestmixToken.Field_Nutrient, x => x.GetMyCvbConnectorCrossReferenceTable(BestmixToken.Field_Nutrient), (DisplayWidth)600, t => this.AddExternalUrlComponent(t)).WithMaxLength(256) },
					{ BestmixToken.Field_Unit.Name, () => ctx.AddFieldText(BestmixToken.Field_Unit, x => x.GetMyCvbConnectorCrossReferenceTable(BestmixToken.Field_Unit), (DisplayWidth)600, t => this.AddExternalUrlComponent(t)).WithMaxLength(256) }
				}
				.Select(x => x.Value)
				.ForEach(x => x());
			}

			// Binds the form after the fields are defined, so every field reads from the working
			// copy rather than the saved settings.
			ctx.Entity = WorkingCopy;
			return ctx;
		}
	}
}
