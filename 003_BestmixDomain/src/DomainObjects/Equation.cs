/*
 * Defines a foldered, coded equation entity whose stored fields are mostly ids and names, with
 * read-only companions that resolve them into enum or list objects each time they are read.
 * DomainSubTypeName is the root of a chain: EquationType is looked up from it, ForDomainType and
 * ForDomainTypeName come from EquationType, and DebugEntity uses ForDomainType to decide which
 * list DebugEntityId points into. Every setter returns early when the value is unchanged;
 * otherwise it stores the value and calls NotifyOfPropertyChange for itself and for each computed
 * property built from it. HasCurrency and HasPriceWeightUnit depend only on the equation type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.NorrorelEnums;
using System.ComponentModel;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

public sealed class Equation :
	DomainObjectWithCodeDescFolder,
	IHasDomainSubType<BestmixEquationType>,
	IHasUnitSystem,
	IHasEquation,
	IHasPassword,
	IHasModelThatNeedsValidSubscription
{
	#region Private Members

	/// <summary>
	/// Read only through GetListObject together with ForDomainType, so the same id is looked up in
	/// a different list once the subtype changes.
	/// </summary>
	private int? mnDebugEntityId;
	private int mnUnitSystemId;
	private EquationScript mEquationScript;
	private int mnDataLanguageId;
	private string? mstPassword;
	private bool mbHasPassword;
	private int mnPasswordChanged;
	private string? mstModelName;
	private int? mnCurrencyId;
	private int? mnPriceWeightUnitId;
	private string? mstDomainSubTypeName;

	#endregion

	#region Constructors

	public Equation()
	{
		// Goes through the setter: the field starts null, Equals(null, new instance) is false, so
		// the script is stored and a new Equation never has a null EquationScript.
		EquationScript = new EquationScript();
	}

	#endregion

	#region Domain Methods

	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(Code);

	[JsonIgnore]
	public override string SecurityKey => CreateSecurityKey(FolderId);

	#endregion

	#region Fields

	#region Folder

	[BrowsableAttribute(false)]
	[ProtectedField]
	[ReadOnlyForExistingEntity]
	[RequiredField]
	[DatabaseField]
	[AlwaysAvailableField]
	[FieldToken("Field_Folder")]
	public override int FolderId
	{
		get => base.FolderId;
		set
		{
			// Compares through the getter, which reads base.FolderId, so assigning the current
			// folder skips both the base setter and the SecurityKey notification.
			if (FolderId == value)
				return;

			base.FolderId = value;
			// SecurityKey is computed, not stored, so without this call anything bound to it keeps
			// showing the key of the old folder.
			NotifyOfPropertyChange(nameof(SecurityKey));
		}
	}

	#endregion

	#region Domain Type

	[JsonIgnore]
	[NonDatabaseField]
	[EnumNameField(nameof(ForDomainType))]
	public string ForDomainTypeName => ForDomainType.Name;

	[JsonIgnore]
	[FieldToken("Field_Type")]
	public NorrorelDomainType ForDomainType => EquationType.ConvertToDomainType();

	#endregion

	#region Domain Sub Type

	[JsonIgnore]
	public BestmixEquationType EquationType => BestmixEquationType.GetByName(DomainSubTypeName);

	[ProtectedField]
	[RequiredField]
	[ReadOnlyForExistingEntity]
	[DatabaseField]
	[AlwaysAvailableField]
	[FieldToken("Field_Type")]
	[EnumNameField(nameof(DomainSubType))]
	public string? DomainSubTypeName
	{
		get => mstDomainSubTypeName;
		set
		{
			// string.Equals is ordinal and accepts nulls, so null to null returns early while null
			// to "" counts as a change.
			if (string.Equals(mstDomainSubTypeName, value))
				return;

			mstDomainSubTypeName = value;
			NotifyOfPropertyChange(nameof(EquationType));
			NotifyOfPropertyChange(nameof(ForDomainType));
			NotifyOfPropertyChange(nameof(ForDomainTypeName));
			// DebugEntity is resolved through ForDomainType, so a new subtype can resolve the same
			// DebugEntityId to a different object.
			NotifyOfPropertyChange(nameof(DebugEntity));
			// HasCurrency and HasPriceWeightUnit are both computed from EquationType, so they can
			// flip when the subtype changes.
			NotifyOfPropertyChange(nameof(HasCurrency));
			NotifyOfPropertyChange(nameof(HasPriceWeightUnit));
			NotifyOfPropertyChange(nameof(DomainSubType));
			NotifyOfPropertyChange(nameof(DomainSubTypeName));
		}
	}

	[JsonIgnore]
	[FieldToken("Field_Type")]
	[OverviewField(10)]
	public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

	#endregion

	#region Debug Entity

	[ProtectedField]
	[DatabaseField]
	[AlwaysAvailableField]
	[FieldToken("Field_EntityForDebug_WithParams")]
	public int? DebugEntityId
	{
		get => mnDebugEntityId;
		set
		{
			// Equals(object, object) on boxed nullable ints: null and null compare equal, 5 and 5
			// compare equal, and null and 0 differ.
			if (Equals(mnDebugEntityId, value))
				return;

			mnDebugEntityId = value;
			NotifyOfPropertyChange(nameof(DebugEntity));
			NotifyOfPropertyChange(nameof(DebugEntityId));
		}
	}

	[JsonIgnore]
	public Norrorel.Framework.ListObjects.IListObject DebugEntity => GetListObject(ForDomainType, DebugEntityId);

	#endregion

	#region Unit System
	[ProtectedField]
	[RequiredField]
	[DatabaseField]
	[AlwaysAvailableField]
	[FieldToken("Field_UnitSystem")]
	public int UnitSystemId
	{
		get => mnUnitSystemId;
		set
		{
			if (mnUnitSystemId == value)
				return;

			mnUnitSystemId = value;
			NotifyOfPropertyChange(nameof(UnitSystem));
			NotifyOfPropertyChange(nameof(UnitSystemId));
		}
	}

	[JsonIgnore]
	[FieldToken("Field_UnitSystem")]
	public ListUnitSystem? UnitSystem => GetListObject<ListUnitSystem>(UnitSystemId);
	#endregion

	#region Settings
	[DatabaseField]
	[RefMapId(85)]
	public EquationScript EquationScript
	{
		get => mEquationScript;
		set
		{
			// Equals decides the early return, so assigning an object that compares equal to the
			// current one keeps the existing instance and raises no notification.
			if (Equals(mEquationScript, value))
				return;

			mEquationScript = value;
			NotifyOfPropertyChange(nameof(EquationScript));
		}
	}
	#endregion

	#region IHasEquation
	[JsonIgnore]
	public int? EquationId => Id;

	[JsonIgnore]
	ListEquation IHasEquation.Equation => (ListEquation)this.ConvertToListObject();

	#endregion

	#region Language
	[ProtectedField]
	[RequiredField]
	[DatabaseField]
	[AlwaysAvailableField]
	[FieldToken("Field_Language")]
	public int DataLanguageId
	{
		get => mnDataLanguageId;
		set
		{
			if (mnDataLanguageId == value)
				return;

			mnDataLanguageId = value;
			NotifyOfPropertyChange(nameof(Language));
			NotifyOfPropertyChange(nameof(DataLanguageId));
		}
	}

	[JsonIgnore]
	[FieldToken("Field_Language")]
	public ListDataLanguage? Language => GetListObject<ListDataLanguage>(DataLanguageId);
	#endregion

	#region Password
	[DatabaseField]
	[DoNotSendToClient]
	public string? Password
	{
		get => mstPassword;
		set
		{
			if (string.Equals(mstPassword, value))
				return;

			mstPassword = value;
			NotifyOfPropertyChange(nameof(Password));
		}
	}

	[DatabaseField]
	[AlwaysAvailableField]
	public bool HasPassword
	{
		get => mbHasPassword;
		set 
		{ 
			if (mbHasPassword == value) 
				return;

			mbHasPassword = value;
			NotifyOfPropertyChange(nameof(HasPassword));
		}
	}

	[NonDatabaseField]
	[ParticipatesInHasChanges]
	public int PasswordChanged
	{
		get => mnPasswordChanged;
		set
		{
			if (mnPasswordChanged == value)
				return;

			mnPasswordChanged = value;
			NotifyOfPropertyChange(nameof(PasswordChanged));
		}
	}
	#endregion

	#region Valid subscription model
	[DatabaseField]
	[AlwaysAvailableField]
	public string? ModelName
	{
		get => mstModelName;
		set
		{
			if (string.Equals(mstModelName, value)) 
				return;

			mstModelName = value;
			NotifyOfPropertyChange(nameof(Model));
			NotifyOfPropertyChange(nameof(ModelName));
		}
	}

	[JsonIgnore]
	[FieldToken("Field_Model")]
	[OverviewField(11)]
	public NorrorelModel? Model
	{
		// The model is not stored as an object; it is looked up from ModelName on each read.
		get => NorrorelModel.GetByName<NorrorelModel>(ModelName);
		set
		{
			if (Equals(Model, value))
				return;

			// Only the name is kept, and null clears ModelName; the ModelName setter itself
			// notifies Model.
			ModelName = value?.Name;
			NotifyOfPropertyChange(nameof(Model));
		}
	}
	#endregion

	#region Currency
	[ProtectedField]
	[DatabaseField]
	[AlwaysAvailableField]
	public int? CurrencyId
	{
		get => mnCurrencyId;
		set
		{
			if (Equals(mnCurrencyId, value))
				return;

			mnCurrencyId = value;
			NotifyOfPropertyChange(nameof(Currency));
			NotifyOfPropertyChange(nameof(CurrencyId));
		}
	}

	[JsonIgnore]
	[FieldToken("Field_Currency")]
	public ListUnit? Currency => GetListObject<ListUnit>(CurrencyId);
	#endregion

	#region PriceWeightUnit
	[ProtectedField]
	[DatabaseField]
	[AlwaysAvailableField]
	public int? PriceWeightUnitId
	{
		get => mnPriceWeightUnitId;
		set
		{
			if (Equals(mnPriceWeightUnitId, value))
				return;

			mnPriceWeightUnitId = value;
			NotifyOfPropertyChange(nameof(PriceWeightUnit));
			NotifyOfPropertyChange(nameof(PriceWeightUnitId));
		}
	}

	[JsonIgnore]
	[FieldToken("Field_PriceWeightUnit")]
	public ListUnit? PriceWeightUnit => GetListObject<ListUnit>(PriceWeightUnitId);
	#endregion

	#region boolean helpers on which field to show
	[JsonIgnore]
	public bool HasCurrency => 
		EquationType == BestmixEquationType.RecipeEquation ||
		EquationType == BestmixEquationType.RationEquation ||
		EquationType == BestmixEquationType.RecipeProjectEquation || 
		EquationType == BestmixEquationType.RationProjectEquation || 
		EquationType == BestmixEquationType.RecipePriceCalculation ||
		EquationType == BestmixEquationType.IngredientEquation ||
		EquationType == BestmixEquationType.LabelEquation ||
		EquationType == BestmixEquationType.ProductionOrderEquation;

	[JsonIgnore]
	public bool HasPriceWeightUnit => 
		EquationType == BestmixEquationType.RecipeEquation ||
		EquationType == BestmixEquationType.RationEquation ||
		EquationType == BestmixEquationType.RecipeProjectEquation || 
		EquationType == BestmixEquationType.RationProjectEquation || 
		EquationType == BestmixEquationType.RecipePriceCalculation;
	#endregion
	#endregion
}
