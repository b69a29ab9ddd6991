/*
 * Holds one filter row of a query definition: the properties the user may pick from, the chosen
 * property, and an operator-and-value part. The list shown to the user can shrink through
 * HideProperty and grow again through ShowProperty, and it keeps the order of the constructor
 * input. Validate sets the error flags that HasErrors reads, and choosing a new property clears
 * the property flag again.
 */
using System.Collections.ObjectModel;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;

[AddINotifyPropertyChangedInterface]
public class FilterClauseViewModel : IFilterClauseOrGroupViewModel
{
    /// <summary>
    /// Kept unchanged as the sort key that ShowProperty uses to put re-shown properties back in
    /// place.
    /// </summary>
    private readonly List<NorrorelEnum> _propertiesInOriginalOrder;
    private readonly ObservableCollection<NorrorelEnum> _properties;
    private NorrorelEnum? _property;

    public FilterClauseViewModel(IEnumerable<NorrorelEnum> properties)
    {
        _propertiesInOriginalOrder = properties.ToList();
        _properties = new ObservableCollection<NorrorelEnum>(properties);
        // The wrapper stays bound to _properties, so HideProperty and ShowProperty change
        // _properties in place and never replace it.
        Properties = new ReadOnlyObservableCollection<NorrorelEnum>(_properties);
    }

    public bool IsSelected { get; set; }

    public ReadOnlyObservableCollection<NorrorelEnum> Properties { get; }

    public NorrorelEnum? Property
    {
        get => _property;
        set
        {
            if (Equals(_property, value))
            {
                return;
            }

            _property = value;
            // Any new value, null included, clears the flag until the next Validate call.
            PropertyHasErrors = false;
        }
    }


    public bool PropertyHasErrors { get; private set; }

    /// <summary>
    /// Das Operator- und Value-"Widget" - von hier aus kommen dann sowohl der Operator (wird oben dann auch angezeigt) und die Value-Texteingabe, wenn das ausgewählt wird...
    /// </summary>
    public IOperatorAndValueViewModel? OperatorAndValue { get; set; }

    public bool LogicalOperatorGroupBoxVisible { get; set; }

    public FilterGroupViewModel? Parent { get; set; }

    /// <summary>
    /// HasErrors reflects the last Validate call, and a null OperatorAndValue counts as no error.
    /// </summary>
    public bool HasErrors => PropertyHasErrors || OperatorAndValue?.HasErrors == true;

    public void Validate()
    {
        PropertyHasErrors = Property is null;

        OperatorAndValue?.Validate();
    }

    internal void HideProperty(NorrorelEnum property) => _properties.Remove(property);

    public void ShowProperty(NorrorelEnum property)
    {
        // Appends the property and sorts by index in the original list. For example, with original
        // [A,B,C] and shown [A,C], adding B gives indices 0,2,1 and the order [A,B,C].
        var ordered = _properties.Concat([property])
            .OrderBy(x => _propertiesInOriginalOrder.IndexOf(x))
            .ToList();
        // The list is cleared and refilled rather than reassigned, because Properties wraps this
        // same instance.
        _properties.Clear();
        ordered.ForEach(x => _properties.Add(x));
    }
}
