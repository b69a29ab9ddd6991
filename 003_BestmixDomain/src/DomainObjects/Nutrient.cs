using Bestmix.Domain.TranslateTokens;
namespace Bestmix.Domain.DomainObjects;

using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Blobs;
using DomainObjectInterfaces;
using Dtos;
using Dtos.Nutrients;
using Newtonsoft.Json;
using NorrorelEnums;
using ListObjects;

/// <summary>
/// The Nutrient object.<br />
/// 
/// Table: Nutrient
/// </summary>
public sealed class Nutrient : DomainObjectWithCodeDescFolder, INutrient, IHasUserExpression
{
	#region Fields

	private bool _recalculateDryMatter;
	private string _unittypename;
	private bool _issystemnutrient;
	private NutrientExpression _fixedExpression;
	private NutrientExpression _userExpressionStored;
	private MultiLanguageText _fixedText;
	private RecognitionNumberCollection _recognitionnumbers;
	private string _userexpression;
	private NutrientRatio _ratio;
	private OverwritableCollection<NutrientSum> _sums;
	private int? _analysisMethodId;
	private NorrorelObservableCollection<UsedEntity> _usedentities;
	private int? _unitid;
	private string _equationcode;
	private string _memo;
	private bool _recalculateInEndProduct;
	private bool _isInverse;
	private string _domainSubTypeName;
	private bool _blockedbysecurity;
	private int? _sequence;

	#endregion Fields

	#region Constructors

	/// <summary>
	/// Creates empty expressions, used-entity list and recognition numbers, so UserExpressionInDb
	/// and the collections can be read without a null check on a new nutrient. Ratio and Sums stay
	/// null until InitializeForNutrientType runs.
	/// </summary>
	public Nutrient()
	{
		FixedExpression = new NutrientExpression();
		UserExpressionStored = new NutrientExpression();
		UsedEntities = new NorrorelObservableCollection<UsedEntity>();
		RecognitionNumbers = new RecognitionNumberCollection();
	}

	#endregion

	#region Key

	/// <summary>
	/// The domain key is built from Code alone, so two nutrients with the same code share one key.
	/// </summary>
	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(Code);

	[JsonIgnore]
	public override string SecurityKey => CreateSecurityKey(FolderId);

	#endregion Key

	/// <summary>
	/// Gets or sets the RecalculateDryMatter.<br />
	/// 
	/// Field: RecalculateDryMatter<br />
	/// Type: boolean
	/// </summary>
	[DatabaseField]
	[AlwaysAvailableField]
	public bool RecalculateDryMatter
	{
		get => _recalculateDryMatter;
		set
		{
			if (_recalculateDryMatter == value) return;

			_recalculateDryMatter = value;

			NotifyOfPropertyChange(() => RecalculateDryMatter);
		}
	}

	/// <summary>
	/// Gets or sets the UnitTypeName.<br />
	/// Not internationalized.<br />
	/// 
	/// Field: UnitType<br />
	/// Type: ListObject
	/// </summary>
	[ProtectedField]
	[RequiredField]
	[ReadOnlyForExistingEntity]
	[DatabaseField]
	[AlwaysAvailableField]
	[FieldToken(nameof(BestmixToken.Field_UnitType))]
	[EnumNameField(nameof(UnitType))]
	public string UnitTypeName
	{
		get => _unittypename;
		set
		{
			// Ordinal comparison, so a change in letter case alone counts as a new value and
			// raises notifications.
			if (string.Equals(_unittypename, value, StringComparison.Ordinal)) return;

			_unittypename = value;

			// UnitType is derived from UnitTypeName, so its change is raised first, before the
			// name itself.
			NotifyOfPropertyChange(() => UnitType);
			NotifyOfPropertyChange(() => UnitTypeName);
		}
	}

	/// <summary>
	/// Gets the UnitType.<br />
	/// 
	/// Field: UnitType<br />
	/// Type: ListObject
	/// </summary>
	[JsonIgnore]
	[FieldToken(nameof(BestmixToken.Field_UnitType))]
	[OverviewField(10.0d)]
	public BestmixUnitType UnitType => UnitTypeName != null ? BestmixUnitType.GetByName(UnitTypeName) : null;

	/// <summary>
	/// Gets or sets the IsSystemNutrient.<br />
	/// 
	/// Field: IsSystemNutrient<br />
	/// Type: boolean
	/// </summary>
	public bool IsSystemNutrient
	{
		get => _issystemnutrient;
		set
		{
			if (_issystemnutrient == value) return;

			_issystemnutrient = value;

			NotifyOfPropertyChange(() => IsSystemNutrient);
		}
	}

