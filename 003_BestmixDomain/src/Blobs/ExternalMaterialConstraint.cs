/*
 * Holds one bindable constraint record that points by Id to an external constraint list entry. It
 * carries stored bounds, their visual copies, a constraint type kept as a name string, visual
 * amounts, costs, row colours and an error text. Each setter ignores a value equal to the current
 * one, stores it, and raises change notices for itself and for every derived property that reads
 * it. Derived members such as Use, HasConstraintDefined, HasValue, VisualAmountOnType and the Is
 * flags are recomputed on each read and never cached. ConstraintTypeName is the single stored
 * source for the type, and ConstraintType and TranslatedConstraintType both write through it.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Blobs
{
#pragma warning disable 0169		// Ignore field is never used => auto generated
#pragma warning disable 0649		// Ignore field is never assigned to, and will always have its default value
#pragma warning disable 1998		// Ignore async method without awaits

  /// <summary>
  /// Attributes on each property decide what goes to the database and which short JSON names are
  /// used. The JsonIgnore members are derived or screen-only, and nothing in this class restores
  /// them from JSON.
  /// </summary>
  public class ExternalMaterialConstraint : BlobValue, INorrorelErrorInfo, IHasRestrictionSensitivity, IHasCostSensitivity, IHasDomainKey, IHasRestriction, IHasUseMinMaxLowerUpperLimit, IHasMinMaxLowerUpperLimit, IHasMinMax, IHasGetConstraintDetailInfo, IHasCustomRowColor, IHasPushPullFrameworkMaterialConstraintValue, IHasTranslatedConstraintType<BestmixFormulaExtraMaterialConstraintType>
  {
    /// <summary>
    /// Built from Id on every read and ignored by JSON, so a deserialized object gets its key back
    /// as soon as Id is set.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey  => CreateDomainKey(Id);

    /// <summary>
    /// Id is the only DomainKeyField. The key, the list lookup, Code and MaterialTypedId all derive
    /// from it.
    /// </summary>
    [ProtectedField, DomainKeyField(1), JsonProperty("Id"), RequiredField, DatabaseField, FieldToken("Field_ExternalConstraint")]
    public int Id
    {
      get
      {
        return this.id;
      }
      set
      {
        // The guard makes assigning the same Id a no-op, so no notices fire.
        if (this.id == value)
          return;
        this.id = value;
        // Every property that reads Id is notified here. A new Id-derived property needs its own
        // notice added to this list, or bound views will show stale data.
        this.NotifyOfPropertyChange("DomainKey");
        this.NotifyOfPropertyChange("ExternalConstraint");
        this.NotifyOfPropertyChange("Code");
        this.NotifyOfPropertyChange("MaterialTypedId");
        this.NotifyOfPropertyChange("Id");
      }
    }

    /// <summary>
    /// The list entry is fetched anew on each read and not cached. Code and GetConstraintDetailInfo
    /// dereference the result without a null check.
    /// </summary>
    [JsonIgnore]
    public ListExternalConstraint ExternalConstraint  => GetListObject<ListExternalConstraint>(Id, true);

    [JsonIgnore]
    public string Code  => ExternalConstraint.Code;

    [JsonIgnore]
    public NorrorelDomainType DomainType  => BestmixDomainType.ExternalConstraint;

    /// <summary>
    /// A null value means no explicit choice, and Use then falls back to HasConstraintDefined.
    /// </summary>
    public bool? UseOverride
    {
      get
      {
        return this.useOverride;
      }
      set
      {
        if (this.useOverride == value)
          return;
        this.useOverride = value;
        this.NotifyOfPropertyChange("Use");
        this.NotifyOfPropertyChange("UseOverride");
      }
    }

    [JsonIgnore]
    public bool Use
    {
      get
      {
        // With UseOverride null and only Minimum = 5, Use is true. With UseOverride false it is
        // false whatever bounds are set.
        return this.UseOverride ?? this.HasConstraintDefined;
      }
      // Use is derived from UseOverride and HasConstraintDefined, so a different requested
      // value is stored in UseOverride and a change notice is raised.
      set
      {
        // The comparison is against the derived Use, not against UseOverride. So with a bound
        // defined, assigning true stores nothing and UseOverride stays null. Assigning false
        // stores false, and that override then holds even if bounds change later, until
        // UseOverride is set back to null.
        if (this.Use == value)
          return;
        this.UseOverride = value;
        this.NotifyOfPropertyChange("Use");
      }
    }

    public bool NewlyCreated
    {
      get
      {
        return this.newlyCreated;
      }
      set
      {
        if (this.newlyCreated == value)
          return;
        this.newlyCreated = value;
        this.NotifyOfPropertyChange("NewlyCreated");
      }
    }

    /// <summary>
    /// Marked NonDatabaseField and raises only its own notice; no other member of this class reads
    /// it.
    /// </summary>
    [NonDatabaseField]
    public string ExtraConstraintTypeName
    {
      get
      {
        return this.extraConstraintTypeName;
      }
      set
      {
        if (string.Equals(this.extraConstraintTypeName, value, StringComparison.Ordinal))
          return;
        this.extraConstraintTypeName = value;
        this.NotifyOfPropertyChange("ExtraConstraintTypeName");
      }
    }

    [JsonProperty("Min"), DatabaseField, FieldToken("Field_Min")]
    public double? Minimum
    {
      get
      {
        return this.minimum;
      }
      set
      {
        // Nullable.Equals counts two nulls as equal and null against any number as different, so
        // clearing a set bound still raises notices.
        if (Nullable.Equals(this.minimum, value))
          return;
        this.minimum = value;
        // Minimum feeds HasConstraintDefined and through it Use, so both are notified along with
        // the property itself.
        this.NotifyOfPropertyChange("HasConstraintDefined");
        this.NotifyOfPropertyChange("Use");
        this.NotifyOfPropertyChange("Minimum");
      }
    }

    /// <summary>
    /// The visual copies carry no DatabaseField or JsonProperty attribute and play no part in
    /// HasConstraintDefined, so changing one raises only its own notice.
    /// </summary>
    public double? VisualMinimum
    {
      get
      {
        return this.visualMinimum;
      }
      set
      {
        if (Nullable.Equals(this.visualMinimum, value))
          return;
        this.visualMinimum = value;
        this.NotifyOfPropertyChange("VisualMinimum");
      }
    }

    [JsonProperty("Max"), DatabaseField, FieldToken("Field_Max")]
    public double? Maximum
    {
      get
      {
        return this.maximum;
      }
      set
      {
        if (Nullable.Equals(this.maximum, value))
          return;
        this.maximum = value;
        // Same dependency as Minimum: any stored bound can switch HasConstraintDefined and Use.
        this.NotifyOfPropertyChange("HasConstraintDefined");
        this.NotifyOfPropertyChange("Use");
        this.NotifyOfPropertyChange("Maximum");
      }
    }

    public double? VisualMaximum
    {
      get
      {
        return this.visualMaximum;
      }
      set
      {
        if (Nullable.Equals(this.visualMaximum, value))
          return;
        this.visualMaximum = value;
        this.NotifyOfPropertyChange("VisualMaximum");
      }
    }

    [JsonProperty("LL"), DatabaseField, FieldToken("Field_LowerLimit")]
    public double? LowerLimit
    {
      get
      {
        return this.lowerLimit;
      }
      set
      {
        if (Nullable.Equals(this.lowerLimit, value))
          return;
        this.lowerLimit = value;
        // LowerLimit counts toward HasConstraintDefined just like Minimum and Maximum.
        this.NotifyOfPropertyChange("HasConstraintDefined");
        this.NotifyOfPropertyChange("Use");
        this.NotifyOfPropertyChange("LowerLimit");
      }
    }

    public double? VisualLowerLimit
    {
      get
      {
        return this.visualLowerLimit;
      }
      set
      {
        if (Nullable.Equals(this.visualLowerLimit, value))
          return;
        this.visualLowerLimit = value;
        this.NotifyOfPropertyChange("VisualLowerLimit");
      }
    }

    [JsonProperty("UL"), DatabaseField, FieldToken("Field_UpperLimit")]
    public double? UpperLimit
    {
      get
      {
        return this.upperLimit;
      }
      set
      {
        if (Nullable.Equals(this.upperLimit, value))
          return;
        this.upperLimit = value;
        this.NotifyOfPropertyChange("HasConstraintDefined");
        this.NotifyOfPropertyChange("Use");
        this.NotifyOfPropertyChange("UpperLimit");
      }
    }

    public double? VisualUpperLimit
    {
      get
      {
        return this.visualUpperLimit;
      }
      set
      {
        if (Nullable.Equals(this.visualUpperLimit, value))
          return;
        this.visualUpperLimit = value;
        this.NotifyOfPropertyChange("VisualUpperLimit");
      }
    }

    /// <summary>
    /// Always null; the constraint carries no limit type of its own.
    /// </summary>
    [JsonIgnore]
    public int? LimitTypeId  => new int?();

    /// <summary>
    /// The root bounds count toward HasConstraintDefined too, so setting only RootMinimum already
    /// makes Use true unless overridden.
    /// </summary>
    [JsonProperty("RMin"), DatabaseField, FieldToken("Field_RootMin")]
    public double? RootMinimum
    {
      get
      {
        return this.rootMinimum;
      }
      set
      {
        if (Nullable.Equals(this.rootMinimum, value))
          return;
        this.rootMinimum = value;
        this.NotifyOfPropertyChange("HasConstraintDefined");
        this.NotifyOfPropertyChange("Use");
        this.NotifyOfPropertyChange("RootMinimum");
      }
    }

    public double? VisualRootMinimum
    {
      get
      {
        return this.visualRootMinimum;
      }
      set
      {
        if (Nullable.Equals(this.visualRootMinimum, value))
          return;
        this.visualRootMinimum = value;
        this.NotifyOfPropertyChange("VisualRootMinimum");
      }
    }

    [JsonProperty("RMax"), DatabaseField, FieldToken("Field_RootMax")]
    public double? RootMaximum
    {
      get
      {
        return this.rootMaximum;
      }
      set
      {
        if (Nullable.Equals(this.rootMaximum, value))
          return;
        this.rootMaximum = value;
        this.NotifyOfPropertyChange("HasConstraintDefined");
        this.NotifyOfPropertyChange("Use");
        this.NotifyOfPropertyChange("RootMaximum");
      }
    }

    public double? VisualRootMaximum
    {
      get
      {
        return this.visualRootMaximum;
      }
      set
      {
        if (Nullable.Equals(this.visualRootMaximum, value))
          return;
        this.visualRootMaximum = value;
        this.NotifyOfPropertyChange("VisualRootMaximum");
      }
    }

    /// <summary>
    /// Persisted under the JSON name "ConstraintType". Every type flag, the translated type and
    /// VisualAmountOnType are computed from this string, so all of them are notified on change.
    /// </summary>
    [JsonProperty("ConstraintType"), DatabaseField, FieldToken("Field_ConstraintType")]
    public string ConstraintTypeName
    {
      get
      {
        return this.constraintTypeName;
      }
      set
      {
        if (string.Equals(this.constraintTypeName, value, StringComparison.Ordinal))
          return;
        this.constraintTypeName = value;
        this.NotifyOfPropertyChange("ConstraintType");
        this.NotifyOfPropertyChange("TranslatedConstraintType");
        this.NotifyOfPropertyChange("IsAbsolute");
        this.NotifyOfPropertyChange("VisualAmountOnType");
        this.NotifyOfPropertyChange("IsAbsoluteDM");
        this.NotifyOfPropertyChange("IsAbsoluteRef");
        this.NotifyOfPropertyChange("IsAmountMain");
        this.NotifyOfPropertyChange("IsAmountDMMain");
        this.NotifyOfPropertyChange("IsAmountRefMain");
        this.NotifyOfPropertyChange("IsAmountConcentrate");
        this.NotifyOfPropertyChange("ConstraintTypeName");
      }
    }

    [JsonIgnore]
    public BestmixFormulaExtraMaterialConstraintType ConstraintType
    {
      get
      {
        // A null name reads back as AmountMain. The Is flags compare ConstraintTypeName itself, so
        // with a null name IsAmountMain is false and VisualAmountOnType is null although this
        // getter reports AmountMain.
        return this.ConstraintTypeName == null ? BestmixFormulaExtraMaterialConstraintType.AmountMain : BestmixFormulaExtraMaterialConstraintType.GetByName(this.ConstraintTypeName);
      }
      set
      {
        // Compared with the derived value, so assigning AmountMain while the name is null stores
        // nothing and the name stays null.
        if (object.Equals(this.ConstraintType, value))
          return;
        // Assigning null clears the name, which then reads back as AmountMain.
        this.ConstraintTypeName = value?.Name;
        this.NotifyOfPropertyChange("TranslatedConstraintType");
        this.NotifyOfPropertyChange("ConstraintType");
      }
    }

    [JsonIgnore]
    public BestmixFormulaExtraMaterialConstraintType TranslatedConstraintType
    {
      get
      {
        // The translation tracker is looked up by TranslatedEnumKey together with the type name,
        // so the result changes when either one changes.
        return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedExternalMaterialConstraintType(TranslatedEnumKey, ConstraintType?.Name);
      }
      set
      {
        if (object.Equals(TranslatedConstraintType, value))
          return;
        // Writes through ConstraintType, so the stored name becomes the Name carried by the
        // assigned value.
        ConstraintType = value;
        NotifyOfPropertyChange("TranslatedConstraintType");
      }
    }

    [JsonIgnore]
    public string TranslatedEnumKey
    {
      get
      {
        return this.translatedEnumKey;
      }
      set
      {
        if (string.Equals(this.translatedEnumKey, value, StringComparison.Ordinal))
          return;
        this.translatedEnumKey = value;
        // TranslatedConstraintType depends on this key, so it is notified along with the key
        // itself.
        this.NotifyOfPropertyChange("TranslatedConstraintType");
        this.NotifyOfPropertyChange("TranslatedEnumKey");
      }
    }

    [JsonProperty("MMCId"), DatabaseField]
    public int? MinMaxCommandId
    {
      get
      {
        return this.minMaxCommandId;
      }
      set
      {
        // The test below treats the values as equal when both are null, or when both hold the same
        // number. For example, 5 to 5 returns early, while null to 5 and 5 to null both store and
        // notify.
        int? nullable1 = this.minMaxCommandId;
        int? nullable2 = value;
        if ((nullable1.HasValue == nullable2.HasValue ? (nullable1.HasValue ? (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() ? 1 : 0) : 1) : 0) != 0)
          return;
        this.minMaxCommandId = value;
        this.NotifyOfPropertyChange("MinMaxCommandId");
      }
    }

    [JsonProperty("LLULCId"), DatabaseField]
    public int? LimitsCommandId
    {
      get
      {
        return this.limitsCommandId;
      }
      set
      {
        // Same null-aware equality as MinMaxCommandId.
        int? nullable1 = this.limitsCommandId;
        int? nullable2 = value;
        if ((nullable1.HasValue == nullable2.HasValue ? (nullable1.HasValue ? (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() ? 1 : 0) : 1) : 0) != 0)
          return;
        this.limitsCommandId = value;
        this.NotifyOfPropertyChange("LimitsCommandId");
      }
    }

    /// <summary>
    /// Stored and serialized under a short JSON name. No other member of this class reads it, so
    /// only its own notice fires.
    /// </summary>
    [JsonProperty("MMFVO"), DatabaseField]
    public bool IsMinMaxFrameworkValueOverwritten
    {
      get
      {
        return this.isMinMaxFrameworkValueOverwritten;
      }
      set
      {
        if (this.isMinMaxFrameworkValueOverwritten == value)
          return;
        this.isMinMaxFrameworkValueOverwritten = value;
        this.NotifyOfPropertyChange("IsMinMaxFrameworkValueOverwritten");
      }
    }

    [JsonProperty("LLULFVO"), DatabaseField]
    public bool IsLimitsFrameworkValueOverwritten
    {
      get
      {
        return this.isLimitsFrameworkValueOverwritten;
      }
      set
      {
        if (this.isLimitsFrameworkValueOverwritten == value)
          return;
        this.isLimitsFrameworkValueOverwritten = value;
        this.NotifyOfPropertyChange("IsLimitsFrameworkValueOverwritten");
      }
    }

    /// <summary>
    /// A new typed id is created on each read from the fixed domain type and the current Id.
    /// </summary>
    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId  => NorrorelTypedId.Create(DomainType, Id);

    [JsonIgnore]
    public bool HasConstraintDefined
    {
      get
      {
        // The six stored bounds are checked in order, and the first one with a value ends the
        // check. Visual copies are ignored. For example, only RootMaximum = 2 gives true, and all
        // six null gives false.
        double? nullable = this.Minimum;
        if (nullable.HasValue)
          return true;
        nullable = this.Maximum;
        if (nullable.HasValue)
          return true;
        nullable = this.LowerLimit;
        if (nullable.HasValue)
          return true;
        nullable = this.UpperLimit;
        if (nullable.HasValue)
          return true;
        nullable = this.RootMinimum;
        if (nullable.HasValue)
          return true;
        nullable = this.RootMaximum;
        return nullable.HasValue;
      }
    }

    [JsonIgnore]
    public bool HasValue
    {
      get
      {
        // True if any of the eight visual amount fields holds a number, or if IngredientsUsed is
        // not zero. A negative count also counts.
        double? nullable = this.VisualAmountAbsolute;
        if (nullable.HasValue)
          return true;
        nullable = this.VisualAmountAbsoluteDM;
        if (nullable.HasValue)
          return true;
        nullable = this.VisualAmountAbsoluteRef;
        if (nullable.HasValue)
          return true;
        nullable = this.VisualAmountPercentage;
        if (nullable.HasValue)
          return true;
        nullable = this.VisualAmountPercentageDM;
        if (nullable.HasValue)
          return true;
        nullable = this.VisualAmountPercentageRef;
        if (nullable.HasValue)
          return true;
        nullable = this.VisualAmountPercentageConcentrate;
        if (nullable.HasValue)
          return true;
        nullable = this.VisualAllocatedQuantity;
        if (nullable.HasValue)
          return true;
        return this.IngredientsUsed != 0;
      }
    }

    public double? VisualAmountAbsolute
    {
      get
      {
        return this.visualAmountAbsolute;
      }
      set
      {
        if (Nullable.Equals(this.visualAmountAbsolute, value))
          return;
        this.visualAmountAbsolute = value;
        // Each amount setter notifies HasValue and VisualAmountOnType, since both read these
        // fields.
        this.NotifyOfPropertyChange("HasValue");
        this.NotifyOfPropertyChange("VisualAmountOnType");
        this.NotifyOfPropertyChange("VisualAmountAbsolute");
      }
    }

    public double? VisualAmountAbsoluteDM
    {
      get
      {
        return this.visualAmountAbsoluteDM;
      }
      set
      {
        if (Nullable.Equals(this.visualAmountAbsoluteDM, value))
          return;
        this.visualAmountAbsoluteDM = value;
        this.NotifyOfPropertyChange("HasValue");
        this.NotifyOfPropertyChange("VisualAmountOnType");
        this.NotifyOfPropertyChange("VisualAmountAbsoluteDM");
      }
    }

    public double? VisualAmountAbsoluteRef
    {
      get
      {
        return this.visualAmountAbsoluteRef;
      }
      set
      {
        if (Nullable.Equals(this.visualAmountAbsoluteRef, value))
          return;
        this.visualAmountAbsoluteRef = value;
        this.NotifyOfPropertyChange("HasValue");
        this.NotifyOfPropertyChange("VisualAmountOnType");
        this.NotifyOfPropertyChange("VisualAmountAbsoluteRef");
      }
    }

    public double? VisualAmountPercentage
    {
      get
      {
        return this.visualAmountPercentage;
      }
      set
      {
        if (Nullable.Equals(this.visualAmountPercentage, value))
          return;
        this.visualAmountPercentage = value;
        this.NotifyOfPropertyChange("HasValue");
        this.NotifyOfPropertyChange("VisualAmountOnType");
        this.NotifyOfPropertyChange("VisualAmountPercentage");
      }
    }

    public double? VisualAmountPercentageDM
    {
      get
      {
        return this.visualAmountPercentageDM;
      }
      set
      {
        if (Nullable.Equals(this.visualAmountPercentageDM, value))
          return;
        this.visualAmountPercentageDM = value;
        this.NotifyOfPropertyChange("HasValue");
        this.NotifyOfPropertyChange("VisualAmountOnType");
        this.NotifyOfPropertyChange("VisualAmountPercentageDM");
      }
    }

    public double? VisualAmountPercentageRef
    {
      get
      {
        return this.visualAmountPercentageRef;
      }
      set
      {
        if (Nullable.Equals(this.visualAmountPercentageRef, value))
          return;
        this.visualAmountPercentageRef = value;
        this.NotifyOfPropertyChange("HasValue");
        this.NotifyOfPropertyChange("VisualAmountOnType");
        this.NotifyOfPropertyChange("VisualAmountPercentageRef");
      }
    }

    public double? VisualAmountPercentageConcentrate
    {
      get
      {
        return this.visualAmountPercentageConcentrate;
      }
      set
      {
        if (Nullable.Equals(this.visualAmountPercentageConcentrate, value))
          return;
        this.visualAmountPercentageConcentrate = value;
        this.NotifyOfPropertyChange("HasValue");
        this.NotifyOfPropertyChange("VisualAmountOnType");
        this.NotifyOfPropertyChange("VisualAmountPercentageConcentrate");
      }
    }

    public double? VisualAllocatedQuantity
    {
      get
      {
        return this.visualAllocatedQuantity;
      }
      set
      {
        if (Nullable.Equals(this.visualAllocatedQuantity, value))
          return;
        // Notifies HasValue but not VisualAmountOnType, because VisualAmountOnType never reads the
        // allocated quantity.
        this.visualAllocatedQuantity = value;
        this.NotifyOfPropertyChange("HasValue");
        this.NotifyOfPropertyChange("VisualAllocatedQuantity");
      }
    }

    [JsonIgnore]
    public double? VisualAmountOnType
    {
      get
      {
        // Picks the one amount field that matches the type name, testing the flags in this order.
        // When the name matches none of them, including a null name, the result is null. For
        // example, a name equal to AbsoluteDM.Name returns VisualAmountAbsoluteDM.
        return this.IsAbsolute ? this.VisualAmountAbsolute : (this.IsAbsoluteDM ? this.VisualAmountAbsoluteDM : (this.IsAbsoluteRef ? this.VisualAmountAbsoluteRef : (this.IsAmountMain ? this.VisualAmountPercentage : (this.IsAmountDMMain ? this.VisualAmountPercentageDM : (this.IsAmountRefMain ? this.VisualAmountPercentageRef : (this.IsAmountConcentrate ? this.VisualAmountPercentageConcentrate : new double?()))))));
      }
    }

    /// <summary>
    /// The stored cost fields raise only their own notices; no derived member of this class reads
    /// them.
    /// </summary>
    public double? CostUnit
    {
      get
      {
        return this.costUnit;
      }
      set
      {
        if (Nullable.Equals(this.costUnit, value))
          return;
        this.costUnit = value;
        this.NotifyOfPropertyChange("CostUnit");
      }
    }

    public double? CostFrom
    {
      get
      {
        return this.costFrom;
      }
      set
      {
        if (Nullable.Equals(this.costFrom, value))
          return;
        this.costFrom = value;
        this.NotifyOfPropertyChange("CostFrom");
      }
    }

    public double? CostTill
    {
      get
      {
        return this.costTill;
      }
      set
      {
        if (Nullable.Equals(this.costTill, value))
          return;
        this.costTill = value;
        this.NotifyOfPropertyChange("CostTill");
      }
    }

    public double? VisualCostUnit
    {
      get
      {
        return this.visualCostUnit;
      }
      set
      {
        if (Nullable.Equals(this.visualCostUnit, value))
          return;
        this.visualCostUnit = value;
        this.NotifyOfPropertyChange("VisualCostUnit");
      }
    }

    public double? VisualCostFrom
    {
      get
      {
        return this.visualCostFrom;
      }
      set
      {
        if (Nullable.Equals(this.visualCostFrom, value))
          return;
        this.visualCostFrom = value;
        this.NotifyOfPropertyChange("VisualCostFrom");
      }
    }

    public double? VisualCostTill
    {
      get
      {
        return this.visualCostTill;
      }
      set
      {
        if (Nullable.Equals(this.visualCostTill, value))
          return;
        this.visualCostTill = value;
        this.NotifyOfPropertyChange("VisualCostTill");
      }
    }

    /// <summary>
    /// Unlike the other visual cost values, this one is explicitly excluded from JSON.
    /// </summary>
    [JsonIgnore]
    public double? VisualStdCostPerUnit
    {
      get
      {
        return this.visualStdCostPerUnit;
      }
      set
      {
        if (Nullable.Equals(this.visualStdCostPerUnit, value))
          return;
        this.visualStdCostPerUnit = value;
        this.NotifyOfPropertyChange("VisualStdCostPerUnit");
      }
    }

    public int IngredientsUsed
    {
      get
      {
        return this.ingredientsUsed;
      }
      set
      {
        if (this.ingredientsUsed == value)
          return;
        this.ingredientsUsed = value;
        // A change in the ingredient count can flip HasValue, so that property is notified too.
        this.NotifyOfPropertyChange("HasValue");
        this.NotifyOfPropertyChange("IngredientsUsed");
      }
    }

    public string ConstraintDetailInfoOverrule
    {
      get
      {
        return this.constraintDetailInfoOverrule;
      }
      set
      {
        if (string.Equals(this.constraintDetailInfoOverrule, value, StringComparison.Ordinal))
          return;
        this.constraintDetailInfoOverrule = value;
        this.NotifyOfPropertyChange("ConstraintDetailInfoOverrule");
      }
    }

    public string GetConstraintDetailInfo()
    {
      // In C# the + operator binds tighter than ??, so any non-null override replaces the whole
      // text. For example, with no override, Code "X1" and description "Foo", the result is "X1 -
      // Foo".
      return this.ConstraintDetailInfoOverrule ?? this.Code + " - " + this.ExternalConstraint.DescriptionOrNoDescription;
    }

    [JsonIgnore]
    public double? VisualSwingMinimum
    {
      // The swing values are excluded from JSON and raise only their own notices.
      get
      {
        return this.visualSwingMinimum;
      }
      set
      {
        if (Nullable.Equals(this.visualSwingMinimum, value))
          return;
        this.visualSwingMinimum = value;
        this.NotifyOfPropertyChange("VisualSwingMinimum");
      }
    }

    [JsonIgnore]
    public double? VisualSwingMaximum
    {
      get
      {
        return this.visualSwingMaximum;
      }
      set
      {
        if (Nullable.Equals(this.visualSwingMaximum, value))
          return;
        this.visualSwingMaximum = value;
        this.NotifyOfPropertyChange("VisualSwingMaximum");
      }
    }

    /// <summary>
    /// Each flag is an ordinal string comparison against the stored name, recomputed on every read.
    /// </summary>
    [JsonIgnore]
    public bool IsAbsolute  => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.Absolute.Name;

    [JsonIgnore]
    public bool IsAbsoluteDM  => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AbsoluteDM.Name;

    [JsonIgnore]
    public bool IsAbsoluteRef  => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name;

    [JsonIgnore]
    public bool IsAmountMain  => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountMain.Name;

    [JsonIgnore]
    public bool IsAmountDMMain  => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountDMMain.Name;

    [JsonIgnore]
    public bool IsAmountRefMain  => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountRefMain.Name;

    /// <summary>
    /// Always false; no name is checked for this flag.
    /// </summary>
    [JsonIgnore]
    public bool IsAmountBasis  => false;

    [JsonIgnore]
    public bool IsAmountConcentrate  => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name;

    /// <summary>
    /// Excluded from JSON. It is filled directly or through SetEntityError.
    /// </summary>
    [JsonIgnore]
    public string Error
    {
      get
      {
        return this.error;
      }
      set
      {
        if (string.Equals(this.error, value, StringComparison.Ordinal))
          return;
        this.error = value;
        this.NotifyOfPropertyChange("Error");
      }
    }

    /// <summary>
    /// Always null, so no single column ever reports an error; only Error carries one.
    /// </summary>
    [JsonIgnore]
    public string this[string columnName]  => null;

    public void SetEntityError(NorrorelTranslateToken message)
    {
      // Stores the translated text of the token, so the normal Error notice fires if the text
      // differs.
      this.Error = message.TokenTranslatedValue;
    }

    [JsonIgnore]
    public NorrorelColor RowColor
    {
      get
      {
        return this.rowColor;
      }
      set
      {
        // Compared with object.Equals, so how equal colours are detected depends on
        // NorrorelColor's own equality.
        if (object.Equals(this.rowColor, value))
          return;
        this.rowColor = value;
        this.NotifyOfPropertyChange("RowColor");
      }
    }

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
      get
      {
        return this.alternateRowColor;
      }
      set
      {
        // Uses the same object.Equals rule as RowColor.
        if (object.Equals(this.alternateRowColor, value))
          return;
        this.alternateRowColor = value;
        this.NotifyOfPropertyChange("AlternateRowColor");
      }
    }

    /// <summary>
    /// The backing fields are written only through their setters in this class, which keeps the
    /// change notices in step with the stored values.
    /// </summary>
    private int id;

    private bool? useOverride;

    private bool newlyCreated;

    private string extraConstraintTypeName;

    private double? minimum;

    private double? visualMinimum;

    private double? maximum;

    private double? visualMaximum;

    private double? lowerLimit;

    private double? visualLowerLimit;

    private double? upperLimit;

    private double? visualUpperLimit;

    private double? rootMinimum;

    private double? visualRootMinimum;

    private double? rootMaximum;

    private double? visualRootMaximum;

    /// <summary>
    /// Null by default, which makes ConstraintType read as AmountMain while every Is flag stays
    /// false.
    /// </summary>
    private string constraintTypeName;

    private string translatedEnumKey;

    private int? minMaxCommandId;

    private int? limitsCommandId;

    private bool isMinMaxFrameworkValueOverwritten;

    private bool isLimitsFrameworkValueOverwritten;

    private double? visualAmountAbsolute;

    private double? visualAmountAbsoluteDM;

    private double? visualAmountAbsoluteRef;

    private double? visualAmountPercentage;

    private double? visualAmountPercentageDM;

    private double? visualAmountPercentageRef;

    private double? visualAmountPercentageConcentrate;

    private double? visualAllocatedQuantity;

    private double? costUnit;

    private double? costFrom;

    private double? costTill;

    private double? visualCostUnit;

    private double? visualCostFrom;

    private double? visualCostTill;

    private double? visualStdCostPerUnit;

    /// <summary>
    /// The default 0 counts as no value in HasValue.
    /// </summary>
    private int ingredientsUsed;

    private string constraintDetailInfoOverrule;

    private double? visualSwingMinimum;

    private double? visualSwingMaximum;

    private string error;

    private NorrorelColor rowColor;

    private NorrorelColor alternateRowColor;
  }
}
