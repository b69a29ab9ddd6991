/*
 * Holds analysis values keyed by nutrient id, with a second index, an observable map on NutrientId
 * built over this collection, that serves every lookup. The per-nutrient accessors all go through
 * GetByNutrientId and use ?. so they return null when it yields no entry. WithoutEmpty builds a
 * filtered copy that drops entries with no persisted, supply, reference or previous-solution
 * figure, and can drop calculated ones too. ToDbJson serializes that copy rather than the
 * collection itself. GetKey, the map's key selector and ConvertDomainKeyToKey must all agree on
 * NutrientId as the key.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public partial class AnalysisValueCollection : BlobValueCollection<int, AnalysisValue>
    {
        /// <summary>
        /// Index on NutrientId built over this collection; TryGetByNutrientId, GetByNutrientId and
        /// every value accessor below read through it.
        /// </summary>
        readonly ObservableCollectionMap<int, AnalysisValue> _nutrientIdMap;

        #region FormulaId

        int? _formulaId;

        public int? FormulaId
        {
            get
            {
                return _formulaId;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and null against a number as
                // different, so PropertyChanged fires only on a real change: null to 5 or 5 to 6
                // raises it, 5 to 5 does not.
                if (Nullable.Equals(_formulaId, value))
                    return;

                _formulaId = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(FormulaId)));
            }
        }

        #endregion
        public AnalysisValueCollection()
        {
            _nutrientIdMap = new ObservableCollectionMap<int, AnalysisValue>(x => x.NutrientId, this);
        }

        public AnalysisValueCollection(IEnumerable<AnalysisValue> content)
            : this()
        {
            // This runs after the chained this(), so the nutrient map already exists when the
            // items are added.
            AddRange(content);
        }

        public double? PersistedValue(int nutrientId)
        {
            return GetByNutrientId(nutrientId)?.PersistedValue;
        }

        public double? ValueOnDryMatter(int nutrientId)
        {
            return GetByNutrientId(nutrientId)?.ValueOnDryMatter;
        }

        public double? ValueOnReferenceNutrient(int nutrientId)
        {
            return GetByNutrientId(nutrientId)?.ValueOnReferenceNutrient;
        }

        public double? ValueOnProduct(int nutrientId)
        {
            return GetByNutrientId(nutrientId)?.ValueOnProduct;
        }

        public double? ValueAbsolute(int nutrientId)
        {
            return GetByNutrientId(nutrientId)?.ValueAbsolute;
        }

        /// <summary>
        /// The Display accessors unwrap .Value from each entry's display wrapper; with no entry the
        /// whole expression becomes null instead of dereferencing a missing entry.
        /// </summary>
        public double? DisplayValueAbsolute(int nutrientId)
        {
            return GetByNutrientId(nutrientId)?.DisplayValueAbsolute.Value;
        }
        public double? DisplayValueOnDryMatter(int nutrientId)
        {
            return GetByNutrientId(nutrientId)?.DisplayValueOnDryMatter.Value;
        }

        public double? DisplayValueOnVolume(int nutrientId)
        {
            return GetByNutrientId(nutrientId)?.DisplayValueOnVolume.Value;
        }

        public double? DisplayValueOnReferenceNutrient(int nutrientId)
        {
            return GetByNutrientId(nutrientId)?.DisplayValueOnReferenceNutrient.Value;
        }

        public double? DisplayValueOnProduct(int nutrientId)
        {
            return GetByNutrientId(nutrientId)?.DisplayValueOnProduct.Value;
        }

        /// <summary>
        /// Reports presence through the bool result and hands the entry back through value,
        /// mirroring the map's TryGetValue.
        /// </summary>
        public bool TryGetByNutrientId(int nutrientId, out AnalysisValue value)
        {
            return _nutrientIdMap.TryGetValue(nutrientId, out value);
        }

        public AnalysisValue GetByNutrientId(int nutrientId)
        {
            return _nutrientIdMap.GetValue(nutrientId);
        }

        /// <summary>
        /// Through a base-typed reference this parameterless form passes true, so calculated values
        /// are dropped as well as empty ones, while the overload below defaults to false.
        /// </summary>
        public override BlobValueCollection<int, AnalysisValue> WithoutEmpty()
        {
            return WithoutEmpty(true);
        }


        /// <summary>
        /// Returns a new collection and leaves this one unchanged. An entry survives when it passes
        /// the calculated-value test and at least one listed nullable figure has a value. For
        /// example, an entry with PersistedValue 3.2 and everything else null is kept, and one with
        /// all nulls is dropped. A calculated entry with PersistedValue 3.2 is dropped only when
        /// excludeCalculatedValues is true.
        /// </summary>
        public BlobValueCollection<int, AnalysisValue> WithoutEmpty(bool excludeCalculatedValues = false)
        {
            return new AnalysisValueCollection(this.Where(x => excludeCalculatedValues == false || x.IsCalculatedValue == false)
                .Where(x => x.PersistedValue.HasValue
                    || x.SupplyValueAbsolute.HasValue
                    || x.SupplyValueOnDryMatter.HasValue
                    || x.SupplyValueOnReferenceNutrient.HasValue
                    || x.SupplyValueInConcentrate.HasValue
                    || x.ReferenceSupplyValueAbsolute.HasValue
                    || x.ReferenceSupplyValueOnDryMatter.HasValue
                    || x.ReferenceSupplyValueInConcentrate.HasValue
                    || x.PreviousSolutionSupplyValueOnProduct.HasValue
                    || x.PreviousSolutionSupplyValueAbsolute.HasValue
                    || x.PreviousSolutionSupplyValueOnDryMatter.HasValue
                    || x.PreviousSolutionSupplyValueOnReferenceNutrient.HasValue
                    || x.PreviousSolutionSupplyValueOnVolume.HasValue
                    || x.PreviousSolutionSupplyValueInConcentrate.HasValue
                    || x.ReferenceSupplyValueOnReferenceNutrient.HasValue
                    || x.ReferenceSupplyValueOnVolume.HasValue
                    || x.ReferenceSupplyValueOnProduct.HasValue
                    || x.ReferenceValueAbsolute.HasValue
                    || x.ReferenceValueOnDryMatter.HasValue
                    || x.ReferenceValueOnProduct.HasValue
                    || x.ReferenceValueOnReferenceNutrient.HasValue
                    || x.ReferenceValueOnVolume.HasValue
                    || x.ReferenceValueInConcentrate.HasValue));
        }

        /// <summary>
        /// Serializes the filtered copy rather than this collection, so entries without figures,
        /// and calculated ones when asked, never reach the JSON. The default false keeps calculated
        /// values, unlike the parameterless WithoutEmpty override.
        /// </summary>
        public string ToDbJson(bool excludeCalculatedValues = false)
        {
            GetObservableCollectionMap().CreateDictionary();

            return WithoutEmpty(excludeCalculatedValues).ToJson(NorrorelJsonSettings
                .OnlyDatabaseFieldsAndFilterEmptyBlobValuesAndRemoveNaN);
        }

        public void RemoveByNutrientId(int nutrientId)
        {
            Remove(GetByNutrientId(nutrientId));
        }

        /// <summary>
        /// Must match the map's key selector in the constructor, which is NutrientId in both
        /// places.
        /// </summary>
        protected override int GetKey(AnalysisValue value)
        {
            return value.NutrientId;
        }

        protected override ObservableCollectionMap<int, AnalysisValue> GetObservableCollectionMap()
        {
            return _nutrientIdMap;
        }


        /// <summary>
        /// Convert.ToInt32 turns a null string into 0 and "42" into 42. It throws FormatException
        /// for non-numeric text and OverflowException beyond the int range.
        /// </summary>
        protected override int ConvertDomainKeyToKey(string domainKey)
        {
            return Convert.ToInt32(domainKey);
        }
    }
}
