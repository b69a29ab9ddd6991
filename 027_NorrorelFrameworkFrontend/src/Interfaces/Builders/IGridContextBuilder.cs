using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.ListObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

namespace Norrorel.Framework.Frontend.Interfaces.Builders;

/// <summary>
/// Returns interfaces that are used to initialize an NorrorelGrid
/// </summary>
public interface IGridContextBuilder
{
    /// <summary>
    /// Create a context from the domaintype lookupedit, grid or overview fields
    /// </summary>
    NorrorelGridContext<T> CreateContextFromMetaModelFieldInfos<T>(MetaModelGridFieldType gridfieldtype) where T : IListObject;


    /// <summary>
    /// Create a grid context using multiple domaintypes by merging their grid fields
    /// </summary>
    NorrorelGridFieldCollection CreateMergedGridFields(MetaModelGridFieldType gridfieldtype, IEnumerable<NorrorelDomainType> domainTypes, bool withoutAuditFields = false);

    /// <summary>
    /// Create context for combobox beloning to entitytype from fixedlist
    /// </summary>
    NorrorelGridContext<T> CreateComboBoxContext<T>(IEnumerable<T> fixedList, Func<T, Task> selectedItemChanged, string displaymember, string valuemember = null, NorrorelFilter<T> filter = null);

    /// <summary>
    /// Create context for combobox beloning to entitytype from fixedlist
    /// </summary>
    NorrorelGridContext<T> CreateComboBoxContext<T>(IEnumerable<T> fixedList, Func<T, Task> selectedItemChanged, Expression<Func<T, IComparable>> displaymember, Expression<Func<T, object>> valuemember = null);

    /// <summary>
    /// Create context for combobox beloning to entitytype by hitting the database
    /// </summary>
    NorrorelGridContext<T> CreateComboBoxContext<T>(Expression<Func<IEnumerable<T>>> entities, Func<T, Task> selectedItemChanged, Expression<Func<T, IComparable>> displaymember, Expression<Func<T, object>> valuemember = null);

    /// <summary>
    /// Create context for combobox beloning to entitytype by hitting the database
    /// </summary>

    NorrorelGridContext<T> CreateComboBoxContext<T>(Func<T, Task> selectedItemChanged, Expression<Func<T, IComparable>> displaymember, Expression<Func<T, object>> valuemember = null);

    /// <summary>
    /// Create context for combobox beloning to entitytype by hitting the database
    /// </summary>
    INorrorelGridContext CreateComboBoxContext(Type domainType, IEnumerable fixedList, Func<IHasDisplayValue, Task> selectedItemChanged, Expression<Func<IHasDisplayValue, IComparable>> displaymember,
                                            Expression<Func<IHasDisplayValue, object>> valuemember = null, INorrorelFilter filter = null);

    /// <summary>
    /// Create context for combobox beloning to entitytype from fixedlist
    /// </summary>
    NorrorelGridContext<T> CreateLookupEditContext<T>(IEnumerable<T> fixedList, Func<T, Task> selectedItemChanged = null, NorrorelGridContextItemsInvalidator<T> invalidator = null, NorrorelFilter<T> filter = null) where T : class, IListObject;

    /// <summary>
    /// Create context for lookup beloning to entitytype by hitting the database
    /// </summary>
    NorrorelGridContext<T> CreateLookupEditContext<T>(Expression<Func<IEnumerable<T>>> entities, Func<T, Task> selectedItemChanged = null) where T : class, IListObject;

    /// <summary>
    /// Create context for lookup beloning to entitytype by hitting the database
    /// </summary>
    NorrorelGridContext<T> CreateLookupEditContext<T>(Func<T, Task> selectedItemChanged = null) where T : class, IListObject;

    /// <summary>
    /// Create context for lookup beloning to entitytype by hitting the database
    /// </summary>
    INorrorelGridContext CreateLookupEditContext(Type domaintype, IEnumerable fixedList, Func<IListObject, Task> selectedItemChanged = null, INorrorelFilter filter = null);


