/*
 * Bundles a formula's id with its customer-level and site-level ingredient origin lists. The
 * constructor stores the given lists as they are, so later changes to them show through. The id is
 * fixed at construction, while either list can be replaced later.
 */
using System.Text.Json;
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects.Ingredients;

namespace Bestmix.Business.Equations
{
	public class FormulaOrigins
	{
		public readonly int FormulaId;
		public List<IngredientCustomerOrigin> CustomerOrigins { get; set; }
		public List<IngredientSiteOrigin> SiteOrigins { get; set; }

		public FormulaOrigins(int formulaId, List<IngredientCustomerOrigin> customerOrigins, List<IngredientSiteOrigin> siteOrigins)
		{
			FormulaId = formulaId;
			CustomerOrigins = customerOrigins;
			SiteOrigins = siteOrigins;
		}
	}
}
