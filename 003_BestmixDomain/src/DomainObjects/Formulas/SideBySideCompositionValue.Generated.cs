/*
 * Holds one cell of a side-by-side formula composition as a JSON blob value, keyed only by the
 * formula id, with short JSON property names to keep the blob small. Flags such as presence,
 * enzyme, absolute and percentual combine with the column name of the attached SideBySide to
 * decide whether the cell is editable. The cell's value is either a constraint-type choice stored
 * by name (enum mode) or a typed value kept in a shared cache, and both the live and the
 * serialized accessors switch on IsEnum. Every setter raises change notifications for itself and
 * for each computed property that reads it, so bound views refresh derived state. SideBySide is
 * not serialized and must be attached after loading before the translated choice list or its key
 * can be read.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using static Bestmix.Domain.NorrorelEnums.BestmixSideBySideCompositionColumn;

namespace Bestmix.Domain.DomainObjects.Formulas
{
	/// <summary>
	/// Acts as both a typed value with a list of choices and a composition decoration; the
	/// non-generic list required by the interface is empty, and the real choices come from the
	/// typed ListValues.
	/// </summary>
	public class SideBySideCompositionValue : BlobValue, ITypedValueWithListValues, IHasFormulaCompositionDecoration
	{
	    #region Domain Key with field FormulaId

	    /// <summary>
	    /// Sole part of the domain key; no other field takes part in identity.
	    /// </summary>
	    private int _formulaId;

		/// <summary>
		/// Id of the formulaproject
		/// </summary>
        [DomainKeyField(1)]
		public int FormulaId
		{
			get { return _formulaId; }
			set
			{
				_formulaId = value;
				// DomainKey is computed from FormulaId, so listeners bound to the key must be told
				// when the id changes.
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => FormulaId);
			}
		}

        #endregion

        /// <summary>
        /// Excluded from JSON because it is rebuilt from FormulaId on every read and needs no
        /// stored copy.
        /// </summary>
        [JsonIgnore]
		public override string DomainKey
		{
			get 
            { 
                return CreateDomainKey(FormulaId);
			}
		}

        /// <summary>
        /// Computed on each read and never stored; every setter of a property it reads raises a
        /// notification for it.
        /// </summary>
        [JsonIgnore]
        public bool IsReadOnly
        {
            get
            {
                // Since && binds tighter than ||, each flag test guards only its own column. A
                // cell that is not present is always read-only. Example: with IsAbsolute true and
                // IsPercentual false, Amount, AmountDryMatter and AmountRef are locked while
                // OnDryMatter and OnRef stay editable; with IsPercentual true the absolute test
                // fails, so Amount is editable and OnDryMatter and OnRef are locked. Enzymes
                // additionally lock Minimum, LowerLimit and UpperLimit. When SideBySide is unset
                // the column name is null.
                return !IsPresent ||
                    CompositionValueTypeName == Price.Name ||
                    CompositionValueTypeName == BestmixSideBySideCompositionColumn.Status.Name ||
                    CompositionValueTypeName == AmountDryMatter.Name ||
                    CompositionValueTypeName == AmountRef.Name ||
                    CompositionValueTypeName == OnType.Name ||
                    CompositionValueTypeName == AbsoluteConcentrate.Name ||
                    CompositionValueTypeName == AmountConcentrate.Name ||
                    CompositionValueTypeName == RoundedWeight.Name  ||
                    IsEnzyme && CompositionValueTypeName == Minimum.Name ||
                    IsEnzyme && CompositionValueTypeName == LowerLimit.Name ||
                    IsEnzyme && CompositionValueTypeName == UpperLimit.Name ||
                    IsAbsolute && !IsPercentual && CompositionValueTypeName == Amount.Name ||
                    IsAbsolute && !IsPercentual && CompositionValueTypeName == AmountDryMatter.Name ||
                    IsAbsolute && !IsPercentual && CompositionValueTypeName == AmountRef.Name ||
                    !(IsAbsolute && !IsPercentual) && CompositionValueTypeName == OnDryMatter.Name ||
                    !(IsAbsolute && !IsPercentual) && CompositionValueTypeName == OnRef.Name;
            }
        }

        #region Property IsPresent

        private bool _isPresent;

        /// <summary>
        /// The ingredient- or remarkmaterial present in the composition or not.
        /// </summary>
        [JsonProperty("P")]
        public bool IsPresent
        {
            get { return _isPresent; }
            set
            {
                _isPresent = value;
                // IsPresent feeds the first test of IsReadOnly, so the derived flag is announced
                // before the property itself.
                NotifyOfPropertyChange(() => IsReadOnly);
                NotifyOfPropertyChange(() => IsPresent);
            }
        }

        #endregion

        #region Property IsEnzyme

        private bool _isEnzyme;

        /// <summary>
        /// Whether the material is an enzyme.
        /// </summary>
        [JsonProperty("E")]
        public bool IsEnzyme
        {
            get { return _isEnzyme; }
            set
            {
                _isEnzyme = value;
                // IsEnzyme gates the Minimum, LowerLimit and UpperLimit tests in IsReadOnly.
                NotifyOfPropertyChange(() => IsReadOnly);
                NotifyOfPropertyChange(() => IsEnzyme);
            }
        }

        #endregion

        #region Property IsAbsolute

        private bool _isAbsolute;

        /// <summary>
        /// Whether the amount is absolute.
        /// </summary>
        [JsonProperty("AbsR")]
        public bool IsAbsolute
        {
            get { return _isAbsolute; }
            set
            {
                _isAbsolute = value;
                // IsAbsolute combines with IsPercentual to choose which amount columns IsReadOnly
                // locks.
                NotifyOfPropertyChange(() => IsReadOnly);
                NotifyOfPropertyChange(() => IsAbsolute);
            }
        }

        #endregion

        #region Property IsPercentual

        private bool _isPercentual;

        /// <summary>
        /// Whether the amount is in percentage.
        /// </summary>
        [JsonProperty("IsP")]
        public bool IsPercentual
        {
            get { return _isPercentual; }
            set
            {
                _isPercentual = value;
                // Flipping the percentual flag swaps the locked set between the Amount group and
                // the OnDryMatter/OnRef group.
                NotifyOfPropertyChange(() => IsReadOnly);
                NotifyOfPropertyChange(() => IsPercentual);
            }
        }

        #endregion

        #region Property PossibleConstraintTypesFilterValue

        private string _possibleConstraintTypesFilterValue;

        /// <summary>
        /// The PossibleConstraintTypesFilterValue.
        /// </summary>
        [JsonProperty("Cfv")]
        public string PossibleConstraintTypesFilterValue
        {
            get { return _possibleConstraintTypesFilterValue; }
            set
            {
                _possibleConstraintTypesFilterValue = value;
                NotifyOfPropertyChange(() => PossibleConstraintTypesFilterValue);
            }
        }

        #endregion

        #region Property DataTypeName

        private string _dataTypeName;

        /// <summary>
        /// The Datatype (Type)
        /// </summary>
        [EnumNameField("DataType"), JsonProperty("T")]
        public string DataTypeName
        {
            get { return _dataTypeName; }
            set
            {
                _dataTypeName = value;
                // DataType is looked up from this name, so its binding must refresh too.
                NotifyOfPropertyChange(() => DataType);
                NotifyOfPropertyChange(() => DataTypeName);
            }
        }

        [JsonIgnore]
        public NorrorelDataType DataType
        {
            get
            {
                // The lookup runs on every read rather than being cached, so it always reflects
                // the current DataTypeName.
                return NorrorelDataType.GetByName(DataTypeName);
            }
        }

        #endregion

        #region Property NrOfDecimals

        /// <summary>
        /// Only stored and announced here; nothing in this class rounds or formats with it.
        /// </summary>
        private int? _nrOfDecimals;

        /// <summary>
        /// Nr of decimals.
        /// </summary>
        [JsonProperty("Dec")]
        public int? NrOfDecimals
        {
            get { return _nrOfDecimals; }
            set
            {
                _nrOfDecimals = value;
                NotifyOfPropertyChange(() => NrOfDecimals);
            }
        }

        #endregion

        #region Property ITypedValue.Value

        /// <summary>
        /// Backs only the explicit interface property; it is separate from the cache behind
        /// VisualValue and SerializedVisualValue.
        /// </summary>
        private object _value;

        [JsonIgnore]
        object ITypedValue.Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // An explicitly implemented property carries its interface-qualified name, so the
                // notification uses that full name as a string instead of a lambda.
                NotifyOfPropertyChange("Norrorel.Framework.Blobs.ITypedValue.Value");
            }
        }

        /// <summary>
        /// Shared by VisualValue and SerializedVisualValue in non-enum mode, so a change made
        /// through one is seen by the other; the owner is passed in on each get and on the live
        /// set.
        /// </summary>
        private readonly Helpers.CachedTypedValue _cachedVisualValue = new Helpers.CachedTypedValue();

        [JsonIgnore]
        public object VisualValue
        {
            get
            {
                // In enum mode the stored name is resolved against the current choices; the result
                // is null when EnumTypeName is null or matches no choice.
                if (IsEnum)
                {
                    // Reading here rebuilds ListValues, which needs SideBySide to be set.
                    return ListValues?.FirstOrDefault(l => l.Name == EnumTypeName);
                }
                return _cachedVisualValue.GetValue(this);
            }
            set
            {
                if (IsEnum)
                {
                    // Any value that is not a constraint type, including null, clears
                    // EnumTypeName, because the as-cast yields null and so does ?.Name.
                    EnumTypeName = (value as BestmixFormulaMaterialConstraintType)?.Name;
                }
                else
                {
                    // Non-enum values go to the cache with this instance as owner, which the JSON
                    // set path does not pass.
                    _cachedVisualValue.SetValue(value, this);
                }
                NotifyOfPropertyChange(() => VisualValue);
            }
        }

        #endregion

        #region Property SerializedVisualValue
        /// <summary>
        /// Core 'Value'.
        /// </summary>
        [JsonProperty("V")]
        public string SerializedVisualValue
        {
            // This is the single JSON carrier of the value under key "V"; in enum mode it holds
            // the JSON form of the name, otherwise the cache's JSON.
            get
            {
                if (IsEnum)
                {
                    return EnumTypeName.ToJson();
                }
                return _cachedVisualValue.GetJson(this);
            }
            set
            {
                if (IsEnum)
                {
                    // A null input leaves EnumTypeName null instead of calling FromJson.
                    EnumTypeName = value?.FromJson<string>();
                }
                else
                {
                    // The raw JSON is handed to the cache as is; the cache produces the typed
                    // value later from it.
                    _cachedVisualValue.SetJson(value);
                }
                // Both the live and the serialized view change, so both are announced.
                NotifyOfPropertyChange(() => VisualValue);
                NotifyOfPropertyChange(() => SerializedVisualValue);
            }
        }
        #endregion

        #region Property IsEnum
        /// <summary>
        /// Switches which store VisualValue and SerializedVisualValue read and write; the enum name
        /// is also saved separately under "ET", so it is kept even if "V" was read into the cache
        /// before this flag was set.
        /// </summary>
        private bool _isEnum;
        /// <summary>
        /// Determines whether this instance is enum.
        /// </summary>
        /// <value>The is enum.</value>
        [JsonProperty("ISE")]
        public bool IsEnum
        {
            get { return _isEnum; }
            set
            {
                // Changing the mode changes what both value accessors return without any stored
                // value changing, hence the two extra notifications.
                _isEnum = value;
                NotifyOfPropertyChange(() => VisualValue);
                NotifyOfPropertyChange(() => SerializedVisualValue);
                NotifyOfPropertyChange(() => IsEnum);
            }
        }
        #endregion

        #region Property DomainObject: EnumTypeName
        private string _enumTypeName;
		/// <summary>
		/// The enum value.
		/// </summary>
        [JsonProperty("ET")]
		public string EnumTypeName
		{
			get { return _enumTypeName; }
			set
			{
				// Both value accessors read this name in enum mode, so each is announced.
				_enumTypeName = value;
                NotifyOfPropertyChange(() => VisualValue);
                NotifyOfPropertyChange(() => SerializedVisualValue);
                NotifyOfPropertyChange(() => EnumTypeName);
			}
		}
		#endregion

		#region Property DomainObject: SideBySide 
		/// <summary>
		/// Returns or sets the SideBySide
		/// </summary>
		private SideBySide _sideBySide;
		/// <summary>
		/// Not serialized; it supplies the column name and translation key, so it must be attached
		/// after deserialization before ListValues, TranslatedEnumKey or IsReadOnly give meaningful
		/// results.
		/// </summary>
		[JsonIgnore]
		public SideBySide SideBySide
		{
			get { return _sideBySide; }
			set
			{
				// Every property computed from SideBySide is announced, including IsReadOnly,
				// which depends on the column name.
				_sideBySide = value;
				NotifyOfPropertyChange(() => TranslatedEnumKey);
				NotifyOfPropertyChange(() => ListValues);
				NotifyOfPropertyChange(() => VisualValue);
				NotifyOfPropertyChange(() => CompositionValueTypeName);
				NotifyOfPropertyChange(() => IsReadOnly);
				NotifyOfPropertyChange(() => SideBySide);
			}
		}
        #endregion

        #region Property IHasListValues.ListValues
        /// <summary>
        /// The framework-facing list is always empty; choices are exposed only through the typed
        /// ListValues below.
        /// </summary>
        [JsonIgnore]
        IEnumerable<ITypedListValue> IHasListValues.ListValues => Enumerable.Empty<ITypedListValue>();
        #endregion

        /// <summary>
        /// Rebuilt on each access from the translation tracker and sorted by DisplaySequence, so
        /// callers get a fresh list rather than a shared one.
        /// </summary>
        [JsonIgnore]
        public List<BestmixFormulaMaterialConstraintType> ListValues => Helpers.FormulaProjectTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintTypes(TranslatedEnumKey).OrderBy(x => x.DisplaySequence).ToList();

        /// <summary>
        /// Reads SideBySide without a null check, so SideBySide must be set before this or
        /// ListValues is read.
        /// </summary>
        [JsonIgnore]
        public string TranslatedEnumKey => SideBySide.TranslatedEnumKey;

        /// <summary>
        /// Null-conditional, so it yields null while SideBySide is unset, and IsReadOnly can still
        /// be read then.
        /// </summary>
        [JsonIgnore]
        public string CompositionValueTypeName => SideBySide?.CompositionValueTypeName;

        #region Property DomainObject: FieldName
        private string _fieldName;
		/// <summary>
		/// Fieldname of the compositionvalue in the element
		/// </summary>
        [JsonProperty("Fn")]
		public string FieldName
		{
			get { return _fieldName; }
			set
			{
				_fieldName = value;
				NotifyOfPropertyChange(() => FieldName);
			}
		}
		#endregion

		#region Property DomainObject: AmountBaseName
		private string _amountBaseName;
		/// <summary>
		/// The name of the amount base.
		/// </summary>
        [JsonProperty("Ab")]
		public string AmountBaseName
		{
			get { return _amountBaseName; }
			set
			{
				_amountBaseName = value;
				NotifyOfPropertyChange(() => AmountBaseName);
			}
		}
		#endregion

		#region Property DomainObject: Not100Percent
		private bool _not100Percent;
		/// <summary>
		/// Allow items not to be 100%.
		/// </summary>
        [JsonProperty("Not100%")]
		public bool Not100Percent
		{
			get { return _not100Percent; }
			set
			{
				_not100Percent = value;
				NotifyOfPropertyChange(() => Not100Percent);
			}
		}
		#endregion

		#region Property HasConstraintDefined: HasConstraintDefined
		private bool _hasConstraintDefined;
		/// <summary>
		/// HasConstraintDefined.
		/// </summary>
		[JsonProperty("ConstrDef")]
		public bool HasConstraintDefined
		{
			get { return _hasConstraintDefined; }
			set
			{
				_hasConstraintDefined = value;
				NotifyOfPropertyChange(() => HasConstraintDefined);
			}
		}
		#endregion

        #region Property IsPriceOverlay
        private bool _isPriceOverlay;
        /// <summary>
        /// IsPriceOverlay.
        /// </summary>
        [JsonProperty("PO")]
        public bool IsPriceOverlay
        {
            get { return _isPriceOverlay; }
            set
            {
                _isPriceOverlay = value;
                NotifyOfPropertyChange(() => IsPriceOverlay);
            }
        }
        #endregion

        #region Property IsPriceDefault
        private bool _isPriceDefault;
        /// <summary>
        /// IsPriceDefault.
        /// </summary>
        [JsonProperty("PD")]
        public bool IsPriceDefault
        {
            get { return _isPriceDefault; }
            set
            {
                _isPriceDefault = value;
                NotifyOfPropertyChange(() => IsPriceDefault);
            }
        }
        #endregion

		#region Property IngredientPriceSiteId
		private int? _ingredientPriceSiteId;
		/// <summary>
		/// Ingredient specific Site.
		/// </summary>        
        [JsonProperty("IPSId")]
		public int? IngredientPriceSiteId
		{
			get { return _ingredientPriceSiteId; }
			set
			{
				_ingredientPriceSiteId = value;
				// The site object is resolved from this id, so it is announced along with the id.
				NotifyOfPropertyChange(() => IngredientPriceSite);
				NotifyOfPropertyChange(() => IngredientPriceSiteId);
			}
		}
		#endregion

		#region Property IngredientPriceCustomerId
		private int? _ingredientPriceCustomerId;
		/// <summary>
		/// Ingredient specific customer.
		/// </summary>        
        [JsonProperty("IPCId")]
		public int? IngredientPriceCustomerId
		{
			get { return _ingredientPriceCustomerId; }
			set
			{
				_ingredientPriceCustomerId = value;
				// The customer object is resolved from this id, so its binding refreshes too.
				NotifyOfPropertyChange(() => IngredientPriceCustomer);
				NotifyOfPropertyChange(() => IngredientPriceCustomerId);
			}
		}
		#endregion

		#region Property IngredientPriceSite
		/// <summary>
		/// Only the id is serialized; the site object is looked up from it on every read.
		/// </summary>
		[JsonIgnore]
		public ListSite IngredientPriceSite
		{
			// The id is passed straight through, even when it is null.
			get { return GetListObject<ListSite>(IngredientPriceSiteId, true); }
		}
		#endregion

		#region Property IngredientPriceCustomer
		/// <summary>
		/// Like the site, the customer is derived from its id on each read and never stored.
		/// </summary>
		[JsonIgnore]
		public ListCustomer IngredientPriceCustomer
		{
			get { return GetListObject<ListCustomer>(IngredientPriceCustomerId, true); }
		}
		#endregion

		#region Property VisualAmountOnType
		/// <summary>
		/// Nullable so that an unset amount stays distinct from zero; this and the Visual* limits
		/// below are only stored and announced here.
		/// </summary>
		private double? _visualAmountOnType;
		/// <summary>
		/// The amount of this material in the OnType dimension, if visible to the user.
		/// </summary>        
        [JsonProperty("Vaot")]
		public double? VisualAmountOnType
		{
			get { return _visualAmountOnType; }
			set
			{
				_visualAmountOnType = value;
				NotifyOfPropertyChange(() => VisualAmountOnType);
			}
		}
		#endregion

		#region Property VisualMinimum
		private double? _visualMinimum;
		/// <summary>
		/// VisualMinimum.
		/// </summary>        
        [JsonProperty("VMin")]
		public double? VisualMinimum
		{
			get { return _visualMinimum; }
			set
			{
				_visualMinimum = value;
				NotifyOfPropertyChange(() => VisualMinimum);
			}
		}
		#endregion

		#region Property VisualMaximum
		private double? _visualMaximum;
		/// <summary>
		/// VisualMaximum.
		/// </summary>        
        [JsonProperty("VMax")]
		public double? VisualMaximum
		{
			get { return _visualMaximum; }
			set
			{
				_visualMaximum = value;
				NotifyOfPropertyChange(() => VisualMaximum);
			}
		}
		#endregion

		#region Property VisualLowerLimit
		private double? _visualLowerLimit;
		/// <summary>
		/// VisualLowerLimit.
		/// </summary>        
        [JsonProperty("VLow")]
		public double? VisualLowerLimit
		{
			get { return _visualLowerLimit; }
			set
			{
				_visualLowerLimit = value;
				NotifyOfPropertyChange(() => VisualLowerLimit);
			}
		}
		#endregion

		#region Property VisualUpperLimit
		private double? _visualUpperLimit;
		/// <summary>
		/// VisualUpperLimit.
		/// </summary>        
        [JsonProperty("VUp")]
		public double? VisualUpperLimit
		{
			get { return _visualUpperLimit; }
			set
			{
				_visualUpperLimit = value;
				NotifyOfPropertyChange(() => VisualUpperLimit);
			}
		}
		#endregion

		#region Property VisualRootMinimum
		private double? _visualRootMinimum;
		/// <summary>
		/// The visual (site-) root minimum of an enzym.
		/// </summary>        
        [JsonProperty("VRMin")]
		public double? VisualRootMinimum
		{
			get { return _visualRootMinimum; }
			set
			{
				_visualRootMinimum = value;
				NotifyOfPropertyChange(() => VisualRootMinimum);
			}
		}
		#endregion

		#region Property VisualRootMaximum
		private double? _visualRootMaximum;
		/// <summary>
		/// The visual (site-) root maximum of an enzym.
		/// </summary>        
        [JsonProperty("VRMax")]
		public double? VisualRootMaximum
		{
			get { return _visualRootMaximum; }
			set
			{
				_visualRootMaximum = value;
				NotifyOfPropertyChange(() => VisualRootMaximum);
			}
		}
		#endregion

		#region Property IsAvailable
		/// <summary>
		/// Drives the translated label below, so the setter announces that label first.
		/// </summary>
		private bool _isAvailable;
		/// <summary>
		/// Is that element available on the prices.
		/// </summary>        
        [JsonProperty("Av")]
		public bool IsAvailable
		{
			get { return _isAvailable; }
			set
			{
				_isAvailable = value;
				NotifyOfPropertyChange(() => AvailableTokenTranslatedValue);
				NotifyOfPropertyChange(() => IsAvailable);
			}
		}
        #endregion
        
        #region Property ConstraintTypeName
        /// <summary>
        /// Stored separately from EnumTypeName; nothing in this class ties the two together.
        /// </summary>
        private string _constraintTypeName;
        /// <summary>
        /// The Constraint Type which the value should adhere to (enzymes)
        /// </summary>
        [JsonProperty("CTN")]
        public string ConstraintTypeName
        {
            get { return _constraintTypeName; }
            set
            {
                _constraintTypeName = value;
                NotifyOfPropertyChange(() => ConstraintTypeName);
            }
        }
        #endregion

		#region Property AvailableTokenTranslatedValue
		/// <summary>
		/// Returns the translated available or unavailable token.
		/// </summary>
		[JsonIgnore]
		public string AvailableTokenTranslatedValue
		{
			// Chooses between the two translated tokens on each read, so the label follows
			// IsAvailable without being stored.
			get { return IsAvailable ? TranslateTokens.BestmixToken.Field_Available.TokenTranslatedValue : TranslateTokens.BestmixToken.Field_UnAvailable.TokenTranslatedValue; }
		}
		#endregion
	}
}