    /// <summary>
    /// Create context for lookup beloning to entitytype by hitting the database
    /// </summary>
    INorrorelGridContext CreateLookupEditContext(Type domaintype, Expression<Func<IEnumerable>> entities, Func<IListObject, Task> selectedItemChanged = null);

    /// <summary>
    /// Create context for lookup beloning to entitytype by hitting the database
    /// </summary>
    INorrorelGridContext CreateLookupEditContext(Type domaintype, Func<IListObject, Task> selectedItemChanged = null);

    /// <summary>
    /// Adds the providers of an existing grid context to an existing but empty grid context 
    /// </summary>
    NorrorelGridContext<T> HydrateLookupEditContext<T>(NorrorelGridContext<T> ctx, Expression<Func<IEnumerable<T>>> entities, Func<T, Task> selectedItemChanged = null, NorrorelGridContextItemsInvalidator<T> invalidator = null, NorrorelFilter<T> filter = null) where T : class, IListObject;

    /// <summary>
    /// Create context for overview beloning to entity type from fixed list
    /// </summary>
    NorrorelGridContext<T> CreateOverviewContext<T>(
        IEnumerable<T> fixedList,
        Func<T, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null) where T : class, IListObject;

    /// <summary>
    /// Create an entity selection context
    /// </summary>
    NorrorelGridContext<TSelection> CreateEntitySelectionContext<TSelection, TList>(MetaModelGridFieldType gridFieldType = MetaModelGridFieldType.OverviewField,
                                                                                 Func<TSelection, Task> selectedItemChanged = null,
                                                                                 NorrorelMenuItemCollection contextMenuItems = null,
                                                                                 INorrorelGridContext<TList> overrideGridContext = null)
        where TSelection : OverwritableObject where TList : class, IListObject;

    /// <summary>
    /// Create a row selection context
    /// </summary>
    NorrorelGridContext<TSelection> CreateRowSelectionContext<TSelection, TRow>(INorrorelGridContext<TRow> gridContext, Func<TSelection, Task> selectedItemChanged = null,
                                                                             NorrorelMenuItemCollection contextMenuItems = null)
        where TSelection : OverwritableObject where TRow : class, IHasDisplayValue;

    /// <summary>
    /// Create context for overview beloning to entity type by hitting the database
    /// </summary>
    NorrorelGridContext<T> CreateOverviewContext<T>(
        Expression<Func<IEnumerable<T>>> entities,
        Func<T, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null) where T : class, IListObject;

    /// <summary>
    /// Create context for overview beloning to entitytype by hitting the database
    /// </summary>
    INorrorelGridContext CreateOverviewContext(
        Type domaintype, Func<IListObject, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null);

    /// <summary>
    /// Create context for overview beloning to entity type by hitting the database
    /// </summary>
    NorrorelGridContext<T> CreateOverviewContext<T>(
        Func<T, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null) where T : class, IListObject;

    /// <summary>
    /// Create context for tree beloning to entity type from fixedlist
    /// </summary>    
    NorrorelGridContext<T> CreateTreeContext<T>(
        IEnumerable<T> fixedList,
        Func<T, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null, bool showImage = true) where T : class, IHierarchical, IHasDisplayToken, IHasImage;

    /// <summary>
    /// Create context for tree beloning to entity type by hitting the database
    /// </summary>
    NorrorelGridContext<T> CreateTreeContext<T>(
        Expression<Func<IEnumerable<T>>> entities,
        Func<T, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null, bool showImage = true) where T : class, IHierarchical, IHasDisplayToken, IHasImage;

    /// <summary>
    /// Create context for tree beloning to entity type by hitting the database
    /// </summary>
    NorrorelGridContext<T> CreateTreeContext<T>(
        Func<T, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null, bool showImage = true) where T : class, IHierarchical, IHasDisplayToken, IHasImage;

    /// <summary>
    /// Create context for list beloning to entity type from fixedlist
    /// </summary>
    NorrorelGridContext<T> CreateListContext<T>(IEnumerable<T> fixedList, Func<T, Task> selectedItemChanged = null, NorrorelGridContextItemsInvalidator<T> invalidator = null) where T : class, IListObject;
}
