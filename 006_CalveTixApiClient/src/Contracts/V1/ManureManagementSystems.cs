/*
 * Lists the manure management system codes as string constants whose values are the exact text
 * exchanged with the API. Twenty-two entries carry a pigs_ prefix and one is a poultry code. As
 * public const fields, the values are copied into any calling assembly when it compiles. A changed
 * value therefore only takes effect in callers after they are rebuilt.
 */
namespace CalveTix.ApiClient.Contracts.V1;

/// <summary>
/// Known animal manure management system values.
/// </summary>
public static class ManureManagementSystems
{
    public const string PigsAnaerobicLagoon                    = "pigs_anaerobic_lagoon";
    public const string PigsPitStorage                         = "pigs_pit_storage";
    public const string PigsDeepBeddingActiveMixing            = "pigs_deep_bedding_active_mixing";
    public const string PigsDeepBeddingNoMixing                = "pigs_deep_bedding_no_mixing";
    public const string PigsAerobicTreatmentNatural            = "pigs_aerobic_treatment_natural";
    public const string PigsLagoon                             = "pigs_lagoon";
    public const string PigsLiquidSlurry                       = "pigs_liquid_slurry";
    public const string PigsDefault                            = "pigs_default";
    public const string PigsDailySpread                        = "pigs_daily_spread";
    public const string PigsCompostingStaticPile               = "pigs_composting_static_pile";
    public const string PigsCompostingIntensiveWindrow         = "pigs_composting_intensive_windrow";
    public const string PigsLiquidSlurryWithNaturalCrust       = "pigs_liquid_slurry_with_natural_crust";
    public const string PigsLiquidSlurryWithoutNaturalCrust    = "pigs_liquid_slurry_without_natural_crust";
    public const string PigsCompostingInVessel                 = "pigs_composting_in_vessel";
    public const string PigsSolidStorage                       = "pigs_solid_storage";
    public const string PigsCompostingPassiveWindrow           = "pigs_composting_passive_windrow";
    public const string PigsAerobicTreatmentForced             = "pigs_aerobic_treatment_forced";
    public const string PigsDryLot                             = "pigs_dry_lot";
    public const string PigsSolidStorageCoveredCompacted       = "pigs_solid_storage_covered_compacted";
    public const string PigsSolidStorageBulkingAgentAddition   = "pigs_solid_storag_bulking_agent_addition";
    public const string PigsSolidStorageAdditives              = "pigs_solid_storage_additives";
    public const string PigsAnaerobicDigester                  = "pigs_anaerobic_digester";
    /// <summary>
    /// This is the only poultry value, and every entry above it is a pig system.
    /// </summary>
    public const string PoultryManureWithLitter                = "poultry_manure_with_litter";
}
