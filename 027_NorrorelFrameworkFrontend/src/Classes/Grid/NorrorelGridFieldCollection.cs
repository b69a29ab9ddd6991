/*
 * An observable list of grid fields that accepts an optional insert position on Add and finds a
 * field by its binding path. Lookups compare the safe-name form of the path, so a field can be
 * found from a string or from a property expression on the row type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class NorrorelGridFieldCollection : NorrorelObservableCollection<NorrorelGridField>
    {
        #region constructors

        /// <summary>
        ///     ctor
        /// </summary>
        public NorrorelGridFieldCollection()
        {
        }

        /// <summary>
        ///     ctor
        /// </summary>
        public NorrorelGridFieldCollection(IEnumerable<NorrorelGridField>? items)
        {
            if (items != null)
            {
                foreach (var f in items!)
                {
                    Add(f);
                }
            }
        }

        /// <summary>
        ///     ctor
        /// </summary>
        public NorrorelGridFieldCollection(params NorrorelGridField[] items)
        {
            foreach (var i in items)
            {
                Add(i);
            }
        }

        #endregion

        /// <summary>
        /// True when at least one field is editable; an empty collection is not editable.
        /// </summary>
        public bool IsEditable => this.Any(x => x.IsEditable);

        public void Add(NorrorelGridField result, int? forcePosition)
        {
            if (!forcePosition.HasValue)
            {
                Add(result);
            }
            else
            {
                // forcePosition is an index into the current list: the field goes there and later
                // fields shift one place.
                Insert(forcePosition!.Value, result);
            }
        }

        /// <summary>
        /// Expects name already in safe-name form and returns the first field whose converted
        /// binding path equals it, or null when none does.
        /// </summary>
        internal NorrorelGridField? this[string name] => this.FirstOrDefault(x => x.FieldBindingPath?.ConvertToSafeName() == name);

        internal NorrorelGridField? GetField<T>(Expression<Func<T, object>> fieldBindingPath)
        {
            // Turns the expression into its property path, then into the safe-name form used by
            // the indexer.
            return this[fieldBindingPath.
                PropertyPath().
                ConvertToSafeName()];
        }
    }
}
