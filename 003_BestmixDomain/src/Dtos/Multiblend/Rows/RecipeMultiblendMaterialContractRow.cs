/*
 * Holds one contract as an editable, serializable row of a multiblend material grid. SetContract
 * copies the contract's identity and display text, SetContractConstraint or
 * UpdateMaterialContractConstraint copy solver limits and results from a formula project
 * constraint, and SetContractPrice adds a price. Each setter skips a value equal to the current
 * one, then notifies itself and the derived properties that read its field, so bound views refresh
 * computed columns such as DomainKey, Rejected or HasValue. Derived, error and colour properties
 * are marked JsonIgnore, so only stored fields go through JSON and the derived ones are recomputed
 * on read.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;


namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendMaterialContractRow : OverwritableObject, IHasDomainKey, INorrorelErrorInfo, IHasCustomRowColor
    {
        /// <summary>
        /// Backing fields for the properties; within this class every write goes through a property
        /// setter, so change notifications always fire.
        /// </summary>
        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _contractTypeName;
        private int _ingredientId;
        private string _ingredientCodeAndDescription;
        private string _status;
        private double? _quantity;
        private int _id;
        private string _materialTypeName;
        private double? _visualConsumption;
        private double? _visualPreviousSolutionConsumption;
        private bool _use;
        private double? _visualMinimum;
        private double? _visualMaximum;
        private double? _visualCostPerUnit;
        private double? _visualFrom;
        private double? _visualTill;
        private double? _visualLowerPrice;
        private double? _visualUpperPrice;
        private int _siteId;
        private bool _hasFormulasForSiteFilter;
        private double? _contractPrice;

        /// <summary>
        /// Row error text and row colours are only reachable through JsonIgnore properties, so on a
        /// deserialized row they stay at their null defaults.
        /// </summary>
        private string _error;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;

        /// <summary>
        /// Newtonsoft.Json calls this when reading a row, leaving every field at its default; the
        /// public setters then fill the serialized values and raise notifications as they go.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendMaterialContractRow()
        {
        }

        /// <summary>
        /// The contract data is filled before the site, so all four key parts are set once
        /// construction ends. The contract must have a non-null Ingredient, since SetContract reads
        /// it without a check.
        /// </summary>
        public RecipeMultiblendMaterialContractRow(Contract contract, int siteId)
        {
            SetContract(contract);
            SiteId = siteId;
        }

        /// <summary>
        /// Rebuilt on every read from id, material type name, contract subtype name and site. Two
        /// rows for the same contract id therefore get different keys when their subtype or site
        /// differs, and each of those four setters notifies DomainKey.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => CreateDomainKey(_id, _materialTypeName, _contractTypeName, _siteId);

        /// <summary>
        /// Copies identity and display text but leaves constraint, consumption and price values as
        /// they are. Status becomes null when the contract has no status. MaterialTypeName is
        /// always the Contract domain type name, so MaterialTypedId always names a contract; for
        /// example, Id 42 gives the typed id of contract 42.
        /// </summary>
        public void SetContract(Contract contract)
        {
            Code = contract.Code;
            Description = contract.DescriptionText;
            ExtendedDescription = contract.ExtendedDescriptionText;
            Id = contract.Id;
            MaterialTypeName = BestmixDomainType.Contract.Name;
            ContractTypeName = contract.DomainSubTypeName;
            IngredientId = contract.IngredientId;
            // Code and description are joined with " - ", so code F10 with description Wheat gives
            // "F10 - Wheat".
            IngredientCodeAndDescription = $"{contract.Ingredient.Code} - {contract.Ingredient.DescriptionOrNoDescription}";
            Status = contract.Status?.DescriptionOrNoDescription;
            Quantity = contract.VisualQuantity;
        }

        public string Code
        {
            get => _code;
            set
            {
                // The comparison ignores case, so changing only the letter case (abc to ABC)
                // neither stores the new text nor notifies; every string setter in this row
                // behaves the same way.
                if (string.Equals(_code, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _code = value;
                NotifyOfPropertyChange("Code");
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _description = value;
                NotifyOfPropertyChange("Description");
            }
        }

        public string ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (string.Equals(_extendedDescription, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _extendedDescription = value;
                NotifyOfPropertyChange("ExtendedDescription");
            }
        }

        [RequiredField]
        [ProtectedField]
        public string ContractTypeName
        {
            get => _contractTypeName;
            set
            {
                if (string.Equals(_contractTypeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _contractTypeName = value;
                // Besides itself, this notifies DomainKey and the three properties computed from
                // the subtype name.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("ContractType");
                NotifyOfPropertyChange("IsAgreement");
                NotifyOfPropertyChange("IsOption");
                NotifyOfPropertyChange("ContractTypeName");
            }
        }

        [JsonIgnore]
        public BestmixContractSubType ContractType => BestmixContractSubType.GetByName(_contractTypeName);

        [JsonIgnore]
        public bool IsAgreement => this.ContractTypeName == BestmixContractSubType.Agreement.Name;

        [JsonIgnore]
        public bool IsOption => this.ContractTypeName == BestmixContractSubType.Option.Name;

        public int IngredientId
        {
            get => _ingredientId;
            set
            {
                if (_ingredientId == value)
                {
                    return;
                }

                _ingredientId = value;
                NotifyOfPropertyChange("IngredientId");
            }
        }

        public string IngredientCodeAndDescription
        {
            get => _ingredientCodeAndDescription;
            set
            {
                if (string.Equals(_ingredientCodeAndDescription, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _ingredientCodeAndDescription = value;
                NotifyOfPropertyChange("IngredientCodeAndDescription");
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _status = value;
                NotifyOfPropertyChange("Status");
            }
        }

        public double? Quantity
        {
            get => _quantity;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a number as
                // different, so switching between null and 0 does store and notify.
                if (Nullable.Equals(this._quantity, value))
                {
                    return;
                }

                _quantity = value;
                NotifyOfPropertyChange("Quantity");
            }
        }

        /// <summary>
        /// First attributed key field; a change also notifies DomainKey and MaterialTypedId, which
        /// both read the id.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("Id");
            }
        }

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                if (string.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _materialTypeName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialType");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("MaterialTypeName");
            }
        }


        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Created on each read from MaterialTypeName and Id, the same pair the contract row
        /// collection's Find compares against.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Copies all ten solver values, mapping VisualCostUnit, VisualCostFrom and VisualCostTill
        /// onto VisualCostPerUnit, VisualFrom and VisualTill. A null constraint leaves the row
        /// unchanged, and the row is returned either way so the call can be chained with
        /// SetContractPrice.
        /// </summary>
        public RecipeMultiblendMaterialContractRow SetContractConstraint(FormulaProjectContractMaterialConstraint materialConstraint)
        {
            if (materialConstraint != null)
            {
                this.VisualConsumption = materialConstraint.VisualConsumption;
                this.VisualPreviousSolutionConsumption = materialConstraint.VisualPreviousSolutionConsumption;
                this.Use = materialConstraint.Use;
                this.VisualMinimum = materialConstraint.VisualMinimum;
                this.VisualMaximum = materialConstraint.VisualMaximum;
                this.VisualCostPerUnit = materialConstraint.VisualCostUnit;
                this.VisualFrom = materialConstraint.VisualCostFrom;
                this.VisualTill = materialConstraint.VisualCostTill;
                this.VisualLowerPrice = materialConstraint.VisualLowerPrice;
                this.VisualUpperPrice = materialConstraint.VisualUpperPrice;
            }
            return this;
        }

        /// <summary>
        /// Refreshes only Use, VisualMinimum and VisualMaximum. Consumption, previous consumption
        /// and cost values from an earlier SetContractConstraint are kept, and a null constraint
        /// does nothing.
        /// </summary>
        public void UpdateMaterialContractConstraint(FormulaProjectContractMaterialConstraint materialConstraint)
        {
            if (materialConstraint != null)
            {
                this.Use = materialConstraint.Use;
                this.VisualMinimum = materialConstraint.VisualMinimum;
                this.VisualMaximum = materialConstraint.VisualMaximum;
            }
        }

        public double? VisualConsumption
        {
            get => _visualConsumption;
            set
            {
                if (Nullable.Equals(this._visualConsumption, value))
                {
                    return;
                }

                _visualConsumption = value;
                // Consumption feeds VisualConsumptionDiff, Rejected and WithConsumption, so all
                // three are notified before the property itself.
                NotifyOfPropertyChange("VisualConsumptionDiff");
                NotifyOfPropertyChange("Rejected");
                NotifyOfPropertyChange("WithConsumption");
                NotifyOfPropertyChange("VisualConsumption");
            }
        }

        public double? VisualPreviousSolutionConsumption
        {
            get => _visualPreviousSolutionConsumption;
            set
            {
                if (Nullable.Equals(this._visualPreviousSolutionConsumption, value))
                {
                    return;
                }

                _visualPreviousSolutionConsumption = value;
                NotifyOfPropertyChange("VisualConsumptionDiff");
                NotifyOfPropertyChange("VisualPreviousSolutionConsumption");
            }
        }

        /// <summary>
        /// Previous solution consumption minus current consumption, or null when either is null;
        /// previous 120 and current 100 give 20, and current 130 gives -10.
        /// </summary>
        [JsonIgnore]
        public double? VisualConsumptionDiff
        {
            get
            {
                if (((this._visualPreviousSolutionConsumption == null) || (this._visualConsumption == null)))
                {
                    return null;
                }

                return this._visualPreviousSolutionConsumption - this._visualConsumption;
            }
        }

        public bool Use
        {
            get => _use;
            set
            {
                if (_use == value)
                {
                    return;
                }

                _use = value;
                // Use is one input of HasValue, so HasValue is notified as well.
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange("Use");
            }
        }

        public double? VisualMinimum
        {
            get => _visualMinimum;
            set
            {
                if (Nullable.Equals(this._visualMinimum, value))
                {
                    return;
                }

                _visualMinimum = value;
                // Each bound decides HasConstraint and, through it, HasValue, so both are
                // notified.
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange("VisualMinimum");
            }
        }

        public double? VisualMaximum
        {
            get => _visualMaximum;
            set
            {
                if (Nullable.Equals(this._visualMaximum, value))
                {
                    return;
                }

                _visualMaximum = value;
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange("VisualMaximum");
            }
        }

        public double? VisualCostPerUnit
        {
            get => _visualCostPerUnit;
            set
            {
                if (Nullable.Equals(this._visualCostPerUnit, value))
                {
                    return;
                }

                _visualCostPerUnit = value;
                NotifyOfPropertyChange("VisualCostPerUnit");
            }
        }

        public double? VisualFrom
        {
            get => _visualFrom;
            set
            {
                if (Nullable.Equals(this._visualFrom, value))
                {
                    return;
                }

                _visualFrom = value;
                NotifyOfPropertyChange("VisualFrom");
            }
        }

        public double? VisualTill
        {
            get => _visualTill;
            set
            {
                if (Nullable.Equals(this._visualTill, value))
                {
                    return;
                }

                _visualTill = value;
                NotifyOfPropertyChange("VisualTill");
            }
        }

        public double? VisualLowerPrice
        {
            get => _visualLowerPrice;
            set
            {
                if (Nullable.Equals(this._visualLowerPrice, value))
                {
                    return;
                }

                _visualLowerPrice = value;
                NotifyOfPropertyChange("VisualLowerPrice");
            }
        }

        public double? VisualUpperPrice
        {
            get => _visualUpperPrice;
            set
            {
                if (Nullable.Equals(this._visualUpperPrice, value))
                {
                    return;
                }

                _visualUpperPrice = value;
                NotifyOfPropertyChange("VisualUpperPrice");
            }
        }

        /// <summary>
        /// The plain negation of Rejected; it is notified whenever VisualConsumption changes.
        /// </summary>
        [JsonIgnore]
        public bool WithConsumption => !Rejected;

        /// <summary>
        /// A null consumption, or one whose magnitude is below 0.000001, counts as rejected. So
        /// 0.0000005 and -0.0000005 are rejected, while 0.00001 is not.
        /// </summary>
        [JsonIgnore]
        public bool Rejected => this._visualConsumption == null || Math.Abs(this._visualConsumption.Value) < 0.000001;

        /// <summary>
        /// True when at least one bound is set; Use plays no part here.
        /// </summary>
        [JsonIgnore]
        public bool HasConstraint => this._visualMinimum != null || this._visualMaximum != null;

        /// <summary>
        /// True when the row is not in use or has a bound: Use false with no bounds gives true, Use
        /// true with no bounds gives false, and Use true with a maximum of 5 gives true.
        /// </summary>
        [JsonIgnore]
        public bool HasValue => (this._use == false) || this.HasConstraint;

        /// <summary>
        /// Third attributed key field; the same contract at two sites gives two rows with distinct
        /// keys.
        /// </summary>
        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value)
                {
                    return;
                }

                _siteId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("SiteId");
            }
        }

        /// <summary>
        /// A plain flag that no other member of this row reads.
        /// </summary>
        public bool HasFormulasForSiteFilter
        {
            get => _hasFormulasForSiteFilter;
            set
            {
                if (_hasFormulasForSiteFilter == value)
                {
                    return;
                }

                _hasFormulasForSiteFilter = value;
                NotifyOfPropertyChange("HasFormulasForSiteFilter");
            }
        }

        /// <summary>
        /// Fluent form of the ContractPrice setter that returns the row for chaining; passing null
        /// clears the price.
        /// </summary>
        public RecipeMultiblendMaterialContractRow SetContractPrice(double? price)
        {
            ContractPrice = price;
            return this;
        }

        public double? ContractPrice
        {
            get => _contractPrice;
            set
            {
                if (Nullable.Equals(this._contractPrice, value))
                {
                    return;
                }

                _contractPrice = value;
                NotifyOfPropertyChange("ContractPrice");
            }
        }

        [JsonIgnore]
        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _error = value;
                NotifyOfPropertyChange("Error");
            }
        }

        /// <summary>
        /// Yields null for every column name, so no per-column message is reported; only Error
        /// carries text.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the token's translated text as the row error. Because the Error setter ignores
        /// case, resending the same text in other casing raises no notification.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        [JsonIgnore]
        public NorrorelColor RowColor 
        {
            get => _rowColor;
            set
            {
                // object.Equals copes with null on either side, so setting the same colour, or
                // null, twice is a no-op.
                if (object.Equals(_rowColor, value))
                    return;
                _rowColor = value;
                NotifyOfPropertyChange("RowColor");
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get => _alternateRowColor;
            set
            {
                if (object.Equals(_alternateRowColor, value))
                    return;
                _alternateRowColor = value;
                NotifyOfPropertyChange("AlternateRowColor");
            }
        }

        /// <summary>
        /// Shows the code and site, so code C-7 at site 3 gives "C-7 - SiteId: 3".
        /// </summary>
        public override string ToString()
        {
            return $"{Code} - SiteId: {this.SiteId}";
        }
    }
}
