/*
 * Copy wizard page for stocklists that reuses the view of the generic entity-fields page and takes
 * its field and customer handling from its base class. Its own logic is limited to the save step
 * run by that base.
 */
using System.Windows;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Stocklists;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.FormulaProjects;

[UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
public class ChangeStocklistsFieldsViewModel : ChangeEntityWithCustomerViewModel<Stocklist> 
{
    public ChangeStocklistsFieldsViewModel(CopyContext<Stocklist> copyContext) : base(copyContext)
    {
    }

    /// <summary>
    /// Sends the edited target entity to the SaveCopyStocklist API function, with the source
    /// entity's id and whether the target was newly created, and hands the server's response back
    /// to the base class.
    /// </summary>
    protected override async Task<FunctionResponse> ExecuteCopy()
    {
        return await ExecuteFunction(ApiFunction.SaveCopyStocklist, CopyContext.TargetEntity,
            new SaveCopyStocklistArg(CopyContext.SourceEntity.Id, CopyContext.IsNewlyCreatedEntity));
    }
}
