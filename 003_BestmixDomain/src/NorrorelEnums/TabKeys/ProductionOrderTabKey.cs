/*
 * Lists the tabs of the production order screen, four of which carry a TabSetting for
 * AllLevelsOptimization. The two GetAllFor methods pass a production order subtype to the
 * inherited GetAllForDomainSubType, and IsReadOnly marks the General tab by name. Unlike
 * ProductionOrderProjectTabKey, this class does not override IsDefaultReadOnly, so that behaviour
 * comes from BestmixTabKey.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Attributes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.TabKeys;

public class ProductionOrderTabKey : BestmixTabKey
{
    #region System values

    [DisplaySequence(1)]
    [DefaultTranslation("General")]
    public static ProductionOrderTabKey General;

    [DisplaySequence(2)]
    [DefaultTranslation("Parameters")]
    public static ProductionOrderTabKey Parameters;

    [DisplaySequence(3)]
    [DefaultTranslation("Composition")]
    public static ProductionOrderTabKey Composition;

    /// <summary>
    /// ConsolidatedComposition is the first of the AllLevelsOptimization tabs, and no tab in this
    /// class names MainLevelOptimization.
    /// </summary>
    [DisplaySequence(4)]
    [DefaultTranslation("Consolidated composition")]
    [TabSetting(nameof(BestmixProductionOrderSubType.AllLevelsOptimization))]
    public static ProductionOrderTabKey ConsolidatedComposition;

    [DisplaySequence(5)]
    [DefaultTranslation("Internal constraints")]
    public static ProductionOrderTabKey InternalConstraints;

    /// <summary>
    /// Consolidated internal constraints appear only with all levels optimization, as do the
    /// other consolidated tabs.
    /// </summary>
    [DisplaySequence(6)]
    [DefaultTranslation("Consolidated internal constraints")]
    [TabSetting(nameof(BestmixProductionOrderSubType.AllLevelsOptimization))]
    public static ProductionOrderTabKey ConsolidatedInternalConstraints;

    [DisplaySequence(7)]
    [DefaultTranslation("Consolidated external constraints")]
    [TabSetting(nameof(BestmixProductionOrderSubType.AllLevelsOptimization))]
    public static ProductionOrderTabKey ConsolidatedExternalConstraints;

    /// <summary>
    /// Declaration shares the AllLevelsOptimization setting although it is not one of the
    /// consolidated tabs.
    /// </summary>
    [DisplaySequence(8)]
    [DefaultTranslation("Declaration")]
    [TabSetting(nameof(BestmixProductionOrderSubType.AllLevelsOptimization))]
    public static ProductionOrderTabKey Declaration;

    #endregion

    public static ProductionOrderTabKey GetByName(string name)
    {
        return GetByName<ProductionOrderTabKey>(name);
    }

    public static List<ProductionOrderTabKey> GetAll()
    {
        return GetAll<ProductionOrderTabKey>();
    }

    /// <summary>
    /// Yields General, Parameters, Composition and InternalConstraints, the tabs without a subtype
    /// restriction.
    /// </summary>
    public static List<ProductionOrderTabKey> GetAllForMainLevelOptimization()
    {
        return GetAllForDomainSubType<ProductionOrderTabKey>(BestmixProductionOrderSubType.MainLevelOptimization);
    }

    public static List<ProductionOrderTabKey> GetAllForAllLevelsOptimization()
    {
        // Passes the subtype named by the TabSetting on ConsolidatedComposition, on both
        // consolidated constraint tabs and on Declaration.
        return GetAllForDomainSubType<ProductionOrderTabKey>(BestmixProductionOrderSubType.AllLevelsOptimization);
    }

    public override bool IsReadOnly
    {
        get
        {
            // Compares by Name, so only General reports read-only and the seven other tabs give
            // false.
            return Name == General.Name;
        }
    }
};
