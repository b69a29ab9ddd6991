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
	InheritedBase = 0x4,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	CalculatedRange = 0x8,
	OverlayCalculatedRange = 0x10,
	OverlayedByFeedPrice = 0x20,
	EndProduct = 0x40,
	Forced = 0x80,
	Process = 0x100,
	OverlayAndChangedByCalculator = 0x200,
	OverlayAndChangedManually = 0x400,
	Virtual = 0x800,
	PartialOverlay = 0x1000,
	MergedWithResult = 0x2000,
	NotOverlayedAbsolute = 0x4000,
	NoMode = None,
	NoOverlay = None,
	WithoutOverlay = None,
	OverlayedAbsolute = Overlay,
	FullOverlay = Overlay,
	Persisted = Overlay,
	PersistedOrParent = Overlay | Inherited,
}
