/*
 * Lets the user tick which fields of the chosen export item are exported, writing each tick into
 * Configuration.Settings.ExportFields on the shared configuration. The form is rebuilt on every
 * activation from BestmixTranslationType.FieldsMapping for the type named by Settings.ExportItem,
 * so it follows changes made on earlier pages. EvaluatePage rebinds the form to the shared
 * configuration, validates only the ExportFields member and turns the resulting field errors into
 * page errors.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.Translation;

public class SelectFieldsTranslationViewModel : WizardPageViewModelBase {
    private readonly ISharedConfiguration _sharedState;
    private readonly ConfigurationValidator _validator;
    private INorrorelFormContext          _resultContext;
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Fields;

    public Configuration Entity => _sharedState.Configuration;
    public INorrorelFormContext ResultContext {
        get => _resultContext;
        private set {
            if (Equals(_resultContext, value)) return;
            _resultContext = value;
            this.OnPropertyChanged(nameof(ResultContext));
        }
    }

    public SelectFieldsTranslationViewModel(ISharedConfiguration sharedState) {
        _sharedState = sharedState;
        // The validator lives as long as the page and is disposed in Cleanup.
        _validator = new ConfigurationValidator(this, null, true);
        Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixToken.UiLabel_Fields);
    }

    public override async Task OnActivated() {
        await base.OnActivated();
        // Rebuilt on every activation so the checkboxes match the export item currently chosen.
        CreateContext();
    }

    public override async Task<bool> EvaluatePage() {
        if (!await base.EvaluatePage())
            return false;
        // The form is pointed at the current shared configuration first, because that object may
        // have been replaced since the form was built.
        ResultContext?.Entity = _sharedState.Configuration;

        Errors.Clear();

        // Old field errors are removed first, so only errors from this validation run end up in
        // Errors.
        Entity.FieldErrors.Clear();
        // The expression limits validation to Settings.ExportFields.
        await _validator.Validate<Bestmix.Domain.DomainObjects.Configuration>(_sharedState.Configuration, x => x.Settings.ExportFields);
        Errors.AddRange(Entity.FieldErrors.Select(f => f.Error.ToTranslateToken()));

        // When the page is evaluated while not shown, the form's field errors are cleared so they
        // do not appear later, but the page errors still decide the result.
        if (!IsCurrentPage) ResultContext?.FieldErrors.Clear();
        return !Errors.Any();
    }

    private void CreateContext() {
        var ctx = new NorrorelFormContext<Configuration>(this);

        var bindingType = BestmixTranslationType.GetByName(_sharedState.Configuration.Settings.ExportItem);
        // Stops here when ExportItem names no known translation type, because the field mapping
        // below depends on it.
        Ensure.NotNull(bindingType, "");

        ctx.Entity = _sharedState.Configuration;

        // The binding dictionary is filled when an item is set but no bindings exist yet, so the
        // checkbox getter below finds its entries.
        if (Entity?.Settings is { ExportItem: not null, ExportFieldBindings: null })
            ConfigurationTranslationItemViewModel.UpdateExportFieldBindings(Entity);

        var fieldsMapping = BestmixTranslationType.FieldsMapping.GetValueForKey(bindingType);
        // Adds one two-way checkbox per mapped field, read from ExportFieldBindings by token name
        // and written through SaveField. With no mapping for the type, the form has no fields.
        fieldsMapping?.ForEach(field =>
            ctx.AddFieldCheckBox(field.Key, c => c.Settings.ExportFieldBindings[field.Key.TokenName], x => SaveField(field.Key.TokenName, x))
                .WithIsOneWayBinding(false));

        ResultContext = ctx;
    }

    /// <summary>
    /// Ticking adds the token name to ExportFields and unticking removes it.
    /// </summary>
    private Task SaveField(string field, bool check) {
        if (check)
            _sharedState.Configuration.Settings.ExportFields.Add(field);
        else
            _sharedState.Configuration.Settings.ExportFields.Remove(field);

        return Task.CompletedTask;
    }

    public override Task Cleanup() {
        _validator.Dispose();
        return base.Cleanup();
    }
}
