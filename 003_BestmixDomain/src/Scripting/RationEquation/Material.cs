/*
 * Extends the base script material with a concentrate amount and an own-material flag, both read
 * from the source through GetProperty.
 */
using System;
using Bestmix.Domain.Scripting.Base.Dtos;
using Norrorel.Framework.Demystification;

namespace Bestmix.Domain.Scripting.RationEquation
{
	[Demystify]
	public sealed class Material : Bestmix.Domain.Scripting.Base.Dtos.Material
    {
        public Double? AmountConcentrate => GetProperty<Double?>(Source.AmountConcentrate, "AmountConcentrate");
        public Boolean OwnMaterial => GetProperty<Boolean>(Source.IsOwnMaterial, "OwnMaterial");
    }
}
