/*
 * Records, for each ingredient, how its dosage is split over dosing places.
 * IngredientDosingPlaceValue is keyed by ingredient id and holds DosingPlaceValue entries, each
 * keyed by dosing place id. The collection finds an entry by ingredient id, and that entry finds a
 * dosing place value by dosing place id. DosingPlaceValue stores a fraction in Percentage and
 * exposes it multiplied by 100 as VisualPercentage, the form used in display text. Setters skip
 * unchanged values and notify the keys, list objects and strings derived from them.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Blobs
{
    [Serializable]
    public class IngredientDosingPlaceValue : BlobValue
    {
        public override string DomainKey => CreateDomainKey(IngredientId);

        private int _IngredientId;

        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("IId")]
        public int IngredientId
        {
            get => _IngredientId;
            set
            {
                if (_IngredientId == value) return;
                _IngredientId = value;
                // DomainKey is built from IngredientId, so it must be notified too.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(IngredientId));
            }
        }

        [JsonIgnore]
        public Bestmix.Domain.ListObjects.ListIngredient Ingredient => GetListObject<Bestmix.Domain.ListObjects.ListIngredient>(IngredientId);
        
        private NorrorelObservableCollection<DosingPlaceValue> _DosingPlaceValues;

        [DatabaseField]
        [JsonProperty("DPV")]
        public NorrorelObservableCollection<DosingPlaceValue> DosingPlaceValues
        {
            get => _DosingPlaceValues;
            set
            {
                if (Equals(_DosingPlaceValues, value)) return;
                _DosingPlaceValues = value;
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DosingPlaceValues));
            }
        }

        /// <summary>
        /// Entries are listed with the highest percentage first: 0.75 comes before 0.25. Null
        /// percentages sort last.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => string.Join(", ", DosingPlaceValues.OrderByDescending(x => x.VisualPercentage).Select(x => x.DisplayValue));

        public DosingPlaceValue GetDosingPlaceValue(int dosingPlaceId)
        {
            // Returns the first entry with that dosing place id, or null when there is none.
            return DosingPlaceValues.FirstOrDefault(x => x.DosingPlaceId == dosingPlaceId);
        }
    }

    [Serializable]
    public class DosingPlaceValue : OverwritableObjectWithListObjects, IHasDomainKey, IMetaModelObject
    {
        public DosingPlaceValue()
        {
            
        }

        public DosingPlaceValue(int dosingPlaceId, double? visualPercentage)
        {
            DosingPlaceId = dosingPlaceId;
            // The constructor takes the visual form, so passing 25 stores a Percentage of 0.25.
            VisualPercentage = visualPercentage;
        }

        /// <summary>
        /// Each dosing place value is keyed by its dosing place id alone.
        /// </summary>
        public string DomainKey => CreateDomainKey(DosingPlaceId);

        private int _DosingPlaceId;

        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        [JsonProperty("Id")]
        public int DosingPlaceId
        {
            get => _DosingPlaceId;
            set
            {
                if (_DosingPlaceId == value) return;
                _DosingPlaceId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DosingPlace));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DosingPlaceCode));
                NotifyOfPropertyChange(nameof(DosingPlaceDescription));
                NotifyOfPropertyChange(nameof(DosingPlaceId));
            }
        }

        [JsonIgnore]
        public Bestmix.Domain.ListObjects.ListDosingPlace DosingPlace => GetListObject<ListObjects.ListDosingPlace>(DosingPlaceId);

        private double? _Percentage;

        [DatabaseField]
        [RequiredField]
        [JsonProperty("P")]
        public double? Percentage
        {
            get => _Percentage;
            set
            {
                if (_Percentage.Equals(value)) return;
                _Percentage = value;
                NotifyOfPropertyChange(nameof(VisualPercentage));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(Percentage));
            }
        }

        [JsonIgnore]
        public double? VisualPercentage
        {
            // Scales the stored fraction: 0.125 reads as 12.5, and null stays null.
            get => Percentage * 100;
            set
            {
                // The comparison is done in visual units, so setting 50 when Percentage is already
                // 0.5 changes nothing.
                if (VisualPercentage.Equals(value)) return;
                Percentage = value / 100;
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(VisualPercentage));
            }
        }

        /// <summary>
        /// Combines the dosing place description with the visual percentage formatted to two
        /// decimals.
        /// </summary>
        [JsonIgnore]
        public string DisplayValue => $"{DosingPlace.DescriptionOrNoDescription} ({VisualPercentage.FormatWithNumberOfDecimals(2)}%)";

        /// <summary>
        /// Code and description return null when the dosing place id does not resolve.
        /// </summary>
        [JsonIgnore]
        public string DosingPlaceCode => DosingPlace?.Code;

        [JsonIgnore]
        public IMultiLanguageTextRead DosingPlaceDescription => DosingPlace?.Description;
    }

    [Serializable]
    public class IngredientDosingPlaceValueCollection : BlobValueCollection<IngredientDosingPlaceValue>
    {
        public IngredientDosingPlaceValueCollection() { }

        public IngredientDosingPlaceValueCollection([NotNull] System.Collections.Generic.IEnumerable<IngredientDosingPlaceValue> ingredientDosingPlaceValues)
        {
            // Adds the given values in their enumeration order.
            AddRange(ingredientDosingPlaceValues);
        }
    
        public IngredientDosingPlaceValue GetIngredientDosingPlaceValue(int ingredientId)
        {
            // Returns the first value for the ingredient id, or null when there is none.
            return this.FirstOrDefault(x => x.IngredientId == ingredientId);
        }
    }
}
