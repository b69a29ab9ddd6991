/*
 * 64-bit change flags for an ingredient's analysis and dry matter value.
 */
using System;

namespace Bestmix.Domain.Enums;

[Flags]
public enum IngredientChanges : ulong
{
	None = 0,
	Analysis = 1UL,
	DryMatterValue = 2UL
}
