/*
 * Drives a wizard page where the user picks the item that a translation export covers, editing a
 * configuration shared with other pages. On initialization it builds a form context bound to that
 * shared configuration, with a required enum lookup whose choices are fetched using the page's
 * Permissions. Choosing a value stores the item name, empties the export field list and refreshes
 * field bindings on another view model. Evaluating the page validates only the export item and
 * turns its field errors into page errors.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Microsoft.VisualStudio.Services.Common;

namespace Bestmix.Frontend.ViewModels.Wizard.Translation;

public class SelectItemTranslationViewModel : WizardPageViewModelBase
{
    private readonly ISharedConfiguration _sharedState;
    private readonly ConfigurationValidator _validator;

    public INorrorelFormContext ResultContext
    {
        get;
        private set
        {
            // Reassigning the same context raises no change notification.
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_Item;
    /// <summary>
    /// Read through the shared state on every access, so it follows a replaced configuration
    /// object.
    /// </summary>
    public Configuration Entity => _sharedState.Configuration;



    public SelectItemTranslationViewModel(ISharedConfiguration sharedState)
    {
        _sharedState = sharedState;
        Header = BestmixToken.UiLabel_SelectAnItem;

        _validator = new ConfigurationValidator(this, null, true);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        await CreateContext();
    }

    public override Task OnActivated()
    {
        // Clears errors left from an earlier visit before the page is shown again.
        Errors.Clear();
        Entity.FieldErrors.Clear();
        return base.OnViewLoaded();
    }

    public override async Task<bool> EvaluatePage()
    {
        if (ResultContext != null)
        {
            // Rebinds the form to the current shared configuration, which may have been replaced
            // since CreateContext ran.
            ResultContext.Entity = Entity;
        }

        Errors.Clear();
        Entity.FieldErrors.Clear();

        // Only ExportItem is checked; its errors land in Entity.FieldErrors, which was cleared
        // just above.
        await _validator.Validate<Configuration>(_sharedState.Configuration, x => x.Settings.ExportItem);
        Errors.AddRange(Entity.FieldErrors.Select(f => f.Error.ToTranslateToken()));

        return !Errors.Any();
    }

    private async Task CreateContext()
    {
        var ctx = new NorrorelFormContext<Configuration>(this);
        ctx
            .AddFieldEnumLookup(BestmixToken.UILabel_Item,
                x => x.Settings.ExportItem,
                await BestmixTranslationType.GetAllAllowedBySubscriptionAndRights(Permissions),
                UpdateFields,
                displayWidth: DisplayWidth.Width300
            )
            .WithIsRequired(true)
            .WithIsOneWayBinding(false)
            ;

        ctx.Entity = _sharedState.Configuration;
        ResultContext = ctx;
    }

    private Task UpdateFields(string arg)
    {
        // Stores the name returned by GetByName rather than the raw argument.
        _sharedState.Configuration.Settings.ExportItem  = BestmixTranslationType.GetByName(arg).Name;
        // Any previously chosen export fields are dropped whenever the item changes.
        _sharedState.Configuration.Settings.ExportFields =  new List<string>();
        Main.ConfigurationTranslationItemViewModel.UpdateExportFieldBindings(_sharedState.Configuration);
        return Task.CompletedTask;
    }

    public override Task Cleanup()
    {
        _validator.Dispose();

        return base.Cleanup();
    }
}
