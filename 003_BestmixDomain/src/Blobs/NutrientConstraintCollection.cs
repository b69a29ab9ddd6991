/*
 * Holds a formula's nutrient constraints as a keyed blob collection and offers lookups by
 * constraint type and nutrient id. GetAllConstraintsForType passes this collection and its
 * FormulaId to a NutrientConstraintForSameTypeCollection, which wraps the entries of one type.
 * Edits made through that view reach the items stored here. WithoutEmpty builds a filtered copy
 * that keeps only entries whose IsNotEmptyOrDefault is true.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Blobs
{
    public sealed class NutrientConstraintCollection : BlobValueCollection<NutrientConstraint>
    {
        private int? _formulaId;

        public NutrientConstraintCollection()
        {
        }

        public NutrientConstraintCollection(IEnumerable<NutrientConstraint> content)
            : base(content)
        {
        }

        public int? FormulaId
        {
            get
            {
                return _formulaId;
            }
            set
            {
                // Equals on two nullable ints treats null and null as equal, so assigning the
                // current id, including null again, raises no FormulaId notification.
                if (Equals(_formulaId, value))
                {
                    return;
                }
                _formulaId = value;
                OnPropertyChanged(NorrorelPropertyNames.FormulaId);
            }
        }

        public override BlobValueCollection<NutrientConstraint> WithoutEmpty()
        {
            // The copy is built from the entries alone, so its FormulaId stays null even when this
            // collection has one.
            return new NutrientConstraintCollection(this.Where(x => x.IsNotEmptyOrDefault));
        }

        public NutrientConstraintForSameTypeCollection GetAllConstraintsForType(BestmixFormulaNutrientValueType type)
        {
            return new NutrientConstraintForSameTypeCollection(FormulaId, type, this);
        }

        public NutrientConstraint GetNutrientConstraint(string constraintTypeName, int nutrientId)
        {
            // The temporary constraint is built only to obtain the DomainKey a stored entry with
            // this type name and nutrient id would have, so the lookup uses the same key rules as
            // the stored items.
            var constraint = new NutrientConstraint { ConstraintTypeName = constraintTypeName, NutrientId = nutrientId };
            return GetByDomainKey(constraint.DomainKey);
        }

        public bool Contains(BestmixFormulaNutrientValueType constraintType, int nutrientId)
        {
            return DomainKeyMap.ContainsKey(OverwritableObject.CreateDomainKey(constraintType, nutrientId));
        }
    }
}
