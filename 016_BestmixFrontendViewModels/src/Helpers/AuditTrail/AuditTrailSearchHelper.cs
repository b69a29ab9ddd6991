/*
 * Filters audit changes by a search string. FilterRows wraps each grid row in a new search item
 * and keeps the change at the same index when any public property of that item contains the
 * string, ignoring case.
 */
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Helpers.AuditTrail
{
    public abstract class AuditTrailSearchHelper<TAuditChange> where TAuditChange : IAuditChanges
    {
        protected readonly string _searchString;

        protected AuditTrailSearchHelper(string searchString)
        {
            _searchString = searchString;
        }

        /// <summary>
        /// rows and changes are read as parallel lists: changes[i] is kept when rows[i] matches.
        /// changes must therefore have at least rows.Count entries, and the result keeps the
        /// original order.
        /// </summary>
        protected List<AuditChange> FilterRows<TGridRow, TSearchItem, AuditChange>(
            List<TGridRow> rows, List<AuditChange> changes)
            where TSearchItem : ISearchItem<TGridRow>, new()
        {
            var auditChanges = new List<AuditChange>();

            for (int i = 0; i < rows.Count; i++)
            {
                var searchItem = new TSearchItem();
                searchItem.Initialize(rows[i]);

                if (ContainsSearchString(_searchString, searchItem))
                {
                    auditChanges.Add(changes[i]);
                }
            }

            return auditChanges;
        }

        public abstract void FilterBySearchString(AuditRecord<TAuditChange> auditRecord);

        /// <summary>
        /// Reads every public property by reflection. MultiLanguageText values are compared by
        /// their Text and all other values by ToString. An empty search string matches any item
        /// that has a non-null property value whose string is not null.
        /// </summary>
        private bool ContainsSearchString(string searchString, object item)
        {
            foreach (System.Reflection.PropertyInfo property in item.GetType().GetProperties())
            {
                var value = property.GetValue(item);
                if (value is not null)
                {
                    string? stringToSearchIn = value is Norrorel.Framework.Blobs.MultiLanguageText mlt ? mlt.Text : value.ToString();
                    if (stringToSearchIn is not null && stringToSearchIn.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
