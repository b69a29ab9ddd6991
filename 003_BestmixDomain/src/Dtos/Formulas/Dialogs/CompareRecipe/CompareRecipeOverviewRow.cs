/*
 * Holds one row of a recipe comparison overview tree. Rows from the composition, consolidated
 * composition, analysis, input and result parameter, price, external constraint and declaration
 * tabs are all flattened into one shape. Each constructor copies one source row into source,
 * target, difference and percentage-difference columns and records the tab in SourceTabName. Most
 * constructors then call SetHierarchicalKey, which joins identifying fields into the tree key. The
 * declaration constructor builds its key from the declaration row's own keys plus label context
 * ids instead. Every setter compares the old and new value and raises change notification only on
 * a real change; some also notify derived properties that read the same field. HasAnyValues and
 * HasAnyDifference let a caller filter rows against the columns it currently shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using static Bestmix.Domain.Helpers.CompareDifferenceHelper;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

public partial class CompareRecipeOverviewRow : OverwritableObjectWithListObjects, IHierarchicalTreeListViewItem
{
	/// <summary>
	/// Null for a root row. When set before SetHierarchicalKey runs, it becomes the prefix of
	/// HierarchicalKey. The declaration constructor fills it with the declaration row's parent key
	/// plus the label context suffix.
	/// </summary>
	private string parentHierarchicalKey;

	/// <summary>
	/// Tree key for this row. It is built by SetHierarchicalKey or by the declaration constructor,
	/// and is never recomputed when its parts change later.
	/// </summary>
	private string hierarchicalKey;

	/// <summary>
	/// Only the composition constructor assigns this. Every other row keeps 0, and that 0 still
	/// goes into the key built by SetHierarchicalKey.
	/// </summary>
	private int nodeId;

	private int? parentId;

	private bool isHierarchical;

	private int id;

	private string materialTypeName;

	private string sourceTabName;

	private string code;

	private string description;

	private string extendedDescription;

	private string site;

	private string customer;

	private string status;

	private int? version;

	private int? targetVersion;

	private string unitDescription;

	private int numberOfDecimals;

	/// <summary>
	/// Parameter rows take their type from the source row. The numeric tabs set Numeric. The price
	/// row never assigns it and keeps the field's default.
	/// </summary>
	private NorrorelDataType dataType;

	private ParameterListValueCollection listValues;

	private string constraintTypeDisplayValue;

	private string sourceTranslatedConstraintType;

	private string targetTranslatedConstraintType;

	private double? sourceIngoingWeight;

	private double? targetIngoingWeight;

	private double? ingoingWeightDifference;

	private double? ingoingWeightDifferencePerc;

	private double? sourceVisualAmountPercentageMain;

	private double? targetVisualAmountPercentageMain;

	private double? visualAmountPercentageMainDifference;

	private double? visualAmountPercentageMainDifferencePerc;

	/// <summary>
	/// Typed object rather than double?, unlike most columns, so it holds whatever the source row
	/// supplies. HasAnyValues tests it against null instead of HasValue. The same holds for the
	/// Target, Minimum and Maximum object columns.
	/// </summary>
	private object sourceValue;

	private object targetValue;

	private double? valueDifference;

	private double? valueDifferencePerc;

	private object sourceTarget;

	private object targetTarget;

	private double? targetDifference;

	private double? targetDifferencePerc;

	private double? sourceIngoingWeightRatio;

	private double? targetIngoingWeightRatio;

	private double? ingoingWeightRatioDifference;

	private double? ingoingWeightRatioDifferencePerc;

	/// <summary>
	/// Only the external constraint constructor fills the ingredients-used columns. The counts are
	/// int?, while their difference columns are double?.
	/// </summary>
	private int? sourceIngredientsUsed;

	private int? targetIngredientsUsed;

	private double? ingredientsUsedDifference;

	private double? ingredientsUsedDifferencePerc;

	private object sourceMinimum;

	private object targetMinimum;

	private double? minimumDifference;

	private double? minimumDifferencePerc;

	private object sourceMaximum;

	private object targetMaximum;

	private double? maximumDifference;

	private double? maximumDifferencePerc;

	private double? sourceLowerLimit;

	private double? targetLowerLimit;

	private double? lowerLimitDifference;

	private double? lowerLimitDifferencePerc;

	private double? sourceUpperLimit;

	private double? targetUpperLimit;

	private double? upperLimitDifference;

	private double? upperLimitDifferencePerc;

	private double? sourceSwingMinimum;

	private double? targetSwingMinimum;

	private double? swingMinimumDifference;

	private double? swingMinimumDifferencePerc;

	private double? sourceSwingMaximum;

	private double? targetSwingMaximum;

	private double? swingMaximumDifference;

	private double? swingMaximumDifferencePerc;

	private double? sourceTotalPrice;

	private double? targetTotalPrice;

	private double? totalPriceDifference;

	private double? totalPriceDifferencePerc;

	private bool fullAllergenHighlight;

	private string quidRuleName;

	private int? labelDefinitionId;

	private int? declarationSetId;

	private int? alternativeSetId;

	private int? layoutComponentId;

	/// <summary>
	/// Starts as an empty dictionary, so a row that never receives priorities reports HasPriorities
	/// as false rather than reading a null. The same holds for targetPriorities.
	/// </summary>
	private Dictionary<int, PriorityData> sourcePriorities = new Dictionary<int, PriorityData>();

	private Dictionary<int, PriorityData> targetPriorities = new Dictionary<int, PriorityData>();

	/// <summary>
	/// The four rehydrated column groups are only filled for declaration rows whose QUID rule is
	/// the rehydrated-weight rule.
	/// </summary>
	private double? sourcePercentRehydrated;

	private double? targetPercentRehydrated;

	private double? percentRehydratedDifference;

	private double? percentRehydratedDifferencePerc;

	private double? sourcePercentNonWater;

	private double? targetPercentNonWater;

	private double? percentNonWaterDifference;

	private double? percentNonWaterDifferencePerc;

	private double? sourceNonWaterRehydratedMinimum;

	private double? targetNonWaterRehydratedMinimum;

	private double? nonWaterRehydratedMinimumDifference;

	private double? nonWaterRehydratedMinimumDifferencePerc;

	private double? sourceNonWaterRehydratedMaximum;

	private double? targetNonWaterRehydratedMaximum;

	private double? nonWaterRehydratedMaximumDifference;

	private double? nonWaterRehydratedMaximumDifferencePerc;

	/// <summary>
	/// Declaration rows fill the non-water value columns whatever their QUID rule is.
	/// </summary>
	private double? sourcePercentNonWaterValue;

	private double? targetPercentNonWaterValue;

	private double? percentNonWaterValueDifference;

	private double? percentNonWaterValueDifferencePerc;

	private double? sourceNonWaterValueMinimum;

	private double? targetNonWaterValueMinimum;

	private double? nonWaterValueMinimumDifference;

	private double? nonWaterValueMinimumDifferencePerc;

	private double? sourceNonWaterValueMaximum;

	private double? targetNonWaterValueMaximum;

	private double? nonWaterValueMaximumDifference;

	private double? nonWaterValueMaximumDifferencePerc;

	private bool isValuesParentShown;

	private bool isDifferenceParentShown;

	public string ParentHierarchicalKey
	{
		get
		{
			return parentHierarchicalKey;
		}
		set
		{
			// Setters use this compare-then-assign pattern throughout. Assigning the current value
			// again raises no notification. Strings compare ordinally, so a change in letter case
			// counts as a change. A changed ParentHierarchicalKey does not rebuild
			// HierarchicalKey; SetHierarchicalKey has to be called again for that.
			if (!string.Equals(parentHierarchicalKey, value, StringComparison.Ordinal))
			{
				parentHierarchicalKey = value;
				NotifyOfPropertyChange("ParentHierarchicalKey");
			}
		}
	}

	public string HierarchicalKey
	{
		get
		{
			return hierarchicalKey;
		}
		set
		{
			if (!string.Equals(hierarchicalKey, value, StringComparison.Ordinal))
			{
				hierarchicalKey = value;
				NotifyOfPropertyChange("HierarchicalKey");
			}
		}
	}

	public int NodeId
	{
		get
		{
			return nodeId;
		}
		set
		{
			// Plain value comparison. Setting 4 twice notifies once. A changed NodeId leaves an
			// existing HierarchicalKey unchanged.
			if (nodeId != value)
			{
				nodeId = value;
				NotifyOfPropertyChange("NodeId");
			}
		}
	}

	public int? ParentId
	{
		get
		{
			return parentId;
		}
		set
		{
			// Lifted comparison on int?. Assigning null over null raises nothing, but null and 0
			// count as different values and do notify.
			if (parentId != value)
			{
				parentId = value;
				NotifyOfPropertyChange("ParentId");
			}
		}
	}

	public bool IsHierarchical
	{
		get
		{
			return isHierarchical;
		}
		set
		{
			if (isHierarchical != value)
			{
				isHierarchical = value;
				NotifyOfPropertyChange("IsHierarchical");
			}
		}
	}

	[DomainKeyField(1)]
	[ProtectedField]
	public int Id
	{
		get
		{
			return id;
		}
		set
		{
			// Id is one of the parts joined into HierarchicalKey. Changing it after construction
			// does not update the key.
			if (id != value)
			{
				id = value;
				NotifyOfPropertyChange("Id");
			}
		}
	}

	[RequiredField]
	[DomainKeyField(2)]
	[ProtectedField]
	public string MaterialTypeName
	{
		get
		{
			return materialTypeName;
		}
		set
		{
			if (!string.Equals(materialTypeName, value, StringComparison.Ordinal))
			{
				materialTypeName = value;
				NotifyOfPropertyChange("MaterialTypeName");
			}
		}
	}

	[RequiredField]
	[DomainKeyField(3)]
	[ProtectedField]
	public string SourceTabName
	{
		get
		{
			return sourceTabName;
		}
		set
		{
			// SourceTab and LayoutComponentToken both read SourceTabName, so they are notified
			// first, before the property itself.
			if (!string.Equals(sourceTabName, value, StringComparison.Ordinal))
			{
				sourceTabName = value;
				NotifyOfPropertyChange("SourceTab");
				NotifyOfPropertyChange("LayoutComponentToken");
				NotifyOfPropertyChange("SourceTabName");
			}
		}
	}

	/// <summary>
	/// Resolved by name on every read, so it always matches SourceTabName. Only the name is
	/// serialized; the enum value is rebuilt from it.
	/// </summary>
	[JsonIgnore]
	public CompareRecipeOverviewSourceTab SourceTab => NorrorelEnum.GetByName<CompareRecipeOverviewSourceTab>(SourceTabName);

	public string Code
	{
		get
		{
			return code;
		}
		set
		{
			if (!string.Equals(code, value, StringComparison.Ordinal))
			{
				code = value;
				NotifyOfPropertyChange("Code");
			}
		}
	}

	public string Description
	{
		get
		{
			return description;
		}
		set
		{
			if (!string.Equals(description, value, StringComparison.Ordinal))
			{
				description = value;
				NotifyOfPropertyChange("Description");
			}
		}
	}

	public string ExtendedDescription
	{
		get
		{
			return extendedDescription;
		}
		set
		{
			if (!string.Equals(extendedDescription, value, StringComparison.Ordinal))
			{
				extendedDescription = value;
				NotifyOfPropertyChange("ExtendedDescription");
			}
		}
	}

	public string Site
	{
		get
		{
			return site;
		}
		set
		{
			if (!string.Equals(site, value, StringComparison.Ordinal))
			{
				site = value;
				NotifyOfPropertyChange("Site");
			}
		}
	}

	public string Customer
	{
		get
		{
			return customer;
		}
		set
		{
			if (!string.Equals(customer, value, StringComparison.Ordinal))
			{
				customer = value;
				NotifyOfPropertyChange("Customer");
			}
		}
	}

	public string Status
	{
		get
		{
			return status;
		}
		set
		{
			if (!string.Equals(status, value, StringComparison.Ordinal))
			{
				status = value;
				NotifyOfPropertyChange("Status");
			}
		}
	}

	public int? Version
	{
		get
		{
			return version;
		}
		set
		{
			if (version != value)
			{
				version = value;
				NotifyOfPropertyChange("Version");
			}
		}
	}

	public int? TargetVersion
	{
		get
		{
			return targetVersion;
		}
		set
		{
			if (targetVersion != value)
			{
				targetVersion = value;
				NotifyOfPropertyChange("TargetVersion");
			}
		}
	}

	public string UnitDescription
	{
		get
		{
			return unitDescription;
		}
		set
		{
			if (!string.Equals(unitDescription, value, StringComparison.Ordinal))
			{
				unitDescription = value;
				NotifyOfPropertyChange("UnitDescription");
			}
		}
	}

	/// <summary>
	/// The setter is private, so only the constructors set the precision. The price row never sets
	/// it and keeps 0.
	/// </summary>
	public int NumberOfDecimals
	{
		get
		{
			return numberOfDecimals;
		}
		private set
		{
			if (numberOfDecimals != value)
			{
				numberOfDecimals = value;
				NotifyOfPropertyChange("NumberOfDecimals");
			}
		}
	}

	public NorrorelDataType DataType
	{
		get
		{
			return dataType;
		}
		private set
		{
			// Compared with Equals because the data type is an object, not a value type.
			if (!Equals(dataType, value))
			{
				dataType = value;
				NotifyOfPropertyChange("DataType");
			}
		}
	}

	public ParameterListValueCollection ListValues
	{
		get
		{
			return listValues;
		}
		private set
		{
			// ListValues is only assigned by the two parameter constructors. Other rows keep null.
			if (!Equals(listValues, value))
			{
				listValues = value;
				NotifyOfPropertyChange("ListValues");
			}
		}
	}

	public string ConstraintTypeDisplayValue
	{
		get
		{
			return constraintTypeDisplayValue;
		}
		set
		{
			if (!string.Equals(constraintTypeDisplayValue, value, StringComparison.Ordinal))
			{
				constraintTypeDisplayValue = value;
				NotifyOfPropertyChange("ConstraintTypeDisplayValue");
			}
		}
	}

	public string SourceTranslatedConstraintType
	{
		get
		{
			return sourceTranslatedConstraintType;
		}
		set
		{
			if (!string.Equals(sourceTranslatedConstraintType, value, StringComparison.Ordinal))
			{
				sourceTranslatedConstraintType = value;
				NotifyOfPropertyChange("SourceTranslatedConstraintType");
			}
		}
	}

	public string TargetTranslatedConstraintType
	{
		get
		{
			return targetTranslatedConstraintType;
		}
		set
		{
			if (!string.Equals(targetTranslatedConstraintType, value, StringComparison.Ordinal))
			{
				targetTranslatedConstraintType = value;
				NotifyOfPropertyChange("TargetTranslatedConstraintType");
			}
		}
	}

	/// <summary>
	/// The composition and external constraint constructors fill the ingoing weight columns from
	/// the source row's VisualAmountAbsoluteMain values.
	/// </summary>
	public double? SourceIngoingWeight
	{
		get
		{
			return sourceIngoingWeight;
		}
		set
		{
			// Nullable double comparison. A value replacing null notifies, and null replacing a
			// value notifies. A NaN never equals itself, so assigning NaN notifies on every
			// assignment.
			if (sourceIngoingWeight != value)
			{
				sourceIngoingWeight = value;
				NotifyOfPropertyChange("SourceIngoingWeight");
			}
		}
	}

	public double? TargetIngoingWeight
	{
		get
		{
			return targetIngoingWeight;
		}
		set
		{
			if (targetIngoingWeight != value)
			{
				targetIngoingWeight = value;
				NotifyOfPropertyChange("TargetIngoingWeight");
			}
		}
	}

	public double? IngoingWeightDifference
	{
		get
		{
			return ingoingWeightDifference;
		}
		set
		{
			if (ingoingWeightDifference != value)
			{
				ingoingWeightDifference = value;
				NotifyOfPropertyChange("IngoingWeightDifference");
			}
		}
	}

	public double? IngoingWeightDifferencePerc
	{
		get
		{
			return ingoingWeightDifferencePerc;
		}
		set
		{
			if (ingoingWeightDifferencePerc != value)
			{
				ingoingWeightDifferencePerc = value;
				NotifyOfPropertyChange("IngoingWeightDifferencePerc");
			}
		}
	}

	/// <summary>
	/// Filled from the source row's VisualAmountPercentageMain values. In HasAnyValues it is the
	/// column controlled by the percent-batch flag.
	/// </summary>
	public double? SourceVisualAmountPercentageMain
	{
		get
		{
			return sourceVisualAmountPercentageMain;
		}
		set
		{
			if (sourceVisualAmountPercentageMain != value)
			{
				sourceVisualAmountPercentageMain = value;
				NotifyOfPropertyChange("SourceVisualAmountPercentageMain");
			}
		}
	}

	public double? TargetVisualAmountPercentageMain
	{
		get
		{
			return targetVisualAmountPercentageMain;
		}
		set
		{
			if (targetVisualAmountPercentageMain != value)
			{
				targetVisualAmountPercentageMain = value;
				NotifyOfPropertyChange("TargetVisualAmountPercentageMain");
			}
		}
	}

	public double? VisualAmountPercentageMainDifference
	{
		get
		{
			return visualAmountPercentageMainDifference;
		}
		set
		{
			if (visualAmountPercentageMainDifference != value)
			{
				visualAmountPercentageMainDifference = value;
				NotifyOfPropertyChange("VisualAmountPercentageMainDifference");
			}
		}
	}

	public double? VisualAmountPercentageMainDifferencePerc
	{
		get
		{
			return visualAmountPercentageMainDifferencePerc;
		}
		set
		{
			if (visualAmountPercentageMainDifferencePerc != value)
			{
				visualAmountPercentageMainDifferencePerc = value;
				NotifyOfPropertyChange("VisualAmountPercentageMainDifferencePerc");
			}
		}
	}

	public object SourceValue
	{
		get
		{
			return sourceValue;
		}
		set
		{
			// Equals(object, object) compares boxed values with the boxed type's own Equals. A
			// boxed 5.0 replacing 5.0 raises nothing, but a boxed int 5 replacing a boxed double
			// 5.0 counts as a change and notifies.
			if (!Equals(sourceValue, value))
			{
				sourceValue = value;
				NotifyOfPropertyChange("SourceValue");
			}
		}
	}

	public object TargetValue
	{
		get
		{
			return targetValue;
		}
		set
		{
			if (!Equals(targetValue, value))
			{
				targetValue = value;
				NotifyOfPropertyChange("TargetValue");
			}
		}
	}

	/// <summary>
	/// The difference columns are stored as given by the source row. They are never derived from
	/// the source and target values here.
	/// </summary>
	public double? ValueDifference
	{
		get
		{
			return valueDifference;
		}
		set
		{
			if (valueDifference != value)
			{
				valueDifference = value;
				NotifyOfPropertyChange("ValueDifference");
			}
		}
	}

	public double? ValueDifferencePerc
	{
		get
		{
			return valueDifferencePerc;
		}
		set
		{
			if (valueDifferencePerc != value)
			{
				valueDifferencePerc = value;
				NotifyOfPropertyChange("ValueDifferencePerc");
			}
		}
	}

	/// <summary>
	/// Holds the source side's target value. TargetTarget holds the target side's, and
	/// TargetDifference compares the two.
	/// </summary>
	public object SourceTarget
	{
		get
		{
			return sourceTarget;
		}
		set
		{
			if (!Equals(sourceTarget, value))
			{
				sourceTarget = value;
				NotifyOfPropertyChange("SourceTarget");
			}
		}
	}

	public object TargetTarget
	{
		get
		{
			return targetTarget;
		}
		set
		{
			if (!Equals(targetTarget, value))
			{
				targetTarget = value;
				NotifyOfPropertyChange("TargetTarget");
			}
		}
	}

	public double? TargetDifference
	{
		get
		{
			return targetDifference;
		}
		set
		{
			if (targetDifference != value)
			{
				targetDifference = value;
				NotifyOfPropertyChange("TargetDifference");
			}
		}
	}

	public double? TargetDifferencePerc
	{
		get
		{
			return targetDifferencePerc;
		}
		set
		{
			if (targetDifferencePerc != value)
			{
				targetDifferencePerc = value;
				NotifyOfPropertyChange("TargetDifferencePerc");
			}
		}
	}

	/// <summary>
	/// HasAnyValues and HasAnyDifference consult the ingoing weight ratio columns under their own
	/// visibility flag.
	/// </summary>
	public double? SourceIngoingWeightRatio
	{
		get
		{
			return sourceIngoingWeightRatio;
		}
		set
		{
			if (sourceIngoingWeightRatio != value)
			{
				sourceIngoingWeightRatio = value;
				NotifyOfPropertyChange("SourceIngoingWeightRatio");
			}
		}
	}

	public double? TargetIngoingWeightRatio
	{
		get
		{
			return targetIngoingWeightRatio;
		}
		set
		{
			if (targetIngoingWeightRatio != value)
			{
				targetIngoingWeightRatio = value;
				NotifyOfPropertyChange("TargetIngoingWeightRatio");
			}
		}
	}

	public double? IngoingWeightRatioDifference
	{
		get
		{
			return ingoingWeightRatioDifference;
		}
		set
		{
			if (ingoingWeightRatioDifference != value)
			{
				ingoingWeightRatioDifference = value;
				NotifyOfPropertyChange("IngoingWeightRatioDifference");
			}
		}
	}

	public double? IngoingWeightRatioDifferencePerc
	{
		get
		{
			return ingoingWeightRatioDifferencePerc;
		}
		set
		{
			if (ingoingWeightRatioDifferencePerc != value)
			{
				ingoingWeightRatioDifferencePerc = value;
				NotifyOfPropertyChange("IngoingWeightRatioDifferencePerc");
			}
		}
	}

	public int? SourceIngredientsUsed
	{
		get
		{
			return sourceIngredientsUsed;
		}
		set
		{
			if (sourceIngredientsUsed != value)
			{
				sourceIngredientsUsed = value;
				NotifyOfPropertyChange("SourceIngredientsUsed");
			}
		}
	}

	public int? TargetIngredientsUsed
	{
		get
		{
			return targetIngredientsUsed;
		}
		set
		{
			if (targetIngredientsUsed != value)
			{
				targetIngredientsUsed = value;
				NotifyOfPropertyChange("TargetIngredientsUsed");
			}
		}
	}

	public double? IngredientsUsedDifference
	{
		get
		{
			return ingredientsUsedDifference;
		}
		set
		{
			if (ingredientsUsedDifference != value)
			{
				ingredientsUsedDifference = value;
				NotifyOfPropertyChange("IngredientsUsedDifference");
			}
		}
	}

	public double? IngredientsUsedDifferencePerc
	{
		get
		{
			return ingredientsUsedDifferencePerc;
		}
		set
		{
			if (ingredientsUsedDifferencePerc != value)
			{
				ingredientsUsedDifferencePerc = value;
				NotifyOfPropertyChange("IngredientsUsedDifferencePerc");
			}
		}
	}

	/// <summary>
	/// Analysis, parameter, composition, external and non-rehydrated declaration rows all write
	/// into these minimum columns from their own source field names.
	/// </summary>
	public object SourceMinimum
	{
		get
		{
			return sourceMinimum;
		}
		set
		{
			if (!Equals(sourceMinimum, value))
			{
				sourceMinimum = value;
				NotifyOfPropertyChange("SourceMinimum");
			}
		}
	}

	public object TargetMinimum
	{
		get
		{
			return targetMinimum;
		}
		set
		{
			if (!Equals(targetMinimum, value))
			{
				targetMinimum = value;
				NotifyOfPropertyChange("TargetMinimum");
			}
		}
	}

	public double? MinimumDifference
	{
		get
		{
			return minimumDifference;
		}
		set
		{
			if (minimumDifference != value)
			{
				minimumDifference = value;
				NotifyOfPropertyChange("MinimumDifference");
			}
		}
	}

	public double? MinimumDifferencePerc
	{
		get
		{
			return minimumDifferencePerc;
		}
		set
		{
			if (minimumDifferencePerc != value)
			{
				minimumDifferencePerc = value;
				NotifyOfPropertyChange("MinimumDifferencePerc");
			}
		}
	}

	public object SourceMaximum
	{
		get
		{
			return sourceMaximum;
		}
		set
		{
			if (!Equals(sourceMaximum, value))
			{
				sourceMaximum = value;
				NotifyOfPropertyChange("SourceMaximum");
			}
		}
	}

	public object TargetMaximum
	{
		get
		{
			return targetMaximum;
		}
		set
		{
			if (!Equals(targetMaximum, value))
			{
				targetMaximum = value;
				NotifyOfPropertyChange("TargetMaximum");
			}
		}
	}

	public double? MaximumDifference
	{
		get
		{
			return maximumDifference;
		}
		set
		{
			if (maximumDifference != value)
			{
				maximumDifference = value;
				NotifyOfPropertyChange("MaximumDifference");
			}
		}
	}

	public double? MaximumDifferencePerc
	{
		get
		{
			return maximumDifferencePerc;
		}
		set
		{
			if (maximumDifferencePerc != value)
			{
				maximumDifferencePerc = value;
				NotifyOfPropertyChange("MaximumDifferencePerc");
			}
		}
	}

	/// <summary>
	/// Lower and upper limit columns are filled only by the composition, consolidated composition,
	/// analysis and external constraint constructors.
	/// </summary>
	public double? SourceLowerLimit
	{
		get
		{
			return sourceLowerLimit;
		}
		set
		{
			if (sourceLowerLimit != value)
			{
				sourceLowerLimit = value;
				NotifyOfPropertyChange("SourceLowerLimit");
			}
		}
	}

	public double? TargetLowerLimit
	{
		get
		{
			return targetLowerLimit;
		}
		set
		{
			if (targetLowerLimit != value)
			{
				targetLowerLimit = value;
				NotifyOfPropertyChange("TargetLowerLimit");
			}
		}
	}

	public double? LowerLimitDifference
	{
		get
		{
			return lowerLimitDifference;
		}
		set
		{
			if (lowerLimitDifference != value)
			{
				lowerLimitDifference = value;
				NotifyOfPropertyChange("LowerLimitDifference");
			}
		}
	}

	public double? LowerLimitDifferencePerc
	{
		get
		{
			return lowerLimitDifferencePerc;
		}
		set
		{
			if (lowerLimitDifferencePerc != value)
			{
				lowerLimitDifferencePerc = value;
				NotifyOfPropertyChange("LowerLimitDifferencePerc");
			}
		}
	}

	public double? SourceUpperLimit
	{
		get
		{
			return sourceUpperLimit;
		}
		set
		{
			if (sourceUpperLimit != value)
			{
				sourceUpperLimit = value;
				NotifyOfPropertyChange("SourceUpperLimit");
			}
		}
	}

	public double? TargetUpperLimit
	{
		get
		{
			return targetUpperLimit;
		}
		set
		{
			if (targetUpperLimit != value)
			{
				targetUpperLimit = value;
				NotifyOfPropertyChange("TargetUpperLimit");
			}
		}
	}

	public double? UpperLimitDifference
	{
		get
		{
			return upperLimitDifference;
		}
		set
		{
			if (upperLimitDifference != value)
			{
				upperLimitDifference = value;
				NotifyOfPropertyChange("UpperLimitDifference");
			}
		}
	}

	public double? UpperLimitDifferencePerc
	{
		get
		{
			return upperLimitDifferencePerc;
		}
		set
		{
			if (upperLimitDifferencePerc != value)
			{
				upperLimitDifferencePerc = value;
				NotifyOfPropertyChange("UpperLimitDifferencePerc");
			}
		}
	}

	/// <summary>
	/// The swing columns come from the composition, analysis and external constraint rows. The
	/// consolidated composition constructor leaves them null.
	/// </summary>
	public double? SourceSwingMinimum
	{
		get
		{
			return sourceSwingMinimum;
		}
		set
		{
			if (sourceSwingMinimum != value)
			{
				sourceSwingMinimum = value;
				NotifyOfPropertyChange("SourceSwingMinimum");
			}
		}
	}

	public double? TargetSwingMinimum
	{
		get
		{
			return targetSwingMinimum;
		}
		set
		{
			if (targetSwingMinimum != value)
			{
				targetSwingMinimum = value;
				NotifyOfPropertyChange("TargetSwingMinimum");
			}
		}
	}

	public double? SwingMinimumDifference
	{
		get
		{
			return swingMinimumDifference;
		}
		set
		{
			if (swingMinimumDifference != value)
			{
				swingMinimumDifference = value;
				NotifyOfPropertyChange("SwingMinimumDifference");
			}
		}
	}

	public double? SwingMinimumDifferencePerc
	{
		get
		{
			return swingMinimumDifferencePerc;
		}
		set
		{
			if (swingMinimumDifferencePerc != value)
			{
				swingMinimumDifferencePerc = value;
				NotifyOfPropertyChange("SwingMinimumDifferencePerc");
			}
		}
	}

	public double? SourceSwingMaximum
	{
		get
		{
			return sourceSwingMaximum;
		}
		set
		{
			if (sourceSwingMaximum != value)
			{
				sourceSwingMaximum = value;
				NotifyOfPropertyChange("SourceSwingMaximum");
			}
		}
	}

	public double? TargetSwingMaximum
	{
		get
		{
			return targetSwingMaximum;
		}
		set
		{
			if (targetSwingMaximum != value)
			{
				targetSwingMaximum = value;
				NotifyOfPropertyChange("TargetSwingMaximum");
			}
		}
	}

	public double? SwingMaximumDifference
	{
		get
		{
			return swingMaximumDifference;
		}
		set
		{
			if (swingMaximumDifference != value)
			{
				swingMaximumDifference = value;
				NotifyOfPropertyChange("SwingMaximumDifference");
			}
		}
	}

	public double? SwingMaximumDifferencePerc
	{
		get
		{
			return swingMaximumDifferencePerc;
		}
		set
		{
			if (swingMaximumDifferencePerc != value)
			{
				swingMaximumDifferencePerc = value;
				NotifyOfPropertyChange("SwingMaximumDifferencePerc");
			}
		}
	}

	/// <summary>
	/// The price constructor is the only one that fills the four total price columns.
	/// </summary>
	public double? SourceTotalPrice
	{
		get
		{
			return sourceTotalPrice;
		}
		set
		{
			if (sourceTotalPrice != value)
			{
				sourceTotalPrice = value;
				NotifyOfPropertyChange("SourceTotalPrice");
			}
		}
	}

	public double? TargetTotalPrice
	{
		get
		{
			return targetTotalPrice;
		}
		set
		{
			if (targetTotalPrice != value)
			{
				targetTotalPrice = value;
				NotifyOfPropertyChange("TargetTotalPrice");
			}
		}
	}

	public double? TotalPriceDifference
	{
		get
		{
			return totalPriceDifference;
		}
		set
		{
			if (totalPriceDifference != value)
			{
				totalPriceDifference = value;
				NotifyOfPropertyChange("TotalPriceDifference");
			}
		}
	}

	public double? TotalPriceDifferencePerc
	{
		get
		{
			return totalPriceDifferencePerc;
		}
		set
		{
			if (totalPriceDifferencePerc != value)
			{
				totalPriceDifferencePerc = value;
				NotifyOfPropertyChange("TotalPriceDifferencePerc");
			}
		}
	}

	public NorrorelTranslateToken LayoutComponentToken
	{
		// This returns null for every tab but the declaration tab. On that tab it reads
		// LabelDefinition, DeclarationSet and LayoutComponent, any of which may be null. The
		// alternative set is not part of the label, so changing AlternativeSetId does not notify
		// this property.
		get
		{
			if (SourceTabName != CompareRecipeOverviewSourceTab.Declaration.Name)
			{
				return null;
			}
			// Each null-conditional call passes null when its list object is not found, so a row
			// with an unset id builds the token without throwing here. The final argument is
			// always an empty string.
			return BestmixToken.UILabel_RecipeDeviationOverviewLayoutComponentLabel.WithParams(LabelDefinition?.Code, LabelDefinition?.DescriptionOrNoDescription, DeclarationSet?.DescriptionOrNoDescription, LayoutComponent?.Code, LayoutComponent?.DescriptionOrNoDescription, string.Empty);
		}
	}

	/// <summary>
	/// Copied from declaration rows only. Other rows keep false.
	/// </summary>
	public bool FullAllergenHighlight
	{
		get
		{
			return fullAllergenHighlight;
		}
		set
		{
			if (fullAllergenHighlight != value)
			{
				fullAllergenHighlight = value;
				NotifyOfPropertyChange("FullAllergenHighlight");
			}
		}
	}

	/// <summary>
	/// Copied from declaration rows. The declaration constructor then reads it to choose between
	/// the rehydrated and the plain minimum and maximum columns.
	/// </summary>
	public string QuidRuleName
	{
		get
		{
			return quidRuleName;
		}
		set
		{
			if (!string.Equals(quidRuleName, value, StringComparison.Ordinal))
			{
				quidRuleName = value;
				NotifyOfPropertyChange("QuidRuleName");
			}
		}
	}

	public int? LabelDefinitionId
	{
		get
		{
			return labelDefinitionId;
		}
		set
		{
			// LabelDefinition and LayoutComponentToken both derive from this id, so they are
			// notified together with the id.
			if (labelDefinitionId != value)
			{
				labelDefinitionId = value;
				NotifyOfPropertyChange("LabelDefinition");
				NotifyOfPropertyChange("LayoutComponentToken");
				NotifyOfPropertyChange("LabelDefinitionId");
			}
		}
	}

	/// <summary>
	/// Looked up through GetListObject on every read, keyed by the current id. Only the id is
	/// serialized.
	/// </summary>
	[JsonIgnore]
	public ListLabelDefinition LabelDefinition => GetListObject<ListLabelDefinition>(LabelDefinitionId, true);

	public int? DeclarationSetId
	{
		get
		{
			return declarationSetId;
		}
		set
		{
			// Notifies DeclarationSet and LayoutComponentToken, since both are derived from this
			// id.
			if (declarationSetId != value)
			{
				declarationSetId = value;
				NotifyOfPropertyChange("DeclarationSet");
				NotifyOfPropertyChange("LayoutComponentToken");
				NotifyOfPropertyChange("DeclarationSetId");
			}
		}
	}

	[JsonIgnore]
	public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId, true);

	public int? AlternativeSetId
	{
		get
		{
			return alternativeSetId;
		}
		set
		{
			if (alternativeSetId != value)
			{
				alternativeSetId = value;
				NotifyOfPropertyChange("AlternativeSet");
				NotifyOfPropertyChange("AlternativeSetId");
			}
		}
	}

	[JsonIgnore]
	public ListAlternativeSet AlternativeSet => GetListObject<ListAlternativeSet>(AlternativeSetId, true);

	public int? LayoutComponentId
	{
		get
		{
			return layoutComponentId;
		}
		set
		{
			if (layoutComponentId != value)
			{
				// Notifies LayoutComponent and LayoutComponentToken, since both are derived from
				// this id.
				layoutComponentId = value;
				NotifyOfPropertyChange("LayoutComponent");
				NotifyOfPropertyChange("LayoutComponentToken");
				NotifyOfPropertyChange("LayoutComponentId");
			}
		}
	}

	[JsonIgnore]
	public ListLayoutComponent LayoutComponent => GetListObject<ListLayoutComponent>(LayoutComponentId, true);

	/// <summary>
	/// True when either side has at least one priority entry. Target is only checked when source is
	/// empty. For example, an empty source and one target entry gives true. Both dictionaries must
	/// be non-null here because Any is called on them.
	/// </summary>
	public bool HasPriorities
	{
		get
		{
			if (!SourcePriorities.Any())
			{
				return TargetPriorities.Any();
			}
			return true;
		}
	}

	public Dictionary<int, PriorityData> SourcePriorities
	{
		get
		{
			return sourcePriorities;
		}
		set
		{
			// Reference comparison on the dictionary. Adding entries to the same dictionary
			// instance raises neither HasPriorities nor SourcePriorities; only assigning another
			// instance does.
			if (!Equals(sourcePriorities, value))
			{
				sourcePriorities = value;
				NotifyOfPropertyChange("HasPriorities");
				NotifyOfPropertyChange("SourcePriorities");
			}
		}
	}

	public Dictionary<int, PriorityData> TargetPriorities
	{
		get
		{
			return targetPriorities;
		}
		set
		{
			if (!Equals(targetPriorities, value))
			{
				// Assigning another instance also notifies HasPriorities, which depends on both
				// dictionaries.
				targetPriorities = value;
				NotifyOfPropertyChange("HasPriorities");
				NotifyOfPropertyChange("TargetPriorities");
			}
		}
	}

	public double? SourcePercentRehydrated
	{
		get
		{
			return sourcePercentRehydrated;
		}
		set
		{
			if (sourcePercentRehydrated != value)
			{
				sourcePercentRehydrated = value;
				NotifyOfPropertyChange("SourcePercentRehydrated");
			}
		}
	}

	public double? TargetPercentRehydrated
	{
		get
		{
			return targetPercentRehydrated;
		}
		set
		{
			if (targetPercentRehydrated != value)
			{
				targetPercentRehydrated = value;
				NotifyOfPropertyChange("TargetPercentRehydrated");
			}
		}
	}

	public double? PercentRehydratedDifference
	{
		get
		{
			return percentRehydratedDifference;
		}
		set
		{
			if (percentRehydratedDifference != value)
			{
				percentRehydratedDifference = value;
				NotifyOfPropertyChange("PercentRehydratedDifference");
			}
		}
	}

	public double? PercentRehydratedDifferencePerc
	{
		get
		{
			return percentRehydratedDifferencePerc;
		}
		set
		{
			if (percentRehydratedDifferencePerc != value)
			{
				percentRehydratedDifferencePerc = value;
				NotifyOfPropertyChange("PercentRehydratedDifferencePerc");
			}
		}
	}

	public double? SourcePercentNonWater
	{
		get
		{
			return sourcePercentNonWater;
		}
		set
		{
			if (sourcePercentNonWater != value)
			{
				sourcePercentNonWater = value;
				NotifyOfPropertyChange("SourcePercentNonWater");
			}
		}
	}

	public double? TargetPercentNonWater
	{
		get
		{
			return targetPercentNonWater;
		}
		set
		{
			if (targetPercentNonWater != value)
			{
				targetPercentNonWater = value;
				NotifyOfPropertyChange("TargetPercentNonWater");
			}
		}
	}

	public double? PercentNonWaterDifference
	{
		get
		{
			return percentNonWaterDifference;
		}
		set
		{
			if (percentNonWaterDifference != value)
			{
				percentNonWaterDifference = value;
				NotifyOfPropertyChange("PercentNonWaterDifference");
			}
		}
	}

	public double? PercentNonWaterDifferencePerc
	{
		get
		{
			return percentNonWaterDifferencePerc;
		}
		set
		{
			if (percentNonWaterDifferencePerc != value)
			{
				percentNonWaterDifferencePerc = value;
				NotifyOfPropertyChange("PercentNonWaterDifferencePerc");
			}
		}
	}

	public double? SourceNonWaterRehydratedMinimum
	{
		get
		{
			return sourceNonWaterRehydratedMinimum;
		}
		set
		{
			if (sourceNonWaterRehydratedMinimum != value)
			{
				sourceNonWaterRehydratedMinimum = value;
				NotifyOfPropertyChange("SourceNonWaterRehydratedMinimum");
			}
		}
	}

	public double? TargetNonWaterRehydratedMinimum
	{
		get
		{
			return targetNonWaterRehydratedMinimum;
		}
		set
		{
			if (targetNonWaterRehydratedMinimum != value)
			{
				targetNonWaterRehydratedMinimum = value;
				NotifyOfPropertyChange("TargetNonWaterRehydratedMinimum");
			}
		}
	}

	public double? NonWaterRehydratedMinimumDifference
	{
		get
		{
			return nonWaterRehydratedMinimumDifference;
		}
		set
		{
			if (nonWaterRehydratedMinimumDifference != value)
			{
				nonWaterRehydratedMinimumDifference = value;
				NotifyOfPropertyChange("NonWaterRehydratedMinimumDifference");
			}
		}
	}

	public double? NonWaterRehydratedMinimumDifferencePerc
	{
		get
		{
			return nonWaterRehydratedMinimumDifferencePerc;
		}
		set
		{
			if (nonWaterRehydratedMinimumDifferencePerc != value)
			{
				nonWaterRehydratedMinimumDifferencePerc = value;
				NotifyOfPropertyChange("NonWaterRehydratedMinimumDifferencePerc");
			}
		}
	}

	public double? SourceNonWaterRehydratedMaximum
	{
		get
		{
			return sourceNonWaterRehydratedMaximum;
		}
		set
		{
			if (sourceNonWaterRehydratedMaximum != value)
			{
				sourceNonWaterRehydratedMaximum = value;
				NotifyOfPropertyChange("SourceNonWaterRehydratedMaximum");
			}
		}
	}

	public double? TargetNonWaterRehydratedMaximum
	{
		get
		{
			return targetNonWaterRehydratedMaximum;
		}
		set
		{
			if (targetNonWaterRehydratedMaximum != value)
			{
				targetNonWaterRehydratedMaximum = value;
				NotifyOfPropertyChange("TargetNonWaterRehydratedMaximum");
			}
		}
	}

	public double? NonWaterRehydratedMaximumDifference
	{
		get
		{
			return nonWaterRehydratedMaximumDifference;
		}
		set
		{
			if (nonWaterRehydratedMaximumDifference != value)
			{
				nonWaterRehydratedMaximumDifference = value;
				NotifyOfPropertyChange("NonWaterRehydratedMaximumDifference");
			}
		}
	}

	public double? NonWaterRehydratedMaximumDifferencePerc
	{
		get
		{
			return nonWaterRehydratedMaximumDifferencePerc;
		}
		set
		{
			if (nonWaterRehydratedMaximumDifferencePerc != value)
			{
				nonWaterRehydratedMaximumDifferencePerc = value;
				NotifyOfPropertyChange("NonWaterRehydratedMaximumDifferencePerc");
			}
		}
	}

	public double? SourcePercentNonWaterValue
	{
		get
		{
			return sourcePercentNonWaterValue;
		}
		set
		{
			if (sourcePercentNonWaterValue != value)
			{
				sourcePercentNonWaterValue = value;
				NotifyOfPropertyChange("SourcePercentNonWaterValue");
			}
		}
	}

	public double? TargetPercentNonWaterValue
	{
		get
		{
			return targetPercentNonWaterValue;
		}
		set
		{
			if (targetPercentNonWaterValue != value)
			{
				targetPercentNonWaterValue = value;
				NotifyOfPropertyChange("TargetPercentNonWaterValue");
			}
		}
	}

	public double? PercentNonWaterValueDifference
	{
		get
		{
			return percentNonWaterValueDifference;
		}
		set
		{
			if (percentNonWaterValueDifference != value)
			{
				percentNonWaterValueDifference = value;
				NotifyOfPropertyChange("PercentNonWaterValueDifference");
			}
		}
	}

	public double? PercentNonWaterValueDifferencePerc
	{
		get
		{
			return percentNonWaterValueDifferencePerc;
		}
		set
		{
			if (percentNonWaterValueDifferencePerc != value)
			{
				percentNonWaterValueDifferencePerc = value;
				NotifyOfPropertyChange("PercentNonWaterValueDifferencePerc");
			}
		}
	}

	public double? SourceNonWaterValueMinimum
	{
		get
		{
			return sourceNonWaterValueMinimum;
		}
		set
		{
			if (sourceNonWaterValueMinimum != value)
			{
				sourceNonWaterValueMinimum = value;
				NotifyOfPropertyChange("SourceNonWaterValueMinimum");
			}
		}
	}

	public double? TargetNonWaterValueMinimum
	{
		get
		{
			return targetNonWaterValueMinimum;
		}
		set
		{
			if (targetNonWaterValueMinimum != value)
			{
				targetNonWaterValueMinimum = value;
				NotifyOfPropertyChange("TargetNonWaterValueMinimum");
			}
		}
	}

	public double? NonWaterValueMinimumDifference
	{
		get
		{
			return nonWaterValueMinimumDifference;
		}
		set
		{
			if (nonWaterValueMinimumDifference != value)
			{
				nonWaterValueMinimumDifference = value;
				NotifyOfPropertyChange("NonWaterValueMinimumDifference");
			}
		}
	}

	public double? NonWaterValueMinimumDifferencePerc
	{
		get
		{
			return nonWaterValueMinimumDifferencePerc;
		}
		set
		{
			if (nonWaterValueMinimumDifferencePerc != value)
			{
				nonWaterValueMinimumDifferencePerc = value;
				NotifyOfPropertyChange("NonWaterValueMinimumDifferencePerc");
			}
		}
	}

	public double? SourceNonWaterValueMaximum
	{
		get
		{
			return sourceNonWaterValueMaximum;
		}
		set
		{
			if (sourceNonWaterValueMaximum != value)
			{
				sourceNonWaterValueMaximum = value;
				NotifyOfPropertyChange("SourceNonWaterValueMaximum");
			}
		}
	}

	public double? TargetNonWaterValueMaximum
	{
		get
		{
			return targetNonWaterValueMaximum;
		}
		set
		{
			if (targetNonWaterValueMaximum != value)
			{
				targetNonWaterValueMaximum = value;
				NotifyOfPropertyChange("TargetNonWaterValueMaximum");
			}
		}
	}

	public double? NonWaterValueMaximumDifference
	{
		get
		{
			return nonWaterValueMaximumDifference;
		}
		set
		{
			if (nonWaterValueMaximumDifference != value)
			{
				nonWaterValueMaximumDifference = value;
				NotifyOfPropertyChange("NonWaterValueMaximumDifference");
			}
		}
	}

	public double? NonWaterValueMaximumDifferencePerc
	{
		get
		{
			return nonWaterValueMaximumDifferencePerc;
		}
		set
		{
			if (nonWaterValueMaximumDifferencePerc != value)
			{
				nonWaterValueMaximumDifferencePerc = value;
				NotifyOfPropertyChange("NonWaterValueMaximumDifferencePerc");
			}
		}
	}

	/// <summary>
	/// Stored and notified like the other flags. No logic in this class reads it.
	/// </summary>
	public bool IsValuesParentShown
	{
		get
		{
			return isValuesParentShown;
		}
		set
		{
			if (isValuesParentShown != value)
			{
				isValuesParentShown = value;
				NotifyOfPropertyChange("IsValuesParentShown");
			}
		}
	}

	public bool IsDifferenceParentShown
	{
		get
		{
			return isDifferenceParentShown;
		}
		set
		{
			if (isDifferenceParentShown != value)
			{
				isDifferenceParentShown = value;
				NotifyOfPropertyChange("IsDifferenceParentShown");
			}
		}
	}

	/// <summary>
	/// Used for deserialization. Properties are then filled through their setters, no key is built
	/// here, and the priority dictionaries start empty.
	/// </summary>
	[JsonConstructor]
	public CompareRecipeOverviewRow()
	{
	}

	public CompareRecipeOverviewRow(CompareRecipeCompositionRow compositionRow, int numberOfDecimals)
	{
		// Composition rows are the only ones that carry NodeId and ParentId, which is why
		// IsHierarchical is set to true here.
		SourceTabName = CompareRecipeOverviewSourceTab.Composition.Name;
		DataType = NorrorelDataType.Numeric;
		NumberOfDecimals = numberOfDecimals;
		NodeId = compositionRow.NodeId;
		ParentId = compositionRow.ParentId;
		IsHierarchical = true;
		Id = compositionRow.Id;
		MaterialTypeName = compositionRow.MaterialTypeName;
		Code = compositionRow.Code;
		Site = compositionRow.Site;
		Customer = compositionRow.Customer;
		Status = compositionRow.Status;
		Version = compositionRow.Version;
		TargetVersion = compositionRow.TargetVersion;
		Description = compositionRow.Description;
		ExtendedDescription = compositionRow.ExtendedDescription;
		SourceTranslatedConstraintType = compositionRow.SourceTranslatedConstraintType;
		TargetTranslatedConstraintType = compositionRow.TargetTranslatedConstraintType;
		// The composition row's absolute visual amount columns map onto this row's ingoing weight
		// columns.
		SourceIngoingWeight = compositionRow.SourceVisualAmountAbsoluteMain;
		TargetIngoingWeight = compositionRow.TargetVisualAmountAbsoluteMain;
		IngoingWeightDifference = compositionRow.VisualAmountAbsoluteMainDifference;
		IngoingWeightDifferencePerc = compositionRow.VisualAmountAbsoluteMainDifferencePerc;
		SourceVisualAmountPercentageMain = compositionRow.SourceVisualAmountPercentageMain;
		TargetVisualAmountPercentageMain = compositionRow.TargetVisualAmountPercentageMain;
		VisualAmountPercentageMainDifference = compositionRow.VisualAmountPercentageMainDifference;
		VisualAmountPercentageMainDifferencePerc = compositionRow.VisualAmountPercentageMainDifferencePerc;
		SourceMinimum = compositionRow.SourceVisualMinimum;
		TargetMinimum = compositionRow.TargetVisualMinimum;
		MinimumDifference = compositionRow.VisualMinimumDifference;
		MinimumDifferencePerc = compositionRow.VisualMinimumDifferencePerc;
		SourceMaximum = compositionRow.SourceVisualMaximum;
		TargetMaximum = compositionRow.TargetVisualMaximum;
		MaximumDifference = compositionRow.VisualMaximumDifference;
		MaximumDifferencePerc = compositionRow.VisualMaximumDifferencePerc;
		SourceLowerLimit = compositionRow.SourceVisualLowerLimit;
		TargetLowerLimit = compositionRow.TargetVisualLowerLimit;
		LowerLimitDifference = compositionRow.VisualLowerLimitDifference;
		LowerLimitDifferencePerc = compositionRow.VisualLowerLimitDifferencePerc;
		SourceUpperLimit = compositionRow.SourceVisualUpperLimit;
		TargetUpperLimit = compositionRow.TargetVisualUpperLimit;
		UpperLimitDifference = compositionRow.VisualUpperLimitDifference;
		UpperLimitDifferencePerc = compositionRow.VisualUpperLimitDifferencePerc;
		SourceSwingMinimum = compositionRow.SourceVisualSwingMinimum;
		TargetSwingMinimum = compositionRow.TargetVisualSwingMinimum;
		SwingMinimumDifference = compositionRow.VisualSwingMinimumDifference;
		SwingMinimumDifferencePerc = compositionRow.VisualSwingMinimumDifferencePerc;
		SourceSwingMaximum = compositionRow.SourceVisualSwingMaximum;
		TargetSwingMaximum = compositionRow.TargetVisualSwingMaximum;
		SwingMaximumDifference = compositionRow.VisualSwingMaximumDifference;
		SwingMaximumDifferencePerc = compositionRow.VisualSwingMaximumDifferencePerc;
		// Called last so that Id, MaterialTypeName, NodeId and SourceTabName are already set.
		// Called earlier, it would bake default values into the key. With MaterialTypeName M, Id
		// 17, no constraint type and NodeId 4, the key is M, 17, an empty segment, 4 and the tab
		// name joined by the separator.
		SetHierarchicalKey();
	}

	public CompareRecipeOverviewRow(CompareRecipeConsolidatedCompositionRow compositionRow, int numberOfDecimals)
	{
		SourceTabName = CompareRecipeOverviewSourceTab.ConsolidatedComposition.Name;
		DataType = NorrorelDataType.Numeric;
		NumberOfDecimals = numberOfDecimals;
		Id = compositionRow.Id;
		// Every consolidated row is typed as an ingredient. No NodeId is set, so its key carries
		// NodeId 0, and the swing columns stay null.
		MaterialTypeName = BestmixDomainType.Ingredient.Name;
		Code = compositionRow.Code;
		Customer = compositionRow.Customer;
		Status = compositionRow.Status;
		Description = compositionRow.Description;
		ExtendedDescription = compositionRow.ExtendedDescription;
		SourceTranslatedConstraintType = compositionRow.SourceTranslatedConstraintType;
		TargetTranslatedConstraintType = compositionRow.TargetTranslatedConstraintType;
		SourceIngoingWeight = compositionRow.SourceVisualAmountAbsoluteMain;
		TargetIngoingWeight = compositionRow.TargetVisualAmountAbsoluteMain;
		IngoingWeightDifference = compositionRow.VisualAmountAbsoluteMainDifference;
		IngoingWeightDifferencePerc = compositionRow.VisualAmountAbsoluteMainDifferencePerc;
		SourceVisualAmountPercentageMain = compositionRow.SourceVisualAmountPercentageMain;
		TargetVisualAmountPercentageMain = compositionRow.TargetVisualAmountPercentageMain;
		VisualAmountPercentageMainDifference = compositionRow.VisualAmountPercentageMainDifference;
		VisualAmountPercentageMainDifferencePerc = compositionRow.VisualAmountPercentageMainDifferencePerc;
		SourceMinimum = compositionRow.SourceVisualMinimum;
		TargetMinimum = compositionRow.TargetVisualMinimum;
		MinimumDifference = compositionRow.VisualMinimumDifference;
		MinimumDifferencePerc = compositionRow.VisualMinimumDifferencePerc;
		SourceMaximum = compositionRow.SourceVisualMaximum;
		TargetMaximum = compositionRow.TargetVisualMaximum;
		MaximumDifference = compositionRow.VisualMaximumDifference;
		MaximumDifferencePerc = compositionRow.VisualMaximumDifferencePerc;
		SourceLowerLimit = compositionRow.SourceVisualLowerLimit;
		TargetLowerLimit = compositionRow.TargetVisualLowerLimit;
		LowerLimitDifference = compositionRow.VisualLowerLimitDifference;
		LowerLimitDifferencePerc = compositionRow.VisualLowerLimitDifferencePerc;
		SourceUpperLimit = compositionRow.SourceVisualUpperLimit;
		TargetUpperLimit = compositionRow.TargetVisualUpperLimit;
		UpperLimitDifference = compositionRow.VisualUpperLimitDifference;
		UpperLimitDifferencePerc = compositionRow.VisualUpperLimitDifferencePerc;
		SetHierarchicalKey();
	}

	public CompareRecipeOverviewRow(CompareRecipeAnalysisRow analysisRow)
	{
		SourceTabName = CompareRecipeOverviewSourceTab.Analysis.Name;
		DataType = NorrorelDataType.Numeric;
		// Unlike the composition constructors, precision comes from the analysis row itself rather
		// than from a caller argument.
		NumberOfDecimals = analysisRow.NumberOfDecimals;
		Id = analysisRow.NutrientId;
		Code = analysisRow.NutrientCode;
		Description = analysisRow.NutrientDescription;
		ExtendedDescription = analysisRow.NutrientExtendedDescription;
		UnitDescription = analysisRow.NutrientUnitName;
		// ConstraintTypeDisplayValue is part of HierarchicalKey, so the same nutrient Id under two
		// constraint types gets two separate keys.
		ConstraintTypeDisplayValue = analysisRow.ConstraintTypeDisplayValue;
		SourceValue = analysisRow.SourceConstraintValue;
		TargetValue = analysisRow.TargetConstraintValue;
		ValueDifference = analysisRow.ValueDifference;
		ValueDifferencePerc = analysisRow.ValueDifferencePerc;
		SourceTarget = analysisRow.SourceConstraintTarget;
		TargetTarget = analysisRow.TargetConstraintTarget;
		TargetDifference = analysisRow.TargetDifference;
		TargetDifferencePerc = analysisRow.TargetDifferencePerc;
		SourceMinimum = analysisRow.SourceConstraintMinimum;
		TargetMinimum = analysisRow.TargetConstraintMinimum;
		MinimumDifference = analysisRow.MinimumDifference;
		MinimumDifferencePerc = analysisRow.MinimumDifferencePerc;
		SourceMaximum = analysisRow.SourceConstraintMaximum;
		TargetMaximum = analysisRow.TargetConstraintMaximum;
		MaximumDifference = analysisRow.MaximumDifference;
		MaximumDifferencePerc = analysisRow.MaximumDifferencePerc;
		SourceLowerLimit = analysisRow.SourceConstraintLowerLimit;
		TargetLowerLimit = analysisRow.TargetConstraintLowerLimit;
		LowerLimitDifference = analysisRow.LowerLimitDifference;
		LowerLimitDifferencePerc = analysisRow.LowerLimitDifferencePerc;
		SourceUpperLimit = analysisRow.SourceConstraintUpperLimit;
		TargetUpperLimit = analysisRow.TargetConstraintUpperLimit;
		UpperLimitDifference = analysisRow.UpperLimitDifference;
		UpperLimitDifferencePerc = analysisRow.UpperLimitDifferencePerc;
		SourceSwingMinimum = analysisRow.SourceConstraintSwingMinimum;
		TargetSwingMinimum = analysisRow.TargetConstraintSwingMinimum;
		SwingMinimumDifference = analysisRow.SwingMinimumDifference;
		SwingMinimumDifferencePerc = analysisRow.SwingMinimumDifferencePerc;
		SourceSwingMaximum = analysisRow.SourceConstraintSwingMaximum;
		TargetSwingMaximum = analysisRow.TargetConstraintSwingMaximum;
		SwingMaximumDifference = analysisRow.SwingMaximumDifference;
		SwingMaximumDifferencePerc = analysisRow.SwingMaximumDifferencePerc;
		SetHierarchicalKey();
	}

	public CompareRecipeOverviewRow(CompareRecipeInputParametersRow inputParameterRow)
	{
		SourceTabName = CompareRecipeOverviewSourceTab.InputParameters.Name;
		Id = inputParameterRow.ParameterId;
		// The data type and list values come from the parameter row instead of being forced to
		// Numeric. No limit or swing columns are filled.
		DataType = inputParameterRow.DataType;
		ListValues = inputParameterRow.ListValues;
		NumberOfDecimals = inputParameterRow.NumberOfDecimals;
		Code = inputParameterRow.ParameterCode;
		Description = inputParameterRow.ParameterDescription;
		ExtendedDescription = inputParameterRow.ParameterExtendedDescription;
		UnitDescription = inputParameterRow.ParameterUnit;
		ConstraintTypeDisplayValue = inputParameterRow.ParameterType;
		SourceValue = inputParameterRow.SourceParameterValue;
		TargetValue = inputParameterRow.TargetParameterValue;
		ValueDifference = inputParameterRow.ParameterValueDifference;
		ValueDifferencePerc = inputParameterRow.ParameterValueDifferencePerc;
		SourceTarget = inputParameterRow.SourceParameterTarget;
		TargetTarget = inputParameterRow.TargetParameterTarget;
		TargetDifference = inputParameterRow.ParameterTargetDifference;
		TargetDifferencePerc = inputParameterRow.ParameterTargetDifferencePerc;
		SourceMinimum = inputParameterRow.SourceParameterMinimum;
		TargetMinimum = inputParameterRow.TargetParameterMinimum;
		MinimumDifference = inputParameterRow.ParameterMinimumDifference;
		MinimumDifferencePerc = inputParameterRow.ParameterMinimumDifferencePerc;
		SourceMaximum = inputParameterRow.SourceParameterMaximum;
		TargetMaximum = inputParameterRow.TargetParameterMaximum;
		MaximumDifference = inputParameterRow.ParameterMaximumDifference;
		MaximumDifferencePerc = inputParameterRow.ParameterMaximumDifferencePerc;
		SetHierarchicalKey();
	}

	public CompareRecipeOverviewRow(CompareRecipeResultParametersRow resultParameterRow)
	{
		// Same mapping as the input parameter constructor. Only the tab name differs, and since
		// the tab name is in the key, equal parameter ids in both tabs do not collide.
		SourceTabName = CompareRecipeOverviewSourceTab.ResultParameters.Name;
		Id = resultParameterRow.ParameterId;
		DataType = resultParameterRow.DataType;
		ListValues = resultParameterRow.ListValues;
		NumberOfDecimals = resultParameterRow.NumberOfDecimals;
		Code = resultParameterRow.ParameterCode;
		Description = resultParameterRow.ParameterDescription;
		ExtendedDescription = resultParameterRow.ParameterExtendedDescription;
		UnitDescription = resultParameterRow.ParameterUnit;
		ConstraintTypeDisplayValue = resultParameterRow.ParameterType;
		SourceValue = resultParameterRow.SourceParameterValue;
		TargetValue = resultParameterRow.TargetParameterValue;
		ValueDifference = resultParameterRow.ParameterValueDifference;
		ValueDifferencePerc = resultParameterRow.ParameterValueDifferencePerc;
		SourceTarget = resultParameterRow.SourceParameterTarget;
		TargetTarget = resultParameterRow.TargetParameterTarget;
		TargetDifference = resultParameterRow.ParameterTargetDifference;
		TargetDifferencePerc = resultParameterRow.ParameterTargetDifferencePerc;
		SourceMinimum = resultParameterRow.SourceParameterMinimum;
		TargetMinimum = resultParameterRow.TargetParameterMinimum;
		MinimumDifference = resultParameterRow.ParameterMinimumDifference;
		MinimumDifferencePerc = resultParameterRow.ParameterMinimumDifferencePerc;
		SourceMaximum = resultParameterRow.SourceParameterMaximum;
		TargetMaximum = resultParameterRow.TargetParameterMaximum;
		MaximumDifference = resultParameterRow.ParameterMaximumDifference;
		MaximumDifferencePerc = resultParameterRow.ParameterMaximumDifferencePerc;
		SetHierarchicalKey();
	}

	public CompareRecipeOverviewRow(CompareRecipePriceRow priceRow)
	{
		// Only the tab name and the four price columns are set. Id, MaterialTypeName and NodeId
		// keep their defaults, so two price rows built here would share the same key.
		SourceTabName = CompareRecipeOverviewSourceTab.Price.Name;
		SourceTotalPrice = priceRow.SourceTotalPrice;
		TargetTotalPrice = priceRow.TargetTotalPrice;
		TotalPriceDifference = priceRow.Difference;
		TotalPriceDifferencePerc = priceRow.DifferencePerc;
		SetHierarchicalKey();
	}

	public CompareRecipeOverviewRow(CompareRecipeExternalConstraintRow externalConstraintRow, string sourceTab, int numberOfDecimals)
	{
		// The tab name comes from the caller, so this one constructor serves every tab that shows
		// external constraint rows. MaterialTypeName is not set.
		SourceTabName = sourceTab;
		DataType = NorrorelDataType.Numeric;
		NumberOfDecimals = numberOfDecimals;
		Id = externalConstraintRow.Id;
		Code = externalConstraintRow.Code;
		Description = externalConstraintRow.Description;
		ExtendedDescription = externalConstraintRow.ExtendedDescription;
		SourceTranslatedConstraintType = externalConstraintRow.SourceTranslatedConstraintType;
		TargetTranslatedConstraintType = externalConstraintRow.TargetTranslatedConstraintType;
		SourceIngoingWeight = externalConstraintRow.SourceVisualAmountAbsoluteMain;
		TargetIngoingWeight = externalConstraintRow.TargetVisualAmountAbsoluteMain;
		IngoingWeightDifference = externalConstraintRow.VisualAmountAbsoluteMainDifference;
		IngoingWeightDifferencePerc = externalConstraintRow.VisualAmountAbsoluteMainDifferencePerc;
		SourceVisualAmountPercentageMain = externalConstraintRow.SourceVisualAmountPercentageMain;
		TargetVisualAmountPercentageMain = externalConstraintRow.TargetVisualAmountPercentageMain;
		VisualAmountPercentageMainDifference = externalConstraintRow.VisualAmountPercentageMainDifference;
		VisualAmountPercentageMainDifferencePerc = externalConstraintRow.VisualAmountPercentageMainDifferencePerc;
		// Only this constructor fills the ingredients-used columns.
		SourceIngredientsUsed = externalConstraintRow.SourceIngredientsUsed;
		TargetIngredientsUsed = externalConstraintRow.TargetIngredientsUsed;
		IngredientsUsedDifference = externalConstraintRow.IngredientsUsedDifference;
		IngredientsUsedDifferencePerc = externalConstraintRow.IngredientsUsedDifferencePerc;
		SourceMinimum = externalConstraintRow.SourceVisualMinimum;
		TargetMinimum = externalConstraintRow.TargetVisualMinimum;
		MinimumDifference = externalConstraintRow.VisualMinimumDifference;
		MinimumDifferencePerc = externalConstraintRow.VisualMinimumDifferencePerc;
		SourceMaximum = externalConstraintRow.SourceVisualMaximum;
		TargetMaximum = externalConstraintRow.TargetVisualMaximum;
		MaximumDifference = externalConstraintRow.VisualMaximumDifference;
		MaximumDifferencePerc = externalConstraintRow.VisualMaximumDifferencePerc;
		SourceLowerLimit = externalConstraintRow.SourceVisualLowerLimit;
		TargetLowerLimit = externalConstraintRow.TargetVisualLowerLimit;
		LowerLimitDifference = externalConstraintRow.VisualLowerLimitDifference;
		LowerLimitDifferencePerc = externalConstraintRow.VisualLowerLimitDifferencePerc;
		SourceUpperLimit = externalConstraintRow.SourceVisualUpperLimit;
		TargetUpperLimit = externalConstraintRow.TargetVisualUpperLimit;
		UpperLimitDifference = externalConstraintRow.VisualUpperLimitDifference;
		UpperLimitDifferencePerc = externalConstraintRow.VisualUpperLimitDifferencePerc;
		SourceSwingMinimum = externalConstraintRow.SourceVisualSwingMinimum;
		TargetSwingMinimum = externalConstraintRow.TargetVisualSwingMinimum;
		SwingMinimumDifference = externalConstraintRow.VisualSwingMinimumDifference;
		SwingMinimumDifferencePerc = externalConstraintRow.VisualSwingMinimumDifferencePerc;
		SourceSwingMaximum = externalConstraintRow.SourceVisualSwingMaximum;
		TargetSwingMaximum = externalConstraintRow.TargetVisualSwingMaximum;
		SwingMaximumDifference = externalConstraintRow.VisualSwingMaximumDifference;
		SwingMaximumDifferencePerc = externalConstraintRow.VisualSwingMaximumDifferencePerc;
		SetHierarchicalKey();
	}

	public CompareRecipeOverviewRow(CompareRecipeDeclarationRow declarationRow, int numberOfDecimals)
	{
		SourceTabName = DeviationOverviewSourceTab.Declaration.Name;
		DataType = NorrorelDataType.Numeric;
		NumberOfDecimals = numberOfDecimals;
		// This constructor builds its own keys and never calls SetHierarchicalKey.
		IsHierarchical = true;
		// The four ids must be set before the key joins below read them. Each assignment also
		// notifies the matching list object property.
		LabelDefinitionId = declarationRow.LabelDefinitionId;
		DeclarationSetId = declarationRow.DeclarationSetId;
		LayoutComponentId = declarationRow.LayoutComponentId;
		AlternativeSetId = declarationRow.AlternativeSetId;
		// Appends the four label context ids to the declaration row's key, so the same material
		// under another label definition, declaration set, alternative set or layout component
		// gets its own key. The parent key below uses the same four ids in the same order; if the
		// two joins drift apart, children stop matching their parent.
		HierarchicalKey = string.Join(Constants.DOMAINKEYSEPARATOR, declarationRow.HierarchicalKey, LabelDefinitionId, DeclarationSetId, AlternativeSetId, LayoutComponentId);
		// A non-null parent key gets the same suffix as the row key. That way a child row built from the
		// same label context still points at a parent key that exists in this tree, not at the
		// bare key from the declaration row.
		ParentHierarchicalKey = declarationRow.ParentHierarchicalKey == null ? null : string.Join(Constants.DOMAINKEYSEPARATOR, declarationRow.ParentHierarchicalKey, LabelDefinitionId, DeclarationSetId, AlternativeSetId, LayoutComponentId);
		// The material id becomes Id. Code, Site and the other descriptive fields stay null for
		// declaration rows.
		Id = declarationRow.MaterialId;
		MaterialTypeName = declarationRow.MaterialTypeName;
		Description = declarationRow.Description;
		FullAllergenHighlight = declarationRow.FullAllergenHighlight;
		QuidRuleName = declarationRow.QuidRuleName;
		SourceValue = declarationRow.SourceValue;
		TargetValue = declarationRow.TargetValue;
		ValueDifference = declarationRow.ValueDifference;
		ValueDifferencePerc = declarationRow.ValueDifferencePerc;
		SourceTarget = declarationRow.SourceTarget;
		TargetTarget = declarationRow.TargetTarget;
		TargetDifference = declarationRow.TargetDifference;
		TargetDifferencePerc = declarationRow.TargetDifferencePerc;
		// For the rehydrated QUID rule, the rehydrated minimum and maximum go to the
		// NonWaterRehydrated columns and the plain Minimum and Maximum stay null. So for such rows
		// HasAnyValues finds nothing under the minimum and maximum flags. Any other rule fills the
		// plain columns instead.
		if (QuidRuleName == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name)
		{
			SourcePercentRehydrated = declarationRow.SourceRehydratedValue;
			TargetPercentRehydrated = declarationRow.TargetRehydratedValue;
			PercentRehydratedDifference = declarationRow.RehydratedValueDifference;
			PercentRehydratedDifferencePerc = declarationRow.RehydratedValueDifferencePerc;
			SourceNonWaterRehydratedMinimum = declarationRow.SourceRehydratedMinimum;
			TargetNonWaterRehydratedMinimum = declarationRow.TargetRehydratedMinimum;
			NonWaterRehydratedMinimumDifference = declarationRow.RehydratedMinimumDifference;
			NonWaterRehydratedMinimumDifferencePerc = declarationRow.RehydratedMinimumDifferencePerc;
			SourceNonWaterRehydratedMaximum = declarationRow.SourceRehydratedMaximum;
			TargetNonWaterRehydratedMaximum = declarationRow.TargetRehydratedMaximum;
			NonWaterRehydratedMaximumDifference = declarationRow.RehydratedMaximumDifference;
			NonWaterRehydratedMaximumDifferencePerc = declarationRow.RehydratedMaximumDifferencePerc;
		}
		else
		{
			SourceMinimum = declarationRow.SourceMinimum;
			TargetMinimum = declarationRow.TargetMinimum;
			MinimumDifference = declarationRow.MinimumDifference;
			MinimumDifferencePerc = declarationRow.MinimumDifferencePerc;
			SourceMaximum = declarationRow.SourceMaximum;
			TargetMaximum = declarationRow.TargetMaximum;
			MaximumDifference = declarationRow.MaximumDifference;
			MaximumDifferencePerc = declarationRow.MaximumDifferencePerc;
		}
		// The non-water columns are copied for every QUID rule, outside the branch above.
		SourcePercentNonWater = declarationRow.SourceNonWater;
		TargetPercentNonWater = declarationRow.TargetNonWater;
		PercentNonWaterDifference = declarationRow.NonWaterDifference;
		PercentNonWaterDifferencePerc = declarationRow.NonWaterDifferencePerc;
		SourcePercentNonWaterValue = declarationRow.SourceNonWaterValue;
		TargetPercentNonWaterValue = declarationRow.TargetNonWaterValue;
		PercentNonWaterValueDifference = declarationRow.NonWaterValueDifference;
		PercentNonWaterValueDifferencePerc = declarationRow.NonWaterValueDifferencePerc;
		SourceNonWaterValueMinimum = declarationRow.SourceNonWaterValueMinimum;
		TargetNonWaterValueMinimum = declarationRow.TargetNonWaterValueMinimum;
		NonWaterValueMinimumDifference = declarationRow.NonWaterValueMinimumDifference;
		NonWaterValueMinimumDifferencePerc = declarationRow.NonWaterValueMinimumDifferencePerc;
		SourceNonWaterValueMaximum = declarationRow.SourceNonWaterValueMaximum;
		TargetNonWaterValueMaximum = declarationRow.TargetNonWaterValueMaximum;
		NonWaterValueMaximumDifference = declarationRow.NonWaterValueMaximumDifference;
		NonWaterValueMaximumDifferencePerc = declarationRow.NonWaterValueMaximumDifferencePerc;
		// Assigning these raises HasPriorities along with each dictionary's own notification.
		SourcePriorities = declarationRow.SourcePriorities;
		TargetPriorities = declarationRow.TargetPriorities;
	}

	/// <summary>
	/// Key parts are joined in a fixed order. The parent key, when present, is the first segment,
	/// so a child's key starts with its parent's key. None of the constructors set a parent key
	/// before calling this, so a caller that sets ParentHierarchicalKey afterwards has to call this
	/// again to prefix it.
	/// </summary>
	public void SetHierarchicalKey()
	{
		if (ParentHierarchicalKey == null)
		{
			HierarchicalKey = string.Join(Constants.DOMAINKEYSEPARATOR, MaterialTypeName, Id, ConstraintTypeDisplayValue, NodeId, SourceTabName);
			return;
		}
		HierarchicalKey = string.Join(Constants.DOMAINKEYSEPARATOR, ParentHierarchicalKey, MaterialTypeName, Id, ConstraintTypeDisplayValue, NodeId, SourceTabName);
	}

	/// <summary>
	/// Returns true as soon as one shown column has a value on either side. A column counts only
	/// when its flag is set. Object columns are tested against null and nullable columns with
	/// HasValue. For example, with only isPriceVisible set, a price row with SourceTotalPrice 12.5
	/// gives true, while an analysis row gives false because it never fills prices.
	/// </summary>
	public bool HasAnyValues(bool isIngoingWeightVisible, bool isPercentBatchVisible, bool isValueVisible, bool isTargetVisible, bool isIngoingWeightRatioVisible, bool isIngredientsUsedVisible, bool isMinimumVisible, bool isMaximumVisible, bool isLowerLimitVisible, bool isUpperLimitVisible, bool isSwingMinVisible, bool isSwingMaxVisible, bool isPriceVisible)
	{
		if (isIngoingWeightVisible && (SourceIngoingWeight.HasValue || TargetIngoingWeight.HasValue))
		{
			return true;
		}
		if (isPercentBatchVisible && (SourceVisualAmountPercentageMain.HasValue || TargetVisualAmountPercentageMain.HasValue))
		{
			return true;
		}
		if (isValueVisible && (SourceValue != null || TargetValue != null))
		{
			return true;
		}
		if (isTargetVisible && (SourceTarget != null || TargetTarget != null))
		{
			return true;
		}
		if (isIngoingWeightRatioVisible && (SourceIngoingWeightRatio.HasValue || TargetIngoingWeightRatio.HasValue))
		{
			return true;
		}
		if (isIngredientsUsedVisible && (SourceIngredientsUsed.HasValue || TargetIngredientsUsed.HasValue))
		{
			return true;
		}
		if (isMinimumVisible && (SourceMinimum != null || TargetMinimum != null))
		{
			return true;
		}
		if (isMaximumVisible && (SourceMaximum != null || TargetMaximum != null))
		{
			return true;
		}
		if (isLowerLimitVisible && (SourceLowerLimit.HasValue || TargetLowerLimit.HasValue))
		{
			return true;
		}
		if (isUpperLimitVisible && (SourceUpperLimit.HasValue || TargetUpperLimit.HasValue))
		{
			return true;
		}
		if (isSwingMinVisible && (SourceSwingMinimum.HasValue || TargetSwingMinimum.HasValue))
		{
			return true;
		}
		if (isSwingMaxVisible && (SourceSwingMaximum.HasValue || TargetSwingMaximum.HasValue))
		{
			return true;
		}
		if (isPriceVisible && (SourceTotalPrice.HasValue || TargetTotalPrice.HasValue))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Checks the same thirteen columns through HasDifferenceValue, passing each flag and
	/// difference value. The chained negations with &amp;&amp; are an OR over the columns: the
	/// first twelve are tried in order, and the price check only decides the result when all twelve
	/// are false. Every column is judged with the compositionDecimals argument rather than this
	/// row's NumberOfDecimals, and percentage differences are not consulted.
	/// </summary>
	public bool HasAnyDifference(bool isIngoingWeightVisible, bool isPercentBatchVisible, bool isValueVisible, bool isTargetVisible, bool isIngoingWeightRatioVisible, bool isIngredientsUsedVisible, bool isMinimumVisible, bool isMaximumVisible, bool isLowerLimitVisible, bool isUpperLimitVisible, bool isSwingMinVisible, bool isSwingMaxVisible, bool isPriceVisible, int compositionDecimals)
	{
		if (!HasDifferenceValue(isIngoingWeightVisible, IngoingWeightDifference, compositionDecimals) && !HasDifferenceValue(isPercentBatchVisible, VisualAmountPercentageMainDifference, compositionDecimals) && !HasDifferenceValue(isValueVisible, ValueDifference, compositionDecimals) && !HasDifferenceValue(isTargetVisible, TargetDifference, compositionDecimals) && !HasDifferenceValue(isIngoingWeightRatioVisible, IngoingWeightRatioDifference, compositionDecimals) && !HasDifferenceValue(isIngredientsUsedVisible, IngredientsUsedDifference, compositionDecimals) && !HasDifferenceValue(isMinimumVisible, MinimumDifference, compositionDecimals) && !HasDifferenceValue(isMaximumVisible, MaximumDifference, compositionDecimals) && !HasDifferenceValue(isLowerLimitVisible, LowerLimitDifference, compositionDecimals) && !HasDifferenceValue(isUpperLimitVisible, UpperLimitDifference, compositionDecimals) && !HasDifferenceValue(isSwingMinVisible, SwingMinimumDifference, compositionDecimals) && !HasDifferenceValue(isSwingMaxVisible, SwingMaximumDifference, compositionDecimals))
		{
			return HasDifferenceValue(isPriceVisible, TotalPriceDifference, compositionDecimals);
		}
		return true;
	}
}
