/*
 * Holds one extra constraint row, keyed by its priority id, with a minimum difference and two
 * groups of optional cost values. Each setter returns early on an unchanged value and otherwise
 * stores it and raises change notices, including notices for derived values such as DomainKey and
 * VisualMinimumDifferencePerc. The minimum difference is stored as a fraction and shown as a
 * percentage. The visual cost fields are stored on their own and are not derived from the plain
 * cost fields.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels;

public class LabelingListOfIngredientDetailExtraConstraint : OverwritableObjectWithListObjects, IMetaModelObject, IHasDomainKey, IHasRestrictionSensitivity, IHasCostSensitivity
{
    private int _priorityId;
    private double? _minimumDifferencePerc;
    private double? _costUnit;
    private double? _costFrom;
    private double? _costTill;
    private double? _visualCostUnit;
    private double? _visualCostFrom;
    private double? _visualCostTill;

    /// <summary>
    /// Built from PriorityId alone, which is why the PriorityId setter also notifies DomainKey.
    /// </summary>
    public string DomainKey => CreateDomainKey(PriorityId);

    [DomainKeyField(1)]
    [DatabaseField]
    [JsonProperty("PId")]
    public int PriorityId
    {
        get => _priorityId;
        set
        {
            if (_priorityId == value)
            {
                return;
            }

            _priorityId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(PriorityId));
        }
    }

    [DatabaseField]
    [JsonProperty("MDP")]
    public double? MinimumDifferencePerc
    {
        get => _minimumDifferencePerc;
        set
        {
            // On double?, two nulls compare equal and null versus a number compares unequal, so
            // clearing a set value still stores and notifies.
            if (_minimumDifferencePerc == value)
            {
                return;
            }

            _minimumDifferencePerc = value;
            // The percentage view is derived from this field and must refresh with it.
            NotifyOfPropertyChange(nameof(VisualMinimumDifferencePerc));
            NotifyOfPropertyChange(nameof(MinimumDifferencePerc));
        }
    }

    #region IHasRestrictionSensitivity

    public double? VisualMinimumDifferencePerc
    {
        // Scales the fraction to a percentage, e.g. 0.125 gives 12.5; a null stays null through
        // the lifted multiplication.
        get => MinimumDifferencePerc * 100;
        set
        {
            // Compares against the scaled value. Floating point can make that differ slightly from
            // typed input: 0.07 * 100 is 7.000000000000001, so typing 7 passes this check. Then 7
            // / 100 gives 0.07 again, which the MinimumDifferencePerc setter ignores as unchanged.
            if (VisualMinimumDifferencePerc == value)
            {
                return;
            }

            // Converts back to a fraction, e.g. 12.5 becomes 0.125; the MinimumDifferencePerc
            // setter then raises notices for both forms.
            MinimumDifferencePerc = value / 100;
            NotifyOfPropertyChange(nameof(VisualMinimumDifferencePerc));
        }
    }

    #endregion

    #region IHasCostSensitivity

    /// <summary>
    /// Unlike PriorityId and MinimumDifferencePerc, the cost fields carry no DatabaseField or
    /// JsonProperty attribute.
    /// </summary>
    public double? CostUnit
    {
        get => _costUnit;
        set
        {
            if (_costUnit == value)
            {
                return;
            }

            _costUnit = value;
            NotifyOfPropertyChange(nameof(CostUnit));
        }
    }

    public double? CostFrom
    {
        get => _costFrom;
        set
        {
            if (_costFrom == value)
            {
                return;
            }

            _costFrom = value;
            NotifyOfPropertyChange(nameof(CostFrom));
        }
    }

    public double? CostTill
    {
        get => _costTill;
        set
        {
            if (_costTill == value)
            {
                return;
            }

            _costTill = value;
            NotifyOfPropertyChange(nameof(CostTill));
        }
    }

    /// <summary>
    /// Kept in its own field. Nothing here converts between it and CostUnit, unlike the minimum
    /// difference pair.
    /// </summary>
    public double? VisualCostUnit
    {
        get => _visualCostUnit;
        set
        {
            if (_visualCostUnit == value)
            {
                return;
            }

            _visualCostUnit = value;
            NotifyOfPropertyChange(nameof(VisualCostUnit));
        }
    }

    public double? VisualCostFrom
    {
        get => _visualCostFrom;
        set
        {
            if (_visualCostFrom == value)
            {
                return;
            }

            _visualCostFrom = value;
            NotifyOfPropertyChange(nameof(VisualCostFrom));
        }
    }

    public double? VisualCostTill
    {
        get => _visualCostTill;
        set
        {
            if (_visualCostTill == value)
            {
                return;
            }

            _visualCostTill = value;
            NotifyOfPropertyChange(nameof(VisualCostTill));
        }
    }

    #endregion
}
