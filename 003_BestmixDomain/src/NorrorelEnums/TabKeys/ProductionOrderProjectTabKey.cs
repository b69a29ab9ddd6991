/*
 * Lists the tabs of the production order project screen and marks two of them with a TabSetting
 * that names a production order subtype. GetAllForMainLevelOptimization and
 * GetAllForAllLevelsOptimization hand those subtypes to the inherited GetAllForDomainSubType. This
 * ties Materials to main level optimization and ConsolidatedMaterials to all levels optimization.
 * IsReadOnly and IsDefaultReadOnly each pick tabs by name.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Attributes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.TabKeys;

public class ProductionOrderProjectTabKey : BestmixTabKey
{
    #region System values

    [DisplaySequence(1)]
    [DefaultTranslation("General")]
    public static ProductionOrderProjectTabKey General;

    [DisplaySequence(2)]
    [DefaultTranslation("Parameters")]
    public static ProductionOrderProjectTabKey Parameters;

    [DisplaySequence(3)]
    [DefaultTranslation("Production orders")]
    public static ProductionOrderProjectTabKey ProductionOrders;

    [DisplaySequence(4)]
    [DefaultTranslation("Materials")]
    [TabSetting(nameof(BestmixProductionOrderSubType.MainLevelOptimization))]
    public static ProductionOrderProjectTabKey Materials;

    [DisplaySequence(5)]
    [DefaultTranslation("Consolidated materials")]
    [TabSetting(nameof(BestmixProductionOrderSubType.AllLevelsOptimization))]
    public static ProductionOrderProjectTabKey ConsolidatedMaterials;

    [DisplaySequence(6)]
    [DefaultTranslation("Nutrients")]
    public static ProductionOrderProjectTabKey Nutrients;
    #endregion

    public static ProductionOrderProjectTabKey GetByName(string name)
    {
        return GetByName<ProductionOrderProjectTabKey>(name);
    }

    public static List<ProductionOrderProjectTabKey> GetAll()
    {
        return GetAll<ProductionOrderProjectTabKey>();
    }

    public static List<ProductionOrderProjectTabKey> GetAllForMainLevelOptimization()
    {
        // The subtype passed here is the one named in the TabSetting of Materials.
        return GetAllForDomainSubType<ProductionOrderProjectTabKey>(BestmixProductionOrderSubType.MainLevelOptimization);
    }

    public static List<ProductionOrderProjectTabKey> GetAllForAllLevelsOptimization()
    {
        // The subtype passed here matches the TabSetting of ConsolidatedMaterials.
        return GetAllForDomainSubType<ProductionOrderProjectTabKey>(BestmixProductionOrderSubType.AllLevelsOptimization);
    }

    public override bool IsReadOnly
    {
        get
        {
            return Name == General.Name;
        }
    }

    public override bool IsDefaultReadOnly
    {
        get
        {
            // General is read-only outright, while Materials and Nutrients are only default
            // read-only. The remaining tabs give false for both properties.
            return Name == Materials.Name
                || Name == Nutrients.Name;
        }
    }
};
