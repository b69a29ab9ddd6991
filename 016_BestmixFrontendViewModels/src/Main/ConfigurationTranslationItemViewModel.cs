/*
 * Edits which translation item a configuration exports, and which of that item's fields are
 * included. Two forms are involved: a settings form with an item lookup, and a checkbox form
 * rebuilt by AddFields for the chosen item. Checkboxes read their state from
 * Settings.ExportFieldBindings, keyed by token name. They write changes into the
 * Settings.ExportFields list through SaveField. Choosing another item clears ExportFields and
 * regenerates the bindings. Initialization instead keeps the stored fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Annotations;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Builders;
using JetBrains.Annotations;
using BestmixToken = Bestmix.Domain.TranslateTokens.BestmixToken;

namespace Bestmix.Frontend.ViewModels.Main;

public class ConfigurationTranslationItemViewModel : EditViewModelPartBase<Configuration>
{
    public INorrorelFormContext ItemSettingsFormContext
    {
        get;
        private set => SetProperty(ref field, value);
    }
    
    public INorrorelFormContext ItemFieldsFormContext
    {
        get;
        private set => SetProperty(ref field, value);
    }

    public override Task OnInitialized()
    {
        return CreateAndSetItemFormContext();
    }

    /// <summary>
    /// Does nothing when there is no entity or no settings, so neither form context is created in
    /// that case.
    /// </summary>
    private async Task CreateAndSetItemFormContext()
    {
        if (Entity?.Settings == null) { return; }

        var itemSettingsFormContext = new NorrorelFormContext<Configuration>(this);

        // The options are the translation types allowed for the current subscription and
        // permissions. Picking one calls AddFields with reset, which itself writes the chosen name
        // into ExportItem.
        itemSettingsFormContext
            .AddFieldEnumLookup(BestmixToken.UiLabel_SelectAnItem, x => x.Settings.ExportItem,
                await BestmixTranslationType.GetAllAllowedBySubscriptionAndRights(Permissions),
                item => AddFields(BestmixTranslationType.GetByName(item)),
                displayWidth: Norrorel.Framework.Enums.DisplayWidth.Medium
            ).WithIsRequired(true).WithIsOneWayBinding(true);

        itemSettingsFormContext.AddFieldTitle(BestmixToken.UiLabel_Fields);

        // The checkboxes index ExportFieldBindings by token name, so the bindings must exist
        // before the field form is built for an already chosen item.
        if (Entity.Settings.ExportItem != null && Entity.Settings.ExportFieldBindings == null)
        {
            UpdateExportFieldBindings(Entity);
        }

        // Passes reset false, so the saved ExportFields and bindings stay as loaded instead of
        // being cleared.
        await AddFields(BestmixTranslationType.GetByName(Entity.Settings.ExportItem ?? ""), false);

        itemSettingsFormContext.Entity = Entity;

        ItemSettingsFormContext = itemSettingsFormContext;
    }

    /// <summary>
    /// With reset true and settings present, the selection starts empty: ExportItem becomes the
    /// type's name, ExportFields an empty list, and every binding is false. The checkbox form is
    /// replaced whether or not reset is set.
    /// </summary>
    private Task AddFields([CanBeNull] BestmixTranslationType entityType, bool reset = true)
    {
        if (reset)
        {
            if (Entity?.Settings != null)
            {
                Entity.Settings.ExportItem = entityType.Name;
                Entity.Settings.ExportFields = new List<string>();
                UpdateExportFieldBindings(Entity);
            }
        }

        var itemFieldsFormContext = new NorrorelFormContext<Configuration>(this);

        // Adds one checkbox per mapped field of the type. If the type has no mapping, the field
        // form is still set, just without checkboxes.
        BestmixTranslationType.FieldsMapping.GetValueForKey(entityType)
            ?.ForEach(field =>
            {
                itemFieldsFormContext.AddFieldCheckBox(field.Key,
                    x => x.Settings.ExportFieldBindings[field.Key.TokenName],
                    x => SaveField(field.Key.TokenName, x)).WithIsOneWayBinding(false);
            });

        itemFieldsFormContext.Entity = Entity;

        ItemFieldsFormContext = itemFieldsFormContext;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Checking appends the token name and unchecking removes one occurrence. ExportFieldBindings
    /// is not touched here.
    /// </summary>
    private Task SaveField(string field, bool check)
    {
        if (check)
        {
            Entity.Settings.ExportFields.Add(field);
        }
        else
        {
            Entity.Settings.ExportFields.Remove(field);
        }
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Replaces the binding dictionary. Each mapped field is marked true only if ExportFields holds
    /// its token name: ExportFields ["A"] with mapped fields A and B yields {A: true, B: false}.
    /// </summary>
    public static void UpdateExportFieldBindings(Configuration Entity)
    {
        Entity.Settings.ExportFieldBindings = new Dictionary<string, bool>();

        var fields = BestmixTranslationType.FieldsMapping.GetValueForKey(BestmixTranslationType.GetByName(Entity.Settings.ExportItem));

        fields?.ForEach(field =>
            Entity.Settings.ExportFieldBindings[field.Key.TokenName] =
                Entity.Settings.ExportFields.Contains(field.Key.TokenName));
    }

    /// <summary>
    /// Only the item settings form is validated, not the checkbox form. Without settings the list
    /// is empty.
    /// </summary>
    public override List<string> GetFieldsForValidation() =>
        Entity?.Settings != null ? GetBoundFields(ItemSettingsFormContext) : new List<string> { };
}
