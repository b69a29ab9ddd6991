/*
 * Wraps a nutrient constraint property as a selectable item that also carries a sequence number.
 * The sequence setter raises a change notification only when the number really changes, and the
 * entity id is worked out from the wrapped value rather than stored.
 */
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Frontend.Classes.Selection;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AdditionalNutritionalInformation
{
    public class BestmixNutrientConstraintSelectionValue : SelectionValue<BestmixNutrientConstraintProperty>, IHasSequence
    {
        private int _sequence;

        public BestmixNutrientConstraintSelectionValue(BestmixNutrientConstraintProperty value) : base(value)
        {
        }

        public int Sequence
        {
            get => _sequence;
            set
            {
                if (_sequence == value)
                {
                    return;
                }

                _sequence = value;
                NotifyOfPropertyChange(() => Sequence);
            }
        }

        /// <summary>
        /// Computed on every read from the wrapped value's hash code, so it stays equal for as long
        /// as Value and its hashing stay the same.
        /// </summary>
        public int EntityId => Value.GetHashCode();

    }
}
