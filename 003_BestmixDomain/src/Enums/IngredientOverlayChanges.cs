/*
 * 64-bit flags for ingredient overlay changes, which add Inheritance (4).
 */
using System;

namespace Bestmix.Domain.Enums;

[Flags]
public enum IngredientOverlayChanges : ulong
{
	None = 0,
	Analysis = 1,
	DryMatterValue = 2,
	Inheritance = 4
}
