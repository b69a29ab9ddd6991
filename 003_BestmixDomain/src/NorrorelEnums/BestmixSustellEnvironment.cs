/*
 * Lists the Production, Test and Demo environments as NorrorelEnum values with default labels and
 * a TranslateToken, and exposes typed GetByName and GetAll wrappers over the base generic lookups.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.NorrorelEnums {
  public class BestmixSustellEnvironment : NorrorelEnum, IHasTranslateToken {
    [DefaultTranslation("Production")]
    public new static BestmixSustellEnvironment Production;
    [DefaultTranslation("Test")]
    public new static BestmixSustellEnvironment Test;
    [DefaultTranslation("Demo")]
    public new static BestmixSustellEnvironment Demo;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// These wrappers have no EditorBrowsable attribute, so they appear in editor completion.
    /// </summary>
    public static new BestmixSustellEnvironment GetByName(string name) => GetByName<BestmixSustellEnvironment>(name);

    public new static List<BestmixSustellEnvironment> GetAll() => GetAll<BestmixSustellEnvironment>();
  }
}
