using System;

namespace Bestmix.Domain.Enums;

/// <summary>
/// Flags, so modes can be combined; Overlay|Inherited, for example, gives 3.
/// </summary>
[Flags]
public enum AnalysisOverlayMode
{
	None = 0x0,
	Overlay = 0x1,
	Inherited = 0x2,
	InheritedBase = 0x4
}
