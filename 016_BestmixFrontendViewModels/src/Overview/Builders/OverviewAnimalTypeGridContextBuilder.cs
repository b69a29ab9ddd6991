/*
 * Fills the animal type overview grid's field set in AddFields. It registers code, description,
 * extended description and folder on Context through the framework's default helpers.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewAnimalTypeGridContextBuilder : OverviewGridContextBuilderBase<OverviewAnimalType>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewAnimalType>();
        Context.AddDefaultDescriptionField<OverviewAnimalType>();
        Context.AddDefaultExtendedDescriptionField<OverviewAnimalType>();
        Context.AddDefaultFolderField<OverviewAnimalType>();

        // Audit fields, recording who changed and created a record and when, are appended after
        // the descriptive ones.
        Context.AddDefaultModifiedByField<OverviewAnimalType>();
        Context.AddDefaultModifiedOnField<OverviewAnimalType>();
        Context.AddDefaultCreatedByField<OverviewAnimalType>();
        Context.AddDefaultCreatedOnField<OverviewAnimalType>();
    }
}
