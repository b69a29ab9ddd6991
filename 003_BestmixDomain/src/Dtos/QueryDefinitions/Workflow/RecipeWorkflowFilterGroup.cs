/*
 * Holds a list of filter switches joined by a named logical operator. For each switch it exposes
 * the single filter that switch actually carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Workflow
{
    public class RecipeWorkflowFilterGroup : BlobObject, IFilterGroup
    {
        private string _filterLogicalOperatorName;

        /// <summary>
        /// Starts empty, so Filters is non-null until a caller assigns null.
        /// </summary>
        private List<RecipeWorkflowFilterSwitch> _filters =
            new List<RecipeWorkflowFilterSwitch>();

        [Norrorel.Framework.Attributes.DatabaseField]
        [JsonProperty]
        public string FilterLogicalOperatorName
        {
            get => _filterLogicalOperatorName;
            set
            {
                // Case-insensitive match, so a change in casing alone is ignored.
                if (string.Equals(_filterLogicalOperatorName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _filterLogicalOperatorName = value;
                NotifyOfPropertyChange(
                    nameof(FilterLogicalOperatorName)
                );
            }
        }

        [Norrorel.Framework.Attributes.DatabaseField]
        [JsonProperty]
        public List<RecipeWorkflowFilterSwitch> Filters
        {
            get => _filters;
            set
            {
                if (Equals(_filters, value))
                {
                    return;
                }

                _filters = value;
                // FiltersToUse is derived from this list, so it is announced too. Adding to or
                // removing from the list in place raises neither notification.
                NotifyOfPropertyChange(
                    nameof(FiltersToUse)
                );
                NotifyOfPropertyChange(
                    nameof(Filters)
                );
            }
        }

        [JsonIgnore]
        public List<object> FiltersToUse
        {
            get
            {
                // Keeps one entry per switch, in the same order, with null for a null switch.
                // Throws if Filters was set to null.
                return Filters.Select(
                    x => x?.FilterToUse
                ).ToList();
            }
        }
    }
}
