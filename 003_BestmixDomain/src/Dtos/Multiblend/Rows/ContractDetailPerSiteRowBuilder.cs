/*
 * Builds one contract-detail row per site for the given contract, filling each row with the
 * contract's id, its subtype name and that site's visual price. For each site, the caller's lookup
 * decides whether a stored project constraint is applied to the row or the row is simply marked as
 * used. Rows come out in the same order as the sites sequence.
 */
using System;
using System.Collections.Generic;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public static class ContractDetailPerSiteRowBuilder
    {
        public static RecipeMultiblendContractDetailPerSiteRowCollection Build(Contract contract, IEnumerable<ListSite> sites, Func<int, FormulaProjectContractMaterialConstraint> getProjectConstraint)
        {
            var collection = new RecipeMultiblendContractDetailPerSiteRowCollection();
            foreach (var site in sites)
            {
                var siteRow = new RecipeMultiblendContractDetailPerSiteRow(site)
                {
                    ContractId = contract.Id,
                    ContractConstraintTypeName = contract.DomainSubTypeName
                };
                // The lookup runs once per site id. A null result means there is no stored
                // constraint, so the row defaults to Use = true.
                var projectConstraint = getProjectConstraint(site.Id);
                if (projectConstraint != null)
                {
                    siteRow.SetContractConstraint(projectConstraint);
                }
                else
                {
                    siteRow.Use = true;
                }

                siteRow.SetPrice(contract.PriceData.VisualPriceForSite(site.Id));
                collection.Add(siteRow);
            }
            return collection;
        }
    }
}
