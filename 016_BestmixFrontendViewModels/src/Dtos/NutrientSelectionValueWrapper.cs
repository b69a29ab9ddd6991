/*
 * Exposes one check flag of a NutrientSelectionValue by forwarding IsChecked reads and writes to
 * the value's indexer with a fixed, optionally null, animal type id.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Frontend.ViewModels.Dtos
{
    public class NutrientSelectionValueWrapper
    {
        private readonly NutrientSelectionValue _value;
        private readonly int? _animalTypeId;

        public NutrientSelectionValueWrapper(NutrientSelectionValue value, int? animalTypeId)
        {
            _value = value;
            _animalTypeId = animalTypeId;
        }

        public bool IsChecked
        {
            get => _value[_animalTypeId];
            set => _value[_animalTypeId] = value;
        }
    }
}
