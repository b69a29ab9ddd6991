/*
 * Describes a lookup table: the ids of its input and result parameters, its nutrient constraints,
 * and the rows of values in ParameterValues. Every collection starts as an empty instance, so none
 * is null on a new object. Each setter replaces the whole collection; an assignment that Equals
 * deems the same is ignored, and any other assignment is announced.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class LookupTableParameters : BlobObject
    {
        #region Properties

        /// <summary>
        /// Both id collections are created for the Parameter domain type. A replacement assigned
        /// through the setter is stored as given, without checking its domain type.
        /// </summary>
        private EntityIdBlobCollection _inputParameterIds = new EntityIdBlobCollection(BestmixDomainType.Parameter);

        [DatabaseField]
        [JsonProperty("Input")]
        public EntityIdBlobCollection InputParameterIds {
            get => _inputParameterIds;
            set {
                if (Equals(_inputParameterIds, value)) return;
                _inputParameterIds = value;
                NotifyOfPropertyChange(nameof(InputParameterIds));
            }
        }

        private EntityIdBlobCollection _resultParameterIds = new EntityIdBlobCollection(BestmixDomainType.Parameter);

        [DatabaseField]
        [JsonProperty("Result")]
        public EntityIdBlobCollection ResultParameterIds {
            get => _resultParameterIds;
            set {
                if (Equals(_resultParameterIds, value)) return;
                _resultParameterIds = value;
                NotifyOfPropertyChange(nameof(ResultParameterIds));
            }
        }

        private LookupTableNutrientConstraintCollection _nutrientConstraints = new LookupTableNutrientConstraintCollection();

        [DatabaseField]
        [JsonProperty("Nutrients")]
        public LookupTableNutrientConstraintCollection NutrientConstraints {
            get => _nutrientConstraints;
            set {
                if (Equals(_nutrientConstraints, value)) return;
                _nutrientConstraints = value;
                NotifyOfPropertyChange(nameof(NutrientConstraints));
            }
        }

        /// <summary>
        /// These rows report the parameter and nutrient ids they reference through
        /// LookupTableParameterValuesCollection.GetCustomBlobReferences.
        /// </summary>
        private LookupTableParameterValuesCollection _parameterValues = new LookupTableParameterValuesCollection();

        [DatabaseField]
        [JsonProperty("ParameterValues")]
        public LookupTableParameterValuesCollection ParameterValues {
            get => _parameterValues;
            set {
                if (Equals(_parameterValues, value)) return;
                _parameterValues = value;
                NotifyOfPropertyChange(nameof(ParameterValues));
            }
        }
        #endregion Properties
    }  
}
