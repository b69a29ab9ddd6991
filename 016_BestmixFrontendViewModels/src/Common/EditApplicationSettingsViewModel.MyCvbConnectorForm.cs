/*
 * Builds the connector part of the application settings form. When MyCvbVisible is set, it adds a
 * title, three text fields bound to the settings entity, a label, and five cross-reference lookups
 * fed by one API query. The context is then bound to WorkingCopy and returned.
 */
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
		private async Task<NorrorelFormContext<ApplicationSettings>?> GetForm()
		{
			// This awaits a task that has already completed, so the method does not yield here.
			await Task.FromResult(true);
			var ctx = new NorrorelFormContext<ApplicationSettings>(this);

			if (MyCvbVisible)
			{
				ctx.AddFieldTitle(BestmixToken.Navigation_MyCVBConnector);
				// Each field reads its property through the lambda, routes edits through its own
				// setter, and caps input at 256 characters.
				ctx.AddFieldText(BestmixToken.Field_Connector_Url, x => x.MyCvbConnectorUrl, (DisplayWidth)600, SetMyCvbConnectorUrl).WithMaxLength(256);
				ctx.AddFieldText(BestmixToken.Field_MyAfzConnector_TenantGuid, x => x.MyCvbConnectorApiTenantGuid, (DisplayWidth)600, SetMyCvbConnectorApiTenantGuid).WithMaxLength(256);
				ctx.AddFieldText(BestmixToken.Field_MyAfzConnector_PAT, x => x.MyCvbConnectorApiPersonalAccessToken, (DisplayWidth)600, SetMyCvbConnectorApiPersonalAccessToken).WithMaxLength(256);

				ctx.AddFieldLabel(BestmixToken.Navigation_CrossReferences);
				// The five fields below are added whatever this query yields, including when it is
				// empty; each lookup narrows the list to its own table type.
				var allRelationTables = await this.ApiClient.GetListObjects<ListCrossReferenceTable>();

				// The keys must be distinct, since a duplicate would throw while the dictionary is
				// built; only the actions are run.
				new Dictionary<string, Action>
				{
					{ BestmixToken.Field_Ingredient.Name, () => AddMyCvbIngredientCrossReferenceLookup(ctx, allRelationTables) },
					{ BestmixToken.Field_Customer.Name, () => AddMyCvbCustomerCrossReferenceLookup(ctx, allRelationTables) } ,
					{ BestmixToken.Field_Site.Name, () => AddMyCvbSiteCrossReferenceLookup(ctx, allRelationTables) },
					{ BestmixToken.Field_Nutrient.Name, () => AddMyCvbNutrientCrossReferenceLookup(ctx, allRelationTables) },
					{ BestmixToken.Field_Unit.Name, () => AddMyCvbUnitCrossReferenceLookup(ctx, allRelationTables) }
				}
				.Select(x => x.Value)
				.ForEach(x => x());
			}

			// This runs even when the section is hidden, so a hidden section still returns a
			// non-null context with no fields.
			ctx.Entity = WorkingCopy;
			return ctx;
		}
	}
}
