/*
 * Stores the display settings for one information-on-top parameter, which is identified by the
 * name string in InformationPropertyName. For each of the total, basis and concentrate analysis
 * sets it keeps a show-on-top flag, an additional flag, a sequence number and an edit flag. Every
 * setter returns early when the value is unchanged, so change notifications fire only on real
 * changes. The constraint type, the translation, the read-only flags and CanHaveType have no
 * backing fields and are recomputed from the name on each read, which is why the name setter
 * raises notifications for all of them.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class ExtraGeneralParameterInformationValue : BlobValue
    {
        /// <summary>
        /// The key is built from the parameter name alone, so assigning a new
        /// InformationPropertyName also changes DomainKey; that is why the name setter notifies
        /// "DomainKey".
        /// </summary>
        [JsonIgnore]
        public override string DomainKey =>
            OverwritableObject.CreateDomainKey(InformationPropertyName); //Allow only one instance of each parameter
        
        #region Underlying fields
        
        /// <summary>
        /// Holds the name of an InformationOnTopProperty entry, as EnumNameField indicates; every
        /// derived member looks the entry up again from this string.
        /// </summary>
        private string _informationPropertyName;
        
        /// <summary>
        /// The settings come in three families, each with Total, Basis and Concentrate variants;
        /// the variants match the three analysis sets that GetSequence distinguishes.
        /// </summary>
        private bool _showOnTop;
        private bool _showOnTopBasis;
        private bool _showOnTopConcentrate;
        private bool _additionalTotal;
        private bool _additionalBasis;
        private bool _additionalConcentrate;
        private int _sequenceTotal;
        private int _sequenceBasis;
        private int _sequenceConcentrate;
        private bool _editTotal;
        private bool _editBasis;
        private bool _editConcentrate;
        
        private bool _showType;
        
        #endregion
        
        /// <summary>
        /// Leaves every field at its default: a null name, all flags false and all sequences zero.
        /// </summary>
        public ExtraGeneralParameterInformationValue()
        {
            
        }
        
        #region Properties
        
        [DomainKeyField(1)]
        [JsonProperty("PropName")]
        [EnumNameField("InformationOnTopProperty")]
        [RequiredField]
        [DatabaseField]
        public string InformationPropertyName
        {
            get => _informationPropertyName;
            set
            {
                // The static string.Equals accepts null on either side, so null-to-null returns
                // early and null-to-text does not throw; the comparison is ordinal and
                // case-sensitive.
                if (string.Equals(_informationPropertyName, value))
                {
                    return;
                }
                
                _informationPropertyName = value;
                // These members derive from the name and are never assigned, so without these
                // notifications bound views would keep showing values computed from the old name.
                NotifyOfPropertyChange(@"DomainKey");
                NotifyOfPropertyChange(@"ConstraintTypeName");
                NotifyOfPropertyChange(@"ConstraintType");
                NotifyOfPropertyChange(@"InformationOnTopProperty");
                NotifyOfPropertyChange(@"ParameterTranslated");
                NotifyOfPropertyChange(@"IsReadonlyBasisConcentrate");
                NotifyOfPropertyChange(@"IsReadonlyBasis");
                NotifyOfPropertyChange(@"IsReadonlyTotalBasis");
                NotifyOfPropertyChange(@"CanHaveType");
                
                // The property's own notification is raised last, after all the properties that
                // depend on it.
                NotifyOfPropertyChange(@"InformationPropertyName");
            }
        }
        
        [JsonIgnore]
        [FieldToken("Field_ConstraintType")]
        public string ConstraintTypeName
        {
            get
            {
                // Maps reference-nutrient parameters from both the formula template and the
                // production order template to a nutrient value type name; for example,
                // POReferenceNutrientOnDryMatter gives OnDM.
                if (InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientAbsolute.Name
                    || InformationPropertyName == ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientAbsolute.Name
                   )
                {
                    return BestmixFormulaNutrientValueType.Absolute.Name;
                }
                
                if (InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnDryMatter.Name
                    || InformationPropertyName == ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnDryMatter.Name
                   )
                {
                    return BestmixFormulaNutrientValueType.OnDM.Name;
                }
                
                if (InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnProduct.Name
                    || InformationPropertyName == ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnProduct.Name
                   )
                {
                    return BestmixFormulaNutrientValueType.OnProduct.Name;
                }
                
                // Only the formula-template on-volume parameter is checked here, so no production
                // order name maps to OnVolume.
                if (InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnVolume.Name)
                {
                    return BestmixFormulaNutrientValueType.OnVolume.Name;
                }
                
                // Any name that is not a reference nutrient, including a null name, gives null
                // here.
                return null;
            }
        }
        
        /// <summary>
        /// Looks up the enum entry on every read and returns the translated text of its token.
        /// </summary>
        [JsonIgnore]
        public string ParameterTranslated => InformationOnTopProperty.TranslateToken.TokenTranslatedValue;
        
        /// <summary>
        /// Resolves the name returned by ConstraintTypeName back to its value type entry, so it
        /// follows the same mapping.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaNutrientValueType ConstraintType =>
            BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);
        
        [JsonIgnore]
        public BestmixInformationOnTopProperty InformationOnTopProperty =>
            BestmixInformationOnTopProperty.GetByName(InformationPropertyName);
        
        /// <summary>
        /// ShowOnTop has no analysis-set suffix, so it is a single flag alongside the basis and
        /// concentrate variants.
        /// </summary>
        [JsonProperty("OnTop")]
        [DatabaseField]
        public bool ShowOnTop
        {
            get => _showOnTop;
            set
            {
                // Like every setter in this class, an equal value returns without raising a
                // notification.
                if (_showOnTop == value)
                {
                    return;
                }
                
                _showOnTop = value;
                NotifyOfPropertyChange(@"ShowOnTop");
            }
        }
        
        [JsonProperty("SOTB")]
        [DatabaseField]
        public bool ShowOnTopBasis
        {
            get => _showOnTopBasis;
            set
            {
                if (_showOnTopBasis == value)
                {
                    return;
                }
                
                _showOnTopBasis = value;
                NotifyOfPropertyChange(@"ShowOnTopBasis");
            }
        }
        
        [JsonProperty("SOTC")]
        [DatabaseField]
        public bool ShowOnTopConcentrate
        {
            get => _showOnTopConcentrate;
            set
            {
                if (_showOnTopConcentrate == value)
                {
                    return;
                }
                
                _showOnTopConcentrate = value;
                NotifyOfPropertyChange(@"ShowOnTopConcentrate");
            }
        }
        
        /// <summary>
        /// All three additional flags share the "Field_Additional" token and differ only in
        /// analysis set.
        /// </summary>
        [JsonProperty("AT")]
        [FieldToken("Field_Additional")]
        [DatabaseField]
        public bool AdditionalTotal
        {
            get => _additionalTotal;
            set
            {
                if (_additionalTotal == value)
                {
                    return;
                }
                
                _additionalTotal = value;
                NotifyOfPropertyChange(@"AdditionalTotal");
            }
        }
        
        [JsonProperty("AB")]
        [FieldToken("Field_Additional")]
        [DatabaseField]
        public bool AdditionalBasis
        {
            get => _additionalBasis;
            set
            {
                if (_additionalBasis == value)
                {
                    return;
                }
                
                _additionalBasis = value;
                NotifyOfPropertyChange(@"AdditionalBasis");
            }
        }
        
        [JsonProperty("AC")]
        [FieldToken("Field_Additional")]
        [DatabaseField]
        public bool AdditionalConcentrate
        {
            get => _additionalConcentrate;
            set
            {
                if (_additionalConcentrate == value)
                {
                    return;
                }
                
                _additionalConcentrate = value;
                NotifyOfPropertyChange(@"AdditionalConcentrate");
            }
        }
        
        /// <summary>
        /// The sequence numbers are read per analysis set through GetSequence.
        /// </summary>
        [JsonProperty("SeqT")]
        [DatabaseField]
        public int SequenceTotal
        {
            get => _sequenceTotal;
            set
            {
                if (_sequenceTotal == value)
                {
                    return;
                }
                
                _sequenceTotal = value;
                NotifyOfPropertyChange(@"SequenceTotal");
            }
        }
        
        [JsonProperty("SeqB")]
        [DatabaseField]
        public int SequenceBasis
        {
            get => _sequenceBasis;
            set
            {
                if (_sequenceBasis == value)
                {
                    return;
                }
                
                _sequenceBasis = value;
                NotifyOfPropertyChange(@"SequenceBasis");
            }
        }
        
        [JsonProperty("SeqC")]
        [DatabaseField]
        public int SequenceConcentrate
        {
            get => _sequenceConcentrate;
            set
            {
                if (_sequenceConcentrate == value)
                {
                    return;
                }
                
                _sequenceConcentrate = value;
                NotifyOfPropertyChange(@"SequenceConcentrate");
            }
        }
        
        /// <summary>
        /// The three edit flags are stored per analysis set, separately from the read-only
        /// properties below, which are derived from the parameter name.
        /// </summary>
        [JsonProperty("ET")]
        [DatabaseField]
        public bool EditTotal
        {
            get => _editTotal;
            set
            {
                if (_editTotal == value)
                {
                    return;
                }
                
                _editTotal = value;
                NotifyOfPropertyChange(@"EditTotal");
            }
        }
        
        [JsonProperty("EB")]
        [DatabaseField]
        public bool EditBasis
        {
            get => _editBasis;
            set
            {
                if (_editBasis == value)
                {
                    return;
                }
                
                _editBasis = value;
                NotifyOfPropertyChange(@"EditBasis");
            }
        }
        
        [JsonProperty("EC")]
        [DatabaseField]
        public bool EditConcentrate
        {
            get => _editConcentrate;
            set
            {
                if (_editConcentrate == value)
                {
                    return;
                }
                
                _editConcentrate = value;
                NotifyOfPropertyChange(@"EditConcentrate");
            }
        }
        
        /// <summary>
        /// Compares the given name against the Total, Basis and Concentrate set names in that order
        /// and returns the matching sequence; for example, passing BestmixAnalysisSet.Basis.Name
        /// returns SequenceBasis.
        /// </summary>
        public int GetSequence(string analysisSetName)
        {
            if (BestmixAnalysisSet.Total.Name == analysisSetName)
            {
                return SequenceTotal;
            }
            
            if (BestmixAnalysisSet.Basis.Name == analysisSetName)
            {
                return SequenceBasis;
            }
            
            if (BestmixAnalysisSet.Concentrate.Name == analysisSetName)
            {
                return SequenceConcentrate;
            }
            
            // An unknown or null set name gives 0, which is also the default of an unset sequence,
            // so a caller cannot tell these cases apart by the result.
            return 0;
        }
        
        /// <summary>
        /// ShowType is serialized as "ST", like the other flags, and has no derived dependents.
        /// </summary>
        [JsonProperty("ST")]
        [FieldToken("Field_ShowType")]
        [DatabaseField]
        public bool ShowType
        {
            get => _showType;
            set
            {
                if (_showType == value)
                {
                    return;
                }
                
                _showType = value;
                NotifyOfPropertyChange(@"ShowType");
            }
        }
        
        /// <summary>
        /// Delegates to the formula-template helper, which is used for any name, including
        /// production order names.
        /// </summary>
        [JsonIgnore]
        public bool IsReadonlyBasisConcentrate => FormulaTemplateInformationOnTopProperty
                                                       .IsPropertyReadonlyBasisConcentrate(InformationPropertyName);
        
        /// <summary>
        /// True when any of the three helper checks holds, so it is true whenever
        /// IsReadonlyBasisConcentrate or IsReadonlyTotalBasis is true, and also for parameters that
        /// are read-only only in basis.
        /// </summary>
        [JsonIgnore]
        public bool IsReadonlyBasis => FormulaTemplateInformationOnTopProperty
                                           .IsPropertyReadonlyBasisConcentrate(InformationPropertyName)
                                       || FormulaTemplateInformationOnTopProperty.IsPropertyReadonlyTotalBasis(
                                           InformationPropertyName)
                                       || FormulaTemplateInformationOnTopProperty.IsPropertyReadonlyOnlyBasis(
                                           InformationPropertyName);
        
        /// <summary>
        /// Also feeds IsReadonlyBasis, so when this is true IsReadonlyBasis is true as well.
        /// </summary>
        [JsonIgnore]
        public bool IsReadonlyTotalBasis => FormulaTemplateInformationOnTopProperty
            .IsPropertyReadonlyTotalBasis(InformationPropertyName);
        
        /// <summary>
        /// Lists the same seven reference-nutrient names that ConstraintTypeName maps, so
        /// CanHaveType is true exactly when ConstraintTypeName is not null.
        /// </summary>
        [JsonIgnore]
        public bool CanHaveType => InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientAbsolute.Name
                                   || InformationPropertyName == ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientAbsolute.Name
                                   || InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnProduct.Name
                                   || InformationPropertyName == ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnProduct.Name
                                   || InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnDryMatter.Name
                                   || InformationPropertyName == ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnDryMatter.Name
                                   || InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnVolume.Name;
        
        #endregion
        
        /// <summary>
        /// Shows the display value of the enum entry looked up from the current name.
        /// </summary>
        public override string ToString() => InformationOnTopProperty.DisplayValue;
    }
}
