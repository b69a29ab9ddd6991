/*
 * Builds the compendium rule overview grid. After the default identity and folder fields it adds
 * labels for animal species, use level and feed type, then the audit fields.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewCompendiumRuleGridContextBuilder : OverviewGridContextBuilderBase<OverviewCompendiumRule>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewCompendiumRule>();
        Context.AddDefaultDescriptionField<OverviewCompendiumRule>();
        Context.AddDefaultExtendedDescriptionField<OverviewCompendiumRule>();
        Context.AddDefaultFolderField<OverviewCompendiumRule>();
        // These labels take lambda expressions on the row type instead of string paths. Renaming
        // AnimalSpecies, UseLevel or FeedType on OverviewCompendiumRule is therefore caught by the
        // compiler.
        Context.AddFieldLabel(BestmixToken.Field_AnimalSpecies, x => x.AnimalSpecies);
        Context.AddFieldLabel(BestmixToken.Field_UseLevel, x => x.UseLevel);
        Context.AddFieldLabel(BestmixToken.Field_FeedType, x => x.FeedType);


        Context.AddDefaultModifiedByField<OverviewCompendiumRule>();
        Context.AddDefaultModifiedOnField<OverviewCompendiumRule>();
        Context.AddDefaultCreatedByField<OverviewCompendiumRule>();
        Context.AddDefaultCreatedOnField<OverviewCompendiumRule>();
    }
}
