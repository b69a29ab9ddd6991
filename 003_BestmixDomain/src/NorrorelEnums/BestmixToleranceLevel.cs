/*
 * Defines the Error and Warning tolerance levels as NorrorelEnum values with labels, a
 * TranslateToken and a display order.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.NorrorelEnums {
  public class BestmixToleranceLevel : NorrorelEnum, IHasTranslateToken {
    [DefaultTranslation("Error"), DisplaySequence(1)]
    public new static BestmixToleranceLevel Error;

    [DefaultTranslation("Warning"), DisplaySequence(2)]
    public new static BestmixToleranceLevel Warning;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Nullable property matching the DisplaySequence attribute, where Error is 1 and Warning is 2,
    /// so Error sorts first in ascending order.
    /// </summary>
    public double? DisplaySequence { get; set; }

    public static BestmixToleranceLevel GetByName(string name) => GetByName<BestmixToleranceLevel>(name);

    public new static List<BestmixToleranceLevel> GetAll() => GetAll<BestmixToleranceLevel>();
  }
}