	/// <summary>
	/// Gets NutrientType.
	/// </summary>
	[JsonIgnore]
	[FieldToken(nameof(BestmixToken.Field_NutrientType))]
	public BestmixNutrientType NutrientType => BestmixNutrientType.GetByName(DomainSubTypeName);

	#region Calculation

	/// <summary>
	/// Gets or sets the FixedExpression.
	/// </summary>
	[DatabaseField]
	[AlwaysAvailableField]
	[RefMapId(78)]
	public NutrientExpression FixedExpression
	{
		get => _fixedExpression;
		set
		{
			// Equals compares by reference unless NutrientExpression overrides it, so assigning a
			// new instance always notifies.
			if (Equals(_fixedExpression, value)) return;

			_fixedExpression = value;

			NotifyOfPropertyChange(() => FixedExpression);
		}
	}

	/// <summary>
	/// Gets or sets the UserExpressionStored.
	/// </summary>
	[DatabaseField]
	[AlwaysAvailableField]
	[OverviewField(12.0d, nameof(HasExpression))]
	[RefMapId(79)]
	[FieldToken(nameof(BestmixToken.Field_Expressions))]
	public NutrientExpression UserExpressionStored
	{
		get => _userExpressionStored;
		set
		{
			if (Equals(_userExpressionStored, value)) return;

			_userExpressionStored = value;

			// HasExpression and UserExpressionInDb both read from the stored expression, so both
			// must be raised whenever it is replaced.
			NotifyOfPropertyChange(() => HasExpression);
			NotifyOfPropertyChange(() => UserExpressionInDb);
			NotifyOfPropertyChange(() => UserExpressionStored);
		}
	}

	#endregion Calculation

	#region Description

	/// <summary>
	/// Gets or sets the FixedText.<br />
	/// 
	/// Field: FixedText<br />
	/// Type: MultiLanguageText
	/// </summary>
	[DatabaseField]
	[AlwaysAvailableField]
	[RefMapIgnore]
	public MultiLanguageText FixedText
	{
		get => _fixedText;
		set
		{
			// Reference comparison with ==, unless MultiLanguageText overloads the operator.
			if (_fixedText == value) return;

			_fixedText = value;

			NotifyOfPropertyChange(() => FixedText);
		}
	}

	/// <summary>
	/// Gets or sets the RecognitionNumbers.
	/// </summary>
	[DatabaseField]
	[RefMapId(238)]
	public RecognitionNumberCollection RecognitionNumbers
	{
		get => _recognitionnumbers;
		set
		{
			if (Equals(_recognitionnumbers, value)) return;

			_recognitionnumbers = value;

			NotifyOfPropertyChange(() => RecognitionNumbers);
		}
	}

	#endregion Description

	#region User Expressions

	/// <summary>
	/// Gets a value indicating whether a user expression is stored.
	/// </summary>
	[JsonIgnore]
	public bool HasExpression => UserExpressionStored?.HasExpression ?? false;

	/// <summary>
	/// Gets or sets the UserExpression.
	/// </summary>
	[ParticipatesInHasChanges]
	[FieldToken(nameof(BestmixToken.Field_Expressions))]
	public string UserExpression
	{
		get => _userexpression;
		set
		{
			if (string.Equals(_userexpression, value, StringComparison.Ordinal)) return;

			_userexpression = value;

			NotifyOfPropertyChange(() => UserExpression);
		}
	}

	/// <summary>
	/// Gets the UserExpressionInDb.
	/// </summary>
	[JsonIgnore]
	public string UserExpressionInDb => UserExpressionStored.Expression;

	#endregion User Expressions

	#region Nutrient Type Specific

	/// <summary>
	/// Gets or sets the two operators for Ratio calculation.
	/// </summary>
	[ParticipatesInHasChanges]
	public NutrientRatio Ratio
	{
		get => _ratio;
		set
		{
			if (Equals(_ratio, value)) return;

			_ratio = value;

			NotifyOfPropertyChange(() => Ratio);
		}
	}

	/// <summary>
	/// Gets or sets the Sums.
	/// </summary>
	[ParticipatesInHasChanges]
	public OverwritableCollection<NutrientSum> Sums
	{
		get => _sums;
		set
		{
			if (Equals(_sums, value)) return;

			_sums = value;

			NotifyOfPropertyChange(() => Sums);
		}
	}

	/// <summary>
	/// Gets a value indicating whether this instance is a Quantitative nutrient.
	/// </summary>
	[JsonIgnore]
	public bool IsQuantitative =>
		string.Equals(DomainSubTypeName, BestmixNutrientType.QuantitativeNutrient.Name, StringComparison.Ordinal);

