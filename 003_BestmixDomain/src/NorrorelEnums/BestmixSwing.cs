/*
 * Defines five NorrorelEnum types that configure swing: what it is based on, how deviation is
 * measured, which rows a filter shows, how swing constraints are saved, and the swing type itself.
 * Each value carries a DefaultTranslation label, and each class exposes a TranslateToken and typed
 * GetByName and GetAll wrappers over the base lookups. BestmixSwingSaving also holds two static
 * rules. They combine its value with BestmixConstraintSaving to decide whether saving needs a
 * dialog and whether swing constraints are always saved.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.NorrorelEnums {
  public class BestmixSwingBasedOnType : NorrorelEnum, IHasTranslateToken {
    [DefaultTranslation("Active product")]
    public new static BestmixSwingBasedOnType ActiveProduct;

    [DefaultTranslation("Average product")]
    public new static BestmixSwingBasedOnType AverageProduct;

    [DefaultTranslation("Weighted average product")]
    public new static BestmixSwingBasedOnType WeightedAverageProduct;

    [DefaultTranslation("Toughest constraint ")]
    public new static BestmixSwingBasedOnType ToughestConstraint;

    public NorrorelTranslateToken TranslateToken { get; set; }

    public static new BestmixSwingBasedOnType GetByName(string name) => GetByName<BestmixSwingBasedOnType>(name);

    public new static List<BestmixSwingBasedOnType> GetAll() => GetAll<BestmixSwingBasedOnType>();
  }

  /// <summary>
  /// Deviation is measured either as an absolute amount or as a percentage of a reference value.
  /// </summary>
  public class BestmixSwingDeviationType : NorrorelEnum, IHasTranslateToken {
    [DefaultTranslation("Absolute from reference")]
    public new static BestmixSwingDeviationType AbsoluteFromReference;

    [DefaultTranslation("Percentual from reference")]
    public new static BestmixSwingDeviationType PercentualFromReference;

    public NorrorelTranslateToken TranslateToken { get; set; }

    public static new BestmixSwingDeviationType GetByName(string name) => GetByName<BestmixSwingDeviationType>(name);

    public new static List<BestmixSwingDeviationType> GetAll() => GetAll<BestmixSwingDeviationType>();
  }

  /// <summary>
  /// ComVisible(true) exposes this class to COM clients, while its TranslateToken and lookup
  /// wrappers are hidden from editor completion.
  /// </summary>
  [ComVisible(true)]
  public class BestmixSwingFilter: NorrorelEnum, IHasTranslateToken {
    [DefaultTranslation("All")]
    public new static BestmixSwingFilter All;

    [DefaultTranslation("With constraints")]
    public new static BestmixSwingFilter WithConstraints;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public NorrorelTranslateToken TranslateToken { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static BestmixSwingFilter GetByName(string name) => GetByName<BestmixSwingFilter>(name);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static List<BestmixSwingFilter> GetAll() => GetAll<BestmixSwingFilter>();
  }

  public class BestmixSwingSaving : NorrorelEnum, IHasTranslateToken {
    [DefaultTranslation("Use constraint settings")]
    public new static BestmixSwingSaving UseConstraintSettings;

    [DefaultTranslation("Ask (default = yes)")]
    public new static BestmixSwingSaving AskDefaultYes;

    [DefaultTranslation("Ask (default = no)")]
    public new static BestmixSwingSaving AskDefaultNo;

    [DefaultTranslation("Never")]
    public new static BestmixSwingSaving Never;

    public NorrorelTranslateToken TranslateToken { get; set; }

    public new static BestmixSwingSaving GetByName(string name) => GetByName<BestmixSwingSaving>(name);

    public new static List<BestmixSwingSaving> GetAll() => GetAll<BestmixSwingSaving>();

    /// <summary>
    /// True for every value except Never, so UseConstraintSettings also reports that a dialog is
    /// needed; only Never returns false.
    /// </summary>
    public static bool SavingNeedsDialog(BestmixSwingSaving bestmixSwingConstraintSaving) => bestmixSwingConstraintSaving != Never;

    /// <summary>
    /// True only when constraint saving is BestmixConstraintSaving.Always and swing saving defers
    /// to it with UseConstraintSettings. For example, Always with AskDefaultYes gives false, and
    /// any other constraint saving value with UseConstraintSettings gives false too.
    /// </summary>
    public static bool SaveAlwaysSwingConstraints(BestmixConstraintSaving bestmixConstraintSaving, BestmixSwingSaving bestmixSwingConstraintSaving) =>
      bestmixConstraintSaving == BestmixConstraintSaving.Always && bestmixSwingConstraintSaving == UseConstraintSettings;

  }
  /// <summary>
  /// NoSwing is an ordinary value alongside Recipe and AnimalType, so turning swing off is
  /// expressed by this value.
  /// </summary>
  public class BestmixSwingType : NorrorelEnum, IHasTranslateToken {
    [DefaultTranslation("No swing")]
    public new static BestmixSwingType NoSwing;

    [DefaultTranslation("Recipe")]
    public new static BestmixSwingType Recipe;

    [DefaultTranslation("Animal type")]
    public new static BestmixSwingType AnimalType;

    public NorrorelTranslateToken TranslateToken { get; set; }

    public static new BestmixSwingType GetByName(string name) => GetByName<BestmixSwingType>(name);

    public new static List<BestmixSwingType> GetAll() => GetAll<BestmixSwingType>();
  }
}
