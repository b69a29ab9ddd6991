/*
 * Picks which selection view model to build for a list type. It builds the overview-based picker
 * when every condition in SelectEntityFromOverviewControlViewModelIsSupported holds, and otherwise
 * the list-control picker through that class's own CreateInstance. Initialize stores two
 * process-wide dependencies in static fields, so it has to run before CreateInstance, because the
 * support check invokes the stored overview lookup without a null check. Each decision is written
 * to NorrorelTracker as an information trace, and a rejection also logs the first reason the
 * overview picker was refused.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;

public class SelectEntityViewModelFactory
{
    /// <summary>
    /// Answers whether an overview object exists for a given list type; only the support check
    /// reads it.
    /// </summary>
    private static Func<Type, bool> _overviewObjectExists;
    /// <summary>
    /// Handed to every overview picker created here; the list-control branch does not receive it.
    /// </summary>
    private static IFilterControlViewModelFactory _filterControlViewModelFactory;

    /// <summary>
    /// Replaces both static dependencies, so a later call affects every picker created afterwards.
    /// </summary>
    public static void Initialize(
        Func<Type, bool> overviewObjectExists,
        IFilterControlViewModelFactory filterControlViewModelFactory)
    {
        _overviewObjectExists = overviewObjectExists;
        _filterControlViewModelFactory = filterControlViewModelFactory;
    }
        
    /// <summary>
    /// Every argument is optional; with only defaults, the overview picker is chosen as long as
    /// TList has an overview object and is not the ListFolder type.
    /// </summary>
    public static ISelectEntityViewModel<TList> CreateInstance<TList>(
            bool isMultiSelect = false,
            INorrorelFilter filter = null,
            IEnumerable<ISelection> selections = null,
            IEnumerable<IQueryDefinition> queryDefinitions = null,
            Func<int, Task<IEnumerable<int>>> queryExecutor = null,
            Expression<Func<List<object>>> dynamicFilterValues = null,
            SelectFromListContext<TList> selectContext = null,
            bool initializeOnEmptyList = false,
            bool defaultSelected = false,
            IEnumerable<int> preselectedIds = null,
            string focusedAutoFilterCell = null,
            bool hideSystemEntities = false,
            IEnumerable<int> readonlySelectionIds = null,
            bool singleSelectWithLists = false,
            bool showFilterControl = true)
        where TList : class, IListObject
    {
        if (SelectEntityFromOverviewControlViewModelIsSupported<TList>(
            dynamicFilterValues,
            selectContext,
            focusedAutoFilterCell,
            readonlySelectionIds,
            initializeOnEmptyList))
        {
            NorrorelTracker.TrackTrace(
                NorrorelTrackCategory.General,
                $"SelectEntityViewModelFactory: Create SelectEntityFromOverviewControlViewModel.",
                NorrorelTrackSeverity.Information,
                null);

            // A null selectContext leaves both panes visible and passes null custom items and grid
            // options; singleSelectWithLists and showFilterControl are used only on this branch.
            return new SelectEntityFromOverviewControlViewModel<TList>(
                isMultiSelect,
                filter,
                selections,
                queryDefinitions,
                queryExecutor,
                _filterControlViewModelFactory,
                defaultSelected,
                preselectedIds,
                hideSystemEntities,
                selectContext?.HideFolderNavigationPane ?? false,
                selectContext?.HideSelectedItemsPane ?? false,
                selectContext?.CustomItems,
                selectContext?.GridOptions,
                singleSelectWithLists,
                 showFilterControl);
        }
        else
        {
            // This branch receives selectContext whole, so a CustomContext and ItemsInvalidator
            // that ruled out the overview picker reach the list control here.
            NorrorelTracker.TrackTrace(
                NorrorelTrackCategory.General,
                $"SelectEntityViewModelFactory: Create SelectEntityFromListControlViewModel.",
                NorrorelTrackSeverity.Information,
                null);

            // INorrorelFilter and the other shared arguments go through unchanged, so both pickers
            // receive the same filter and preselection.
            return SelectEntityFromListControlViewModel<TList>.CreateInstance(
                isMultiSelect,
                filter,
                selections,
                queryDefinitions,
                queryExecutor,
                dynamicFilterValues,
                selectContext,
                initializeOnEmptyList,
                defaultSelected,
                preselectedIds,
                focusedAutoFilterCell,
                hideSystemEntities,
                readonlySelectionIds);
        }
    }

    /// <summary>
    /// Checks run in a fixed order and return at the first failure, so only one reason is logged;
    /// for example, a type without an overview object that also has dynamicFilterValues logs only
    /// the missing-overview reason. Any non-null value counts as set, including an empty
    /// readonlySelectionIds.
    /// </summary>
    private static bool SelectEntityFromOverviewControlViewModelIsSupported<TList>(
        Expression<Func<List<object>>> dynamicFilterValues,
        SelectFromListContext<TList> selectContext,
        string focusedAutoFilterCell,
        IEnumerable<int> readonlySelectionIds,
        bool initializeOnEmptyList)
        where TList : class, IListObject
    {
        // Throws a NullReferenceException if Initialize has not set the lookup yet.
        if (!_overviewObjectExists.Invoke(typeof(TList)))
        {
            LogOverviewControlNotSupported<TList>(
                $"Because {typeof(TList).Name} does not have an overview object.");

            return false;
        }

        if (typeof(TList) == typeof(Bestmix.Domain.ListObjects.ListFolder))
        {
            LogOverviewControlNotSupported<TList>(
                $"Because ListFolder has a hierarchical overview but a flat selection grid. Extra development is needed to make this work.");

            return false;
        }

        if (dynamicFilterValues != null)
        {
            LogOverviewControlNotSupported<TList>(
                $"Because dynamicFilterValues has value.");

            return false;
        }

        if (focusedAutoFilterCell != null)
        {
            LogOverviewControlNotSupported<TList>(
                $"Because focusedAutoFilterCell has value.");

            return false;
        }

        if (readonlySelectionIds != null)
        {
            LogOverviewControlNotSupported<TList>(
                $"Because readonlySelectionIds has value.");

            return false;
        }

        // A null selectContext makes the null-conditional yield null, so a missing context counts
        // as having no custom context and no invalidator.
        if (selectContext?.CustomContext != null)
        {
            LogOverviewControlNotSupported<TList>(
                $"Because CustomContext has value.");

            return false;
        }

        if (selectContext?.ItemsInvalidator != null)
        {
            LogOverviewControlNotSupported<TList>(
                $"Because ItemsInvalidator has value.");

            return false;
        }

        if (initializeOnEmptyList)
        {
            LogOverviewControlNotSupported<TList>(
                $"Because initializeOnEmptyList is true.");

            return false;
        }

        return true;
    }

    /// <summary>
    /// Prefixes the reason with a fixed message and traces it at information severity with no extra
    /// data.
    /// </summary>
    private static void LogOverviewControlNotSupported<TList>(string reason)
        where TList : class, IListObject
    {
        NorrorelTracker.TrackTrace(
            NorrorelTrackCategory.General,
            $"SelectEntityViewModelFactory: SelectEntityFromOverviewControlViewModel not supported. {reason}",
            NorrorelTrackSeverity.Information,
            null);
    }
}
