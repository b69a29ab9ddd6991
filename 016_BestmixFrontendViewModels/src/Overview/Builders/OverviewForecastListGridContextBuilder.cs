/*
 * Defines the overview grid columns for forecast lists: the shared code, description, extended
 * description, folder and customer fields, a forecast-list type column, then the modified and
 * created audit fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewForecastListGridContextBuilder : OverviewGridContextBuilderBase<OverviewForecastList>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultCustomerField();
        // The field is created from DomainSubType and then named
        // DomainSubTypeTranslateTokenTokenTranslatedValue through WithName. The compiler checks
        // neither string.
        Context.AddFieldLabel(BestmixToken.Field_ForecastListType, "DomainSubType")
               .WithName("DomainSubTypeTranslateTokenTokenTranslatedValue");  
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
