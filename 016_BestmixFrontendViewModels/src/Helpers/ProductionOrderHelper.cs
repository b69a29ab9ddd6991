/*
 * Loads a production order's template when its security flags allow it, and clears the
 * equation-derived value that matches a named visual constraint field.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers
{
	public static class ProductionOrderHelper
	{
		public static async Task<ProductionOrderTemplate> GetProductionOrderTemplate(ViewModelBase viewModel, ProductionOrder entity)
		{
			// Returns null without calling the server when the template is blocked by security or
			// lacks read permission.
			if (entity.ProductionOrderTemplate.BlockedBySecurity || !entity.ProductionOrderTemplate.HasReadPermission) return null;

			var typeDescription = entity.GetTemplateTypedId();
			// Fetches by the template's domain object type and id, then casts the result to
			// ProductionOrderTemplate.
			return (ProductionOrderTemplate)await viewModel.ApiClient.Get(typeDescription.DomainType.DomainObjectType, typeDescription.Id);
		}

		public static void UpdateEquationIcon(IHasNutrientConstraintsDecoration row, string fieldName)
		{
			// fieldName is matched against the Visual* property names; the target case uses a
			// literal string. A name that matches no case leaves the row untouched.
			switch (fieldName)
			{
				case nameof(IHasNutrientConstraintsDecoration.VisualMinimum):
					row.MinimumFromEquation = null;
					break;
				case nameof(IHasNutrientConstraintsDecoration.VisualMaximum):
					row.MaximumFromEquation = null;
					break;
				case "VisualTarget":
					row.TargetFromEquation = null;
					break;
				case nameof(IHasNutrientConstraintsDecoration.VisualLowerLimit):
					row.LowerLimitFromEquation = null;
					break;
				case nameof(IHasNutrientConstraintsDecoration.VisualUpperLimit):
					row.UpperLimitFromEquation = null;
					break;
			}
		}
	}
}
