/*
 * Collects IngoingNutrientConstraint values and tags them with an optional FormulaId, which raises
 * a change only when it differs. Entries are found by the same domain key that each constraint
 * builds for itself.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class IngoingNutrientConstraintCollection:
        BlobValueCollection<IngoingNutrientConstraint>
    {
        public IngoingNutrientConstraintCollection()
        {
        }

        public IngoingNutrientConstraintCollection(
            IEnumerable<IngoingNutrientConstraint> content)
        {
            AddRange(content);
        }

        public int? FormulaId
        {
            get => _formulaId;
            set
            {
                if (Equals(_formulaId, value))
                {
                    return;
                }

                _formulaId = value;
                OnPropertyChanged(nameof(FormulaId));
            }
        }

        public override BlobValueCollection<IngoingNutrientConstraint> WithoutEmpty()
        {
            // Keeps unused constraints and used ones that have a Target. The new collection's
            // FormulaId starts null; it is not copied from this one.
            return new IngoingNutrientConstraintCollection(this.Where(x => x.IsNotEmptyOrDefault));
        }

        public IngoingNutrientConstraint GetNutrientConstraint(string constraintTypeName,
            int nutrientId)
        {
            // A temporary instance builds the key, so the lookup format always matches
            // IngoingNutrientConstraint.DomainKey.
            var constraint = new IngoingNutrientConstraint
            {
                ConstraintTypeName = constraintTypeName,
                NutrientId = nutrientId
            };

            return GetByDomainKey(constraint.DomainKey);
        }

        private int? _formulaId;
    }
}
