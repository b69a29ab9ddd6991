/*
 * Holds one row of an extra-information template sequence as a bindable object whose state sits in
 * private fields behind change-notifying properties. Each setter compares the new value with the
 * stored one and returns early when they match. Otherwise it stores the value and calls
 * NotifyOfPropertyChange, also naming any derived property that reads the changed one. Some
 * properties are written to JSON under short keys, while Code, Description, ExtendedDescription,
 * Unit, Type and the derived or editing flags are ignored by the serializer. IsShowTypeReadonly is
 * computed from RowType and InformationPropertyName rather than stored.
 */
using System;

using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Enums;

using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.ExtraInformationValues
{
    public class ExtraInformationSequenceRow : OverwritableObject, IHasSequence
    {
        private TemplateExtraInformationType _RowType;
        private string _AnalysisSetName;
        private string _InformationPropertyName;
        private string _Code;
        private string _Description;
        private string _ExtendedDescription;
        private string _Unit;
        
private string _Type;
        private string _NutrientTypeName;
        private string _Value;
        private string _NutrientValueName;
        private int _Id;
        private bool _ShowType;
        private bool _Additional;
        private bool _Edit;
        /// <summary>
        /// Starts as true, so every new or deserialized row reports IsEditReadonly until a caller
        /// sets it to false; being ignored by JSON, it is never read back from stored data.
        /// </summary>
        private bool _IsEditReadonly = true;
        private int _Sequence;

        public ExtraInformationSequenceRow(TemplateExtraInformationType rowType)
        {
            // Assigning through RowType runs the setter; if rowType equals the enum's default
            // value, the early return skips both notifications, and the stored state is the same
            // either way.
            RowType = rowType;
        }

        /// <summary>
        /// RT is the JSON key; renaming it or any other JsonProperty key below changes the written
        /// shape, and JSON written with the old key no longer fills the property.
        /// </summary>
        [JsonProperty("RT")]
        public TemplateExtraInformationType RowType
        {
            get
            {
                return _RowType;
            }
            set
            {
                if (_RowType == value)
                {
                    return;
                }
                _RowType = value;

                // IsShowTypeReadonly depends on RowType, so it is notified too; without this,
                // anything bound to it would keep the old readonly state.
                NotifyOfPropertyChange(nameof(IsShowTypeReadonly));
                NotifyOfPropertyChange(nameof(RowType));
            }
        }

        [JsonProperty("ASN")]
        public string AnalysisSetName
        {
            get
            {
                return _AnalysisSetName;
            }
            set
            {
                // Ordinal comparison is case-sensitive and treats two nulls as equal, so setting
                // the same text or null over null raises no notification, while a change in case
                // alone does notify.
                if (String.Equals(_AnalysisSetName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _AnalysisSetName = value;

                NotifyOfPropertyChange(nameof(AnalysisSetName));
            }
        }

        [JsonProperty("IPN")]
        public string InformationPropertyName
        {
            get
            {
                return _InformationPropertyName;
            }
            set
            {
                if (String.Equals(_InformationPropertyName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _InformationPropertyName = value;

                // IsShowTypeReadonly also reads this name, so its notification keeps bound views
                // in step when the name switches to or from one of the reference-nutrient names.
                NotifyOfPropertyChange(nameof(IsShowTypeReadonly));
                NotifyOfPropertyChange(nameof(InformationPropertyName));
            }
        }

        /// <summary>
        /// Code, Description, ExtendedDescription, Unit and Type are not serialized, so after
        /// reading JSON they stay null until set again.
        /// </summary>
        [JsonIgnore]
        public string Code
        {
            get
            {
                return _Code;
            }
            set
            {
                if (String.Equals(_Code, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Code = value;

                NotifyOfPropertyChange(nameof(Code));
            }
        }

        [JsonIgnore]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (String.Equals(_Description, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Description = value;

                NotifyOfPropertyChange(nameof(Description));
            }
        }

        [JsonIgnore]
        public string ExtendedDescription
        {
            get
            {
                return _ExtendedDescription;
            }
            set
            {
                if (String.Equals(_ExtendedDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ExtendedDescription = value;

                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        [JsonIgnore]
        public string Unit
        {
            get
            {
                return _Unit;
            }
            set
            {
                if (String.Equals(_Unit, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Unit = value;

                NotifyOfPropertyChange(nameof(Unit));
            }
        }

        [JsonIgnore]
        public string Type
        {
            get
            {
                return _Type;
            }
            set
            {
                if (String.Equals(_Type, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Type = value;

                NotifyOfPropertyChange(nameof(Type));
            }
        }

        [JsonProperty("NTN")]
        public string NutrientTypeName
        {
            get
            {
                return _NutrientTypeName;
            }
            set
            {
                if (String.Equals(_NutrientTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _NutrientTypeName = value;

                NotifyOfPropertyChange(nameof(NutrientTypeName));
            }
        }

        /// <summary>
        /// Serialized under the key SeqValue rather than the property name.
        /// </summary>
        [JsonProperty("SeqValue")]
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                if (String.Equals(_Value, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Value = value;

                NotifyOfPropertyChange(nameof(Value));
            }
        }

        [JsonProperty("NVN")]
        public string NutrientValueName
        {
            get
            {
                return _NutrientValueName;
            }
            set
            {
                if (String.Equals(_NutrientValueName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _NutrientValueName = value;

                NotifyOfPropertyChange(nameof(NutrientValueName));
            }
        }

        [JsonProperty("Id")]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id == value)
                {
                    return;
                }
                _Id = value;

                // EntityId returns Id, so a change to Id is also announced for EntityId.
                NotifyOfPropertyChange(nameof(EntityId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        [JsonProperty("ST")]
        public bool ShowType
        {
            get
            {
                return _ShowType;
            }
            set
            {
                if (_ShowType == value)
                {
                    return;
                }
                _ShowType = value;

                NotifyOfPropertyChange(nameof(ShowType));
            }
        }

        [JsonIgnore]
        public bool IsShowTypeReadonly
        {
            get
            {
                // True only when the row is not a Nutrient row and InformationPropertyName matches
                // none of the seven reference-nutrient names, four from the formula template and
                // three from the production-order template. Example: a Nutrient row gives false at
                // once; a non-nutrient row named ReferenceNutrientOnProduct gives false; a
                // non-nutrient row with any other name gives true.
                return (RowType != TemplateExtraInformationType.Nutrient
                        && InformationPropertyName != FormulaTemplateInformationOnTopProperty.ReferenceNutrientAbsolute.Name
                        && InformationPropertyName != ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientAbsolute.Name
                        && InformationPropertyName != FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnDryMatter.Name
                        && InformationPropertyName != ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnDryMatter.Name
                        && InformationPropertyName != FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnProduct.Name
                        && InformationPropertyName != ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnProduct.Name
                        && InformationPropertyName != FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnVolume.Name);
            }
        }

        [JsonProperty("A")]
        public bool Additional
        {
            get
            {
                return _Additional;
            }
            set
            {
                if (_Additional == value)
                {
                    return;
                }
                _Additional = value;

                NotifyOfPropertyChange(nameof(Additional));
            }
        }

        [JsonProperty("E")]
        public bool Edit
        {
            get
            {
                return _Edit;
            }
            set
            {
                if (_Edit == value)
                {
                    return;
                }
                _Edit = value;

                NotifyOfPropertyChange(nameof(Edit));
            }
        }

        [JsonIgnore]
        public bool IsEditReadonly
        {
            get
            {
                return _IsEditReadonly;
            }
            set
            {
                if (_IsEditReadonly == value)
                {
                    return;
                }
                _IsEditReadonly = value;

                NotifyOfPropertyChange(nameof(IsEditReadonly));
            }
        }

        /// <summary>
        /// Stored under the key Seq; nothing in this class keeps the value unique among rows, so a
        /// duplicate is stored as given.
        /// </summary>
        [JsonProperty("Seq")]
        public int Sequence
        {
            get
            {
                return _Sequence;
            }
            set
            {
                if (_Sequence == value)
                {
                    return;
                }
                _Sequence = value;

                NotifyOfPropertyChange(nameof(Sequence));
            }
        }

        /// <summary>
        /// Read-only alias of Id, left out of JSON so the identifier is written once, under the key
        /// Id.
        /// </summary>
        [JsonIgnore]
        public int EntityId
        {
            get => Id;
        }

        /// <summary>
        /// Null parts render as empty text; Code "DM" and Description "Dry matter" give "DM - Dry
        /// matter", and a null Code gives " - Dry matter".
        /// </summary>
        public override string ToString() => $"{Code} - {Description}";
    }
}
