/*
 * Holds one row of a hierarchical deviation tree for a declaration item, which is a declaration
 * ingredient, a declaration category or an ingredient, product, product master or recipe shown
 * through its visual material. Each setter returns early when the value is unchanged; otherwise it
 * raises change notifications for itself and for every computed property built from it, so bound
 * views refresh DomainKey, Description, IsChildRow and the deviation columns. Description resolves
 * the list object through SetMaterial on every read. The deviation properties pass a value and a
 * minimum/maximum pair to DeviationReportHelper.CalculateDeviation. HierarchicalKey is not
 * recomputed by any setter, so SetHierarchicalKey must run after the type, ids and parent key are
 * set, before FindAllParents can walk the tree.
 */
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.DomainTypes;


namespace Bestmix.Domain.Dtos.Formulas.Deviation
{
  public class DeviationRecipeDeclarationRow : OverwritableObjectWithListObjects, IHierarchicalTreeListViewItem, IHasCustomRowColor, IHasPriorityViolation
  {
    private int materialId;
    private string materialTypeName;
    private string parentHierarchicalKey;
    private string hierarchicalKey;
    private HierarchicalCompositionItem parent;
    private int? visualMaterialId;
    private ListDeclarationIngredient declarationIngredient;
    private int? declarationCategoryId;
    private ListDeclarationCategory declarationCategory;
    private double? visualValue;
    private double? visualNonHydratedValue;
    private double? visualNonWaterHydratedValue;
    private double? nonWaterValue;
    private double? visualNonWaterMinimum;
    private double? visualNonWaterMaximum;
    private double? nonWaterHydratedValue;
    private double? visualMinimum;
    private double? visualMaximum;
    /// <summary>
    /// Starts as an empty dictionary so HasPriorities, PriorityIndexes and Priority can be read
    /// before any dictionary is assigned.
    /// </summary>
    private Dictionary<int, PriorityData> priorities = new Dictionary<int, PriorityData>();
    private string alternativeSetDescription;
    private bool fullAllergenHighlight;
    private bool priorityViolation;
    private NorrorelColor rowColor;
    private NorrorelColor alternateRowColor;
    private bool isReadOnlyChild;
    private double? displaySequence;
    private bool isExtraConstraintInformationRow;
    private string extraConstraintTypeName;
    private bool isDeviationParentShown;
    private bool isConstraintParentShown;

    public string DomainKey
    {
      get
      {
        // Child rows put the parent key first, so the same material under two parents gets two
        // distinct keys; VisualMaterialId is not part of this key, unlike HierarchicalKey.
        if (this.ParentHierarchicalKey != (string) null)
          return OverwritableObject.CreateDomainKey((object) this.ParentHierarchicalKey, (object) this.MaterialTypeName, (object) this.MaterialId);
          return OverwritableObject.CreateDomainKey((object) this.MaterialTypeName, (object) this.MaterialId);
      }
    }

    /// <summary>Which Id should become the material from the list objects</summary>
    public int MaterialId
    {
      get => this.materialId;
      set
      {
        // HierarchicalKey depends on this id but is not notified here; call SetHierarchicalKey
        // again after changing it.
        if (this.materialId == value)
          return;
        this.materialId = value;
        this.NotifyOfPropertyChange("DomainKey");
        this.NotifyOfPropertyChange("Description");
        this.NotifyOfPropertyChange("MaterialId");
      }
    }

