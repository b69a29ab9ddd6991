/*
 * Pairs a lookup value with its display form, both fixed at construction; the attribute weaves in
 * property-change notification.
 */
using System;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Builders;

[AddINotifyPropertyChangedInterface]
public class SimpleLookupDto<TValue, TDisplay> where TDisplay : IComparable
{
    public TValue Value { get; }
    public TDisplay Display { get; }
    public SimpleLookupDto(TValue value
                        , TDisplay display)
    {
        Value = value;
        Display = display;
    }
}
