/*
 * Groups enzyme inclusion nutritional raises into one entry per nutrient, each holding the raises
 * for that nutrient in step order. Build merges fresh rates into an existing list in place. It
 * reuses entries matched by nutrient and overwrites their values by position, so objects already
 * bound to views keep their identity. Each entry resolves its nutrient and its unit-system
 * formatter from its ids. Changing either id raises notifications for the members computed from
 * it.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos.EnzymeModels;

public class PerStepNutrientContent : BlobValue
{
    /// <summary>
    /// The key is derived from NutrientId alone, so two entries for the same nutrient share a key.
    /// </summary>
    public override string DomainKey => CreateDomainKey(NutrientId);

    private int _nutrientId;
    public int NutrientId
    {
        get => _nutrientId;
        set
        {
            if (_nutrientId == value)
                return;

            _nutrientId = value;
            // DomainKey, Nutrient and the formatter all depend on the nutrient id, so each is
            // announced with it.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Nutrient));
            NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
            NotifyOfPropertyChange(nameof(NutrientId));
        }
    }

    public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

    private int _unitSystemId;
    public int UnitSystemId
    {
        get => _unitSystemId;
        set
        {
            if (_unitSystemId == value)
                return;

            _unitSystemId = value;
            NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
            NotifyOfPropertyChange(nameof(UnitSystemId));
        }
    }

    /// <summary>
    /// Resolves the unit system from UnitSystemId and asks it for this nutrient's formatter. It is
    /// re-evaluated on every read.
    /// </summary>
    public NutrientDisplayFormatter NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(NutrientId);


    private List<EnzymeInclusionRateNutritionalRaise> _visualValues;
    public List<EnzymeInclusionRateNutritionalRaise> VisualValues
    {
        get => _visualValues;
        set
        {
            if (Equals(_visualValues, value))
                return;

            _visualValues = value;
            NotifyOfPropertyChange(nameof(VisualValues));
        }
    }

    /// <summary>
    /// Flattens each rate's raises together with its StepId, then groups them by nutrient and unit
    /// system. Each group is merged into the matching entry of the list passed in, and any missing
    /// entry is added to that list.
    /// </summary>
    public static void Build(List<EnzymeInclusionRate> enzymeInclusionRates, List<PerStepNutrientContent> perStepNutrientContentList)
    {
        foreach (IGrouping<(int NutrientId, int UnitSystemId), (int StepId, EnzymeInclusionRateNutritionalRaise EnzymeInclusionRateNutritionalRaise)> enzymeInclusionRateNutritionalRaisesPerNutrient in enzymeInclusionRates
                                                                                                                                                                                          .SelectMany(x => x.NutritionalRaises, (x, y) => (x.StepId, EnzymeInclusionRateNutritionalRaise: y))
                                                                                                                                                                                          .GroupBy(x => (x.EnzymeInclusionRateNutritionalRaise.NutrientId, x.EnzymeInclusionRateNutritionalRaise.UnitSystemId)))
        {
            // Matches by NutrientId only. An existing entry keeps its UnitSystemId even when the
            // group's differs, and two groups with the same nutrient merge into one entry.
            var perStepNutrientContent = perStepNutrientContentList.FirstOrDefault(x => x.NutrientId == enzymeInclusionRateNutritionalRaisesPerNutrient.Key.NutrientId);
            if (perStepNutrientContent == null)
            {
                // A new entry starts with an empty list, so every raise in this group is appended
                // below.
                perStepNutrientContent = new PerStepNutrientContent
                    {
                        NutrientId = enzymeInclusionRateNutritionalRaisesPerNutrient.Key.NutrientId,
                        UnitSystemId = enzymeInclusionRateNutritionalRaisesPerNutrient.Key.UnitSystemId,
                        VisualValues = new List<EnzymeInclusionRateNutritionalRaise>()
                    };

                perStepNutrientContentList.Add(perStepNutrientContent);
            }

            var index = -1;
            foreach (EnzymeInclusionRateNutritionalRaise visualValue in enzymeInclusionRateNutritionalRaisesPerNutrient.OrderBy(x => x.StepId).Select(x => x.EnzymeInclusionRateNutritionalRaise))
            {
                // Merges by position after ordering by StepId. For example, with 2 existing values
                // and raises for steps 1, 2 and 3, the first two existing objects get their visual
                // and cumulative values overwritten and the step 3 raise is appended. Existing
                // values beyond the group's count stay as they are.
                if (++index >= perStepNutrientContent.VisualValues.Count)
                {
                    perStepNutrientContent.VisualValues.Add(visualValue);
                }
                else
                {
                    EnzymeInclusionRateNutritionalRaise current = perStepNutrientContent.VisualValues[index];
                    current.VisualValue = visualValue.VisualValue;
                    current.VisualCumulativeValue = visualValue.VisualCumulativeValue;
                }
            }
        }
    }
}
