/*
 * Root of a recipe workflow query: it holds one filter group and the name of a customer-specific
 * filter, and raises change notifications when either is replaced. The typed FilterGroup and the
 * explicit IFilter.FilterGroup both store into the same field. Setting either one notifies under
 * the plain name and under the interface-qualified name.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Workflow
{
    public class RecipeWorkflowFilter : BlobObject, IFilter, ICustomerSpecificFilter
    {
        private string _customerSpecificFilterName;
        private RecipeWorkflowFilterGroup _filterGroup;


        /// <summary>
        /// Starts with an empty group and the name of RecipeCustomerSpecificFilter.All, so a new
        /// filter is never without a group.
        /// </summary>
        public RecipeWorkflowFilter()
        {
            FilterGroup = new RecipeWorkflowFilterGroup();
            CustomerSpecificFilterName = RecipeCustomerSpecificFilter.All.Name;
        }

        public RecipeWorkflowFilter(
            RecipeWorkflowFilterGroup filterGroup,
            RecipeCustomerSpecificFilter recipeCustomerSpecificFilter
        )
        {
            FilterGroup = filterGroup;
            // A null customer-specific filter leaves the name null instead of throwing.
            CustomerSpecificFilterName = recipeCustomerSpecificFilter?.Name;
        }

        [DatabaseField]
        [JsonProperty]
        public string CustomerSpecificFilterName
        {
            get => _customerSpecificFilterName;
            set
            {
                // The comparison ignores case, so a value that differs only in casing is dropped,
                // raises nothing and keeps the old casing.
                if (string.Equals(_customerSpecificFilterName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _customerSpecificFilterName = value;
                NotifyOfPropertyChange(
                    nameof(CustomerSpecificFilterName)
                );
            }
        }

        [DatabaseField]
        [JsonProperty]
        public RecipeWorkflowFilterGroup FilterGroup
        {
            get => _filterGroup;
            set
            {
                if (Equals(_filterGroup, value))
                {
                    return;
                }

                _filterGroup = value;
                // The explicit IFilter.FilterGroup property reads this same field, so its change
                // is also announced under that qualified name.
                NotifyOfPropertyChange(
                    "Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup"
                );
                NotifyOfPropertyChange(
                    nameof(FilterGroup)
                );
            }
        }

        IFilterGroup IFilter.FilterGroup
        {
            get
            {
                return FilterGroup;
            }
            set
            {
                if (Equals(FilterGroup, value))
                {
                    return;
                }

                // A group that is not a RecipeWorkflowFilterGroup makes this cast throw
                // InvalidCastException; null passes through the cast.
                FilterGroup = (RecipeWorkflowFilterGroup)value;
                NotifyOfPropertyChange(
                    "Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup"
                );
            }
        }
    }
}
