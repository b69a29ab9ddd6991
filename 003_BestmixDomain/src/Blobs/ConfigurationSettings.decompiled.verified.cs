/*
 * Holds a set of option values that the class persists and serializes to JSON under short keys.
 * Most members are boolean flags, nullable ids, strings, numbers or dates, each kept in a backing
 * field. A few computed properties derive other values from them: the id properties are resolved
 * into list objects through GetListObject, UTC dates get local-time views, a JSON string gets a
 * parsed text object, and linked tags give a sorted list of codes. Each setter raises
 * NotifyOfPropertyChange only when the value actually changes. When a setter changes a stored
 * value, it also raises notifications for the computed properties that depend on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
{
	/// <summary>
	/// Every setter in this class follows the same pattern: compare the new value with the backing
	/// field, and only if they differ assign it and raise NotifyOfPropertyChange. Setting the same
	/// value again therefore raises no event. The JsonProperty key is the serialized name, so
	/// renaming it changes the stored JSON. This flag shares its FieldToken with
	/// TypeWhenUsedInMultiblendName.
	/// </summary>
	[JsonProperty("dcWUIM")]
	[DatabaseField]
	[FieldToken("Field_TypeWhenUsedInMultiblend")]
	public bool DoChangeTypeWhenUsedInMultiblend
	{
		get
		{
			return _doChangeTypeWhenUsedInMultiblend;
		}
		set
		{
			if (_doChangeTypeWhenUsedInMultiblend != value)
			{
				_doChangeTypeWhenUsedInMultiblend = value;
				NotifyOfPropertyChange("DoChangeTypeWhenUsedInMultiblend");
			}
		}
	}

	/// <summary>
	/// This is a plain flag; it is serialized under "dcBW" and carries a DatabaseField attribute.
	/// </summary>
	[JsonProperty("dcBW")]
	[DatabaseField]
	[FieldToken("Field_BatchWeight")]
	public bool DoChangeBatchWeight
	{
		get
		{
			return _doChangeBatchWeight;
		}
		set
		{
			if (_doChangeBatchWeight != value)
			{
				_doChangeBatchWeight = value;
				NotifyOfPropertyChange("DoChangeBatchWeight");
			}
		}
	}

	[JsonProperty("dcRN")]
	[DatabaseField]
	[FieldToken("Field_ReferenceNutrient")]
	public bool DoChangeReferenceNutrient
	{
		get
		{
			return _doChangeReferenceNutrient;
		}
		set
		{
			if (_doChangeReferenceNutrient != value)
			{
				_doChangeReferenceNutrient = value;
				NotifyOfPropertyChange("DoChangeReferenceNutrient");
			}
		}
	}

	[JsonProperty("dcPC")]
	[DatabaseField]
	[FieldToken("Field_ProductionCost")]
	public bool DoChangeProductionCost
	{
		get
		{
			return _doChangeProductionCost;
		}
		set
		{
			if (_doChangeProductionCost != value)
			{
				_doChangeProductionCost = value;
				NotifyOfPropertyChange("DoChangeProductionCost");
			}
		}
	}

	[JsonProperty("dcM")]
	[DatabaseField]
	[FieldToken("Field_Margin")]
	public bool DoChangeMargin
	{
		get
		{
			return _doChangeMargin;
		}
		set
		{
			if (_doChangeMargin != value)
			{
				_doChangeMargin = value;
				NotifyOfPropertyChange("DoChangeMargin");
			}
		}
	}

	[JsonProperty("dcAC")]
	[DatabaseField]
	[FieldToken("Field_AddedCost")]
	public bool DoChangeAddedCost
	{
		get
		{
			return _doChangeAddedCost;
		}
		set
		{
			if (_doChangeAddedCost != value)
			{
				_doChangeAddedCost = value;
				NotifyOfPropertyChange("DoChangeAddedCost");
			}
		}
	}

	/// <summary>
	/// The flag setters from here down to DoChangeWhenUsedAsSubRecipe are the same
	/// compare-then-notify pattern, each under its own JSON key.
	/// </summary>
	[JsonProperty("dcBR")]
	[DatabaseField]
	[FieldToken("Field_BlockedRecipe")]
	public bool DoChangeBlockedRecipe
	{
		get
		{
			return _doChangeBlockedRecipe;
		}
		set
		{
			if (_doChangeBlockedRecipe != value)
			{
				_doChangeBlockedRecipe = value;
				NotifyOfPropertyChange("DoChangeBlockedRecipe");
			}
		}
	}

	[JsonProperty("dcRC")]
	[DatabaseField]
	[FieldToken("Field_RecipeComposition")]
	public bool DoChangeRecipeComposition
	{
		get
		{
			return _doChangeRecipeComposition;
		}
		set
		{
			if (_doChangeRecipeComposition != value)
			{
				_doChangeRecipeComposition = value;
				NotifyOfPropertyChange("DoChangeRecipeComposition");
			}
		}
	}

	[JsonProperty("dcWUS")]
	[DatabaseField]
	[FieldToken("Field_WhenUsedAsSubRecipe")]
	public bool DoChangeWhenUsedAsSubRecipe
	{
		get
		{
			return _doChangeWhenUsedAsSubRecipe;
		}
		set
		{
			if (_doChangeWhenUsedAsSubRecipe != value)
			{
				_doChangeWhenUsedAsSubRecipe = value;
				NotifyOfPropertyChange("DoChangeWhenUsedAsSubRecipe");
			}
		}
	}

	/// <summary>
	/// The static Equals call boxes both nullable ints, so null against null counts as equal, while
	/// null against 5 counts as a change. On a change, ChangeRecipeTemplate is notified along with
	/// the id because that property is computed from this id.
	/// </summary>
	[JsonProperty("cRecT")]
	[ProtectedField]
	[FieldToken("Field_Template")]
	[DatabaseField]
	public int? ChangeRecipeTemplateId
	{
		get
		{
			return _changeRecipeTemplateId;
		}
		set
		{
			if (!int.Equals(_changeRecipeTemplateId, value))
			{
				_changeRecipeTemplateId = value;
				NotifyOfPropertyChange("ChangeRecipeTemplate");
				NotifyOfPropertyChange("ChangeRecipeTemplateId");
			}
		}
	}

	/// <summary>
	/// This property is not serialized; only the id is stored. It is resolved through GetListObject
	/// on every read, and it is null-typed so that a missing id or lookup can yield null.
	/// </summary>
	[JsonIgnore]
	public ListRecipeTemplate? ChangeRecipeTemplate => GetListObject<ListRecipeTemplate>(ChangeRecipeTemplateId, true);

	/// <summary>
	/// This follows the same id pattern as ChangeRecipeTemplateId. A change notifies both the id
	/// and the resolved ChangeRationTemplate.
	/// </summary>
	[JsonProperty("cRatT")]
	[ProtectedField]
	[FieldToken("Field_Template")]
	[DatabaseField]
	public int? ChangeRationTemplateId
	{
		get
		{
			return _changeRationTemplateId;
		}
		set
		{
			if (!int.Equals(_changeRationTemplateId, value))
			{
				_changeRationTemplateId = value;
				NotifyOfPropertyChange("ChangeRationTemplate");
				NotifyOfPropertyChange("ChangeRationTemplateId");
			}
		}
	}

	[JsonIgnore]
	public ListRationTemplate? ChangeRationTemplate => GetListObject<ListRationTemplate>(ChangeRationTemplateId, true);

	/// <summary>
	/// This uses the same nullable-id pattern. Both the id and ChangeIngredientTemplate are
	/// notified on change.
	/// </summary>
	[JsonProperty("cIngT")]
	[ProtectedField]
	[FieldToken("Field_Template")]
	[DatabaseField]
	public int? ChangeIngredientTemplateId
	{
		get
		{
			return _changeIngredientTemplateId;
		}
		set
		{
			if (!int.Equals(_changeIngredientTemplateId, value))
			{
				_changeIngredientTemplateId = value;
				NotifyOfPropertyChange("ChangeIngredientTemplate");
				NotifyOfPropertyChange("ChangeIngredientTemplateId");
			}
		}
	}

	[JsonIgnore]
	public ListIngredientTemplate? ChangeIngredientTemplate => GetListObject<ListIngredientTemplate>(ChangeIngredientTemplateId, true);

	/// <summary>
	/// This uses the same nullable-id pattern, resolved through ChangeProductMasterTemplate.
	/// </summary>
	[JsonProperty("cPMT")]
	[ProtectedField]
	[FieldToken("Field_Template")]
	[DatabaseField]
	public int? ChangeProductMasterTemplateId
	{
		get
		{
			return _changeProductMasterTemplateId;
		}
		set
		{
			if (!int.Equals(_changeProductMasterTemplateId, value))
			{
				_changeProductMasterTemplateId = value;
				NotifyOfPropertyChange("ChangeProductMasterTemplate");
				NotifyOfPropertyChange("ChangeProductMasterTemplateId");
			}
		}
	}

	[JsonIgnore]
	public ListProductMasterTemplate? ChangeProductMasterTemplate => GetListObject<ListProductMasterTemplate>(ChangeProductMasterTemplateId, true);

	/// <summary>
	/// This follows the template id pattern but carries the Field_Equation token instead of
	/// Field_Template.
	/// </summary>
	[JsonProperty("cEq")]
	[ProtectedField]
	[FieldToken("Field_Equation")]
	[DatabaseField]
	public int? ChangeEquationId
	{
		get
		{
			return _changeEquationId;
		}
		set
		{
			if (!int.Equals(_changeEquationId, value))
			{
				_changeEquationId = value;
				NotifyOfPropertyChange("ChangeEquation");
				NotifyOfPropertyChange("ChangeEquationId");
			}
		}
	}

	[JsonIgnore]
	public ListEquation? ChangeEquation => GetListObject<ListEquation>(ChangeEquationId, true);

	/// <summary>
	/// This uses the same nullable-id pattern. The resolved ChangeCustomerTemplate is notified
	/// before the id.
	/// </summary>
	[JsonProperty("cCusT")]
	[ProtectedField]
	[FieldToken("Field_Template")]
	[DatabaseField]
	public int? ChangeCustomerTemplateId
	{
		get
		{
			return _changeCustomerTemplateId;
		}
		set
		{
			if (!int.Equals(_changeCustomerTemplateId, value))
			{
				_changeCustomerTemplateId = value;
				NotifyOfPropertyChange("ChangeCustomerTemplate");
				NotifyOfPropertyChange("ChangeCustomerTemplateId");
			}
		}
	}

	[JsonIgnore]
	public ListCustomerTemplate? ChangeCustomerTemplate => GetListObject<ListCustomerTemplate>(ChangeCustomerTemplateId, true);

	/// <summary>
	/// Unlike the template and equation ids above, this id has no ProtectedField attribute. It
	/// still notifies its resolved PostProcessingRecipesConfiguration.
	/// </summary>
	[JsonProperty("PPRCon")]
	[FieldToken("Field_PostProcessingConfiguration")]
	[DatabaseField]
	public int? PostProcessingRecipesConfigurationId
	{
		get
		{
			return _postProcessingRecipesConfigurationId;
		}
		set
		{
			if (!int.Equals(_postProcessingRecipesConfigurationId, value))
			{
				_postProcessingRecipesConfigurationId = value;
				NotifyOfPropertyChange("PostProcessingRecipesConfiguration");
				NotifyOfPropertyChange("PostProcessingRecipesConfigurationId");
			}
		}
	}

	[JsonIgnore]
	public ListConfiguration? PostProcessingRecipesConfiguration => GetListObject<ListConfiguration>(PostProcessingRecipesConfigurationId, true);

	/// <summary>
	/// This is a plain flag stored under "UTVfR".
	/// </summary>
	[JsonProperty("UTVfR")]
	[DatabaseField]
	[FieldToken("Field_UseTargetValuesFromRecipe")]
	public bool UseTargetValuesFromRecipe
	{
		get
		{
			return _useTargetValuesFromRecipe;
		}
		set
		{
			if (_useTargetValuesFromRecipe != value)
			{
				_useTargetValuesFromRecipe = value;
				NotifyOfPropertyChange("UseTargetValuesFromRecipe");
			}
		}
	}

	[JsonProperty("UpRe")]
	[DatabaseField]
	[FieldToken("Field_UpdateRecipes")]
	public bool UpdateRecipes
	{
		get
		{
			return _updateRecipes;
		}
		set
		{
			if (_updateRecipes != value)
			{
				_updateRecipes = value;
				NotifyOfPropertyChange("UpdateRecipes");
			}
		}
	}

	/// <summary>
	/// This flag's FieldToken uses a UILabel_ key rather than a Field_ key.
	/// </summary>
	[JsonProperty("RU")]
	[DatabaseField]
	[FieldToken("UILabel_RecursiveUpdate")]
	public bool RecursiveUpdate
	{
		get
		{
			return _recursiveUpdate;
		}
		set
		{
			if (_recursiveUpdate != value)
			{
				_recursiveUpdate = value;
				NotifyOfPropertyChange("RecursiveUpdate");
			}
		}
	}

	[JsonProperty("dcVI")]
	[DatabaseField]
	[FieldToken("UiLabel_ChangeVersionInformation")]
	public bool DoChangeVersionInformation
	{
		get
		{
			return _doChangeVersionInformation;
		}
		set
		{
			if (_doChangeVersionInformation != value)
			{
				_doChangeVersionInformation = value;
				NotifyOfPropertyChange("DoChangeVersionInformation");
			}
		}
	}

	/// <summary>
	/// This string is the stored form of VersionInformation; the comparison is ordinal, so a change
	/// in case alone counts as a change. Because the text object is derived from this string, both
	/// names are notified.
	/// </summary>
	[JsonProperty("VIJ")]
	[FieldToken("Field_VersionInformation")]
	[DatabaseField]
	public string VersionInformationJson
	{
		get
		{
			return _versionInformationJson;
		}
		set
		{
			if (!string.Equals(_versionInformationJson, value, StringComparison.Ordinal))
			{
				_versionInformationJson = value;
				NotifyOfPropertyChange("VersionInformation");
				NotifyOfPropertyChange("VersionInformationJson");
			}
		}
	}

	/// <summary>
	/// There is no cached object; the getter parses VersionInformationJson on every read, with null
	/// as the default passed to FromDbJson. Assigning null stores a null JSON string through the
	/// null-conditional call. A change raises the VersionInformation notification twice: once from
	/// the VersionInformationJson setter and once here.
	/// </summary>
	[JsonIgnore]
	public MultiLanguageText? VersionInformation
	{
		get
		{
			return VersionInformationJson.FromDbJson<MultiLanguageText>(null);
		}
		set
		{
			if (VersionInformation != value)
			{
				VersionInformationJson = value?.ToDbJson();
				NotifyOfPropertyChange("VersionInformation");
			}
		}
	}

	[JsonProperty("daT")]
	[DatabaseField]
	[FieldToken("UiLabel_AddTags")]
	public bool DoAddTags
	{
		get
		{
			return _doAddTags;
		}
		set
		{
			if (_doAddTags != value)
			{
				_doAddTags = value;
				NotifyOfPropertyChange("DoAddTags");
			}
		}
	}

	/// <summary>
	/// This property has no DatabaseField attribute, unlike most of the other members.
	/// object.Equals uses the collection's Equals, or reference equality if that is not overridden.
	/// LinkedTagCodes is notified too because it is computed from this collection.
	/// </summary>
	[JsonProperty("LT")]
	public ConfigurationTagCollection? LinkedTags
	{
		get
		{
			return _linkedTags;
		}
		set
		{
			if (!object.Equals(_linkedTags, value))
			{
				_linkedTags = value;
				NotifyOfPropertyChange("LinkedTagCodes");
				NotifyOfPropertyChange("LinkedTags");
			}
		}
	}

	/// <summary>
	/// The codes are built fresh on each read: take every tag's Tag.Code and sort with the default
	/// string comparer. For example, tags with codes "B" and "A" give ["A", "B"]. Reading this
	/// requires LinkedTags to be set, because Enumerable.Select rejects a null source.
	/// </summary>
	[JsonIgnore]
	public List<string> LinkedTagCodes => System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Select(LinkedTags, (ConfigurationTagValue x) => x.Tag.Code), (string x) => x));

	[JsonProperty("dcVF")]
	[DatabaseField]
	[FieldToken("UiLabel_ChangeValidFrom")]
	public bool DoChangeValidFrom
	{
		get
		{
			return _doChangeValidFrom;
		}
		set
		{
			if (_doChangeValidFrom != value)
			{
				_doChangeValidFrom = value;
				NotifyOfPropertyChange("DoChangeValidFrom");
			}
		}
	}

	/// <summary>
	/// ValidFromDateLocal treats this stored value as UTC. A change here also notifies
	/// ValidFromDateLocal so that bound views refresh their local-time copy.
	/// </summary>
	[JsonProperty("VFD")]
	[FieldToken("Field_ValidFrom")]
	[DatabaseField]
	public DateTime? ValidFromDate
	{
		get
		{
			return _validFromDate;
		}
		set
		{
			if (!DateTime.Equals(_validFromDate, value))
			{
				_validFromDate = value;
				NotifyOfPropertyChange("ValidFromDateLocal");
				NotifyOfPropertyChange("ValidFromDate");
			}
		}
	}

	/// <summary>
	/// This property is not serialized; it is a local-time view of ValidFromDate. The getter
	/// returns null for null, and otherwise returns ToLocalTime of the stored value. For example, a
	/// stored 10:00 UTC reads as 12:00 on a machine at UTC+2.
	/// </summary>
	[JsonIgnore]
	[FieldToken("Field_ValidFrom")]
	public DateTime? ValidFromDateLocal
	{
		get
		{
			DateTime? validFromDate = ValidFromDate;
			if (!validFromDate.HasValue)
			{
				return validFromDate;
			}
			validFromDate = ValidFromDate;
			return validFromDate.GetValueOrDefault().ToLocalTime();
		}
		set
		{
			// The comparison is against the current local view, not the stored field. A non-null
			// value is converted with ToUniversalTime (local 12:00 at UTC+2 becomes 10:00) and
			// written through ValidFromDate, whose setter raises both date notifications before
			// this one.
			if (!DateTime.Equals(ValidFromDateLocal, value))
			{
				DateTime? validFromDate = (ValidFromDate = (value.HasValue ? value.GetValueOrDefault().ToUniversalTime() : ((DateTime?)null)));
				NotifyOfPropertyChange("ValidFromDateLocal");
			}
		}
	}

	/// <summary>
	/// This is a plain flag stored under "dcVT".
	/// </summary>
	[JsonProperty("dcVT")]
	[DatabaseField]
	[FieldToken("UiLabel_ChangeValidTill")]
	public bool DoChangeValidTill
	{
		get
		{
			return _doChangeValidTill;
		}
		set
		{
			if (_doChangeValidTill != value)
			{
				_doChangeValidTill = value;
				NotifyOfPropertyChange("DoChangeValidTill");
			}
		}
	}

	/// <summary>
	/// This mirrors ValidFromDate: it is stored as UTC, and its local view ValidTillDateLocal is
	/// notified on change.
	/// </summary>
	[JsonProperty("VTD")]
	[FieldToken("Field_ValidTill")]
	[DatabaseField]
	public DateTime? ValidTillDate
	{
		get
		{
			return _validTillDate;
		}
		set
		{
			if (!DateTime.Equals(_validTillDate, value))
			{
				_validTillDate = value;
				NotifyOfPropertyChange("ValidTillDateLocal");
				NotifyOfPropertyChange("ValidTillDate");
			}
		}
	}

	/// <summary>
	/// This property works the same way as ValidFromDateLocal: null passes through, and other
	/// values are converted with ToLocalTime on read.
	/// </summary>
	[JsonIgnore]
	[FieldToken("Field_ValidTill")]
	public DateTime? ValidTillDateLocal
	{
		get
		{
			DateTime? validTillDate = ValidTillDate;
			if (!validTillDate.HasValue)
			{
				return validTillDate;
			}
			validTillDate = ValidTillDate;
			return validTillDate.GetValueOrDefault().ToLocalTime();
		}
		set
		{
			// The setter converts to UTC and writes through ValidTillDate, which raises both date
			// notifications before this one.
			if (!DateTime.Equals(ValidTillDateLocal, value))
			{
				DateTime? validTillDate = (ValidTillDate = (value.HasValue ? value.GetValueOrDefault().ToUniversalTime() : ((DateTime?)null)));
				NotifyOfPropertyChange("ValidTillDateLocal");
			}
		}
	}

	/// <summary>
	/// The comparison is ordinal, so "Abc" and "abc" count as different values and trigger a
	/// notification.
	/// </summary>
	[JsonProperty("EM")]
	[DatabaseField]
	[FieldToken("Field_EvaporationMethod")]
	public string EvaporationMethod
	{
		get
		{
			return _evaporationMethod;
		}
		set
		{
			if (!string.Equals(_evaporationMethod, value, StringComparison.Ordinal))
			{
				_evaporationMethod = value;
				NotifyOfPropertyChange("EvaporationMethod");
			}
		}
	}

	/// <summary>
	/// The static Equals boxes both values and uses Double.Equals, so null equals null and NaN
	/// equals NaN. Assigning NaN twice therefore raises only one notification.
	/// </summary>
	[JsonProperty("EvP")]
	[FieldToken("Field_EvaporationPercent")]
	[DatabaseField]
	public double? EvaporationPercent
	{
		get
		{
			return _evaporationPercent;
		}
		set
		{
			if (!double.Equals(_evaporationPercent, value))
			{
				_evaporationPercent = value;
				NotifyOfPropertyChange("EvaporationPercent");
			}
		}
	}

	/// <summary>
	/// This uses the same boxed double comparison as EvaporationPercent.
	/// </summary>
	[JsonProperty("EvT")]
	[FieldToken("Field_EvaporationTill")]
	[DatabaseField]
	public double? EvaporationTill
	{
		get
		{
			return _evaporationTill;
		}
		set
		{
			if (!double.Equals(_evaporationTill, value))
			{
				_evaporationTill = value;
				NotifyOfPropertyChange("EvaporationTill");
			}
		}
	}

	/// <summary>
	/// This string shares its FieldToken with the DoChangeTypeWhenUsedInMultiblend flag. It is
	/// compared ordinally.
	/// </summary>
	[JsonProperty("WUIM")]
	[DatabaseField]
	[FieldToken("Field_TypeWhenUsedInMultiblend")]
	public string TypeWhenUsedInMultiblendName
	{
		get
		{
			return _typeWhenUsedInMultiblendName;
		}
		set
		{
			if (!string.Equals(_typeWhenUsedInMultiblendName, value, StringComparison.Ordinal))
			{
				_typeWhenUsedInMultiblendName = value;
				NotifyOfPropertyChange("TypeWhenUsedInMultiblendName");
			}
		}
	}

	/// <summary>
	/// This is a plain flag stored under "dcANP".
	/// </summary>
	[JsonProperty("dcANP")]
	[DatabaseField]
	[FieldToken("Field_ActivateNewProduct")]
	public bool DoChangeActivateNewProduct
	{
		get
		{
			return _doChangeActivateNewProduct;
		}
		set
		{
			if (_doChangeActivateNewProduct != value)
			{
				_doChangeActivateNewProduct = value;
				NotifyOfPropertyChange("DoChangeActivateNewProduct");
			}
		}
	}

	/// <summary>
	/// This flag shares its FieldToken with the UseHistoricalRecalculatedPrice string below.
	/// </summary>
	[JsonProperty("dcUHRP")]
	[DatabaseField]
	[FieldToken("Field_UseHistoricalRecalculatedPrice")]
	public bool DoChangeUseHistoricalRecalculatedPrice
	{
		get
		{
			return _doChangeUseHistoricalRecalculatedPrice;
		}
		set
		{
			if (_doChangeUseHistoricalRecalculatedPrice != value)
			{
				_doChangeUseHistoricalRecalculatedPrice = value;
				NotifyOfPropertyChange("DoChangeUseHistoricalRecalculatedPrice");
			}
		}
	}

	/// <summary>
	/// EnumNameField names the enum type that this string holds a member name of. The value is kept
	/// as text and compared ordinally, so a different casing counts as a change.
	/// </summary>
	[JsonProperty("UHRP")]
	[DatabaseField]
	[FieldToken("Field_UseHistoricalRecalculatedPrice")]
	[EnumNameField("BestmixProductMasterUseOption")]
	public string UseHistoricalRecalculatedPrice
	{
		get
		{
			return _useHistoricalRecalculatedPrice;
		}
		set
		{
			if (!string.Equals(_useHistoricalRecalculatedPrice, value, StringComparison.Ordinal))
			{
				_useHistoricalRecalculatedPrice = value;
				NotifyOfPropertyChange("UseHistoricalRecalculatedPrice");
			}
		}
	}

	/// <summary>
	/// This flag shares its FieldToken with the UseHistoricalRecalculatedAnalysis string below.
	/// </summary>
	[JsonProperty("dcUHRA")]
	[DatabaseField]
	[FieldToken("Field_UseHistoricalRecalculatedAnalysis")]
	public bool DoChangeUseHistoricalRecalculatedAnalysis
	{
		get
		{
			return _doChangeUseHistoricalRecalculatedAnalysis;
		}
		set
		{
			if (_doChangeUseHistoricalRecalculatedAnalysis != value)
			{
				_doChangeUseHistoricalRecalculatedAnalysis = value;
				NotifyOfPropertyChange("DoChangeUseHistoricalRecalculatedAnalysis");
			}
		}
	}

	/// <summary>
	/// Like UseHistoricalRecalculatedPrice, this is an enum name stored as an ordinally compared
	/// string.
	/// </summary>
	[JsonProperty("UHRA")]
	[DatabaseField]
	[FieldToken("Field_UseHistoricalRecalculatedAnalysis")]
	[EnumNameField("BestmixProductMasterUseOption")]
	public string UseHistoricalRecalculatedAnalysis
	{
		get
		{
			return _useHistoricalRecalculatedAnalysis;
		}
		set
		{
			if (!string.Equals(_useHistoricalRecalculatedAnalysis, value, StringComparison.Ordinal))
			{
				_useHistoricalRecalculatedAnalysis = value;
				NotifyOfPropertyChange("UseHistoricalRecalculatedAnalysis");
			}
		}
	}

	/// <summary>
	/// This flag is stored under "dcPGHS". Its setter follows the same compare-then-notify pattern
	/// as the other flags.
	/// </summary>
	[JsonProperty("dcPGHS")]
	[DatabaseField]
	[FieldToken("Field_PerformGhsClassification")]
	public bool DoChangePerformGHSClassification
	{
		get
		{
			return _doChangePerformGHSClassification;
		}
		set
		{
			if (_doChangePerformGHSClassification != value)
			{
				_doChangePerformGHSClassification = value;
				NotifyOfPropertyChange("DoChangePerformGHSClassification");
			}
		}
	}
}