	/// <summary>
	/// Gets a value indicating whether this instance is a Ratio nutrient.
	/// </summary>
	[JsonIgnore]
	public bool IsRatio =>
		string.Equals(DomainSubTypeName, BestmixNutrientType.RatioNutrient.Name, StringComparison.Ordinal);

	/// <summary>
	/// Gets a value indicating whether this instance is a Sum nutrient.
	/// </summary>
	[JsonIgnore]
	public bool IsSum =>
		string.Equals(DomainSubTypeName, BestmixNutrientType.SumNutrient.Name, StringComparison.Ordinal);

	/// <summary>
	/// Gets a value indicating whether this instance is a Quantitative or a Sum nutrient.
	/// </summary>
	[JsonIgnore]
	public bool IsQuantitativeOrSum => IsQuantitative || IsSum;

	/// <summary>
	/// Call this after DomainSubTypeName is set. A ratio nutrient gets a new NutrientRatio with
	/// factor 1 and no sums; a sum nutrient gets an empty sum collection and no ratio; a
	/// quantitative nutrient ends with both null. Any existing ratio or sums are replaced.
	/// </summary>
	public void InitializeForNutrientType()
	{
		// The type tests compare DomainSubTypeName by ordinal match against the type names, so an
		// unknown or null name clears both Ratio and Sums.
		if (IsRatio)
			Ratio = new NutrientRatio
			{
				MultiplicationFactor = 1
			};
		else
			Ratio = null;

		if (IsSum)
			Sums = new OverwritableCollection<NutrientSum>();
		else
			Sums = null;
	}

	/// <summary>
	/// Gets or sets a list of entities where this Nutrient is used.
	/// </summary>
	public NorrorelObservableCollection<UsedEntity> UsedEntities
	{
		get => _usedentities;
		set
		{
			if (Equals(_usedentities, value)) return;

			_usedentities = value;

			NotifyOfPropertyChange(() => UsedEntities);
		}
	}

	#endregion Nutrient Type Specific

	#region Analytical

	/// <summary>
	/// Gets or sets the UnitId.<br />
	/// 
	/// Field: Unit<br />
	/// Type: ListObject
	/// </summary>
	public int? UnitId
	{
		get => _unitid;
		set
		{
			if (Equals(_unitid, value)) return;

			_unitid = value;

			// Unit is looked up from UnitId, so the lookup's change is raised together with the
			// id.
			NotifyOfPropertyChange(() => Unit);
			NotifyOfPropertyChange(() => UnitId);
		}
	}

	/// <summary>
	/// Gets the Unit.
	/// </summary>
	[JsonIgnore]
	[FieldToken(nameof(BestmixToken.Field_Unit))]
	public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

	/// <summary>
	/// Gets or sets the equation display name.<br />
	/// 
	/// Field: EquationCode<br />
	/// Type: string
	/// </summary>
	[RequiredField]
	[DatabaseField]
	[MaxLength(255)]
	[AlwaysAvailableField]
	[FieldToken(nameof(BestmixToken.Field_EquationDisplayName))]
	public string EquationCode
	{
		get => _equationcode;
		set
		{
			if (string.Equals(_equationcode, value, StringComparison.Ordinal)) return;

			_equationcode = value;

			NotifyOfPropertyChange(() => EquationCode);
		}
	}

	/// <summary>
	/// Gets or sets the Memo.<br />
	/// 
	/// Field: Memo<br />
	/// Type: string
	/// </summary>
	[DatabaseField]
	[FieldToken(nameof(BestmixToken.Field_Memo))]
	public string Memo
	{
		get => _memo;
		set
		{
			if (string.Equals(_memo, value, StringComparison.Ordinal)) return;

			_memo = value;

			NotifyOfPropertyChange(() => Memo);
		}
	}

	/// <summary>
	/// Gets or sets the RecalculateInEndProduct.
	/// </summary>
	[DatabaseField]
	[FieldToken(nameof(BestmixToken.Field_RecalculateInEndProduct))]
	[AlwaysAvailableField]
	public bool RecalculateInEndProduct
	{
		get => _recalculateInEndProduct;
		set
		{
			if (_recalculateInEndProduct == value) return;

			_recalculateInEndProduct = value;

			NotifyOfPropertyChange(() => RecalculateInEndProduct);
		}
	}

	/// <summary>
	/// Gets or sets the IsInverse.
	/// </summary>
	[DatabaseField]
	[FieldToken(nameof(BestmixToken.Field_InverseNutrient))]
	[AlwaysAvailableField]
	public bool IsInverse
	{
		get => _isInverse;
		set
		{
			if (_isInverse == value) return;

			_isInverse = value;

			NotifyOfPropertyChange(() => IsInverse);
		}
	}

