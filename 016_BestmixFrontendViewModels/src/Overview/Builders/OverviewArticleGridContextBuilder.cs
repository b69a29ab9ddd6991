/*
 * Sets up the article overview grid by registering default fields on Context in AddFields. Unlike
 * most sibling builders, it adds no extended description field: only code, description and folder
 * come before the audit block.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewArticleGridContextBuilder : OverviewGridContextBuilderBase<OverviewArticle>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewArticle>();
        Context.AddDefaultDescriptionField<OverviewArticle>();
        Context.AddDefaultFolderField<OverviewArticle>();

        // Audit fields close the list.
        Context.AddDefaultModifiedByField<OverviewArticle>();
        Context.AddDefaultModifiedOnField<OverviewArticle>();
        Context.AddDefaultCreatedByField<OverviewArticle>();
        Context.AddDefaultCreatedOnField<OverviewArticle>();
    }
}
