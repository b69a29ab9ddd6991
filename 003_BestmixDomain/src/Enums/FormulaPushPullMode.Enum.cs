/*
 * Flags that combine; for example Limits|MinMax gives 3.
 */
using System;

namespace Bestmix.Domain.Enums;

[Flags]
public enum FormulaPushPullMode
{
	None = 0,
	Limits = 1,
	MinMax = 2,
	MinMaxGuaranteed = 4
}
