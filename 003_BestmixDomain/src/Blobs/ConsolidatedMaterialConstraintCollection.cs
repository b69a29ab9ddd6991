/*
 * Holds the constraints of a consolidated formula. It can produce a copy without default entries
 * and can look up an ingredient's constraint by its domain key.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class ConsolidatedMaterialConstraintCollection : BlobValueCollection<ConsolidatedMaterialConstraint>
    {
        #region Constructors
        public ConsolidatedMaterialConstraintCollection()
        {

        }

        public ConsolidatedMaterialConstraintCollection(IEnumerable<ConsolidatedMaterialConstraint> content)
        {
            AddRange(content);
        }
        #endregion

        /// <summary>
        /// Drops an item only when its stored type name equals AmountMain's name, it has no bounds
        /// and both command ids are null. Use is always true, so that test does not change the
        /// result. An item with a null type name is kept.
        /// </summary>
        public override BlobValueCollection<ConsolidatedMaterialConstraint> WithoutEmpty() => new ConsolidatedMaterialConstraintCollection(this.Where(x => !(x.Use && x.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name && !x.HasConstraintDefined) || x.LimitsCommandId != null || x.MinMaxCommandId != null));

        public ConsolidatedMaterialConstraint Find(int ingredientId, bool isConcentrate = false)
        {
            // The probe yields the same key format as stored Ingredient items.
            return GetByDomainKey(new ConsolidatedMaterialConstraint(BestmixDomainType.Ingredient.Name, ingredientId, isConcentrate).DomainKey);
        }
    }
}
