/*
 * Represents a contract that ties an ingredient to a contract template and a status, with a
 * validity period, quantity, price data, analysis values, overlays and constraints. Settable
 * properties return early when the new value equals the current one; otherwise they store it and
 * signal a change for themselves and for several properties derived from it, so that bound views
 * of those derived values refresh. Ingredient, ContractTemplate, Status, AnalysisBase, EquationId
 * and Equation keep no fields of their own; each is resolved from a stored id every time it is
 * read. Validity dates are stored as UTC values, and local-time views convert them in both
 * directions. The overlay collection holds the ingredient overlay and the contract overlay at
 * fixed indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// Equation members are forwarded from the linked ingredient, not stored here. The other
    /// interface members are backed by fields of this class or by inherited members.
    /// </summary>
    public sealed class Contract : DomainObjectWithCodeDescFolder, IHasTemplate, IHasEquation, IHasAnalysisOverlay, IHasAnalysis, IHasReferenceNutrient, IHasDensity, IHasDomainSubType<BestmixContractSubType>, IUsesClientSideBusinessLogic, IHasContractQuantities
    {
        private int _templateId;
        private int _ingredientId;
        private int? _statusId;
        private string _memo;
        private AnalysisValueCollection _analysis;
        private double? _dryMatterValue;

        private double? _analysisBaseValue;
        private double? _referenceNutrientBase;
        private int? _referenceNutrientId;
        private double? _referenceNutrientValue;
        private double? _visualReferenceNutrientValue;
        private double? _density;
        private double? _visualDensity;
        private double? _quantity;
        private double? _visualQuantity;
        private ContractPriceData _priceData;
        private DateTime? _validFrom;
        private DateTime? _validTill;
        /// <summary>
        /// These are fixed slots in OverlayAnalysisValues: IngredientOverlay reads and writes slot
        /// 0, and ContractOverlay reads and writes slot 1.
        /// </summary>
        public const int IngredientOverlayIndex = 0;
        public const int ContractOverlayIndex = 1;
        private OverwritableCollection<Contract> _overlayAnalysisValues;
        private string _domainSubTypeName;
        private ContractConstraintCollection _contractConstraints;

        /// <summary>
        /// Fills the four containers with empty instances so a new contract has objects in place.
        /// HasOwnAnalysis and VisualPrice read through Analysis and PriceData and would otherwise
        /// have nothing to dereference.
        /// </summary>
        public Contract()
        {
            Analysis = new AnalysisValueCollection();
            OverlayAnalysisValues = new OverwritableCollection<Contract>();
            PriceData = new ContractPriceData();
            ContractConstraints = new ContractConstraintCollection();
        }
        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                // The key combines FolderId and TemplateId, which is why the TemplateId setter
                // signals SecurityKey.
                return CreateSecurityKey(FolderId, TemplateId);
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            // For example, Code "C01" with the description text "Wheat" displays as "C01 - Wheat".
            get { return Code + " - " + DescriptionOrNoDescription; }
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The domain key is built from Code alone, so two contracts with the same code
                // produce the same key.
                return CreateDomainKey(Code);
            }
        }
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Template")]
        public int TemplateId
        {
            get { return _templateId; }
            set
            {
                // Changing the template changes the security key and the looked-up template, so
                // both are signalled before TemplateId itself.
                if (_templateId == value)
                    return;
                _templateId = value;
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => ContractTemplate);
                NotifyOfPropertyChange(() => HasTemplate);
                NotifyOfPropertyChange(() => TemplateId);
            }
        }

        [JsonIgnore]
        [OverviewField(13, "DescriptionOrNoDescription")]
        [FieldToken("Field_Template")]
        public ListContractTemplate ContractTemplate
        {
            get 
            {
                // The list object is looked up on each read, so it always matches the current
                // TemplateId.
                return GetListObject<ListContractTemplate>(TemplateId, true);
            }
        }

        [JsonIgnore]
        public bool HasTemplate
        {
            // Every contract reports that it has a template; TemplateId is also marked as a
            // required field.
            get { return true; }
        }

        public NorrorelTypedId GetTemplateTypedId()
        {
            return NorrorelTypedId.Create(BestmixDomainType.ContractTemplate, TemplateId);
        }

        [ProtectedField]
        [RequiredField]
        [AlwaysAvailableField]
        [DatabaseField]
        [ReadOnlyForExistingEntity]
        [FieldToken("Field_Ingredient")]
        public int IngredientId
        {
            get { return _ingredientId; }
            // AnalysisBase, EquationId and Equation all read through Ingredient. For that reason
            // they are signalled here along with the typed id and the lookup.
            set
            {
                if (_ingredientId == value)
                    return;
                _ingredientId = value;
                NotifyOfPropertyChange(() => IngredientTypedId);
                NotifyOfPropertyChange(() => Ingredient);
                NotifyOfPropertyChange(() => AnalysisBase);
                NotifyOfPropertyChange(() => EquationId);
                NotifyOfPropertyChange(() => Equation);
                NotifyOfPropertyChange(() => IngredientId);
            }
        }
        [JsonIgnore]
        public NorrorelTypedId IngredientTypedId
        {
            get
            {
                // Unlike GetTemplateTypedId, this builds the typed id from the domain type's Name
                // rather than from the type value itself.
                return NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, IngredientId);
            }
        }
        [JsonIgnore]
        [OverviewField(21)]
        [FieldToken("UiLabel_Materials")]
        public ListIngredient Ingredient
        {
            get 
            {
                return GetListObject<ListIngredient>(IngredientId, true);
            }
        }

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Status")]
        public int? StatusId
        {
            get { return _statusId; }
            set
            {
                // The object-level Equals treats two nulls as equal, so setting null over null
                // raises no notification.
                if (Equals(_statusId, value))
                    return;
                _statusId = value;
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => HasStatus);
                NotifyOfPropertyChange(() => StatusId);
            }
        }

        [JsonIgnore]
        [OverviewField(20, "DescriptionOrNoDescription")]
        [FieldToken("Field_Status")]
        public ListStatus Status
        {
            get 
            {
                return GetListObject<ListStatus>(StatusId, true);
            }
        }

        [JsonIgnore]
        public bool HasStatus
        {
            // Null and zero both count as no status. For example, StatusId = 0 gives false, and
            // StatusId = 5 gives true.
            get { return StatusId.HasValue && StatusId.Value != 0; }
        }

        [DatabaseField]
        [FieldToken("Field_Memo")]
        public string Memo
        {
            get { return _memo; }
            set
            {
                // The comparison is ordinal, so changing "abc" to "ABC" counts as a change, while
                // null over null does not.
                if (string.Equals(_memo, value, StringComparison.Ordinal))
                    return;
                _memo = value;
                NotifyOfPropertyChange(() => Memo);
            }
        }
        [DatabaseField]
        [RefMapId(7)]
        public AnalysisValueCollection Analysis
        {
            get { return _analysis; }
            set
            {
                // HasOwnAnalysis is computed from Analysis, so it is signalled whenever the
                // collection is replaced.
                if (Equals(_analysis, value))
                    return;
                _analysis = value;
                NotifyOfPropertyChange(() => HasOwnAnalysis);
                NotifyOfPropertyChange(() => Analysis);
            }
        }

        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase
        {
            // This is resolved through the Ingredient lookup on every read, so it follows
            // IngredientId rather than any value stored on the contract.
            get { return Ingredient.AnalysisBase; }
        }

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_ValueOnDryMatter")]
        public double? DryMatterValue
        {
            get { return _dryMatterValue; }
            set
            {
                if (Equals(_dryMatterValue, value))
                    return;
                _dryMatterValue = value;
                NotifyOfPropertyChange(() => DryMatterValue);
            }
        }

        [JsonIgnore]
        public bool PerBaseForAnalysisUnit
        {
            get
            {
                // A constant true reported for the analysis-unit setting.
                return true;
            }
        }

        /// <summary>
        /// This property and the reference-nutrient properties below carry no DatabaseField
        /// attribute and are excluded from JSON, unlike DryMatterValue.
        /// </summary>
        [JsonIgnore]
        public double? AnalysisBaseValue
        {
            get { return _analysisBaseValue; }
            set
            {
                if (Equals(_analysisBaseValue, value))
                    return;
                _analysisBaseValue = value;
                NotifyOfPropertyChange(() => AnalysisBaseValue);
            }
        }

        [JsonIgnore]
        public double? ReferenceNutrientBase
        {
            get { return _referenceNutrientBase; }
            set
            {
                if (Equals(_referenceNutrientBase, value))
                    return;
                _referenceNutrientBase = value;
                NotifyOfPropertyChange(() => ReferenceNutrientBase);
            }
        }

        /// <summary>
        /// The reference nutrient of ReferenceNutrientId (IHasReferenceNutrient), looked up on read.
        /// </summary>
        [JsonIgnore]
        public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId);

        [JsonIgnore]
        public int? ReferenceNutrientId
        {
            get { return _referenceNutrientId; }
            set
            {
                if (Equals(_referenceNutrientId, value))
                    return;
                _referenceNutrientId = value;
                NotifyOfPropertyChange(() => ReferenceNutrientId);
            }
        }

        [JsonIgnore]
        public double? ReferenceNutrientValue
        {
            get { return _referenceNutrientValue; }
            set
            {
                if (Equals(_referenceNutrientValue, value))
                    return;
                _referenceNutrientValue = value;
                NotifyOfPropertyChange(() => ReferenceNutrientValue);
            }
        }

        [JsonIgnore]
        public double? VisualReferenceNutrientValue
        {
            get { return _visualReferenceNutrientValue; }
            set
            {
                if (Equals(_visualReferenceNutrientValue, value))
                    return;
                _visualReferenceNutrientValue = value;
                NotifyOfPropertyChange(() => VisualReferenceNutrientValue);
            }
        }

        /// <summary>
        /// Density and VisualDensity have no DatabaseField attribute, but they are not excluded
        /// from JSON either.
        /// </summary>
        public double? Density
        {
            get { return _density; }
            set
            {
                if (Equals(_density, value))
                    return;
                _density = value;
                NotifyOfPropertyChange(() => Density);
            }
        }

        public double? VisualDensity
        {
            get { return _visualDensity; }
            set
            {
                if (Equals(_visualDensity, value))
                    return;
                _visualDensity = value;
                NotifyOfPropertyChange(() => VisualDensity);
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        public double? Quantity
        {
            get { return _quantity; }
            set
            {
                if (Equals(_quantity, value))
                    return;
                _quantity = value;
                NotifyOfPropertyChange(() => Quantity);
            }
        }
        public double? VisualQuantity
        {
            get { return _visualQuantity; }
            set
            {
                if (Equals(_visualQuantity, value))
                    return;
                _visualQuantity = value;
                NotifyOfPropertyChange(() => VisualQuantity);
            }
        }
        [DatabaseField]
        [RefMapId(229)]
        public ContractPriceData PriceData
        {
            get { return _priceData; }
            // The price shown in VisualPrice lives inside PriceData, so replacing PriceData
            // signals VisualPrice as well.
            set
            {
                if (Equals(_priceData, value))
                    return;
                _priceData = value;
                NotifyOfPropertyChange(() => VisualPrice);
                NotifyOfPropertyChange(() => PriceData);
            }
        }

        [JsonIgnore]
        public double? VisualPrice
        {
            // This has no backing field of its own. It reads and writes the VisualPrice of the
            // current PriceData object, and the setter compares against that stored value.
            get { return PriceData.VisualPrice; }
            set
            {
                if (Equals(VisualPrice, value))
                    return;
                PriceData.VisualPrice = value;
                NotifyOfPropertyChange(() => VisualPrice);
            }
        }

        [JsonIgnore]
        public bool HasOwnAnalysis
        {
            // True as soon as Analysis holds at least one entry, even when the contract also has
            // overlays.
            get { return Analysis.Any(); }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_ValidFrom")]
        public DateTime? ValidFrom
        {
            get { return _validFrom; }
            set
            {
                // ValidFromLocal is derived from ValidFrom, so both are signalled when the stored
                // UTC value changes.
                if (Equals(_validFrom, value))
                    return;
                _validFrom = value;
                NotifyOfPropertyChange(() => ValidFromLocal);
                NotifyOfPropertyChange(() => ValidFrom);
            }
        }
        [JsonIgnore]
        [FieldToken("Field_ValidFrom")]
        [OverviewField(21)]
        [DateTimeDisplay(true)]
        public DateTime? ValidFromLocal
        {
            // The stored value is shown in local time. For example, a stored 09:00 UTC reads as
            // 10:00 in a zone one hour ahead of UTC.
            get { return ValidFrom.HasValue ? ValidFrom.Value.ToLocalTime() : (DateTime?)null; }
            set
            {
                if (Equals(ValidFromLocal, value))
                    return;
                // The value is converted back to UTC before it goes through the ValidFrom setter,
                // which already signals both properties. A local 10:00 in that same zone is
                // therefore stored as 09:00. A value whose Kind is Utc is left unchanged by
                // ToUniversalTime.
                ValidFrom = value.HasValue ? value.Value.ToUniversalTime() : (DateTime?)null;
                NotifyOfPropertyChange(() => ValidFromLocal);
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_ValidTill")]
        public DateTime? ValidTill
        {
            get { return _validTill; }
            set
            {
                if (Equals(_validTill, value))
                    return;
                _validTill = value;
                NotifyOfPropertyChange(() => ValidTillLocal);
                NotifyOfPropertyChange(() => ValidTill);
            }
        }
        [JsonIgnore]
        [FieldToken("Field_ValidTill")]
        [OverviewField(22)]
        [DateTimeDisplay(true)]
        public DateTime? ValidTillLocal
        {
            get { return ValidTill.HasValue ? ValidTill.Value.ToLocalTime() : (DateTime?)null; }
            set
            {
                if (Equals(ValidTillLocal, value))
                    return;
                // This mirrors ValidFromLocal: the local input is converted to UTC and stored
                // through ValidTill, which signals ValidTillLocal too.
                ValidTill = value.HasValue ? value.Value.ToUniversalTime() : (DateTime?)null;
                NotifyOfPropertyChange(() => ValidTillLocal);
            }
        }

        #region IHasEquation Members
        [JsonIgnore]
        public int? EquationId
        {
            // Equation data comes entirely from the ingredient, which is why the IngredientId
            // setter signals these members.
            get { return Ingredient.EquationId; }
        }
        [JsonIgnore]
        public ListEquation Equation
        {
            get
            {
                return Ingredient.Equation;
            }
        }
        #endregion

        #region IHasAnalysisOverlay Members
        [JsonIgnore]
        System.Collections.Generic.IEnumerable<IHasAnalysisOverlay> IHasAnalysisOverlay.OverlayAnalysisValues
        {
            // Exposes the same collection object through the interface, typed as a sequence of
            // IHasAnalysisOverlay.
            get { return OverlayAnalysisValues; }
        }

        public OverwritableCollection<Contract> OverlayAnalysisValues
        {
            get { return _overlayAnalysisValues; }
            set
            {
                if (Equals(_overlayAnalysisValues, value))
                    return;
                _overlayAnalysisValues = value;
                // The explicitly implemented interface property is signalled by its fully
                // qualified name, separately from the public property signalled last. The two
                // overlay accessors are also signalled, because they index into the new
                // collection.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasAnalysisOverlay.OverlayAnalysisValues");
                NotifyOfPropertyChange(() => IngredientOverlay);
                NotifyOfPropertyChange(() => ContractOverlay);
                NotifyOfPropertyChange(() => OverlayAnalysisValues);
            }
        }

        [JsonIgnore]
        public Contract IngredientOverlay
        {
            // Reads slot 0 of the collection. The setter writes into that slot rather than
            // replacing the collection, so only IngredientOverlay is signalled.
            get { return OverlayAnalysisValues[IngredientOverlayIndex]; }
            set
            {
                if (Equals(IngredientOverlay, value))
                    return;
                OverlayAnalysisValues[IngredientOverlayIndex] = value;
                NotifyOfPropertyChange(() => IngredientOverlay);
            }
        }

        [JsonIgnore]
        public Contract ContractOverlay
        {
            // Reads and writes slot 1 in the same way. Replacing the whole collection instead goes
            // through OverlayAnalysisValues, which signals both accessors.
            get { return OverlayAnalysisValues[ContractOverlayIndex]; }
            set
            {
                if (Equals(ContractOverlay, value))
                    return;
                OverlayAnalysisValues[ContractOverlayIndex] = value;
                NotifyOfPropertyChange(() => ContractOverlay);
            }
        }
        #endregion

        #region IHasDomainSubType Members
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        public string DomainSubTypeName
        {
            get { return _domainSubTypeName; }
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a change
                // and also refreshes DomainSubType.
                if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal))
                    return;
                _domainSubTypeName = value;
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType
        {
            // The subtype is resolved from DomainSubTypeName on every read, so it follows the
            // stored name.
            get { return NorrorelDomainSubType.GetByName(DomainSubTypeName); }
        }

        #endregion IHasDomainSubType Members

        #region IHasContractQuantities Members
        [DatabaseField]
        [RefMapId(230)]
        public ContractConstraintCollection ContractConstraints
        {
            get { return _contractConstraints; }
            set
            {
                // Replacing the constraint collection signals only ContractConstraints itself; no
                // derived property depends on it here.
                if (Equals(_contractConstraints, value))
                    return;
                _contractConstraints = value;
                NotifyOfPropertyChange(() => ContractConstraints);
            }
        }

        /// <summary>
        /// This explicit implementation forwards reads and writes to the inherited OriginalJson
        /// member, with no equality check and no change notification.
        /// </summary>
        string IUsesClientSideBusinessLogic.OriginalJson
        {
            get
            {
                return OriginalJson;
            }
            set
            {
                OriginalJson = value;
            }
        }
        #endregion
    }
}
