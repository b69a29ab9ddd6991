/*
 * Final page of the recursive update wizard. It shows a fixed processing header and an information
 * text, and it does no work when it is initialized or activated. Its finish step sets
 * CanStartProductProcessing on the shared state and reports success. The flag is set only in
 * OnFinish, so reaching this page without finishing does not request processing.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Caliburn.Micro;
using System.Threading.Tasks;
using System;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.RecursiveUpdate;

public class RecursiveUpdateProductsProcessingViewModel : WizardPageViewModelBase, IWizardFinisher
{
    private readonly SharedRecursiveUpdateProductInfo _sharedState;

    public NorrorelTranslateToken InnerText { get; }

    public RecursiveUpdateProductsProcessingViewModel(SharedRecursiveUpdateProductInfo sharedState)
    {
        // A null shared state fails at construction, so OnFinish can rely on it being present.
        _sharedState = sharedState ?? throw new ArgumentNullException(nameof(sharedState));
        Header = HeaderToken;
        this.InnerText = BestmixToken.UiLabel_ThisIsAllInformationToExecuteRecursiveUpdate;
    }

    public NorrorelTranslateToken HeaderToken => BestmixToken.UILabel_Processing;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_Processing;

    public override Task OnInitialized()
    {
        return Task.CompletedTask;
    }

    public override async Task OnActivated()
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// This always returns true, so this page never blocks finishing. It is virtual, so a subclass
    /// can add checks before the flag is raised.
    /// </summary>
    public virtual Task<bool> OnFinish()
    {
        _sharedState.CanStartProductProcessing = true;
        return Task.FromResult(true);
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => BestmixToken.UiLabel_Finish;
    public bool FinishFast => false;
}
