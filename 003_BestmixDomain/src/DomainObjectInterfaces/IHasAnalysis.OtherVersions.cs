// The first commit's IHasAnalysis.cs declared IHasReferenceNutrient and IHasDensity a second time. Their
// ReferenceNutrientId and Density, read-only there, compete with the read/write members of the same names in
// IHasReferenceNutrient.cs and IHasDensity.cs, which the implementers and callers use; they stand here unchanged and
// this file is left out of the build (Bestmix.Domain.csproj). ReferenceNutrient, which only IHasAnalysis.cs declared,
// builds there.
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjectInterfaces;

/// <summary>
/// Optional reference nutrient, stored by id and resolved on read.
/// </summary>
public interface IHasReferenceNutrient
{
    int? ReferenceNutrientId { get; }
    ListDataEntityComputed? ReferenceNutrient { get; }
}

public interface IHasDensity
{
    double? Density { get; }
}
