/*
 * Wraps a ListAlternativeSet as a bindable row. The code, description, extended description and
 * folder text are read from the wrapped object on each access. IsSelected is the only state the
 * row keeps itself and the only property that raises PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos;

public class AlternativeSetRow : INotifyPropertyChanged
{
    /// <summary>
    /// Set once in the constructor and read by every display property, so the row holds no copies
    /// that could go stale.
    /// </summary>
    private readonly ListAlternativeSet _alternativeSet;

    public AlternativeSetRow(ListAlternativeSet alternativeSet)
    {
        _alternativeSet = alternativeSet;
    }

    public int Id => _alternativeSet.Id;

    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value)
            {
                return;
            }

            _isSelected = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    public string Code => _alternativeSet.Code;
    public string Description => _alternativeSet.DescriptionOrNoDescription;
    public string ExtendedDescription => _alternativeSet.ExtendedDescriptionText;
    public string Folder => _alternativeSet.Folder.DisplayValue;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChanged?.Invoke(this, eventArgs);
    }
}