    /// <summary>Which type is to become the Material</summary>
    public string MaterialTypeName
    {
      get => this.materialTypeName;
      set
      {
        // The comparison ignores case, so assigning "recipe" over a stored "Recipe" keeps the old
        // casing and raises nothing, while SetMaterial switches on the exact casing.
        if (string.Equals(this.materialTypeName, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        this.materialTypeName = value;
        this.NotifyOfPropertyChange("DomainKey");
        this.NotifyOfPropertyChange("Description");
        this.NotifyOfPropertyChange("MaterialTypeName");
      }
    }

    public string ParentHierarchicalKey
    {
      get => this.parentHierarchicalKey;
      set
      {
        if (string.Equals(this.parentHierarchicalKey, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        this.parentHierarchicalKey = value;
        this.NotifyOfPropertyChange("DomainKey");
        // IsChildRow is derived only from whether this key is null.
        this.NotifyOfPropertyChange("IsChildRow");
        this.NotifyOfPropertyChange("ParentHierarchicalKey");
      }
    }

    public string HierarchicalKey
    {
      get => this.hierarchicalKey;
      set
      {
        if (string.Equals(this.hierarchicalKey, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        this.hierarchicalKey = value;
        this.NotifyOfPropertyChange("HierarchicalKey");
      }
    }

    /// <summary>
    /// Stelt de HierarchicalKey in indien het om een visuele grondstof handelt.
    /// De visuele grondstof medecomposities zullen namelijk een andere sleutel meegeven.
    /// Voor ouderrij: MaterialTypeName + MaterialId + VisualMaterialId
    /// Voor subrij:   ParentHierarchicalKey + MaterialTypeName + MaterialId + VisualMaterialId
    /// </summary>
    public void SetHierarchicalKey()
    {
      // Parts are joined with DOMAINKEYSEPARATOR: a root Recipe 12 with visual material 7 gives
      // Recipe, 12 and 7 joined by the separator, and a child row of it prefixes its own type, id
      // and optional visual id with that whole key.
      if (this.ParentHierarchicalKey == null)
      {
        if (!this.VisualMaterialId.HasValue)
          this.HierarchicalKey = string.Join(Constants.DOMAINKEYSEPARATOR, this.MaterialTypeName, (object) this.MaterialId);
        else
          this.HierarchicalKey = string.Join(Constants.DOMAINKEYSEPARATOR, this.MaterialTypeName, (object) this.MaterialId, (object) this.VisualMaterialId);
      }
      else if (!this.VisualMaterialId.HasValue)
        this.HierarchicalKey = string.Join(Constants.DOMAINKEYSEPARATOR, this.ParentHierarchicalKey, this.MaterialTypeName, (object) this.MaterialId);
      else
        this.HierarchicalKey = string.Join(Constants.DOMAINKEYSEPARATOR, this.ParentHierarchicalKey, this.MaterialTypeName, (object) this.MaterialId, (object) this.VisualMaterialId);
    }

    public HierarchicalCompositionItem Parent
    {
      get => this.parent;
      set
      {
        if (object.Equals((object) this.parent, (object) value))
          return;
        this.parent = value;
        this.NotifyOfPropertyChange("Parent");
      }
    }

    /// <summary>Which VisualRecipeId is to become the Material</summary>
    public int? VisualMaterialId
    {
      get => this.visualMaterialId;
      set
      {
        // Only Description is notified because DomainKey leaves out the visual material id.
        if (Nullable.Equals(this.visualMaterialId, value))
          return;
        this.visualMaterialId = value;
        this.NotifyOfPropertyChange("Description");
        this.NotifyOfPropertyChange("VisualMaterialId");
      }
    }

    /// <summary>
    /// Reading Description has side effects: it can assign DeclarationIngredient,
    /// DeclarationCategory and FullAllergenHighlight, which raise notifications; the setters' early
    /// returns stop repeated reads from notifying again.
    /// </summary>
    public string Description => this.GetDescription();

    private string GetDescription()
    {
      this.SetMaterial();
      // The alternative text wins, but only after SetMaterial has already run, and
      // FullAllergenHighlight keeps its previous value on this path.
      if (this.AlternativeSetDescription != null)
        return this.AlternativeSetDescription;
      // Every type other than the category, Ingredient, Product, ProductMaster and Recipe
      // included, falls through to the declaration ingredient branch.
      if (this.MaterialTypeName == BestmixDomainType.DeclarationCategory.Name)
      {
        this.FullAllergenHighlight = this.DeclarationCategory != null && this.DeclarationCategory.FullAllergenHighlight;
        return this.DeclarationCategory?.DescriptionOrNoDescription;
      }
      this.FullAllergenHighlight = this.DeclarationIngredient != null && this.DeclarationIngredient.FullAllergenHighlight;
      return this.DeclarationIngredient?.DescriptionOrNoDescription;
    }

    public void SetMaterial()
    {
      // The match is case-sensitive on the literal type names; an unmatched name leaves both list
      // objects as they were.
      switch (this.MaterialTypeName)
      {
        case "DeclarationIngredient":
          this.DeclarationIngredient = this.GetListObject<ListDeclarationIngredient>(new int?(this.MaterialId), true);
          break;
        case "DeclarationCategory":
          this.DeclarationCategory = this.GetListObject<ListDeclarationCategory>(new int?(this.MaterialId), true);
          break;
        case "Ingredient":
        case "Product":
        case "ProductMaster":
        case "Recipe":
          // For these material types the declaration ingredient is looked up by VisualMaterialId,
          // not by MaterialId.
          this.DeclarationIngredient = this.GetListObject<ListDeclarationIngredient>(this.VisualMaterialId, true);
          break;
      }
    }

    public ListDeclarationIngredient DeclarationIngredient
    {
      get => this.declarationIngredient;
      set
      {
        if (object.Equals((object) this.declarationIngredient, (object) value))
          return;
        this.declarationIngredient = value;
        this.NotifyOfPropertyChange("Description");
        this.NotifyOfPropertyChange("DeclarationIngredient");
      }
    }

    /// <summary>
    /// SetMaterial resolves the category from MaterialId, not from this id.
    /// </summary>
    public int? DeclarationCategoryId
    {
      get => this.declarationCategoryId;
      set
      {
        if (Nullable.Equals(this.declarationCategoryId, value))
          return;
        this.declarationCategoryId = value;
        this.NotifyOfPropertyChange("DeclarationCategoryId");
      }
    }

    public ListDeclarationCategory DeclarationCategory
    {
      get => this.declarationCategory;
      set
      {
        if (object.Equals((object) this.declarationCategory, (object) value))
          return;
        this.declarationCategory = value;
        this.NotifyOfPropertyChange("Description");
        this.NotifyOfPropertyChange("DeclarationCategory");
      }
    }

    public double? VisualValue
    {
      get => this.visualValue;
      set
      {
        if (Nullable.Equals(this.visualValue, value))
          return;
        this.visualValue = value;
        // VisualValue feeds only the plain minimum/maximum deviation pair.
        this.NotifyOfPropertyChange("AbsoluteDeviationMinMax");
        this.NotifyOfPropertyChange("PercentualDeviationMinMax");
        this.NotifyOfPropertyChange("VisualValue");
      }
    }

    public double? VisualNonHydratedValue
    {
      get => this.visualNonHydratedValue;
      set
      {
        if (Nullable.Equals(this.visualNonHydratedValue, value))
          return;
        this.visualNonHydratedValue = value;
        this.NotifyOfPropertyChange("VisualNonHydratedValue");
      }
    }

    public double? VisualNonWaterHydratedValue
    {
      get => this.visualNonWaterHydratedValue;
      set
      {
        if (Nullable.Equals(this.visualNonWaterHydratedValue, value))
          return;
        this.visualNonWaterHydratedValue = value;
        this.NotifyOfPropertyChange("VisualNonWaterHydratedValue");
      }
    }

    public double? NonWaterValue
    {
      get => this.nonWaterValue;
      set
      {
        if (Nullable.Equals(this.nonWaterValue, value))
          return;
        this.nonWaterValue = value;
        this.NotifyOfPropertyChange("AbsoluteDeviationNonWaterMinMax");
        this.NotifyOfPropertyChange("PercentualDeviationNonWaterMinMax");
        this.NotifyOfPropertyChange("NonWaterValue");
      }
    }

    public double? VisualNonWaterMinimum
    {
      get => this.visualNonWaterMinimum;
      set
      {
        if (Nullable.Equals(this.visualNonWaterMinimum, value))
          return;
        this.visualNonWaterMinimum = value;
        this.NotifyOfPropertyChange("AbsoluteDeviationNonWaterMinMax");
        this.NotifyOfPropertyChange("PercentualDeviationNonWaterMinMax");
        this.NotifyOfPropertyChange("VisualNonWaterMinimum");
      }
    }

    public double? VisualNonWaterMaximum
    {
      get => this.visualNonWaterMaximum;
      set
      {
        if (Nullable.Equals(this.visualNonWaterMaximum, value))
          return;
        this.visualNonWaterMaximum = value;
        this.NotifyOfPropertyChange("AbsoluteDeviationNonWaterMinMax");
        this.NotifyOfPropertyChange("PercentualDeviationNonWaterMinMax");
        this.NotifyOfPropertyChange("VisualNonWaterMaximum");
      }
    }

    /// <summary>
    /// The non-water pair compares NonWaterValue with the non-water bounds; the last argument
    /// chooses between the absolute and the percentual variant.
    /// </summary>
    public double? AbsoluteDeviationNonWaterMinMax => DeviationReportHelper.CalculateDeviation(this.NonWaterValue, this.VisualNonWaterMinimum, this.VisualNonWaterMaximum, false);

    public double? PercentualDeviationNonWaterMinMax => DeviationReportHelper.CalculateDeviation(this.NonWaterValue, this.VisualNonWaterMinimum, this.VisualNonWaterMaximum, true);

    public double? NonWaterHydratedValue
    {
      get => this.nonWaterHydratedValue;
      set
      {
        if (Nullable.Equals(this.nonWaterHydratedValue, value))
          return;
        this.nonWaterHydratedValue = value;
        this.NotifyOfPropertyChange("AbsoluteDeviationNonWaterHydratedMinMax");
        this.NotifyOfPropertyChange("PercentualDeviationNonWaterHydratedMinMax");
        this.NotifyOfPropertyChange("NonWaterHydratedValue");
      }
    }

    /// <summary>
    /// The hydrated pair uses the plain VisualMinimum and VisualMaximum bounds, which is why their
    /// setters notify both the hydrated and the plain deviation pairs.
    /// </summary>
    public double? AbsoluteDeviationNonWaterHydratedMinMax => DeviationReportHelper.CalculateDeviation(this.NonWaterHydratedValue, this.VisualMinimum, this.VisualMaximum, false);

    public double? PercentualDeviationNonWaterHydratedMinMax => DeviationReportHelper.CalculateDeviation(this.NonWaterHydratedValue, this.VisualMinimum, this.VisualMaximum, true);

    public double? VisualMinimum
    {
      get => this.visualMinimum;
      set
      {
        if (Nullable.Equals(this.visualMinimum, value))
          return;
        this.visualMinimum = value;
        this.NotifyOfPropertyChange("AbsoluteDeviationNonWaterHydratedMinMax");
        this.NotifyOfPropertyChange("PercentualDeviationNonWaterHydratedMinMax");
        this.NotifyOfPropertyChange("AbsoluteDeviationMinMax");
        this.NotifyOfPropertyChange("PercentualDeviationMinMax");
        this.NotifyOfPropertyChange("VisualMinimum");
      }
    }

    public double? VisualMaximum
    {
      get => this.visualMaximum;
      set
      {
        if (Nullable.Equals(this.visualMaximum, value))
          return;
        this.visualMaximum = value;
        this.NotifyOfPropertyChange("AbsoluteDeviationNonWaterHydratedMinMax");
        this.NotifyOfPropertyChange("PercentualDeviationNonWaterHydratedMinMax");
        this.NotifyOfPropertyChange("AbsoluteDeviationMinMax");
        this.NotifyOfPropertyChange("PercentualDeviationMinMax");
        this.NotifyOfPropertyChange("VisualMaximum");
      }
    }

    public double? AbsoluteDeviationMinMax => DeviationReportHelper.CalculateDeviation(this.VisualValue, this.VisualMinimum, this.VisualMaximum, false);

    public double? PercentualDeviationMinMax => DeviationReportHelper.CalculateDeviation(this.VisualValue, this.VisualMinimum, this.VisualMaximum, true);

    public Dictionary<int, PriorityData> Priorities
    {
      get => this.priorities;
      set
      {
        // The dictionary is compared by reference, so adding or changing entries in place raises
        // no notification; assign a new dictionary to refresh HasPriorities and PriorityIndexes.
        if (object.Equals((object) this.priorities, (object) value))
          return;
        this.priorities = value;
        this.NotifyOfPropertyChange("HasPriorities");
        this.NotifyOfPropertyChange("PriorityIndexes");
        this.NotifyOfPropertyChange("Priorities");
      }
    }

    /// <summary>
    /// True only when at least one entry has a non-null Value: two entries whose values are both
    /// null give false.
    /// </summary>
    public bool HasPriorities => this.Priorities.Values.Where<PriorityData>((Func<PriorityData, bool>) (x =>
    {
      object obj = x.Value;
      return obj != null;
    })).Any<PriorityData>();

    public string AlternativeSetDescription
    {
      get => this.alternativeSetDescription;
      set
      {
        if (string.Equals(this.alternativeSetDescription, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        this.alternativeSetDescription = value;
        this.NotifyOfPropertyChange("Description");
        this.NotifyOfPropertyChange("AlternativeSetDescription");
      }
    }

    public bool FullAllergenHighlight
    {
      get => this.fullAllergenHighlight;
      set
      {
        if (this.fullAllergenHighlight == value)
          return;
        this.fullAllergenHighlight = value;
        this.NotifyOfPropertyChange("FullAllergenHighlight");
      }
    }

    public bool PriorityViolation
    {
      get => this.priorityViolation;
      set
      {
        if (this.priorityViolation == value)
          return;
        this.priorityViolation = value;
        this.NotifyOfPropertyChange("PriorityViolation");
      }
    }

    /// <summary>
    /// The token comparison is case-sensitive, unlike the ExtraConstraintTypeName setter.
    /// </summary>
    public bool IsMinimumDifferencePerc => this.IsExtraConstraintInformationRow && this.ExtraConstraintTypeName == BestmixToken.Field_MinimumDifferencePerc.TokenDefaultValue;

    /// <summary>
    /// Exposes the dictionary's live key collection, which follows later changes to the dictionary.
    /// </summary>
    public IEnumerable<int> PriorityIndexes => (IEnumerable<int>) this.Priorities.Keys;

    public object Priority(int priorityId)
    {
      PriorityData forKey = this.Priorities.GetValueForKey<int, PriorityData>(priorityId);
      // Gives null when the lookup yields no entry; otherwise gives the entry's Value, which may
      // itself be null.
      return forKey == null ? (object) null : forKey.Value;
    }

    /// <summary>
    /// Excluded from Newtonsoft JSON, so both colors are empty after deserialization until assigned
    /// again.
    /// </summary>
    [JsonIgnore]
    public NorrorelColor RowColor
    {
      get => this.rowColor;
      set
      {
        if (object.Equals((object) this.rowColor, (object) value))
          return;
        this.rowColor = value;
        this.NotifyOfPropertyChange("RowColor");
      }
    }

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
      get => this.alternateRowColor;
      set
      {
        if (object.Equals((object) this.alternateRowColor, (object) value))
          return;
        this.alternateRowColor = value;
        this.NotifyOfPropertyChange("AlternateRowColor");
      }
    }

    public bool IsChildRow => this.ParentHierarchicalKey != null;

    public bool IsReadOnlyChild
    {
      get => this.isReadOnlyChild;
      set
      {
        if (this.isReadOnlyChild == value)
          return;
        this.isReadOnlyChild = value;
        this.NotifyOfPropertyChange("IsReadOnlyChild");
      }
    }

    public double? DisplaySequence
    {
      get => this.displaySequence;
      set
      {
        if (Nullable.Equals(this.displaySequence, value))
          return;
        this.displaySequence = value;
        this.NotifyOfPropertyChange("DisplaySequence");
      }
    }

    public bool IsExtraConstraintInformationRow
    {
      get => this.isExtraConstraintInformationRow;
      set
      {
        if (this.isExtraConstraintInformationRow == value)
          return;
        this.isExtraConstraintInformationRow = value;
        this.NotifyOfPropertyChange("IsMinimumDifferencePerc");
        this.NotifyOfPropertyChange("IsExtraConstraintInformationRow");
      }
    }

    public string ExtraConstraintTypeName
    {
      get => this.extraConstraintTypeName;
      set
      {
        if (string.Equals(this.extraConstraintTypeName, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        this.extraConstraintTypeName = value;
        this.NotifyOfPropertyChange("IsMinimumDifferencePerc");
        this.NotifyOfPropertyChange("ExtraConstraintTypeName");
      }
    }

    public List<DeviationRecipeDeclarationRow> FindAllParents(DeviationRecipeDeclarationRowCollection rows)
    {
      List<DeviationRecipeDeclarationRow> declarationRowList = new List<DeviationRecipeDeclarationRow>();
      // The row is looked up again in rows by its own key, so a row that is not in the collection,
      // or whose key was never set, yields an empty list.
      DeviationRecipeDeclarationRow currentNode = ((IEnumerable<DeviationRecipeDeclarationRow>) rows).FirstOrDefault<DeviationRecipeDeclarationRow>((Func<DeviationRecipeDeclarationRow, bool>) (row => row.HierarchicalKey == this.HierarchicalKey));
      while (currentNode != null && currentNode.IsChildRow)
      {
        // Keys are matched with ordinal, case-sensitive equality, and the first match wins. For C
        // under B under A the result is [B, A], nearest parent first; the walk stops at a root row
        // or at a parent key with no matching row.
        DeviationRecipeDeclarationRow declarationRow = ((IEnumerable<DeviationRecipeDeclarationRow>) rows).FirstOrDefault<DeviationRecipeDeclarationRow>((Func<DeviationRecipeDeclarationRow, bool>) (row => row.HierarchicalKey == currentNode.ParentHierarchicalKey));
        if (declarationRow != null)
        {
          declarationRowList.Add(declarationRow);
          currentNode = declarationRow;
        }
        else
          break;
      }
      return declarationRowList;
    }

    /// <summary>
    /// Only the three absolute deviations and the priority flag are checked; the percentual values
    /// use the same inputs.
    /// </summary>
    public bool HasDeviation() => this.AbsoluteDeviationMinMax.HasValue || this.AbsoluteDeviationNonWaterMinMax.HasValue || this.AbsoluteDeviationNonWaterHydratedMinMax.HasValue || this.PriorityViolation;

    /// <summary>
    /// A priority counts as a constraint only when an entry holds a non-null value, through
    /// HasPriorities.
    /// </summary>
    public bool HasConstraint() => this.VisualMinimum.HasValue || this.VisualMaximum.HasValue || this.VisualNonWaterMinimum.HasValue || this.VisualNonWaterMaximum.HasValue || this.HasPriorities;

    public bool IsDeviationParentShown
    {
      get => this.isDeviationParentShown;
      set
      {
        if (this.isDeviationParentShown == value)
          return;
        this.isDeviationParentShown = value;
        this.NotifyOfPropertyChange("IsDeviationParentShown");
      }
    }

    public bool IsConstraintParentShown
    {
      get => this.isConstraintParentShown;
      set
      {
        if (this.isConstraintParentShown == value)
          return;
        this.isConstraintParentShown = value;
        this.NotifyOfPropertyChange("IsConstraintParentShown");
      }
    }
  }
}
