/*
 * Shared state common to the create products and create labels wizards: preview labels, compliance
 * step flags and records, and a flag for a detected self-referencing loop, on top of the recipe
 * base and pending changes.
 */
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateLabels;

public interface ICommonCreateProductOrLabels : IPostProcessRecipeBase, ISharedPendingChanges
{
    List<IPreviewLabel> Labels { get; set; }

    bool HasComplianceStep { get; set; }
    bool ComplianceIsInitialized { get; set; }
    List<Domain.Dtos.ProductComplianceRecord> ProductComplianceRecords { get; set; }
    bool SelfReferencingLoopDetected { get; set; }
}
