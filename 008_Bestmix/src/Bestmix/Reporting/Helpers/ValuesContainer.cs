/*
 * Maps loading-sheet rows to numeric values by a composite step key. The constructor walks the
 * rows once, asks the subclass for each row's key and stores its value, so a later row overwrites
 * an earlier one with an equal key. Keys compare by material id, step and concentrate flag, and
 * the derived key also compares dry-matter step.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Report;

namespace Bestmix.Reporting.Helpers;

public abstract class ValuesContainer<T> where T : StepValuesKey
{
    private readonly Dictionary<T, double> _values;

    public ValuesContainer(List<ReportLoadingSheetRow>? loadingSheetRows)
    {
        _values = new Dictionary<T, double>();
        // A null row list yields an empty container.
        foreach (ReportLoadingSheetRow row in loadingSheetRows ?? new List<ReportLoadingSheetRow>())
        {
            T key = CreateKey(row);
            _values[key] = CreateValue(row);
        }
    }

    protected abstract T CreateKey(ReportLoadingSheetRow row);
    
    /// <summary>
    /// A null row value is stored as 0.
    /// </summary>
    protected virtual double CreateValue(ReportLoadingSheetRow row)
    {
        return row.Value ?? 0;
    }

    public double this[T key]
    {
        // Unknown keys read as 0, so they cannot be told apart from rows whose value was null or
        // zero.
        get
        {
            double value = 0.0;
            if (_values.ContainsKey(key))
                value = _values[key];
            return value;
        }
        set { }
    }
}

public class DryMatterStepValuesKey : StepValuesKey
{
    public DryMatterStepValuesKey(NorrorelTypedId id, int step, int dryMatterStep, bool isConcentrate) : base(id, step,
        isConcentrate)
    {
        DryMatterStep = dryMatterStep;
    }

    public int DryMatterStep { get; private set; }


    /// <summary>
    /// Equal only to another dry-matter key with the same base fields and dry-matter step; the hash
    /// XORs the base hash with the dry-matter step.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is not DryMatterStepValuesKey key)
            return false;
        return base.Equals(obj) && DryMatterStep.Equals(key.DryMatterStep);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode() ^ DryMatterStep.GetHashCode();
    }
}

public class StepValuesKey
{
    public StepValuesKey(NorrorelTypedId id, int step, bool isConcentrate)
    {
        Id = id;
        Step = step;
        IsConcentrate = isConcentrate;
    }

    public NorrorelTypedId Id { get; private set; }
    public int Step { get; private set; }
    public bool IsConcentrate { get; }

    public override bool Equals(object obj)
    {
        if (obj is not StepValuesKey key)
            return false;
        return Id.Equals(key.Id) && Step.Equals(key.Step) && IsConcentrate == key.IsConcentrate;
    }

    /// <summary>
    /// XOR of all three field hashes, matching the fields Equals compares.
    /// </summary>
    public override int GetHashCode()
    {
        return Id.GetHashCode() ^ Step.GetHashCode() ^ IsConcentrate.GetHashCode();
    }
}
