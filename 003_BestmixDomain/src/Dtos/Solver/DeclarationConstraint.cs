/*
 * Holds one declaration constraint exactly as given: domain key, three material participation
 * maps, water and amount flags, bounds with separate non-water bounds, the recalculate-to-hundred
 * settings, priority rows and a detail-text delegate. DeclarationConstraintSet keeps a list of
 * these.
 */
using Bestmix.Domain.Blobs.Labels;

namespace Bestmix.Domain.Dtos.Solver;

public class DeclarationConstraint
{
    /// <summary>
    /// Filled from the getConstraintDetailInfo argument and run again on every
    /// GetConstraintDetailInfo call, so its text is never cached.
    /// </summary>
    private readonly Func<string> _getConstraintId;

    /// <summary>
    /// Assigns every argument without checks or copies, so the three dictionaries and the priority
    /// list stay shared with the caller and changes on either side show in both.
    /// </summary>
    public DeclarationConstraint(string domainKey, bool topLevel, Dictionary<string, double> materialsParticipationNonRehydrated,
        Dictionary<string, double> materialsParticipationRehydrated, Dictionary<string, double> materialsParticipationHydrateCorrection,
        bool water, bool participatesInAmountRehydrated, double? minimum, double? maximum, double? nonWaterMinimum, double? nonWaterMaximum,
        bool recalculateToHundred, string recalculateToHundredKey, List<LabelingListOfIngredientDetailPriorityRow> priorities,
        Func<string> getConstraintDetailInfo)
    {
        DomainKey = domainKey;
        TopLevel = topLevel;
        MaterialsParticipationNonRehydrated = materialsParticipationNonRehydrated;
        MaterialsParticipationRehydrated = materialsParticipationRehydrated;
        MaterialsParticipationHydrateCorrection = materialsParticipationHydrateCorrection;
        Water = water;
        ParticipatesInAmountRehydrated = participatesInAmountRehydrated;
        Minimum = minimum;
        Maximum = maximum;
        NonWaterMinimum = nonWaterMinimum;
        NonWaterMaximum = nonWaterMaximum;
        RecalculateToHundred = recalculateToHundred;
        RecalculateToHundredKey = recalculateToHundredKey;
        Priorities = priorities;
        _getConstraintId = getConstraintDetailInfo;
    }

    public string DomainKey { get; }
    public bool TopLevel { get; }

    public Dictionary<string, double> MaterialsParticipationNonRehydrated { get; }

    public Dictionary<string, double> MaterialsParticipationRehydrated { get; }

    public Dictionary<string, double> MaterialsParticipationHydrateCorrection { get; }

    public bool Water { get; }
    public bool ParticipatesInAmountRehydrated { get; }
    public double? Minimum { get; }
    public double? Maximum { get; }
    public double? NonWaterMinimum { get; }
    public double? NonWaterMaximum { get; }
    public bool RecalculateToHundred { get; }
    public string RecalculateToHundredKey { get; }

    /// <summary>
    /// The only settable property, so the priority rows can be replaced after construction.
    /// </summary>
    public List<LabelingListOfIngredientDetailPriorityRow> Priorities { get; set; }

    /// <summary>
    /// Throws a NullReferenceException when a null delegate was passed in.
    /// </summary>
    public string GetConstraintDetailInfo()
    {
        return _getConstraintId();
    }
}
