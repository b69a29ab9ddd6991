/*
 * Models a three-way setting for whether swing constraints apply, as translatable static instances
 * with typed name lookup, plus two helpers that read a setting's name string rather than an
 * instance.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System;
  using System.Collections.Generic;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  public sealed class BestmixApplySwingConstraintsSetting : NorrorelEnum, IHasTranslateToken
  {
    #region Translatable Properties

    [DefaultTranslation("Yes")]
    public static BestmixApplySwingConstraintsSetting Always;
    [DefaultTranslation("Use recipe setting")]
    public static BestmixApplySwingConstraintsSetting UseRecipeSetting;
    [DefaultTranslation("No")]
    public static BestmixApplySwingConstraintsSetting No;

    #endregion

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion

    public static BestmixApplySwingConstraintsSetting GetByName(string name)
    {
      return GetByName<BestmixApplySwingConstraintsSetting>(name);
    }

    public static List<BestmixApplySwingConstraintsSetting> GetAll()
    {
      return GetAll<BestmixApplySwingConstraintsSetting>();
    }

    /// <summary>
    /// True only for the exact, case-sensitive names "Always" and "UseRecipeSetting"; "No", null or
    /// any other string gives false, and the recipe's own flag is never consulted.
    /// </summary>
    public static bool ApplySwingConstraints(string name)
    {
      return name == "Always" || name == "UseRecipeSetting";
    }

    /// <summary>
    /// Resolves the effective flag for a formula: null name gives null, "Always" true, "No" false,
    /// and "UseRecipeSetting" passes formulaApplySwingConstraints through, so ("UseRecipeSetting",
    /// false) returns false.
    /// </summary>
    public static bool? ApplySwingConstraintsToFormula(string name, bool? formulaApplySwingConstraints)
    {
      switch (name)
      {
        case null:
          return null;
        case "Always":
          return true;
        case "UseRecipeSetting":
          return formulaApplySwingConstraints;
        case "No":
          return false;
        // Any other name, including a different casing, throws.
        default:
          throw new ArgumentOutOfRangeException("name", name);
      }
    }
  }
}
