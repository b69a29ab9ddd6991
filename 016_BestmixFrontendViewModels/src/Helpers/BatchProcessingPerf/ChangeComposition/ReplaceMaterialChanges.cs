/*
 * Mutable holder pairing a source and target material id with three flags about the target:
 * whether it exists, whether it is valid and whether it is an active product.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition;

/// <summary>
/// Each property starts from the primary-constructor argument of the same name and can be
/// reassigned afterwards.
/// </summary>
public class ReplaceMaterialChanges(
    NorrorelTypedId sourceMaterialTypedId,
    NorrorelTypedId targetMaterialTypedId,
    bool targetExists,
    bool isTargetValid,
    bool targetIsActiveProduct)
{
    public NorrorelTypedId SourceMaterialTypedId { get; set; } = sourceMaterialTypedId;
    public NorrorelTypedId TargetMaterialTypedId { get; set; } = targetMaterialTypedId;
    public bool TargetExists { get; set; } = targetExists;
    public bool IsTargetValid { get; set; } = isTargetValid;
    public bool TargetIsActiveProduct { get; set; } = targetIsActiveProduct;
}
