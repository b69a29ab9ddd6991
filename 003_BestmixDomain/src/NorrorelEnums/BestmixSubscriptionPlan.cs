/*
 * Declares the subscription plans as static instances of a NorrorelEnum subclass. Each field
 * carries a DefaultTranslation label, and the class holds a TranslateToken for localized display.
 * The plans come in three product lines, Formulation, Petfood and Food, each with Starter,
 * Essential, Expert and Premium tiers, plus three plans with no product line. GetByName and GetAll
 * pass the concrete type to the base class's generic lookups, so callers get typed results.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.NorrorelEnums {
  public class BestmixSubscriptionPlan : NorrorelEnum, IHasTranslateToken {
    [DefaultTranslation("Formulation Starter")]
    public new static BestmixSubscriptionPlan FormulationStarter;
    [DefaultTranslation("Formulation Essential")]
    public new static BestmixSubscriptionPlan FormulationEssential;
    [DefaultTranslation("Formulation Expert")]
    public new static BestmixSubscriptionPlan FormulationExpert;
    [DefaultTranslation("Formulation Premium")]
    public new static BestmixSubscriptionPlan FormulationPremium;

    [DefaultTranslation("Petfood Starter")]
    public new static BestmixSubscriptionPlan PetfoodStarter;
    [DefaultTranslation("Petfood Essential")]
    public new static BestmixSubscriptionPlan PetfoodEssential;
    [DefaultTranslation("Petfood Expert")]
    public new static BestmixSubscriptionPlan PetfoodExpert;
    [DefaultTranslation("Petfood Premium")]
    public new static BestmixSubscriptionPlan PetfoodPremium;

    [DefaultTranslation("Food Starter")]
    public new static BestmixSubscriptionPlan FoodStarter;
    [DefaultTranslation("Food Essential")]
    public new static BestmixSubscriptionPlan FoodEssential;
    [DefaultTranslation("Food Expert")]
    public new static BestmixSubscriptionPlan FoodExpert;
    [DefaultTranslation("Food Premium")]
    public new static BestmixSubscriptionPlan FoodPremium;

    /// <summary>
    /// These three plans carry no product-line prefix and are separate values from the prefixed
    /// tiers such as FoodEssential.
    /// </summary>
    [DefaultTranslation("Essential")]
    public new static BestmixSubscriptionPlan Essential;
    [DefaultTranslation("Expert")]
    public new static BestmixSubscriptionPlan Expert;
    [DefaultTranslation("Premium")]
    public new static BestmixSubscriptionPlan Premium;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// EditorBrowsable(Never) hides this from editor completion, but it can still be called; the
    /// new modifier hides the base member behind a typed wrapper.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static BestmixSubscriptionPlan GetByName(string name) => GetByName<BestmixSubscriptionPlan>(name);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static List<BestmixSubscriptionPlan> GetAll() => GetAll<BestmixSubscriptionPlan>();
  }
}
