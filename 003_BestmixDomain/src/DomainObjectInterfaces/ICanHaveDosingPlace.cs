/*
 * Dosing place contract: an ingredient flag and id, a settable dosing place value, and SetMaterial
 * for attaching an IMaterial.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface ICanHaveDosingPlace
{
    bool IsIngredient { get; }
    int DosingPlaceIngredientId { get; }
    DosingPlaceValue DosingPlaceValue { get; set; }
    void SetMaterial(IMaterial material);
}
