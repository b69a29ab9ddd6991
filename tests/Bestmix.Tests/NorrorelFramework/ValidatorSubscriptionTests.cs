/*
 * Checks that a Validator subscribed to a root record keeps up with a child object assigned after
 * subscribing. The record raises PropertyChanged when its Part is replaced. A later Name change on
 * the new part must clear the "Part.Name" field error, and the validator's SubscriptionEntity must
 * still be the record.
 */
using System.ComponentModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Validation;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

/// <summary>
/// Child object that raises PropertyChanged for Name on every set, even when the value does not
/// change.
/// </summary>
public class ValidatorTestPart : INotifyPropertyChanged
{
    private string _name;
    public string Name { get => _name; set { _name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name))); } }
    public event PropertyChangedEventHandler PropertyChanged;
}

/// <summary>
/// Root object. Implementing IHasFieldErrors gives it the FieldErrors collection that the
/// validator's results are checked against.
/// </summary>
public class ValidatorTestRecord : INotifyPropertyChanged, IHasFieldErrors
{
    private ValidatorTestPart _part = new();
    public ValidatorTestPart Part { get => _part; set { _part = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Part))); } }
    public NorrorelFieldErrors FieldErrors { get; } = new();
    public event PropertyChangedEventHandler PropertyChanged;
}

public class ValidatorSubscriptionTests
{
    [Fact]
    public void ReplacedChild_IsObservedAndTheRootStaysSubscribed()
    {
        var record = new ValidatorTestRecord();
        var validator = new Validator<ValidatorTestRecord>();
        validator.Subscribe(record);

        // The part is replaced after Subscribe, so a listener attached only to the original part
        // would miss the Name change below.
        record.Part = new ValidatorTestPart();
        // The error is added after the replacement, so only the Name change on the new part can
        // clear it.
        record.FieldErrors.AddError("Part.Name", "Name", NorrorelTranslateToken.FromText("stale"));
        record.Part.Name = "changed";

        Assert.False(record.FieldErrors.HasError("Part.Name"));
        Assert.Same(record, validator.SubscriptionEntity);
    }
}
