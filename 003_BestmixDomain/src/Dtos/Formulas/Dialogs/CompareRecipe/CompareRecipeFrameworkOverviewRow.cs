/*
 * Holds one row of a recipe-versus-framework comparison overview, built either from a composition
 * row or from an analysis row so both can be shown in one list. Each constructor copies the source
 * and framework limits (minimum, maximum, lower and upper limit) and their differences, tags the
 * row with its source tab, and then builds HierarchicalKey from the copied fields. Property
 * setters raise NotifyOfPropertyChange; the text, id and difference setters do so only on a real
 * change, while the source and framework value setters notify on every assignment. HasAnyValues
 * and HasAnyDifferences let a caller filter rows by the visible column groups. FindAllParents
 * walks ParentId links through a row collection to collect a row's ancestors.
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
using Newtonsoft.Json;
using static Bestmix.Domain.Helpers.CompareDifferenceHelper;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

public partial class CompareRecipeFrameworkOverviewRow : OverwritableObject, IHierarchicalTreeListViewItem
{
	private bool isValuesParentShown;

	/// <summary>
	/// Prefixed to the row's own key by SetHierarchicalKey when not null; neither data constructor
	/// sets it, so it must be assigned and SetHierarchicalKey called again to nest a row under a
	/// parent key.
	/// </summary>
	private string? parentHierarchicalKey;

	/// <summary>
	/// Written by SetHierarchicalKey from the material type, id, constraint type, node id and tab
	/// name, or directly through the public setter.
	/// </summary>
	private string? hierarchicalKey;

	/// <summary>
	/// Tree identity used by FindAllParents; ParentId of another row holds this value. Only the
	/// composition constructor sets it, so analysis rows keep 0.
	/// </summary>
	private int nodeId;

	/// <summary>
	/// Set to true by the composition constructor only; analysis rows stay false.
	/// </summary>
	private bool isHierarchical;

	/// <summary>
	/// Null marks a root row; FindAllParents stops climbing at the first row whose ParentId is
	/// null.
	/// </summary>
	private int? parentId;

	private int id;

	private string? materialTypeName;

	private string? sourceTabName;

	private string? code;

	private string? description;

	private string? extendedDescription;

	private string? site;

	private string? customer;

	private string? status;

	private int? version;

	private string? unitDescription;

	private string? constraintTypeDisplayValue;

	/// <summary>
	/// Precision passed to HasDifferenceValue for every difference check in HasAnyDifferences.
	/// </summary>
	private int numberOfDecimals;

	private string? frameworkDisplayValue;

	private string? sourceTranslatedConstraintType;

	private string? frameworkTranslatedConstraintType;

	/// <summary>
	/// Filled only by the analysis constructor; HasAnyValues reads it together with
	/// sourceProductValue when the analysis column is visible.
	/// </summary>
	private double? sourceValue;

	private double? sourceProductValue;

	private double? sourceVisualMinimum;

	private double? sourceVisualMaximum;

	private double? sourceVisualLowerLimit;

	private double? sourceVisualUpperLimit;

	private double? frameworkVisualMinimum;

	private double? frameworkVisualMaximum;

	private double? frameworkVisualLowerLimit;

	private double? frameworkVisualUpperLimit;

	private bool isDifferenceParentShown;

	/// <summary>
	/// Differences and percentages are copied from the source row, not computed here;
	/// HasAnyDifferences reads only the four absolute differences, never the percentage fields.
	/// </summary>
	private double? visualMinimumDifference;

	private double? visualMinimumDifferencePerc;

	private double? visualMaximumDifference;

	private double? visualMaximumDifferencePerc;

	private double? visualLowerLimitDifference;

	private double? visualLowerLimitDifferencePerc;

	private double? visualUpperLimitDifference;

	private double? visualUpperLimitDifferencePerc;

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

	/// <summary>
	/// Marked for Newtonsoft.Json so deserialization starts from an empty row and fills it through
	/// the public setters; SetHierarchicalKey is not run here, so HierarchicalKey comes from the
	/// serialized data.
	/// </summary>
	[JsonConstructor]
	public CompareRecipeFrameworkOverviewRow()
	{
	}

	/// <summary>
	/// Returns true at the first visible column group that holds a value on either side, and false
	/// when every flag is false. A hidden group is skipped even if filled. The analysis group
	/// checks only the two source values. Example: isMinimumVisible true, SourceVisualMinimum null,
	/// FrameworkVisualMinimum 5 gives true; the same row with isMinimumVisible false and the other
	/// groups empty gives false.
	/// </summary>
	public bool HasAnyValues(bool isAnalysisVisible, bool isMinimumVisible, bool isMaximumVisible, bool isLowerLimitVisible, bool isUpperLimitVisible)
	{
		if (isAnalysisVisible && (SourceValue.HasValue || SourceProductValue.HasValue))
		{
			return true;
		}
		if (isMinimumVisible && (SourceVisualMinimum.HasValue || FrameworkVisualMinimum.HasValue))
		{
			return true;
		}
		if (isMaximumVisible && (SourceVisualMaximum.HasValue || FrameworkVisualMaximum.HasValue))
		{
			return true;
		}
		if (isLowerLimitVisible && (SourceVisualLowerLimit.HasValue || FrameworkVisualLowerLimit.HasValue))
		{
			return true;
		}
		if (isUpperLimitVisible && (SourceVisualUpperLimit.HasValue || FrameworkVisualUpperLimit.HasValue))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Finds this row's entry in rows by NodeId rather than by reference, then climbs ParentId
	/// links, nearest ancestor first. Example: C (NodeId 3, ParentId 2), B (2, ParentId 1), A (1,
	/// null) gives [B, A] for C. If this row's NodeId is absent, the result is empty; with
	/// duplicate NodeIds the first match wins. ParentId links must not form a cycle, or the loop
	/// never ends.
	/// </summary>
	public List<CompareRecipeFrameworkOverviewRow> FindAllParents(CompareRecipeFrameworkOverviewRowCollection rows)
	{
		List<CompareRecipeFrameworkOverviewRow> list = new List<CompareRecipeFrameworkOverviewRow>();
		CompareRecipeFrameworkOverviewRow compareRecipeFrameworkOverviewRow = rows.FirstOrDefault((CompareRecipeFrameworkOverviewRow r) => r.NodeId == NodeId);
		while (compareRecipeFrameworkOverviewRow != null && compareRecipeFrameworkOverviewRow.ParentId.HasValue)
		{
			// The lambda reads the loop variable when FirstOrDefault runs, so each lookup uses the
			// ParentId of the row reached so far.
			CompareRecipeFrameworkOverviewRow compareRecipeFrameworkOverviewRow2 = rows.FirstOrDefault((CompareRecipeFrameworkOverviewRow r) => r.NodeId == compareRecipeFrameworkOverviewRow.ParentId.Value);
			if (compareRecipeFrameworkOverviewRow2 == null)
			{
				// A ParentId pointing outside the collection ends the walk, returning the
				// ancestors found so far.
				break;
			}

			list.Add(compareRecipeFrameworkOverviewRow2);
			compareRecipeFrameworkOverviewRow = compareRecipeFrameworkOverviewRow2;
		}

		return list;
	}

	/// <summary>
	/// Decimals come from the argument, so all composition rows share one precision.
	/// UnitDescription, ConstraintTypeDisplayValue, SourceValue and SourceProductValue stay null,
	/// so HasAnyValues ignores these rows for the analysis column.
	/// </summary>
	public CompareRecipeFrameworkOverviewRow(CompareRecipeFrameworkCompositionRow compositionRow, int compositionDecimals)
	{
		SourceTabName = CompareRecipeOverviewSourceTab.Composition.Name;
		NumberOfDecimals = compositionDecimals;
		NodeId = compositionRow.NodeId;
		ParentId = compositionRow.ParentId;
		IsHierarchical = true;
		Id = compositionRow.Id;
		MaterialTypeName = compositionRow.MaterialTypeName;
		Code = compositionRow.Code;
		Site = compositionRow.Site;
		Customer = compositionRow.Customer;
		Status = compositionRow.Status;
		Description = compositionRow.Description;
		ExtendedDescription = compositionRow.ExtendedDescription;
		Version = compositionRow.Version;
		SourceVisualMinimum = compositionRow.SourceVisualMinimum;
		FrameworkVisualMinimum = compositionRow.FrameworkVisualMinimum;
		VisualMinimumDifference = compositionRow.VisualMinimumDifference;
		VisualMinimumDifferencePerc = compositionRow.VisualMinimumDifferencePerc;
		SourceVisualMaximum = compositionRow.SourceVisualMaximum;
		FrameworkVisualMaximum = compositionRow.FrameworkVisualMaximum;
		VisualMaximumDifference = compositionRow.VisualMaximumDifference;
		VisualMaximumDifferencePerc = compositionRow.VisualMaximumDifferencePerc;
		SourceVisualLowerLimit = compositionRow.SourceVisualLowerLimit;
		FrameworkVisualLowerLimit = compositionRow.FrameworkVisualLowerLimit;
		VisualLowerLimitDifference = compositionRow.VisualLowerLimitDifference;
		VisualLowerLimitDifferencePerc = compositionRow.VisualLowerLimitDifferencePerc;
		SourceVisualUpperLimit = compositionRow.SourceVisualUpperLimit;
		FrameworkVisualUpperLimit = compositionRow.FrameworkVisualUpperLimit;
		VisualUpperLimitDifference = compositionRow.VisualUpperLimitDifference;
		VisualUpperLimitDifferencePerc = compositionRow.VisualUpperLimitDifferencePerc;
		SourceTranslatedConstraintType = compositionRow.SourceTranslatedConstraintType;
		FrameworkTranslatedConstraintType = compositionRow.FrameworkTranslatedConstraintType;
		FrameworkDisplayValue = compositionRow.FrameworkDisplayValue;
		// Must run after every field it reads is copied; called earlier, the key would contain
		// default values such as an Id of 0.
		SetHierarchicalKey();
	}

	/// <summary>
	/// Nutrient fields fill Id, Code and descriptions; MaterialTypeName, NodeId and ParentId are
	/// not set, so the row is a flat root with NodeId 0, and the translated constraint types stay
	/// null.
	/// </summary>
	public CompareRecipeFrameworkOverviewRow(CompareRecipeFrameworkAnalysisRow analysisRow)
	{
		SourceTabName = CompareRecipeOverviewSourceTab.Analysis.Name;
		Id = analysisRow.NutrientId;
		Code = analysisRow.NutrientCode;
		Description = analysisRow.NutrientDescription;
		ExtendedDescription = analysisRow.NutrientExtendedDescription;
		UnitDescription = analysisRow.NutrientUnitName;
		ConstraintTypeDisplayValue = analysisRow.ConstraintTypeDisplayValue;
		NumberOfDecimals = analysisRow.NumberOfDecimals;
		SourceValue = analysisRow.SourceValue;
		SourceProductValue = analysisRow.SourceProductValue;
		SourceVisualMinimum = analysisRow.SourceVisualMinimum;
		FrameworkVisualMinimum = analysisRow.FrameworkVisualMinimum;
		VisualMinimumDifference = analysisRow.VisualMinimumDifference;
		VisualMinimumDifferencePerc = analysisRow.VisualMinimumDifferencePerc;
		SourceVisualMaximum = analysisRow.SourceVisualMaximum;
		FrameworkVisualMaximum = analysisRow.FrameworkVisualMaximum;
		VisualMaximumDifference = analysisRow.VisualMaximumDifference;
		VisualMaximumDifferencePerc = analysisRow.VisualMaximumDifferencePerc;
		SourceVisualLowerLimit = analysisRow.SourceVisualLowerLimit;
		FrameworkVisualLowerLimit = analysisRow.FrameworkVisualLowerLimit;
		VisualLowerLimitDifference = analysisRow.VisualLowerLimitDifference;
		VisualLowerLimitDifferencePerc = analysisRow.VisualLowerLimitDifferencePerc;
		SourceVisualUpperLimit = analysisRow.SourceVisualUpperLimit;
		FrameworkVisualUpperLimit = analysisRow.FrameworkVisualUpperLimit;
		VisualUpperLimitDifference = analysisRow.VisualUpperLimitDifference;
		VisualUpperLimitDifferencePerc = analysisRow.VisualUpperLimitDifferencePerc;
		FrameworkDisplayValue = analysisRow.FrameworkDisplayValue;
		// The key still differs from a composition row with the same Id because SourceTabName and
		// usually ConstraintTypeDisplayValue differ, and the material type segment is empty.
		SetHierarchicalKey();
	}

	public string? ParentHierarchicalKey
	{
		get
		{
			return parentHierarchicalKey;
		}
		set
		{
			// Ordinal comparison, so a change from "a" to "A" counts and notifies; null to null
			// does not.
			if (!string.Equals(parentHierarchicalKey, value, StringComparison.Ordinal))
			{
				parentHierarchicalKey = value;
				NotifyOfPropertyChange("ParentHierarchicalKey");
			}
		}
	}

	public string? HierarchicalKey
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
			if (nodeId != value)
			{
				nodeId = value;
				NotifyOfPropertyChange("NodeId");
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

	public int? ParentId
	{
		get
		{
			return parentId;
		}
		set
		{
			if (parentId != value)
			{
				parentId = value;
				NotifyOfPropertyChange("ParentId");
			}
		}
	}

	/// <summary>
	/// Nothing calls this again when an input property changes, so after setting
	/// ParentHierarchicalKey, Id or NodeId the caller must call it to keep the key current.
	/// string.Join writes a null part as an empty segment. Example: material type M, Id 7, no
	/// constraint type, NodeId 3, tab T give M, 7, an empty segment, 3 and T joined by
	/// Constants.DOMAINKEYSEPARATOR; with a parent key, that key comes first, so child keys extend
	/// their parent's key.
	/// </summary>
	public void SetHierarchicalKey()
	{
		if (ParentHierarchicalKey == null)
		{
			HierarchicalKey = string.Join(Constants.DOMAINKEYSEPARATOR, MaterialTypeName, Id, ConstraintTypeDisplayValue, NodeId, SourceTabName);
		}
		else
		{
			HierarchicalKey = string.Join(Constants.DOMAINKEYSEPARATOR, ParentHierarchicalKey, MaterialTypeName, Id, ConstraintTypeDisplayValue, NodeId, SourceTabName);
		}
	}

	/// <summary>
	/// Domain key field 1, followed by MaterialTypeName as 2 and SourceTabName as 3.
	/// </summary>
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
	public string? MaterialTypeName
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
	public string? SourceTabName
	{
		get
		{
			return sourceTabName;
		}
		set
		{
			if (!string.Equals(sourceTabName, value, StringComparison.Ordinal))
			{
				sourceTabName = value;
				// SourceTab is computed from this name, so its change is raised too; without it,
				// anything bound to SourceTab would keep the old tab.
				NotifyOfPropertyChange("SourceTab");
				NotifyOfPropertyChange("SourceTabName");
			}
		}
	}

	/// <summary>
	/// Looked up by name on every read and left out of JSON, since SourceTabName already carries
	/// the same information.
	/// </summary>
	[JsonIgnore]
	public CompareRecipeOverviewSourceTab SourceTab => NorrorelEnum.GetByName<CompareRecipeOverviewSourceTab>(SourceTabName);

	public string? Code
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

	public string? Description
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

	public string? ExtendedDescription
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

	public string? Site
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

	public string? Customer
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

	public string? Status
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

	public string? UnitDescription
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

	public string? ConstraintTypeDisplayValue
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

	public int NumberOfDecimals
	{
		get
		{
			return numberOfDecimals;
		}
		set
		{
			if (numberOfDecimals != value)
			{
				numberOfDecimals = value;
				NotifyOfPropertyChange("NumberOfDecimals");
			}
		}
	}

	public string? FrameworkDisplayValue
	{
		get
		{
			return frameworkDisplayValue;
		}
		set
		{
			if (!string.Equals(frameworkDisplayValue, value, StringComparison.Ordinal))
			{
				frameworkDisplayValue = value;
				NotifyOfPropertyChange("FrameworkDisplayValue");
			}
		}
	}

	public string? SourceTranslatedConstraintType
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

	public string? FrameworkTranslatedConstraintType
	{
		get
		{
			return frameworkTranslatedConstraintType;
		}
		set
		{
			if (!string.Equals(frameworkTranslatedConstraintType, value, StringComparison.Ordinal))
			{
				frameworkTranslatedConstraintType = value;
				NotifyOfPropertyChange("FrameworkTranslatedConstraintType");
			}
		}
	}

	public double? SourceValue
	{
		get
		{
			return sourceValue;
		}
		// These value setters notify on every assignment, even when the value is unchanged, unlike
		// the difference setters further down.
		set
		{
			sourceValue = value;
			NotifyOfPropertyChange("SourceValue");
		}
	}

	public double? SourceProductValue
	{
		get
		{
			return sourceProductValue;
		}
		set
		{
			sourceProductValue = value;
			NotifyOfPropertyChange("SourceProductValue");
		}
	}

	public double? SourceVisualMinimum
	{
		get
		{
			return sourceVisualMinimum;
		}
		set
		{
			sourceVisualMinimum = value;
			NotifyOfPropertyChange("SourceVisualMinimum");
		}
	}

	public double? SourceVisualMaximum
	{
		get
		{
			return sourceVisualMaximum;
		}
		set
		{
			sourceVisualMaximum = value;
			NotifyOfPropertyChange("SourceVisualMaximum");
		}
	}

	public double? SourceVisualLowerLimit
	{
		get
		{
			return sourceVisualLowerLimit;
		}
		set
		{
			sourceVisualLowerLimit = value;
			NotifyOfPropertyChange("SourceVisualLowerLimit");
		}
	}

	public double? SourceVisualUpperLimit
	{
		get
		{
			return sourceVisualUpperLimit;
		}
		set
		{
			sourceVisualUpperLimit = value;
			NotifyOfPropertyChange("SourceVisualUpperLimit");
		}
	}

	public double? FrameworkVisualMinimum
	{
		get
		{
			return frameworkVisualMinimum;
		}
		set
		{
			frameworkVisualMinimum = value;
			NotifyOfPropertyChange("FrameworkVisualMinimum");
		}
	}

	public double? FrameworkVisualMaximum
	{
		get
		{
			return frameworkVisualMaximum;
		}
		set
		{
			frameworkVisualMaximum = value;
			NotifyOfPropertyChange("FrameworkVisualMaximum");
		}
	}

	public double? FrameworkVisualLowerLimit
	{
		get
		{
			return frameworkVisualLowerLimit;
		}
		set
		{
			frameworkVisualLowerLimit = value;
			NotifyOfPropertyChange("FrameworkVisualLowerLimit");
		}
	}

	public double? FrameworkVisualUpperLimit
	{
		get
		{
			return frameworkVisualUpperLimit;
		}
		set
		{
			frameworkVisualUpperLimit = value;
			NotifyOfPropertyChange("FrameworkVisualUpperLimit");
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
	/// Checks minimum, maximum, lower and upper limit in that order and returns true at the first
	/// group HasDifferenceValue accepts; the nested form is the same as OR-ing all four. The
	/// visibility flag and NumberOfDecimals are handed to that helper, which decides how a hidden
	/// column or a small difference counts.
	/// </summary>
	public bool HasAnyDifferences(bool isMinimumVisible, bool isMaximumVisible, bool isLowerLimitVisible, bool isUpperLimitVisible)
	{
		if (!HasDifferenceValue(isMinimumVisible, VisualMinimumDifference, NumberOfDecimals) && !HasDifferenceValue(isMaximumVisible, VisualMaximumDifference, NumberOfDecimals) && !HasDifferenceValue(isLowerLimitVisible, VisualLowerLimitDifference, NumberOfDecimals))
		{
			return HasDifferenceValue(isUpperLimitVisible, VisualUpperLimitDifference, NumberOfDecimals);
		}

		return true;
	}

	public double? VisualMinimumDifference
	{
		get
		{
			return visualMinimumDifference;
		}
		set
		{
			// Nullable.Equals counts two nulls as equal and null versus a number as different; it
			// uses double.Equals, so assigning NaN over NaN raises no notification.
			if (!Nullable.Equals(visualMinimumDifference, value))
			{
				visualMinimumDifference = value;
				NotifyOfPropertyChange("VisualMinimumDifference");
			}
		}
	}

	public double? VisualMinimumDifferencePerc
	{
		get
		{
			return visualMinimumDifferencePerc;
		}
		set
		{
			if (!Nullable.Equals(visualMinimumDifferencePerc, value))
			{
				visualMinimumDifferencePerc = value;
				NotifyOfPropertyChange("VisualMinimumDifferencePerc");
			}
		}
	}

	public double? VisualMaximumDifference
	{
		get
		{
			return visualMaximumDifference;
		}
		set
		{
			// Same change check as the minimum difference: only a real change, including to or
			// from null, raises the notification.
			if (!Nullable.Equals(visualMaximumDifference, value))
			{
				visualMaximumDifference = value;
				NotifyOfPropertyChange("VisualMaximumDifference");
			}
		}
	}

	public double? VisualMaximumDifferencePerc
	{
		get
		{
			return visualMaximumDifferencePerc;
		}
		set
		{
			if (!Nullable.Equals(visualMaximumDifferencePerc, value))
			{
				visualMaximumDifferencePerc = value;
				NotifyOfPropertyChange("VisualMaximumDifferencePerc");
			}
		}
	}

	public double? VisualLowerLimitDifference
	{
		get
		{
			return visualLowerLimitDifference;
		}
		set
		{
			if (!Nullable.Equals(visualLowerLimitDifference, value))
			{
				visualLowerLimitDifference = value;
				NotifyOfPropertyChange("VisualLowerLimitDifference");
			}
		}
	}

	public double? VisualLowerLimitDifferencePerc
	{
		get
		{
			return visualLowerLimitDifferencePerc;
		}
		set
		{
			// Percentage values are kept for display and binding only; no method here uses them in
			// a decision.
			if (!Nullable.Equals(visualLowerLimitDifferencePerc, value))
			{
				visualLowerLimitDifferencePerc = value;
				NotifyOfPropertyChange("VisualLowerLimitDifferencePerc");
			}
		}
	}

	public double? VisualUpperLimitDifference
	{
		get
		{
			return visualUpperLimitDifference;
		}
		set
		{
			// Last of the four differences HasAnyDifferences reaches; it decides the result only
			// when the other three are not accepted.
			if (!Nullable.Equals(visualUpperLimitDifference, value))
			{
				visualUpperLimitDifference = value;
				NotifyOfPropertyChange("VisualUpperLimitDifference");
			}
		}
	}

	public double? VisualUpperLimitDifferencePerc
	{
		get
		{
			return visualUpperLimitDifferencePerc;
		}
		set
		{
			if (!Nullable.Equals(visualUpperLimitDifferencePerc, value))
			{
				visualUpperLimitDifferencePerc = value;
				NotifyOfPropertyChange("VisualUpperLimitDifferencePerc");
			}
		}
	}
}
