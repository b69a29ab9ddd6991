/*
 * Builds a per-type view over a NutrientConstraintCollection. At construction it keeps the entries
 * whose ConstraintTypeName equals the chosen type's Name and wraps each one in a
 * NutrientConstraintForSameType. The filter runs only once, so entries added to or removed from
 * the source later do not show up here. Edits to the wrapped items do reach the source.
 */
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Blobs
{
    public class NutrientConstraintForSameTypeCollection : BlobValueCollection<NutrientConstraintForSameType>
    {
        private BestmixFormulaNutrientValueType _constraintType;
        private int? _formulaId;

        public BestmixFormulaNutrientValueType ConstraintType
        {
            get
            {
                return _constraintType;
            }
            set
            {
                if (Equals(_constraintType, value))
                {
                    return;
                }
                _constraintType = value;
                OnPropertyChanged(NorrorelPropertyNames.ConstraintType);
            }
        }

        /// <summary>
        /// Kept so the view can be traced back to its source. The parameterless constructor leaves
        /// it null.
        /// </summary>
        public NutrientConstraintCollection NutrientConstraintCollection { get; }

        public int? FormulaId
        {
            get
            {
                return _formulaId;
            }
            set
            {
                if (Equals(_formulaId, value))
                {
                    return;
                }
                _formulaId = value;
                OnPropertyChanged(NorrorelPropertyNames.FormulaId);
            }
        }

        public NutrientConstraintForSameTypeCollection()
        {
        }

        public NutrientConstraintForSameTypeCollection(
            int? formulaId,
            BestmixFormulaNutrientValueType constraintType,
            NutrientConstraintCollection nutrientConstraintCollection)
        {
            // Assigned through the setters, so FormulaId and ConstraintType raise their change
            // notifications while the object is being built.
            FormulaId = formulaId;
            ConstraintType = constraintType;
            NutrientConstraintCollection = nutrientConstraintCollection;
            // The name comparison is ordinal and case-sensitive. For example, source entries of
            // types A, A and B with constraintType A give a view of two wrappers. A null source
            // makes Where throw.
            AddRange(
                nutrientConstraintCollection.Where(x => x.ConstraintTypeName == constraintType.Name)
                    .Select(x => new NutrientConstraintForSameType(x)));
        }
    }
}
