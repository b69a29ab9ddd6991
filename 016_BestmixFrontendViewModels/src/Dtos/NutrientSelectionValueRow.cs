/*
 * Wraps a NutrientSelectionValue as a sortable, security-aware list row. Sequence writes through
 * to the wrapped value and raises PropertyChanged. Permission and security members read from the
 * value's Nutrient, and their setters accept only the current value. NoAnimalType exposes the
 * check flag for a null animal type id.
 */
using System.ComponentModel;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos
{
    public class NutrientSelectionValueRow : IHasSequence, ISecurityItem,  INotifyPropertyChanged
    {
        public NutrientSelectionValueRow(NutrientSelectionValue value)
        {
            NutrientSelectionValue = value;
            // Passes a null animal type id, so this wrapper reads and writes the value's flag for
            // no specific animal type.
            NoAnimalType = new NutrientSelectionValueWrapper(NutrientSelectionValue, null);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public NutrientSelectionValueWrapper NoAnimalType { get; }

        public NutrientSelectionValue NutrientSelectionValue { get; }

        public override string ToString()
        {
            // Null-conditional access keeps ToString from throwing and gives " - " when the
            // nutrient is missing.
            return $"{NutrientSelectionValue?.Nutrient?.Code} - {NutrientSelectionValue?.Nutrient?.DescriptionOrNoDescription}";
        }

        public int Sequence
        {
            get => NutrientSelectionValue.Sequence;
            set
            {
                if (Sequence == value) return;
                NutrientSelectionValue.Sequence = value;
                OnPropertyChanged(nameof(Sequence));
            }
        }

        /// <summary>
        /// Reports the nutrient's id, not an id of the selection value itself.
        /// </summary>
        public int EntityId => NutrientSelectionValue.NutrientId;
        
        [JsonIgnore]
        public bool BlockedBySecurity
        {
            // Unlike ToString, the security members dereference Nutrient directly, so it must be
            // loaded before they are read.
            get => NutrientSelectionValue.Nutrient.BlockedBySecurity;
            set
            {
                if (BlockedBySecurity == value) return;
                // Assigning the current value is a no-op; any different value throws
                // NotSupportedException.
                throw new System.NotSupportedException();
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            get => NutrientSelectionValue.Nutrient.Permission;
            set
            {
                if (Permission == value) return;
                throw new System.NotSupportedException();
            }
        }
        
        [JsonIgnore]
        public bool HasReadPermission => NutrientSelectionValue.Nutrient.HasReadPermission;
        
        [JsonIgnore]
        public bool HasUpdatePermission => NutrientSelectionValue.Nutrient.HasUpdatePermission;
        
        [JsonIgnore]
        public bool HasDeletePermission => NutrientSelectionValue.Nutrient.HasDeletePermission;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
