/*
 * Fills an entity's batch weight with a default: first the batch weight of the entity's site, and,
 * if that gives null and the entity has a template id, the template's batch weight. The template
 * is taken from the formula's loaded related data when present. Otherwise it is fetched through
 * the FormulaGetTemplate function, deserialized by the id's domain type and stored back on the
 * formula. The value is written even when it stays null, and then the helper refreshes the visual
 * batch weight.
 */
namespace Bestmix.Business.SharedFunctionExecutors.HasDefaultBatchWeight
{
	using Norrorel.Framework.Attributes;
	using Norrorel.Framework.Core;
	using Norrorel.Framework.Extensions;
	using global::Bestmix.Business.Helpers;
	using global::Bestmix.Domain.ApiFunctions;
	using global::Bestmix.Domain.DomainObjectInterfaces;
	using global::Bestmix.Domain.DomainObjects.Formulas;
	using global::Bestmix.Domain.DomainTypes;
	using global::Bestmix.Domain.ListObjects;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	[ExecutesSharedFunction("SetDefaultBatchWeight", false)]
	public class SetDefaultBatchWeight : BestmixSharedFunctionExecutor<IHasDefaultBatchWeight>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			// Get reads from the cache, so the site has to be cached first; a missing site or one
			// without a batch weight gives null.
			await this.BusinessServices.ListObjectCache.CacheListObjects<ListSite>(new List<int>() { this.Entity.SiteId });
			double? batchWeight = this.BusinessServices.ListObjectCache.Get<ListSite>(Entity.SiteId)?.BatchWeight;

			if (batchWeight == null && this.Entity.GetTemplateTypedId() != null)
			{
				var template = (IHasBatchWeight)await this.GetTemplate();
				batchWeight = template?.BatchWeight;
			}

			((IHasBatchWeight)this.Entity).BatchWeight = batchWeight;

			await new BatchWeightHelper(this.BusinessServices).VisualizeBatchWeight((IHasBatchWeight)this.Entity);

			return FunctionResponse.Ok();
		}

		private async Task<FormulaTemplate> GetTemplate()
		{
			var formula = this.Entity as Formula;
			var template = formula?.FormulaRelatedData?.Template as FormulaTemplate;
			if (template == null)
			{
				var id = this.Entity.GetTemplateTypedId();
				var templateResponse = await this.BusinessServices.ExecuteFunction(
					ApiFunction.FormulaGetTemplate,
					new Recipe(),
					new FunctionArgument().WithTypedId(id));

				// The response JSON is read as the concrete template class matching the id's
				// domain type; any other type throws.
				if (id.DomainTypeName == BestmixDomainType.RecipeTemplate.Name)
				{
					template = this.GetTemplate<RecipeTemplate>(templateResponse);
				}
				else if(id.DomainTypeName == BestmixDomainType.RationTemplate.Name)
				{
					template = this.GetTemplate<RationTemplate>(templateResponse);
				}
				else
				{
					throw new System.Exception("Template type not yet supported");
				}
				// Storing the fetched template on the formula lets a later call use the related
				// data instead of fetching again.
				if (formula?.FormulaRelatedData != null)
				{
					formula.FormulaRelatedData.Template = template;
				}
			}
			return template;
		}

		private FormulaTemplate GetTemplate<T>(FunctionResponse response)
			where T : FormulaTemplate
		{
			return response.Result.Json.FromJson<T>();
		}
	}
}
