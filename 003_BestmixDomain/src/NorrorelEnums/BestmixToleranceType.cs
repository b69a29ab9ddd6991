/*
 * Defines how a tolerance is measured, as absolute from a reference, relative to a reference, or
 * plain absolute, using NorrorelEnum values with labels, a TranslateToken and a display sequence.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.NorrorelEnums {
  public class BestmixToleranceType : NorrorelEnum, IHasTranslateToken {
    [DefaultTranslation("Absolute from reference"), DisplaySequence(1)]
    public new static BestmixToleranceType AbsoluteFromReference;

    [DefaultTranslation("Relative to reference"), DisplaySequence(2)]
    public new static BestmixToleranceType RelativeToReference;

    [DefaultTranslation("Absolute"), DisplaySequence(3)]
    public new static BestmixToleranceType Absolute;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Nullable property matching the attribute values 1, 2 and 3 in declaration order; an
    /// ascending sort gives AbsoluteFromReference, RelativeToReference, Absolute.
    /// </summary>
    public double? DisplaySequence { get; set; }

    public new static BestmixToleranceType GetByName(string name) => GetByName<BestmixToleranceType>(name);

    public new static List<BestmixToleranceType> GetAll() => GetAll<BestmixToleranceType>();
  }
}
