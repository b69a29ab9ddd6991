/*
 * Static helpers for id collections. The first two removal methods send selected ids to an API
 * function on the edited entity, and the third removes the ids directly from an
 * EntityIdBlobCollection in memory. AddDistinct appends ids without creating duplicates. Each
 * removal method returns at once on a null or empty selection, builds its prompt from the domain
 * type's translated name in lower case, and acts only when the dialog answers true. Every selected
 * item must implement IHasId, or the Cast throws an InvalidCastException.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common;

public static class EntityIdBlobCollectionHelper
{
    /// <summary>
    /// Asks for confirmation, then runs removeFunction against viewModel.Entity with the selected
    /// ids as an int list; if the user declines, nothing is sent.
    /// </summary>
    public static async Task RemoveFromCollection<T>(EditViewModelBase<T> viewModel, NorrorelDomainType domainType, NorrorelApiFunction removeFunction, System.Collections.IList entitiesToRemove)
        where T : class, IDomainObject, new()
    {

        if (entitiesToRemove == null || entitiesToRemove.Count == 0) return;

        string entityListName = domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization();
        var message = BestmixToken.MsgBox_RemoveSelectedEntities.WithParams(entityListName);
        var caption = BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParams(entityListName);

        // ShowMessageBox returns a nullable bool, and "?? false" treats a null result the same as
        // No.
        if (viewModel.DialogProvider.ShowMessageBox(viewModel,
                message,
                caption,
                MsgBoxButton.YesNo,
                MsgBoxImage.Question
                ) ?? false)
        {
            // Three selected rows with ids 4, 7 and 9 become [4, 7, 9]; selection order is kept
            // and repeated ids are not removed.
            List<int> idList = entitiesToRemove.Cast<IHasId>().Select(x => x.Id).ToList();
            await viewModel.ExecuteFunction(removeFunction, viewModel.Entity, new FunctionArgument().WithIntList(idList));
        }
    }
    /// <summary>
    /// Same flow as RemoveFromCollection, except that the function argument carries norrorelEnum
    /// next to the id list.
    /// </summary>
    public static async Task RemoveFromCollectionWithEnum<T>(EditViewModelBase<T> viewModel, NorrorelDomainType domainType, NorrorelApiFunction removeFunction, System.Collections.IList entitiesToRemove, NorrorelEnum norrorelEnum)
        where T : class, IDomainObject, new()
    {

        if (entitiesToRemove == null || entitiesToRemove.Count == 0) return;

        string entityListName = domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization();
        var message = BestmixToken.MsgBox_RemoveSelectedEntities.WithParams(entityListName);
        var caption = BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParams(entityListName);

        if (viewModel.DialogProvider.ShowMessageBox(viewModel,
                message,
                caption,
                MsgBoxButton.YesNo,
                MsgBoxImage.Question
                ) ?? false)
        {
            List<int> idList = entitiesToRemove.Cast<IHasId>().Select(x => x.Id).ToList();
            await viewModel.ExecuteFunction(removeFunction, viewModel.Entity, new FunctionArgument().WithIntList(idList).WithEnum(norrorelEnum));
        }
    }

    /// <summary>
    /// Lägger till IDs som inte redan finns i kollektionen.
    /// Returnerar listan med faktiskt tillagda IDs.
    /// </summary>
    public static List<int> AddDistinct(this EntityIdBlobCollection entityIdBlobCollection, IList<int> entityIds)
    {
        // The set is seeded from the current ids and grows as ids are added, so repeats within
        // entityIds are skipped too. Adding [3, 5, 3] to a collection holding [5] appends only 3
        // and returns [3].
        var existingIds = new HashSet<int>(entityIdBlobCollection.EntityIds);
        var addedIds = new List<int>();
        foreach (var id in entityIds)
        {
            if (!existingIds.Contains(id))
            {
                existingIds.Add(id);
                entityIdBlobCollection.EntityIds.Add(id);
                addedIds.Add(id);
            }
        }
        return addedIds;
    }

    /// <summary>
    /// Removes the ids from the given collection in memory and makes no API call, unlike the two
    /// overloads above.
    /// </summary>
    public static void RemoveFromCollection(ViewModelBase viewModel, NorrorelDomainType domainType, EntityIdBlobCollection collection, System.Collections.IList entitiesToRemove)
    {

        if (entitiesToRemove == null || entitiesToRemove.Count == 0) return;

        string entityListName = domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization();
        var message = BestmixToken.MsgBox_RemoveSelectedEntities.WithParams(entityListName);
        var caption = BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParams(entityListName);

        if (viewModel.DialogProvider.ShowMessageBox(viewModel,
                message,
                caption,
                MsgBoxButton.YesNo,
                MsgBoxImage.Question
                ) ?? false)
        {
            List<int> idList = entitiesToRemove.Cast<IHasId>().Select(x => x.Id).ToList();
            collection.EntityIds.RemoveRange(idList);
        }
    }
}
