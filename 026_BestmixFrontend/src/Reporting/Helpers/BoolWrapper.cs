/*
 * Wraps one bool in an object, so the value can be shared by reference and changed through Flag.
 */
using System.ComponentModel;

namespace Bestmix.Frontend.Reporting.Helpers;

public class BoolWrapper : INotifyPropertyChanged
{
    public bool Flag { get; set; }

    public BoolWrapper(bool flag)
    {
        Flag = flag;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
