/*
 * Builds an async handler that removes the feeding livestock parameters selected in a grid and
 * then resets that grid's selection. The removal runs through a shared helper with this view
 * model, the domain type and a removal API function. Afterwards the selection holds the first
 * remaining parameter, or nothing if none remain.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Main;

public sealed partial class ConfigurationEditViewModel : EditViewModelBase<Configuration>, IHasTabIndexValidation
{
    #region FEEDING LIVESTOCK PARAMETERS

    /// <summary>
    /// Verwijdert de geselecteerde voederbehoeftegroep uit de collectie.
    /// </summary>
    private Func<object, Task> HandleRemoveFeedingLivestockParameter(
        NorrorelDomainType domainType,
        NorrorelGridContext<FeedingLivestockParameter> ctx)
    {
        // The delegate ignores its argument and reads ctx.SelectedItems only when it runs, not
        // when it is built.
        return async o =>
        {
            // The selection is cast to IList for the helper, and removal is awaited before the
            // selection changes.
            await EntityIdBlobCollectionHelper.RemoveFromCollection<Configuration>(
                this,
                domainType,
                ApiFunction.RemoveIdsFeedingLivestockParameterObjectCollection,
                (IList)ctx.SelectedItems);

            // The old selection is dropped only after the awaited removal has finished.
            ctx.SelectedItems.Clear();

            // When FeedingLivestockParameters is empty, the selection stays empty.
            if (FeedingLivestockParameters.Any())
                ctx.SelectedItems.Add(
                    FeedingLivestockParameters.First());
        };
    }

    #endregion
}
