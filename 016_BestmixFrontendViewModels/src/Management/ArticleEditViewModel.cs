/*
 * Edits an Article with the standard edit view model and changes only the header form: the
 * ExtendedDescription field is looked up and removed, so the header shows the remaining fields.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management;

public class ArticleEditViewModel : EditViewModelBase<Article>
{
    public override Task CustomizeHeaderFormContext(NorrorelFormContext<Article> formContext)
    {
        INorrorelFormField extendedDescriptionField = formContext.GetField(x => x.ExtendedDescription);
        // The field is fetched by expression first because removal needs the field object itself.
        formContext.FormFields.Remove(extendedDescriptionField);
        return Task.CompletedTask;
    }
}
