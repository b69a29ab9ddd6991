namespace Bestmix.Domain.Enums;

/// <summary>
/// None is last here (3), unlike in FormulaPushPullMode.
/// </summary>
public enum FormulaPushPullRestoreMode
{
	RestoreLimits,
	RestoreMinMax,
	RestoreMinMaxGuaranteed,
	None
}
