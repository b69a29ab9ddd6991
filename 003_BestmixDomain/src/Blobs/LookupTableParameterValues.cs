/*
 * Represents one lookup-table row, identified by its integer Index. The row holds input parameter
 * values, result parameter values and nutrient constraint values in three separate collections.
 * HasValues reports whether any item in any of the three has a non-null persisted value. Because
 * HasValues depends on each collection, every collection setter announces it too.
 */
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class LookupTableParameterValues : BlobValue
    {
        #region IDomainObject members

        /// <summary>
        /// Built from Index alone, which is why setting Index also announces DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Index);

        #endregion IDomainObject members
        #region Properties

        private int _index;

        [DomainKeyField(1)]
        [RequiredField][ProtectedField][DatabaseField][JsonProperty("Idx")]
        public int Index {
            get => _index;
            set {
                // An unchanged index returns early. new LookupTableParameterValues(0) therefore
                // raises nothing, because the field already starts at 0.
                if (_index == value) return;
                _index = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Index));
            }
        }

        #region Databaseobjects
        /// <summary>
        /// All three collections start empty rather than null, so HasValues can enumerate them on a
        /// fresh row.
        /// </summary>
        private ParameterValueCollection _inputParameterValues = new ParameterValueCollection();

        [DatabaseField]
        [JsonProperty("Input")]
        public ParameterValueCollection InputParameterValues {
            get => _inputParameterValues;
            set {
                if (Equals(_inputParameterValues, value)) return;
                _inputParameterValues = value;
                NotifyOfPropertyChange(nameof(HasValues));
                NotifyOfPropertyChange(nameof(InputParameterValues));
            }
        }
        private ParameterValueCollection _resultParameterValues = new ParameterValueCollection();

        [DatabaseField]
        [JsonProperty("Result")]
        public ParameterValueCollection ResultParameterValues {
            get => _resultParameterValues;
            set {
                if (Equals(_resultParameterValues, value)) return;
                _resultParameterValues = value;
                NotifyOfPropertyChange(nameof(HasValues));
                NotifyOfPropertyChange(nameof(ResultParameterValues));
            }
        }

        private LookupTableNutrientConstraintValueCollection _nutrientConstraintValues = new LookupTableNutrientConstraintValueCollection();

        [DatabaseField]
        [JsonProperty("Nutrient")]
        public LookupTableNutrientConstraintValueCollection NutrientConstraintValues {
            get => _nutrientConstraintValues;
            set {
                if (Equals(_nutrientConstraintValues, value)) return;
                _nutrientConstraintValues = value;
                NotifyOfPropertyChange(nameof(HasValues));
                NotifyOfPropertyChange(nameof(NutrientConstraintValues));
            }
        }

        /// <summary>
        /// Example: a row whose only non-null persisted value sits in one nutrient constraint value
        /// still has values. Only replacing a whole collection announces HasValues; items added to
        /// or removed from a collection are not observed by this class.
        /// </summary>
        [JsonIgnore]
        public bool HasValues => InputParameterValues.Any(x=>x.PersistedValue!=null) || ResultParameterValues.Any(x => x.PersistedValue != null)||NutrientConstraintValues.Any(x=>x.PersistedValue!=null);
        #endregion DatabaseObjects
        #endregion Properties
        #region Constuctors

        public LookupTableParameterValues() {}

        public LookupTableParameterValues(int index) {
            Index = index;
        }

        #endregion Constructors
    }
}
