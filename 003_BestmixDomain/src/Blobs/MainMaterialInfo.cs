/*
 * MainMaterialInfo holds one material entry as a serializable blob value: the material's id and
 * type name, a concentrate flag, an optional formula reference, a print option and the id it was
 * cloned from. Each stored property lives in a private field, and its setter returns early when
 * the value is unchanged. Otherwise the setter also raises change notifications for every computed
 * property built from that field, so bound listeners see DomainKey, typed ids and enum views
 * update together. The enum and typed-id views are rebuilt from the stored names on every read and
 * are kept out of JSON.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class MainMaterialInfo : BlobValue, IHasCloneFromId, IHasSetMaterial, IHasMaterialTypedId,
        IHasMaterialTypeName, IHasId, IHasSetFormula
    {
        private int _id;

        public MainMaterialInfo() { }

        public MainMaterialInfo(string materialTypeName, int id, bool isConcentrate, string formulaTypeName, int? formulaId)
        {
            SetMaterial(id, materialTypeName);

            IsConcentrate = isConcentrate;

            FormulaTypeName = formulaTypeName;

            FormulaId = formulaId;
        }

        /// <summary>
        /// Assigns Id before MaterialTypeName, and each setter raises its own notifications, so a
        /// listener can briefly see the new id paired with the old type name.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
        }

        public void SetFormula(int? formulaId, string formulaTypeName)
        {
            FormulaId = formulaId;
            FormulaTypeName = formulaTypeName;
        }

        /// <summary>
        /// With no formula the key has three parts (Id, MaterialTypeName, IsConcentrate), and
        /// FormulaTypeName is left out even if it is set. For example, Id 5 with FormulaId null
        /// gives a three-part key, and setting FormulaId to 7 gives a five-part key that also
        /// carries the formula id and type name.
        /// </summary>
        public override string DomainKey
        {
            get
            {
                return FormulaId == null
                    ? CreateDomainKey(Id, MaterialTypeName, IsConcentrate)
                    : CreateDomainKey(Id, MaterialTypeName, IsConcentrate, FormulaId, FormulaTypeName);
            }
        }

        /// <summary>
        /// Mirrors MaterialType, so it changes whenever MaterialTypeName changes and needs no field
        /// of its own.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => MaterialType;

        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("Id")]
        public int Id
        {
            // Id feeds both DomainKey and MaterialTypedId, so the setter notifies those as well as
            // Id itself.
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        private string _materialTypeName;

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_MaterialType")]
        [JsonProperty("MTN")]
        [EnumNameField("MaterialType")]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so clearing an
                // already-null name raises nothing.
                if (string.Equals(_materialTypeName, value))
                {
                    return;
                }

                // The type name drives the key, both type views, the typed id and IsProduct, so
                // all of them are notified below.
                _materialTypeName = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(DomainType));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(IsProduct));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        private bool _isConcentrate;

        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Concentrate")]
        [JsonProperty("C")]
        public bool IsConcentrate
        {
            get => _isConcentrate;
            set
            {
                if (_isConcentrate == value)
                {
                    return;
                }

                _isConcentrate = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(IsConcentrate));
            }
        }

        /// <summary>
        /// The formula is optional; a null id selects the three-part DomainKey.
        /// </summary>
        private int? _formulaId;

        [ProtectedField]
        [DatabaseField]
        [JsonProperty("FId")]
        public int? FormulaId
        {
            get => _formulaId;
            set
            {
                if (_formulaId == value)
                {
                    return;
                }

                _formulaId = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(FormulaTypedId));
                NotifyOfPropertyChange(nameof(FormulaId));
            }
        }

        private string _formulaTypeName;

        [ProtectedField]
        [DatabaseField]
        [JsonProperty("FTN")]
        [EnumNameField("FormulaType")]
        public string FormulaTypeName
        {
            get => _formulaTypeName;
            set
            {
                if (string.Equals(_formulaTypeName, value))
                {
                    return;
                }

                _formulaTypeName = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(FormulaType));
                NotifyOfPropertyChange(nameof(FormulaTypedId));
                NotifyOfPropertyChange(nameof(FormulaTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType
        {
            get { return NorrorelDomainType.GetByName(MaterialTypeName); }
        }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId
        {
            get { return NorrorelTypedId.Create(MaterialTypeName, Id); }
        }

        [JsonIgnore]
        public NorrorelDomainType FormulaType
        {
            get { return NorrorelDomainType.GetByName(FormulaTypeName); }
        }

        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId
        {
            // FormulaId is passed through as nullable, so this is built even when no formula is
            // set.
            get { return NorrorelTypedId.Create(FormulaTypeName, FormulaId); }
        }

        [JsonIgnore]
        public bool IsProduct
        {
            get { return DomainTypeHelper.IsProduct(MaterialTypeName); }
        }

        [JsonIgnore]
        public IMaterial Material
        {
            get { return null;
            }
        }

        [JsonIgnore]
        public IMaterial Formula
        {
            get { return null; }
        }

        /// <summary>
        /// Backing field for PrintOptionName; the PrintOptionType enum is derived from it on each
        /// read.
        /// </summary>
        private string _printOption;

        [JsonProperty("PON")]
        [DatabaseField]
        [FieldToken("Field_ConstraintType")]
        public string PrintOptionName
        {
            get => _printOption;
            set
            {
                if (string.Equals(_printOption, value))
                {
                    return;
                }

                _printOption = value;
                NotifyOfPropertyChange(nameof(PrintOptionType));
                NotifyOfPropertyChange(nameof(PrintOptionName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaMaterialPrintOption PrintOptionType
        {
            get { return BestmixFormulaMaterialPrintOption.GetByName(PrintOptionName); }
            set
            {
                // Compares against the enum resolved from the current name, so assigning an equal
                // option does nothing.
                if (Equals(PrintOptionType, value))
                {
                    return;
                }

                // Storing only the name keeps PrintOptionName the single source of truth, and a
                // null option clears that name. The name setter already raises its own
                // notifications.
                PrintOptionName = value?.Name;
                NotifyOfPropertyChange(nameof(PrintOptionType));
            }
        }

        private int? _cloneFromId;

        /// <summary>
        /// Unlike the other stored fields, this one is serialized but not marked as a database
        /// field and is not part of DomainKey, so its setter notifies only itself.
        /// </summary>
        [JsonProperty("CID")]
        public int? CloneFromId
        {
            get => _cloneFromId;
            set
            {
                if (_cloneFromId == value)
                {
                    return;
                }

                _cloneFromId = value;

                NotifyOfPropertyChange(nameof(CloneFromId));
            }
        }
    }
}
