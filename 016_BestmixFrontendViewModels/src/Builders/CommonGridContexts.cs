/*
 * Builds preconfigured grid contexts for lookups, overviews, entity-id blob collections,
 * table-parameter editors, navigation lists and selection grids. Most entity factories follow one
 * path. They resolve the domain type and its read permission, create the context directly or
 * through GridContextBuilder, add columns and display flags, and then attach an empty-states
 * manager whose callback captures that permission. Rows arrive in one of three ways: passed in
 * directly, loaded once through the API client, or given as a DynamicItems expression. The static
 * properties at the top forward to application-wide builders and services, so those must be
 * initialised before any factory here is called.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.TableParameter;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Builders;

/// <summary>
/// Convenience class to shorten the regular calls to create gridcontexts etc.
/// </summary>
public static class CommonGridContexts
{
    /// <summary>
    /// These expression-bodied properties re-read the shared builder or service from ViewModelBase
    /// or NorrorelApplication on every access. Nothing is cached in this class.
    /// </summary>
    public static ICommandBuilder CommandBuilder => ViewModelBase.Builders.CommandBuilder;

    public static IGridContextBuilder GridContextBuilder => ViewModelBase.Builders.GridContextBuilder;

    public static IHeaderFormContextBuilder FormContextBuilder => ViewModelBase.Builders.HeaderFormContextBuilder;

    public static Norrorel.Framework.Frontend.Interfaces.Dialog.IDialogProvider DialogProvider => ViewModelBase.ApplicationServices.DialogProvider;

    public static Norrorel.Framework.Helpers.IUiThreadInvoker UiThreadInvoker => ViewModelBase.ApplicationServices.UiThreadInvoker;

    public static Norrorel.Framework.UserSettings.IUserSettingsService UserSettingsService => ViewModelBase.ApplicationServices.UserSettingsService;

    public static Norrorel.Framework.ApiInterfaces.INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    /// <summary>
    /// The direct cast to INorrorelContext throws InvalidCastException if the client context is of
    /// another type. The permission set read here decides the read flag handed to every entity
    /// empty-state callback below.
    /// </summary>
    public static Norrorel.Framework.Security.PermissionSet Permissions => ((INorrorelContext)ViewModelBase.ApplicationServices.ClientContext).Permissions;

    
    #region General Contexts And Creation

    /// <summary>
    /// Create a lookup edit NorrorelGridContext filled with all list objects of the given TList
    /// </summary>
    /// <param name="selectedItemChanged"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    public static async Task<NorrorelGridContext<TList>> CreateGridContextForLookupEdit<TList>(Func<TList, Task>? selectedItemChanged = null, NorrorelFilter<TList>? filter = null)
        where TList : class, IListObject
    {
        // All items are loaded once, before the context exists. The lookup is built from this
        // result rather than from a DynamicItems expression, so rows that change later on the
        // server appear only in a newly built context.
        var items = await ApiClient.GetListObjects<TList>(null, false);

        var domainType = NorrorelDomainType.GetByType<TList>();
        // The read permission is evaluated once and captured as a bool by the callback below. A
        // permission change after creation therefore does not alter which empty state this grid
        // picks.
        var hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);

        var ctx = GridContextBuilder
            .CreateLookupEditContext(
                items,
                selectedItemChanged)
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager
                .WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
                {
                    // The manager supplies the grid and whether grid filters are active. The
                    // entity callback combines these with the captured permission flag to choose
                    // the state shown.
                    NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, hasReadPermissionForDomainType);
                }));

        // Rows blocked by security are hidden from this lookup rather than shown to the user.
        ctx.HideEntitiesBlockedBySecurity = true;
        // Falls back to a new empty filter, so FixedFilter is never null after this method even
        // when the caller passes none.
        ctx.FixedFilter = filter ?? new NorrorelFilter<TList>();

        return ctx;
    }

    /// <summary>
    /// Removes audit-columns (created on, by, modified) from gridcontext
    /// </summary>
    /// <param name="ctx"></param>
    /// <returns></returns>
    private static NorrorelGridContext<T> StripAuditFieldsFromGridContext<T>(NorrorelGridContext<T> ctx)
    {
        // Binding paths of the four audit columns. Matching uses List.Contains with the default
        // string comparer, so it is exact and case-sensitive; a field bound to
        // "createdOnLocalTime" would stay.
        var fieldList = new List<string>
        {
            "CreatedOnLocalTime",
            "CreatedByUserName",
            "ModifiedOnLocalTime",
            "ModifiedByUserName"
        };

        // Works in place on the given context and returns that same instance, which is why callers
        // may ignore the result. Fields with any other binding path are untouched, and so are
        // fields added after this call.
        ctx.GridFields.RemoveAll(x => fieldList.Contains(x.FieldBindingPath));

        return ctx;
    }

    /// <summary>
    /// Crée un grid context pour une lookup (sans les audit fields)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="selectedItemChanged"></param>
    /// <returns></returns>
    public static NorrorelGridContext<T> CreateLookupContextWithoutAuditFields<T>(Func<T, Task>? selectedItemChanged = null)
        where T : class, IListObject
    {
        var domainType = NorrorelDomainType.GetByType<T>();
        var hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);

        // Unlike the lookup above, no items are passed to the builder. The caller must supply
        // Items or DynamicItems afterwards.
        var ctx = GridContextBuilder
            .CreateLookupEditContext(
                selectedItemChanged)
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager
                .WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
                {
                    NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, hasReadPermissionForDomainType);
                }));

        // Stripping must run after creation, because it only removes columns already present in
        // GridFields.
        return StripAuditFieldsFromGridContext(ctx);
    }

    /// <summary>
    /// Crée un grid context pour un overview (plus compacte, sans les audit fields, et utilisé dans un splitview)
    /// </summary>
    /// <typeparam name="TList"></typeparam>
    /// <param name="selectedItemChanged"></param>
    /// <param name="contextMenuItems"></param>
    /// <returns></returns>
    public static NorrorelGridContext<TList> CreateOverviewContextWithoutAuditFields<TList>(Func<TList, Task>? selectedItemChanged = null, NorrorelMenuItemCollection? contextMenuItems = null)
        where TList : class, IListObject
    {
        var domainType = NorrorelDomainType.GetByType<TList>();
        var hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);

        // The builder creates the overview context with the selection callback and optional
        // context menu; columns added here are what the strip below filters.
        var ctx = GridContextBuilder
            .CreateOverviewContext(selectedItemChanged, contextMenuItems);

        // The return value is ignored because the strip changes ctx itself.
        StripAuditFieldsFromGridContext(ctx);

        // The empty-states manager is attached only after the audit columns are gone and uses the
        // reduced view size; the permission flag is captured exactly as in the lookup factories.
        return ctx
            .WithEmptyStatesManager(
                NorrorelGridControlEmptyStatesManager
                    .WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
                    {
                        NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, hasReadPermissionForDomainType);
                    }, EEmptyStatesViewSize.Reduced));
    }

    #endregion

    #region Special Entity Value

    /// <summary>
    /// Create a NorrorelGridContext for code/description blob values, filled with the given dynamic items
    /// </summary>
    /// <param name="dynamicItems"></param>
    /// <param name="onSelectedItemChanged"></param>
    /// <param name="dynamicFilter"></param>
    /// <returns></returns>
    public static NorrorelGridContext<BlobValueWithCodeDesc> CreateGridContextForCodeDescriptionBlob(Expression<Func<IEnumerable<BlobValueWithCodeDesc>>> dynamicItems, Func<BlobValueWithCodeDesc, Task>? onSelectedItemChanged = null, Expression<Func<INorrorelFilter>>? dynamicFilter = null)
    {
        // Built by hand instead of through GridContextBuilder, so every column, lookup member and
        // display flag is set explicitly below.
        var ctx = new NorrorelGridContext<BlobValueWithCodeDesc>();
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description.Text).WithWidthInStars();
        // The extended description column exists but starts hidden; it takes star width like
        // Description once made visible.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription.Text).WithWidthInStars().WithIsVisible(false);

        // The expression is stored, not invoked, here. The context keeps it as its row source
        // instead of a fixed item list.
        ctx.DynamicItems = dynamicItems;
        // When no filter expression is given, DynamicFixedFilter keeps whatever default the new
        // context has.
        if (dynamicFilter != null)
        {
            ctx.DynamicFixedFilter = dynamicFilter;
        }
        ctx.SelectedItemChanged = onSelectedItemChanged;

        // In lookup use the edit displays DisplayValue but takes the Code member as its value. The
        // stored value is therefore the code, not the blob object.
        ctx.LookupDisplayMember = nameof(BlobValueWithCodeDesc.DisplayValue);
        ctx.LookupValueMember = nameof(BlobValueWithCodeDesc.Code);

        ctx.ShowColumnHeaders = true;
        ctx.ShowAutoFilterRow = false;
        ctx.ShowIndicator = false;
        ctx.ShowGridLines = false;
        ctx.AlternateRowColor = NorrorelColor.Grid_AlternateRow;

        // Blob values have no entity domain type, so the non-entity callback is used and no
        // permission check is made.
        return ctx
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager
                .WithAllDefaultStatesConfigured(NorrorelGridControlEmptyStatesManager.DetermineNonEntityGridCurrentEmptyStateCallback, EEmptyStatesViewSize.Reduced));
    }

    /// <summary>
    /// Delegates column and user-setting setup to the Type overload, then points the grid at the
    /// given dynamic collection.
    /// </summary>
    public static INorrorelGridContext? CreateGridContextForEntityIdBlobCollection(Expression<Func<System.Collections.IEnumerable>> collectionAsDynamic, Type listObjectType)
    {
        if (listObjectType == null)
        {
            return null;
        }

        // ctx cannot be null here. The Type overload returns null only for a null type, and the
        // check above already returned in that case.
        var ctx = CreateGridContextForEntityIdBlobCollection(listObjectType);

        ctx.DynamicItems = collectionAsDynamic;

        return ctx;
    }

    /// <summary>
    /// typeof(T) is never null, so despite the nullable return type this always yields a context.
    /// Neither Items nor DynamicItems is set.
    /// </summary>
    public static INorrorelGridContext? CreateGridContextForEntityIdBlobCollection<T>() where T : ListObject
    {
        var ctx = CreateGridContextForEntityIdBlobCollection(typeof(T));

        return ctx;
    }

    public static INorrorelGridContext? CreateGridContextForEntityIdBlobCollection(Type listObjectType)
    {
        if (listObjectType == null)
        {
            return null;
        }

        // The domain type is resolved from the runtime Type, so it works for list-object types
        // known only at run time.
        var domainType = NorrorelDomainType.GetByType(listObjectType);
        var hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);

        // The context is typed on IListObject so one context class can serve any list-object type.
        // The actual columns come from listObjectType through AddEntityLookupEditFields.
        var ctx = new NorrorelGridContext<IListObject>();
        ctx.AddEntityLookupEditFields(listObjectType);
        ctx.ShowColumnHeaders = true;
        ctx.ShowAutoFilterRow = true;
        ctx.ImmediateUpdateRowPosition = true;

        // Both the key and the setting are get-or-create. The first grid for a type creates them,
        // and later grids for the same type share them. The direct cast throws if the service
        // returns a setting that is not an IControlUserSetting.
        var userSettingKey = Bestmix.Domain.NorrorelEnums.UserSettingKey.GetOrCreateKeyForConfigurationGrid(listObjectType);
        ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);

        return ctx
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager
                .WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
                {
                    NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, hasReadPermissionForDomainType);
                }, EEmptyStatesViewSize.Reduced));
    }

    /// <summary>
    /// Same shape as the blob-collection overload above: the Type overload builds the grid, and
    /// this method only adds the dynamic collection.
    /// </summary>
    public static INorrorelGridContext? CreateOverviewGridContextWithAuditForEntityIdBlobCollection(Expression<Func<System.Collections.IEnumerable>> collectionAsDynamic, Type listObjectType)
    {
        if (listObjectType == null)
        {
            return null;
        }

        // Non-null for the same reason as in the plain variant: the only null return was excluded
        // by the check above.
        var ctx = CreateOverviewGridContextWithAuditForEntityIdBlobCollection(listObjectType);

        ctx.DynamicItems = collectionAsDynamic;

        return ctx;
    }

    /// <summary>
    /// Creates a grid context for entity overview item selection editing, but with the regular audit fields included at the back
    /// </summary>
    /// <param name="listObjectType"></param>
    /// <returns></returns>
    public static INorrorelGridContext? CreateOverviewGridContextWithAuditForEntityIdBlobCollection(Type listObjectType)
    {
        if (listObjectType == null)
        {
            return null;
        }

        var domainType = NorrorelDomainType.GetByType(listObjectType);
        var hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);

        var ctx = new NorrorelGridContext<IListObject>();
        // Differs from CreateGridContextForEntityIdBlobCollection(Type) only in this call, which
        // adds the overview field set with audit columns. Flag or setting changes usually belong
        // in both.
        ctx.AddEntityLookupEditOverviewFieldsWithAudit(listObjectType);
        ctx.ShowColumnHeaders = true;
        ctx.ShowAutoFilterRow = true;
        ctx.ImmediateUpdateRowPosition = true;

        // The key depends only on listObjectType. This overview variant and the plain variant for
        // the same type therefore read and write one shared user setting.
        var userSettingKey = Bestmix.Domain.NorrorelEnums.UserSettingKey.GetOrCreateKeyForConfigurationGrid(listObjectType);
        ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);

        return ctx
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager
                .WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
                {
                    NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, hasReadPermissionForDomainType);
                }, EEmptyStatesViewSize.Reduced));
    }

    public static NorrorelGridContext<UserSettingCategoryRow> CreateGridContextForUserSettingCategorySelection(NorrorelObservableCollection<UserSettingCategoryRow> userSettingCategoryRows, Action<RowCellValue>? onIsSelectedChanged = null)
    {
        var ctx = new NorrorelGridContext<UserSettingCategoryRow>();
        // The first column is a 40-pixel, non-resizable checkbox bound to IsSelected, with an
        // empty header token and a header checkbox.
        ctx
            .AddFieldCheckBox(NorrorelTranslateToken.Empty, x => x.IsSelected, true, x =>
            {
                // A single-row toggle reports the edited cell. The callback then completes
                // synchronously with true.
                onIsSelectedChanged?.Invoke(x);
                return Task.FromResult(true);
            })
            .WithShowHeaderCheckBox()
            .WithHeaderCheckboxChanged(value =>
            {
                // ctx.Items is read when the header box is clicked, so this reaches the collection
                // assigned further down, not an empty one. Every row takes the header's value.
                ctx.Items.ForEach(x => x.IsSelected = value);

                // Null is passed instead of a cell to signal a change across all rows, so handlers
                // of onIsSelectedChanged must accept null.
                onIsSelectedChanged?.Invoke(null);
            })
            .WithIsResizable(false)
            .WithWidthInPixels(40);

        // The category column shows each row's translated display token and fills the remaining
        // width.
        ctx.AddFieldLabel(BestmixToken.UiLabel_UserSettingCategory, x => x.DisplayToken.TokenTranslatedValue).WithWidthInStars();

        ctx.Items = userSettingCategoryRows;

        return ctx
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(NorrorelGridControlEmptyStatesManager.DetermineNonEntityGridCurrentEmptyStateCallback, EEmptyStatesViewSize.Reduced));
    }

    #endregion

    #region Parameter visual values

    /// <summary>
    /// Runs synchronously despite the Task return type; the finished context is wrapped with
    /// Task.FromResult.
    /// </summary>
    public static Task<NorrorelGridContext<TableParameterVisualValuesRow>> CreateManageTableParameterGridContext(NorrorelObservableCollection<TableParameterVisualValuesRow> rows, ParameterTableIdCollection parameterTableIdCollection, 
        Func<RowCellValue, Task> onGridCellUserEdited,
        Func<IEnumerable<int>, Task> removeDataRowsWithIndex,
        IControlUserSetting settingForParameterListValuesGrid,
        IControlUserSetting settingForParameterListValuesLookup)
    {
        // Without parameter ids the result has no columns, rows, menu or selection. The rows
        // argument is ignored in that case.
        if (!parameterTableIdCollection.EntityIds.Any())
        {
            return Task.FromResult(new NorrorelGridContext<TableParameterVisualValuesRow>());
        }

        var ctx = new NorrorelGridContext<TableParameterVisualValuesRow>();

        foreach (var parameterTableId in parameterTableIdCollection)
        {
            var parameter = parameterTableId.Parameter;
            // Columns bind through this helper-derived key rather than parameter.DomainKey as in
            // the edit variant. Each lambda below captures the key of its own pass, since a
            // foreach variable is fresh per iteration.
            var domainKey = ControlsBindingHelper.GetDomainKeyForBinding(parameter);

            // Header text is the description, plus " - " and the unit's description when a unit
            // exists. For example, "Weight" with unit "kg" becomes "Weight - kg".
            var display = parameter.DescriptionOrNoDescription;
            if (parameter.Unit is not null)
            {
                display = $"{display} - {parameter.Unit.DescriptionOrNoDescription}";
            }

            // Each value column added from here is always editable (true), unlike the edit
            // variant, where read-only parameters or a read-only grid turn editing off.
            var tk = NorrorelTranslateToken.FromText(display);

            // The parameter id in the field name keeps each column name unique per parameter, as in
            // the edit grid.
            ctx
                .AddFieldVariableType($"paramvisualvalue {parameter.Id}", tk,
                    x => x.VisualValuesByParameter[domainKey].VisualValue,
                    x => x.VisualValuesByParameter[domainKey].DataType,
                    x => x.VisualValuesByParameter[domainKey].ListValues,
                    x => x.VisualValuesByParameter[domainKey].NumberOfDecimals,
                    2000,
                    true,
                    onGridCellUserEdited,
                    settingForListValuesGrid: settingForParameterListValuesGrid,
                    settingForListValuesLookup: settingForParameterListValuesLookup)
                .WithIsSortable(false)
                .WithAllowMoving(false);
        }

        // The remove-rows menu is always attached here; in the edit variant it depends on
        // allowRemove.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection(CreateRemoveRowsMenuButton(ctx, removeDataRowsWithIndex));

        ctx.ShowAutoFilterRow = false;

        ctx.Items = rows;

        // A null rows gives a null selection through the null-conditional, and an empty collection
        // does the same through FirstOrDefault. Otherwise selected and current item both point at
        // the first row.
        var selectedItem = rows?.FirstOrDefault();
        ctx.SelectedItem = selectedItem;
        ctx.CurrentItem = selectedItem;
        ctx.ShowIndicator = true;

        return Task.FromResult(ctx);
    }

    /// <summary>
    /// Same layout as the manage grid, plus optional read-only reference and difference columns per
    /// parameter and caller control over editing and row removal.
    /// </summary>
    public static Task<NorrorelGridContext<TableParameterVisualValuesRow>> CreateEditTableParameterGridContext(NorrorelObservableCollection<TableParameterVisualValuesRow> rows, ParameterTableIdCollection parameterTableIdCollection, 
        Func<RowCellValue, Task> onGridCellUserEdited,
        Func<IEnumerable<int>, Task> removeDataRowsWithIndex,
        IControlUserSetting settingForParameterListValuesGrid,
        IControlUserSetting settingForParameterListValuesLookup,
        bool allowRemove,
        bool showReferenceColumns,
        bool isReadonlyGrid)
    {
        if (!parameterTableIdCollection.EntityIds.Any())
        {
            return Task.FromResult(new NorrorelGridContext<TableParameterVisualValuesRow>());
        }

        var ctx = new NorrorelGridContext<TableParameterVisualValuesRow>();
        // For a parameter with Id 42 and every flag set, the columns are added in order:
        // paramvisualvalue 42, paramvisualreferencevalue 42, paramvisualdifferencevalue 42.
        foreach (var pti in parameterTableIdCollection)
        {
            var parameter = pti.Parameter;
            var display = parameter.Unit is null
                ? parameter.DescriptionOrNoDescription
                : $"{parameter.DescriptionOrNoDescription} - {parameter.Unit.DescriptionOrNoDescription}";

            var allowReference = pti.AllowReference;

            var tk = NorrorelTranslateToken.FromText(display);

            // A column is editable only when neither the parameter nor the whole grid is
            // read-only. IsReadOnly false with isReadonlyGrid true still gives a read-only column.
            var isEditable = !pti.IsReadOnly && !isReadonlyGrid;

            ctx //value
                .AddFieldVariableType($"paramvisualvalue {parameter.Id}", tk,
                    x => x.VisualValuesByParameter[parameter.DomainKey].VisualValue,
                    x => x.VisualValuesByParameter[parameter.DomainKey].DataType,
                    x => x.VisualValuesByParameter[parameter.DomainKey].ListValues,
                    x => x.VisualValuesByParameter[parameter.DomainKey].NumberOfDecimals,
                    2000,
                    isEditable,
                    onGridCellUserEdited,
                    settingForListValuesGrid: settingForParameterListValuesGrid,
                    settingForListValuesLookup: settingForParameterListValuesLookup)
                .WithIsSortable(false)
                .WithAllowMoving(false);

            // The reference column appears only when the parameter allows a reference and the
            // caller asks for reference columns. It is read-only (false) and reuses the value
            // header text, told apart by the reference header image.
            if (allowReference && showReferenceColumns)
            {
                // display reference-value next to value
                var referenceField = ctx
                    .AddFieldVariableType(
                        $"paramvisualreferencevalue {parameter.Id}", 
                        tk, 
                        x => x.VisualValuesByParameter[parameter.DomainKey].VisualReferenceValue, 
                        x => x.VisualValuesByParameter[parameter.DomainKey].DataType, 
                        x => x.VisualValuesByParameter[parameter.DomainKey].ListValues,
                        x => x.VisualValuesByParameter[parameter.DomainKey].NumberOfDecimals,
                        2000,
                        false)
                    .WithHeaderImage(Bestmix.Domain.NorrorelEnums.BestmixImage.Reference);
                referenceField
                    .WithIsSortable(false)
                    .WithAllowMoving(false);
            }

            // The difference column also needs TypeHasMeaningfulDifference. So a parameter can
            // show a reference column without a difference column, but never the reverse.
            if (allowReference &&
                parameter.TypeHasMeaningfulDifference && 
                showReferenceColumns)
            {
                // display difference-values between reference and value, to the right of reference/value
                var diffTk = BestmixToken.Field_Diff.WithParams(tk);
                var diffField = ctx
                    .AddFieldVariableType(
                        $"paramvisualdifferencevalue {parameter.Id}", 
                        diffTk, 
                        x => x.VisualValuesByParameter[parameter.DomainKey].VisualDifferenceValue, 
                        x => x.VisualValuesByParameter[parameter.DomainKey].DataType, 
                        x => x.VisualValuesByParameter[parameter.DomainKey].ListValues,
                        x => x.VisualValuesByParameter[parameter.DomainKey].NumberOfDecimals,
                        2000,
                        false)
                    .WithHeaderImage(Bestmix.Domain.NorrorelEnums.BestmixImage.Reference);
                diffField
                    .WithIsSortable(false)
                    .WithAllowMoving(false);
            }
        }

        // Without allowRemove the grid gets no context menu at all, so the Delete-key shortcut
        // tied to the button is absent too.
        if (allowRemove)
        {
            ctx.ContextMenuItems = new NorrorelMenuItemCollection(CreateRemoveRowsMenuButton(ctx, removeDataRowsWithIndex));
        }

        ctx.ShowAutoFilterRow = false;

        ctx.Items = rows;

        // Same selection rule as the manage grid: the first row, or nothing for null or empty
        // rows.
        var selectedItem = rows?.FirstOrDefault();
        ctx.SelectedItem = selectedItem;
        ctx.CurrentItem = selectedItem;
        ctx.ShowIndicator = true;

        return Task.FromResult(ctx);
    }

    /// <summary>
    /// Both table-parameter grids share this button. It is bound to the Delete key as well as the
    /// menu entry, and its trailing predicate always returns true.
    /// </summary>
    private static NorrorelMenuButton CreateRemoveRowsMenuButton(NorrorelGridContext<TableParameterVisualValuesRow> ctx, Func<IEnumerable<int>, Task> removeDataRowsWithIndexFunc)
    {
        return new NorrorelMenuButton(BestmixToken.Button_RemoveRows, NorrorelImage.Delete,
           CommandBuilder
               .CreateAsync(async (o) =>
               {
                    // The selection is read when the command runs, not when the menu is built. A
                    // null or empty selection does nothing and returns without calling the
                    // delegate.
                    if (ctx.SelectedItems == null ||
                       !ctx.SelectedItems.Any()) { return; }

                    // Passes each selected row's Index, in selection order. The removal itself and
                    // any reindexing are left to the caller.
                    await removeDataRowsWithIndexFunc.Invoke(ctx.SelectedItems.Select(x => x.Index));
                }, null, Key.Delete),
           () => true);
    }

    #endregion

    #region Entity Navigation

    /// <summary>
    /// Single-column navigation list for entity rows, read from a dynamic expression; the
    /// permission flag is captured once as elsewhere.
    /// </summary>
    public static NorrorelGridContext<TContext> CreateEntityNavigationGridContext<TContext>(Expression<Func<IEnumerable<TContext>>> dynamicRows) 
        where TContext : IHasDisplayValue, IMapsToDomainType
    {
        var domainType = NorrorelDomainType.GetByType<TContext>();
        var hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);
        var ctx = new NorrorelGridContext<TContext>()
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager
                .WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
                {
                    NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, hasReadPermissionForDomainType);
                }, EEmptyStatesViewSize.Reduced));

        // The only column is headed by the domain type's plural token, shows each row's
        // DisplayValue and fills the width.
        ctx.AddFieldLabel(
            domainType.TranslateTokenPlural,
            x => x.DisplayValue)
            .WithWidthInStars();
        // Navigation lists drop grid chrome: no lines, indicator, filter row, alternating colour,
        // footer or totals, and only one row can be selected at a time.
        ctx.ShowGridLines = false;
        ctx.ShowIndicator = false;
        ctx.ShowAutoFilterRow = false;
        ctx.AlternateRowColor = NorrorelColor.None;
        ctx.IsMultiSelect = false;
        ctx.ShowFooter = false;
        ctx.ShowTotalOnFooter = false;
        ctx.DynamicItems = dynamicRows;
        // The automation id is derived from the domain type name, so two navigation grids for the
        // same type get the same id.
        ctx.AutomationId = AutomationIdHelper.GetCustomAutomationIdForNorrorelGridControl(domainType.Name);

        return ctx;
    }

    /// <summary>
    /// Identical to CreateEntityNavigationGridContext except that the column shows
    /// DisplayValueWithWeightBaseUnit, which the type constraint requires.
    /// </summary>
    public static NorrorelGridContext<TContext> CreateEntityWithUnitNavigationGridContext<TContext>(Expression<Func<IEnumerable<TContext>>> dynamicRows) 
        where TContext : IHasDisplayValueWithUnit, IMapsToDomainType
    {
        var domainType = NorrorelDomainType.GetByType<TContext>();
        var hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);
        var ctx = new NorrorelGridContext<TContext>()
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager
                .WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
                {
                    NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, hasReadPermissionForDomainType);
                }, EEmptyStatesViewSize.Reduced));

        ctx.AddFieldLabel(
            domainType.TranslateTokenPlural,
            x => x.DisplayValueWithWeightBaseUnit)
            .WithWidthInStars();
        ctx.ShowGridLines = false;
        ctx.ShowIndicator = false;
        ctx.ShowAutoFilterRow = false;
        ctx.AlternateRowColor = NorrorelColor.None;
        ctx.IsMultiSelect = false;
        ctx.ShowFooter = false;
        ctx.ShowTotalOnFooter = false;
        ctx.DynamicItems = dynamicRows;
        ctx.AutomationId = AutomationIdHelper.GetCustomAutomationIdForNorrorelGridControl(domainType.Name);

        return ctx;
    }

    /// <summary>
    /// No domain type is required, so the caller supplies the header token. The non-entity callback
    /// runs without a permission check, and no AutomationId is set.
    /// </summary>
    public static NorrorelGridContext<TContext> CreateIHasDisplayValueNavigationGridContext<TContext>(Expression<Func<IEnumerable<TContext>>> dynamicRows, NorrorelTranslateToken token) 
        where TContext : IHasDisplayValue
    {
        var ctx = new NorrorelGridContext<TContext>()
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager
                .WithAllDefaultStatesConfigured(NorrorelGridControlEmptyStatesManager.DetermineNonEntityGridCurrentEmptyStateCallback, EEmptyStatesViewSize.Reduced));

        ctx.AddFieldLabel(
            token,
            x => x.DisplayValue)
            .WithWidthInStars();
        ctx.ShowGridLines = false;
        ctx.ShowIndicator = false;
        ctx.ShowAutoFilterRow = false;
        ctx.AlternateRowColor = NorrorelColor.None;
        ctx.IsMultiSelect = false;
        ctx.ShowFooter = false;
        ctx.ShowTotalOnFooter = false;
        ctx.DynamicItems = dynamicRows;

        return ctx;
    }

    #endregion

    #region Selection / Override grid

    /// <summary>
    /// Bare three-column grid with the extended description hidden. No items, empty-states manager
    /// or display flags are set, so the caller supplies rows and any further setup.
    /// </summary>
    public static NorrorelGridContext<T> CreateSelectionGridOverrideContext<T>() where T : IHasCode, IListObjectWithCodeDesc
    {
        var gridToShow = new NorrorelGridContext<T>();

        gridToShow.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridToShow.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DescriptionText);
        gridToShow.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText).WithIsVisible(false);

        return gridToShow;
    }

    #endregion
}
