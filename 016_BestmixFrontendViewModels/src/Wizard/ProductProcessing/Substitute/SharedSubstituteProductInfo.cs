/*
 * Holds the state shared by the product substitution wizard pages: the materials chosen for
 * replacement, the calculated processing rows, three configurations, the recipe lock helper and
 * the reason for change. The processing page reads the materials and configuration and writes the
 * rows, the start flag, the lock helper and the reason. The derived flags read the selected
 * post-processing actions from PostProcessingConfiguration, which must be set before any of them
 * is read.
 */
#nullable enable

using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Substitute;

public class SharedSubstituteProductInfo : ISharedConfiguration, ISharedPendingChanges
{
    public bool CanStartPostProcessing { get; set; }

    public NorrorelObservableCollection<BatchProcessingProductSubstitutionMaterialToReplace>? MaterialsToReplace { get; set; }

    public List<BatchProcessingProductSubstitutionRow>? ProcessingRows { get; set; }

    public Configuration? Configuration { get; set; }

    public Configuration? PostProcessingConfiguration { get; set; }

    public Configuration? ReportConfiguration { get; set; }

    public bool HasPendingChanges { get; set; }

    public EntityLockHelper? LinkedRecipeLockHelper { get; set; }

    /// <summary>
    /// Unlike the other action flags, this counts as selected when no SaveProduct action is listed:
    /// the missing entry yields null, and ?? true turns that into true.
    /// </summary>
    public bool SaveProducts
    {
        get
        {
            return PostProcessingConfiguration.Settings.PostProcessingActions.FirstOrDefault(x => x.ActionNameProperty == PostProcessingAction.SaveProduct)?.IsSelected ?? true;
        }
    }

    /// <summary>
    /// Yields true only when a GenerateReports action exists and IsSelected is true. A missing
    /// action or a null IsSelected gives false.
    /// </summary>
    public bool GenerateReports
    {
        get
        {
            return PostProcessingConfiguration.Settings.PostProcessingActions.FirstOrDefault(x => x.ActionNameProperty == PostProcessingAction.GenerateReports)?.IsSelected == true;
        }
    }

    /// <summary>
    /// This flag and the two below match on the action's name string rather than on the enum value.
    /// They use ?. on the action list, so a null list gives false.
    /// </summary>
    public bool SendProducts
    {
        get
        {
            return PostProcessingConfiguration.Settings.PostProcessingActions?.FirstOrDefault(x => x.ActionName == PostProcessingAction.SendProducts.Name)?.IsSelected == true;
        }
    }
    public bool GenerateLabels
    {
        get
        {
            return PostProcessingConfiguration.Settings.PostProcessingActions?.FirstOrDefault(x => x.ActionName == PostProcessingAction.GenerateLabels.Name)?.IsSelected == true;
        }
    }
    public bool SaveProductPrice
    {
        get
        {
            return PostProcessingConfiguration.Settings.PostProcessingActions?.FirstOrDefault(x => x.ActionName == PostProcessingAction.SaveProductPrice.Name)?.IsSelected == true;
        }
    }
    
    /// <summary>
    /// True when at least one material to replace reports a recipe replacement, so
    /// MaterialsToReplace must be assigned before this is read. OnFinish uses it to decide whether
    /// linked-recipe rights are checked and whether locks are taken.
    /// </summary>
    public bool ThereIsARecipeReplacement
    {
        get
        {
            return MaterialsToReplace.Any(x => x.TryGetRecipeReplacement(out _));
        }
    }
    
    /// <summary>
    /// Set by the processing page only after the reason-for-change dialog is confirmed.
    /// </summary>
    public string? ReasonForChange { get; set; }
}