	/// <summary>
	/// Gets or sets the DomainSubTypeName.<br />
	/// Not internationalized.<br />
	/// 
	/// Field: NutrientType<br />
	/// Type: ListObject
	/// </summary>
	[ProtectedField]
	[RequiredField]
	[ReadOnlyForExistingEntity]
	[DatabaseField]
	[AlwaysAvailableField]
	[FieldToken(nameof(BestmixToken.Field_NutrientType))]
	[EnumNameField(nameof(DomainSubType))]
	public string DomainSubTypeName
	{
		get => _domainSubTypeName;
		set
		{
			if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal)) return;

			_domainSubTypeName = value;

			// Every type flag and the derived sub-type are computed from this name, so each must
			// be raised here. Setting the name does not rebuild Ratio or Sums;
			// InitializeForNutrientType does that.
			NotifyOfPropertyChange(() => NutrientType);
			NotifyOfPropertyChange(() => IsQuantitative);
			NotifyOfPropertyChange(() => IsQuantitativeOrSum);
			NotifyOfPropertyChange(() => IsRatio);
			NotifyOfPropertyChange(() => IsSum);
			NotifyOfPropertyChange(() => DomainSubType);
			NotifyOfPropertyChange(() => DomainSubTypeName);
		}
	}

	/// <summary>
	/// Gets the DomainSubType.<br />
	/// 
	/// Field: NutrientType<br />
	/// Type: ListObject
	/// </summary>
	[JsonIgnore]
	[FieldToken(nameof(BestmixToken.Field_NutrientType))]
	[OverviewField(11.0d)]
	[LookupEditField(10.0d)]
	public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

	/// <summary>
	/// Gets a value indicating whether this <see cref="DomainObjects.Nutrient" /> is blocked by security.
	/// </summary>
	[JsonIgnore]
	public bool BlockedBySecurity
	{
		get => _blockedbysecurity;
		set
		{
			if (_blockedbysecurity == value) return;

			_blockedbysecurity = value;

			NotifyOfPropertyChange(() => BlockedBySecurity);
		}
	}

	/// <summary>
	/// Gets the Id of the used AnalysisMethod.<br />
	/// 
	/// Field: AnalysisMethod<br />
	/// Type: ListObject
	/// </summary>
	[DatabaseField]
	[FieldToken(nameof(BestmixToken.Field_AnalysisMethod))]
	public int? AnalysisMethodId
	{
		get => _analysisMethodId;
		set
		{
			if (Equals(_analysisMethodId, value)) return;

			_analysisMethodId = value;

			// AnalysisMethod and HasAnalysisMethod both derive from the id and are raised with it.
			NotifyOfPropertyChange(() => AnalysisMethod);
			NotifyOfPropertyChange(() => HasAnalysisMethod);
			NotifyOfPropertyChange(() => AnalysisMethodId);
		}
	}

	/// <summary>
	/// Gets the ListObject AnalysisMethod based on the identity set in AnalysisMethodId.
	/// </summary>
	[JsonIgnore]
	[FieldToken(nameof(BestmixToken.Field_AnalysisMethod))]
	public ListAnalysisMethod AnalysisMethod => GetListObject<ListAnalysisMethod>(AnalysisMethodId, true);

	/// <summary>
	/// True when the id is set to a non-zero value; null and 0 both yield false.
	/// </summary>
	[JsonIgnore]
	public bool HasAnalysisMethod => (AnalysisMethodId ?? 0) != 0;

	#endregion Analytical

	#region Context available

	/// <summary>
	/// Gets the NutrientCode as readonly property as source for search.
	/// </summary>
	[JsonIgnore]
	[AlwaysAvailableField]
	public string NutrientCode => Code;

	/// <summary>
	/// Gets the NutrientDescription as readonly property as source for search.
	/// </summary>
	[JsonIgnore]
	[AlwaysAvailableField]
	public MultiLanguageText NutrientDescription => Description;

	/// <summary>
	/// Gets the NutrientDescriptionExtended as readonly property as source for search.
	/// </summary>
	[JsonIgnore]
	[AlwaysAvailableField]
	public MultiLanguageText NutrientExtendedDescription => ExtendedDescription;

	/// <summary>
	/// Gets or sets the Sequence.
	/// </summary>
	[DatabaseField]
	[FieldToken(nameof(BestmixToken.Field_Sequence))]
	[AlwaysAvailableField]
	public int? Sequence
	{
		// Nullable; a nutrient with no sequence keeps null rather than 0.
		get => _sequence;
		set
		{
			if (Equals(_sequence, value)) return;

			_sequence = value;

			NotifyOfPropertyChange(() => Sequence);
		}
	}

	#endregion Context available
}
