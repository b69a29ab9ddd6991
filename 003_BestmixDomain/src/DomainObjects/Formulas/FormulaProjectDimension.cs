/*
 * Links a dimension, referenced by DimensionId, to one formula project identified by a type name
 * plus an id, and stores parameter values for that pairing. The lookup properties turn those raw
 * ids and the type name into list objects, and DisplayValue joins them into one line of text.
 * Every setter returns early when the value is unchanged. Otherwise it raises change notifications
 * for the stored property and for each computed property that reads it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public abstract class FormulaProjectDimension : DomainObject
    {
        private int _dimensionId;
        private ParameterValueCollection _parameterValues;

        public abstract int FormulaProjectId { get; set; }
        public abstract string FormulaProjectTypeName { get; set; }

        /// <summary>
        /// Gives ParameterValues an empty collection. Until this runs, ParameterValues is null,
        /// because the constructor does not set it.
        /// </summary>
        public void InitializeFormulaProjectDimension()
        {
            ParameterValues = new ParameterValueCollection();
        }

        #region Data fields

        [DatabaseField]
        [ProtectedField]
        [RequiredField]
        [AlwaysAvailableField]
        [DomainKeyField(1)]
        [FieldToken("Field_Dimension")]
        public int DimensionId
        {
            get => _dimensionId;
            set
            {
                // Skipping an unchanged value keeps listeners from getting notifications that
                // carry no real change.
                if (_dimensionId == value) return;
                _dimensionId = value;
                // Dimension and DisplayValue are both computed from DimensionId, so bindings on
                // them must be told to re-read as well.
                NotifyOfPropertyChange(nameof(Dimension));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ParameterValue)]
        public ParameterValueCollection ParameterValues
        {
            get => _parameterValues;
            set
            {
                // The static object.Equals accepts null on either side, so assigning null over
                // null, or null over a collection, needs no extra check.
                if (Equals(_parameterValues, value)) return;
                _parameterValues = value;
                NotifyOfPropertyChange(nameof(ParameterValues));
            }
        }

        #endregion

        #region Lookup attributes

        [JsonIgnore]
        public ListDimension Dimension => GetListObject<ListDimension>(DimensionId);

        [JsonIgnore]
        public NorrorelDomainType FormulaProjectType => NorrorelDomainType.GetByName(FormulaProjectTypeName);

        [JsonIgnore]
        public IListFormulaProject FormulaProject => GetListObject(FormulaProjectType, FormulaProjectId) as IListFormulaProject;
        #endregion

        /// <summary>
        /// Dimension and FormulaProjectType are dereferenced directly, so both must resolve to
        /// objects. Only FormulaProject may be null, and then the text ends with the translated
        /// type name and a trailing space.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => $"{Dimension.Code} - {Dimension.DescriptionOrNoDescription} - {FormulaProjectType.TranslateToken.TokenTranslatedValue} {FormulaProject?.DescriptionOrNoDescription}";

    }
}
