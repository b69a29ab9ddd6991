/*
 * Typed observable collection of internal material constraint rows with no behaviour of its own.
 * It can be created empty or filled from an existing sequence.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// Collection of <see cref="InternalMaterialConstraintRow"/> based on
    /// <see cref="NorrorelObservableCollection{Row}"/>
    /// </summary>
    public sealed class InternalMaterialConstraintRowCollection : NorrorelObservableCollection<InternalMaterialConstraintRow>
    {
        public InternalMaterialConstraintRowCollection()
        {
        }

        /// <summary>
        /// Hands the given rows to the base collection as its starting contents.
        /// </summary>
        public InternalMaterialConstraintRowCollection(
            IEnumerable<InternalMaterialConstraintRow> items
        ) :
            base(items)
        {
        }
    }
}
