using System;

namespace Bestmix.Domain.Blobs;


/// <summary>
/// Flags: values combine bitwise, e.g. Overlay | Inherited is 3; None (0) means no mode set.
/// </summary>
[Flags]
public enum PriceOverlayMode
{
    None = 0,
    Overlay = 1,
    Inherited = 2,
    InheritedBase = 4,
    // Names the business layer uses for these members (aliases of the members above) and its further kinds.
    HideAlways = 0x8,
    HideAlterationIngredient = 0x10,
    Manual = 0x20,
    OverlayValue = Overlay,
    Empty = None,
}
