/*
 * Builds grid contexts, meaning the column definitions plus display, filter and user-setting
 * options, for overview grids, lookup edits, combo boxes, trees, flat lists and row-selection
 * grids. Most columns come from the metamodel grid field infos of a list type, where each entry
 * holds a binding path, a translate token and field metadata. The generic methods do the real
 * work. The overloads that take a Type reach them through reflection and MakeGenericMethod, and
 * the expression-based overloads first build a context with a null item list and then set
 * DynamicItems. Grid and lookup-edit contexts also get a control user setting from the injected
 * user settings service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;

using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Norrorel.Framework.Frontend.ViewModels.Builders
{
    /// <summary>
    /// Has no state besides the user settings service, so one instance can build any number of
    /// contexts. Each call returns a new context.
    /// </summary>
    public class GridContextBuilder : IGridContextBuilder
    {
        /// <summary>
        /// Used only to get or create the per-grid user settings attached by the lookup-edit,
        /// overview and entity-selection builders.
        /// </summary>
        private readonly IUserSettingsService _userSettingsService;

        /// <summary>
        /// Turns each metamodel grid field info of T into one typed column, or into no column when
        /// an application setting turns the field off. Token checks run before type checks, so a
        /// status or version field is handled by its token whatever its property type is. The
        /// columns keep the order in which the binding path collection yields its entries.
        /// </summary>
        public NorrorelGridContext<T> CreateContextFromMetaModelFieldInfos<T>(MetaModelGridFieldType gridfieldtype)
            where T : IListObject
        {
            // Standard fields without Menus

            MetaModelBindingPathFieldInfos bindingpaths = NorrorelMetaModel.GetClassInfo(typeof(T)).GetGridFieldInfos(gridfieldtype);

            // Built once per call and read only by the article, status and version branches.
            var appSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
            var grid = new NorrorelGridContext<T>();
            foreach (var bindingpath in bindingpaths)
            {
                // Item1 of each entry is the column token and Item2 is the field metadata. That
                // metadata gives the property type, images, decimal places and filter options.
                var type = bindingpath.Value.Item2.Type;
                var bindingPath = bindingpath.Key;
                var token = bindingpath.Value.Item1;
				if (token == NorrorelTranslateToken.Field_ArticleCode || token == NorrorelTranslateToken.Field_ArticleDescription)
                {
                    // Article code and description columns are added hidden when articles are in
                    // use. They are skipped entirely otherwise.
                    if (appSettings.UseArticles)
                        grid.AddFieldLabel(token, bindingPath).WithIsVisible(false);
                }

                else if (token == BestmixToken.Field_Status)
                {
                    // The type is matched by its simple name, so only a type named exactly
                    // ListRecipe uses the recipe status setting. Every other list type uses the
                    // general status setting.
                    if (typeof(T).Name == "ListRecipe" ? appSettings.UseRecipeStatuses : appSettings.UseStatuses)
                    {
                        grid.AddFieldLabel(token, bindingPath).WithIsVisible(false);
                    }
                }
                else if (token == NorrorelTranslateToken.Field_Version ||
                         token == NorrorelTranslateToken.Field_VersionInformation)
                {
                    // ListProduct gets version columns even when recipe versions are switched off.
                    if (appSettings.UseRecipeVersions || typeof(T).Name == "ListProduct")
                    {
                        grid.AddFieldLabel(token, bindingPath);
                    }
                }
                else if (type.Is<bool>())
                {
                    // Booleans become checkbox columns that use the metadata's true and false
                    // images and offer checkbox auto-filter options.
                    grid.AddFieldCheckBox(token, bindingPath, false, null, false, null,
                        bindingpath.Value.Item2.TrueImage, bindingpath.Value.Item2.FalseImage)
                        .WithShowCheckboxAutoFilterOptions(true);
                }
                else if (type.Is<DateTime>() || type.Is<DateTime?>())
                {
                    // Matches both DateTime and DateTime?. The metadata decides whether the time
                    // part is shown, and the created-on column is added hidden.
                    grid.AddFieldDate(token, bindingPath, false, showFullDateTime: bindingpath.Value.Item2.DisplayFullDateTime)
                        .WithIsVisible(token != NorrorelTranslateToken.Field_CreatedOn);
                }
                else if (type.Is<NorrorelEnum>() && type.Is<IHasTranslateToken>())
                {
                    // Enum values that carry a translate token are bound to their translated text.
                    // A binding path of Unit, for example, becomes
                    // Unit.TranslateToken.TokenTranslatedValue.
                    grid.AddFieldLabel(token, $"{bindingPath}.{nameof(IHasTranslateToken.TranslateToken)}.{nameof(NorrorelTranslateToken.TokenTranslatedValue)}");
                }
                else if (type.IsNumeric())
                {
                    // Whole-number types become integer columns. Any other numeric type takes the
                    // decimal places stored in the metadata. Both kinds are right-aligned.
                    if (type.Is<long>() || type.Is<int>() || type.Is<short>() || type.Is<byte>())
                    {
                        grid.AddFieldNumericInt(token, bindingPath).WithAlignment(NorrorelGridFieldAlignment.Right);
                    }
                    else
                    {
                        var decimals = bindingpath.Value.Item2.NumericDecimals;
                        grid.AddFieldNumeric(token, bindingPath, false, decimals).WithAlignment(NorrorelGridFieldAlignment.Right);
                    }
                }
                else if (type.Is<string>() && !string.IsNullOrEmpty(bindingpath.Value.Item2.LabelImageField))
                {
                    // Here the image comes from the metadata's LabelImageField path while the text
                    // comes from bindingPath. The filter display option, options and options type
                    // are also copied from the metadata.
                    grid.AddFieldImage(token, bindingpath.Value.Item2.LabelImageField, bindingPath)
                        .WithFilterDisplayOption(bindingpath.Value.Item2.FilterDisplayOption)
                        .WithFilterOptions(bindingpath.Value.Item2.FilterOptions)
                        .WithFilterOptionsType(bindingpath.Value.Item2.FilterOptionsType);
                }
                else
                {
                    // The fallback for everything else is a label. Extended description,
                    // created-on and created-by are added but start hidden.
                    grid.AddFieldLabel(token, bindingPath).WithIsVisible(token != NorrorelTranslateToken.Field_ExtendedDescription && token != NorrorelTranslateToken.Field_CreatedOn && token!= NorrorelTranslateToken.Field_CreatedBy);
                }
            }
            return grid;
        }

        /// <summary>
        /// Combines the grid fields of several domain types into one column set. A binding path
        /// already collected is not added again, so the first domain type that provides a path
        /// decides its token and metadata. Unlike the metamodel context builder, this one creates
        /// NorrorelGridField objects directly and applies no article or status settings.
        /// </summary>
        public NorrorelGridFieldCollection CreateMergedGridFields(MetaModelGridFieldType gridfieldtype, IEnumerable<NorrorelDomainType> domainTypes, bool withoutAuditFields = false)
        {
            var gridFields = new NorrorelGridFieldCollection();
            // Starts as an empty binding path collection for the same grid field type and gathers
            // the paths of all domain types.
            var bindingPaths = new MetaModelBindingPathFieldInfos(gridfieldtype);
            foreach (var domainType in domainTypes)
            {
                var domainTypeBindingPaths = NorrorelMetaModel.GetClassInfo(domainType.DomainObjectType).GetGridFieldInfos(gridfieldtype);
                
                // Created once for each domain type, although only UseRecipeVersions is read from
                // it.
                var appSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

                foreach (var bindingPath in domainTypeBindingPaths)
                {
                    // The comparison is by token name rather than by token instance. Only
                    // Field_Version is dropped when recipe versions are off;
                    // Field_VersionInformation is kept.
                    if (bindingPath.Value.Item1.Name == NorrorelTranslateToken.Field_Version.Name && !appSettings.UseRecipeVersions)
                        continue;

                    // Keeps the first entry for a key. A domain type listed later cannot override
                    // the metadata of a shared path.
                    if (!bindingPaths.ContainsKey(bindingPath.Key))
                        bindingPaths.Add(bindingPath.Key, bindingPath.Value);
                }
            }

            foreach (var bindingpath in bindingPaths)
            {
                var type = bindingpath.Value.Item2.Type;
                var bindingPath = bindingpath.Key;
                var token = bindingpath.Value.Item1;

                // Drops only the modified-on and modified-by columns. Created-on and created-by
                // stay in the result.
                if (withoutAuditFields)
                {
                    if (token == NorrorelTranslateToken.Field_ModifiedOn || token == NorrorelTranslateToken.Field_ModifiedBy)
                        continue;
                }
                if (bindingPath == "DomainSubType")
                    // It's not allow to fetch the DomainSubType.  .Type is not mapped
                    continue;

                // Only the first matching branch applies. Extended description reaches its
                // hidden-label branch only when its type matched none of the branches before it.
                if (type.Is<bool>())
                {
                    gridFields.Add(new NorrorelGridField(NorrorelGridFieldType.Checkbox, token, bindingPath, false) { CheckboxImageTrue = bindingpath.Value.Item2.TrueImage, CheckboxImageFalse = bindingpath.Value.Item2.FalseImage });
                }
                else if (type.Is<DateTime>())
                {
                    // Date columns here always show the full date and time; the metadata's
                    // DisplayFullDateTime is not read.
                    gridFields.Add(new NorrorelGridField(NorrorelGridFieldType.Date, token, bindingPath, false) { ShowFullDateTime = true });
                }
                else if (type.Is<MultiLanguageText>())
                {
                    // Multi-language text is bound to its Text member. A path of Description, for
                    // example, becomes Description.Text.
                    gridFields.Add(new NorrorelGridField(NorrorelGridFieldType.Label, token, bindingPath + ".Text", false));
                }
                else if (type.Is<NorrorelEnum>() && type.Is<IHasTranslateToken>())
                {
                    gridFields.Add(new NorrorelGridField(NorrorelGridFieldType.Label, token, $"{bindingPath}.{nameof(IHasTranslateToken.TranslateToken)}.{nameof(NorrorelTranslateToken.TokenTranslatedValue)}", false));
                }
                else if (type.IsNumeric())
                {
                    // Every numeric type, decimals included, is marked as an integer column and
                    // right-aligned. No decimal places are read from the metadata.
                    gridFields.Add(new NorrorelGridField(NorrorelGridFieldType.Numeric, token, bindingPath, false) { IsInteger = true }.WithAlignment(NorrorelGridFieldAlignment.Right));
                }
                else if (token == NorrorelTranslateToken.Field_ExtendedDescription)
                {
                    gridFields.Add(new NorrorelGridField(NorrorelGridFieldType.Label, token, bindingPath, false).WithIsVisible(false));
                }
                else
                {
                    gridFields.Add(new NorrorelGridField(NorrorelGridFieldType.Label, token, bindingPath, false));
                }
            }
            return gridFields;
        }

        public GridContextBuilder(IUserSettingsService userSettingsService)
        {
            _userSettingsService = userSettingsService;
        }

        /// <summary>
        /// Builds a single-column lookup grid. The column is labelled with the Value token, bound
        /// to displaymember and sized to one star, so it fills the width. When no filter is given,
        /// a new empty filter is used, so FixedFilter is never null. valuemember may be null and is
        /// passed on as is. ApplyDefaultsForLookUp runs last, after the display and value members
        /// are set.
        /// </summary>
        public NorrorelGridContext<T> CreateComboBoxContext<T>(IEnumerable<T> fixedList, Func<T, Task> selectedItemChanged, string displaymember, string valuemember = null, NorrorelFilter<T> filter = null)
        {
            var gridContext = new NorrorelGridContext<T>();
            gridContext.AddFieldLabel(NorrorelTranslateToken.Value, displaymember).WidthInStars = 1;
            gridContext.Items = fixedList;
            gridContext.SelectedItemChanged = selectedItemChanged;
            gridContext.EmptyStatesManager.ViewSize = Classes.EmptyStatesView.EEmptyStatesViewSize.Normal;
            gridContext.FixedFilter = filter ?? new NorrorelFilter<T>();
            gridContext.LookupDisplayMember = displaymember;
            gridContext.LookupValueMember = valuemember;
            gridContext.ApplyDefaultsForLookUp(true);
            return gridContext;
        }

        public NorrorelGridContext<T> CreateComboBoxContext<T>(IEnumerable<T> fixedList, Func<T, Task> selectedItemChanged, Expression<Func<T, IComparable>> displaymember, Expression<Func<T, object>> valuemember = null)
        {
            // Each member expression is reduced to its property path string. A null value
            // expression gives a null value member through the null-conditional call.
            return CreateComboBoxContext(fixedList, selectedItemChanged, displaymember?.PropertyPath(), valuemember?.PropertyPath());
        }

        public NorrorelGridContext<T> CreateComboBoxContext<T>(Expression<Func<IEnumerable<T>>> entities, Func<T, Task> selectedItemChanged, Expression<Func<T, IComparable>> displaymember, Expression<Func<T, object>> valuemember = null)
        {
            // The cast to IEnumerable<T> picks the fixed-list overload for the null argument. The
            // items are then supplied by evaluating the entities expression through DynamicItems.
            var ctx = CreateComboBoxContext<T>((IEnumerable<T>)null, selectedItemChanged, displaymember, valuemember);
            ctx.DynamicItems = entities;
            return ctx;
        }

        public NorrorelGridContext<T> CreateComboBoxContext<T>(Func<T, Task> selectedItemChanged, Expression<Func<T, IComparable>> displaymember, Expression<Func<T, object>> valuemember = null)
        {
            // Neither Items nor DynamicItems is set, so the caller has to provide the items later.
            return CreateComboBoxContext((IEnumerable<T>)null, selectedItemChanged, displaymember, valuemember);
        }

        public INorrorelGridContext CreateComboBoxContext(Type domainType, IEnumerable fixedList, Func<IHasDisplayValue, Task> selectedItemChanged, Expression<Func<IHasDisplayValue, IComparable>> displaymember, Expression<Func<IHasDisplayValue, object>> valuemember = null, INorrorelFilter filter = null)
        {
            // Closes the public generic bridge method over domainType at runtime. domainType must
            // be a class that implements IHasDisplayValue, fixedList must be an IEnumerable of
            // that type, and filter must be null or a NorrorelFilter of that type. Otherwise
            // MakeGenericMethod or Invoke throws an ArgumentException. An exception thrown inside
            // the invoked method arrives wrapped in a TargetInvocationException. The handler typed
            // on IHasDisplayValue fits the generic parameter because Func is contravariant in its
            // argument.
            return (INorrorelGridContext)GetType()
                .GetMethod(nameof(CreateComboBoxContextForGenericFixedList))
                    .MakeGenericMethod(domainType)
                    .Invoke(this, new object[] { fixedList, selectedItemChanged, displaymember?.PropertyPath(), valuemember?.PropertyPath(), filter });
        }

        /// <summary>
        /// Exists only as the reflection target. It has to stay public and unique by name for
        /// GetMethod to find it.
        /// </summary>
        public NorrorelGridContext<T> CreateComboBoxContextForGenericFixedList<T>(IEnumerable<T> fixedList, Func<T, Task> selectedItemChanged, string displaymember, string valuemember = null, NorrorelFilter<T> filter = null)
            where T : class, IHasDisplayValue
        {
            return CreateComboBoxContext(fixedList, selectedItemChanged, displaymember, valuemember, filter);
        }

        /// <summary>
        /// Takes its columns from the metamodel lookup-edit fields. A non-null fixed list is
        /// wrapped in a lambda expression so that it reaches the context through DynamicItems, the
        /// same way as a query expression. A null list leaves DynamicItems unset.
        /// </summary>
        public NorrorelGridContext<T> CreateLookupEditContext<T>(IEnumerable<T> fixedList, Func<T, Task> selectedItemChanged = null, NorrorelGridContextItemsInvalidator<T> invalidator = null, NorrorelFilter<T> filter = null) where T : class, IListObject
        {
            var context = CreateContextFromMetaModelFieldInfos<T>(MetaModelGridFieldType.LookupEditField);
            context.EmptyStatesManager.ViewSize = Classes.EmptyStatesView.EEmptyStatesViewSize.Normal;

            // The explicit cast gives the null branch the expression type. Without it the
            // conditional could not type the lambda branch.
            Expression<Func<IEnumerable<T>>> entities = fixedList == null ? (Expression<Func<IEnumerable<T>>>)null : (() => fixedList);

            return HydrateLookupEditContext(context, entities, selectedItemChanged, invalidator, filter);
        }

        public NorrorelGridContext<T> CreateLookupEditContext<T>(Expression<Func<IEnumerable<T>>> entities, Func<T, Task> selectedItemChanged = null) where T : class, IListObject
        {
            var context = CreateContextFromMetaModelFieldInfos<T>(MetaModelGridFieldType.LookupEditField);
            // No invalidator and no filter are passed, so the hydrate step falls back to an empty
            // filter.
            return HydrateLookupEditContext(context, entities, selectedItemChanged);
        }

        public NorrorelGridContext<T> CreateLookupEditContext<T>(Func<T, Task> selectedItemChanged = null) where T : class, IListObject
        {
            var context = CreateContextFromMetaModelFieldInfos<T>(MetaModelGridFieldType.LookupEditField);
            return HydrateLookupEditContext(context, null, selectedItemChanged);
        }

        /// <summary>
        /// Applies the lookup-edit behaviour to a context that already has its columns.
        /// SelectedItemChanged is always overwritten, even with null, but DynamicItems is replaced
        /// only when entities is given. The invalidator's calculated column is appended after the
        /// existing columns.
        /// </summary>
        public NorrorelGridContext<T> HydrateLookupEditContext<T>(NorrorelGridContext<T> ctx, Expression<Func<IEnumerable<T>>> entities, Func<T, Task> selectedItemChanged = null, NorrorelGridContextItemsInvalidator<T> invalidator = null, NorrorelFilter<T> filter = null) where T : class, IListObject
        {
            ctx.SelectedItemChanged = selectedItemChanged;
            if (entities != null)
            {
                ctx.DynamicItems = entities;
            }

            if (invalidator != null)
            {
                ctx.AddFieldCalculated(invalidator.InvalidColumnheaderToken, invalidator.CalculatedInvalidFieldPath, invalidator.InvalidFieldConverter);
            }
            ctx.FixedFilter = filter ?? new NorrorelFilter<T>();
            // Lookup edits always show and return the DisplayValue member, and have no separate
            // value member.
            ctx.LookupDisplayMember = "DisplayValue";
            ctx.LookupValueMember = null;
            ctx.ShowColumnHeaders = true;
            ctx.AlternateRowColor = NorrorelColor.Grid_AlternateRow;

            // Two user settings are kept: one for the dropdown grid and one for the lookup edit
            // control, each with its own key for T. Both casts expect the returned setting to
            // implement IControlUserSetting, and an InvalidCastException follows if it does not.
            var userSettingKey = NorrorelUserSettingKey.GetOrCreateKeyForLookupEditGrid<T>();
            ctx.UserSettings = (IControlUserSetting)_userSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);

            var userSettingKeyLookupEdit = NorrorelUserSettingKey.GetOrCreateKeyForLookupEdit<T>();
            ctx.UserSettingsForLookupEdit = (IControlUserSetting)_userSettingsService.Controls.GetOrCreateUserSetting(userSettingKeyLookupEdit);
            return ctx;
        }

        /// <summary>
        /// Runs the same reflection path as the Type-based combo box, here with the constraint
        /// class, IListObject. The handler typed on IListObject fits the generic parameter through
        /// delegate contravariance.
        /// </summary>
        public INorrorelGridContext CreateLookupEditContext(Type domaintype, IEnumerable fixedList, Func<IListObject, Task> selectedItemChanged = null, INorrorelFilter filter = null)
        {
            return (INorrorelGridContext)GetType()
                .GetMethod(nameof(CreateLookupEditContextForGenericFixedList))
                .MakeGenericMethod(domaintype)
                .Invoke(this, new object[] { fixedList, selectedItemChanged, filter });
        }

        public NorrorelGridContext<T> CreateLookupEditContextForGenericFixedList<T>(IEnumerable<T> fixedList, Func<T, Task> selectedItemChanged, NorrorelFilter<T> filter = null)
            where T : class, IListObject
        {
            // Passes a null invalidator, so no calculated invalid-field column is added.
            return CreateLookupEditContext<T>(fixedList, selectedItemChanged, null, filter);
        }

        public INorrorelGridContext CreateLookupEditContext(Type domaintype, Expression<Func<IEnumerable>> entities, Func<IListObject, Task> selectedItemChanged = null)
        {
            // The interface call first builds a context with no items. The non-generic entities
            // expression then becomes its DynamicItems.
            var ctx = CreateLookupEditContext(domaintype, (IEnumerable)null, selectedItemChanged);
            ctx.DynamicItems = entities;
            return ctx;
        }

        public INorrorelGridContext CreateLookupEditContext(Type domaintype, Func<IListObject, Task> selectedItemChanged = null)
        {
            return CreateLookupEditContext(domaintype, (IEnumerable)null, selectedItemChanged);
        }

        public NorrorelGridContext<T> CreateOverviewContext<T>(IEnumerable<T> fixedList, Func<T, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null) where T : class, IListObject
        {
            var gridContext = new NorrorelGridContext<T>();
            // Columns come from the metamodel overview fields, and this context replaces the one
            // created on the line above.
            gridContext = CreateContextFromMetaModelFieldInfos<T>(MetaModelGridFieldType.OverviewField);

            // Only in internal scope is a debug column appended after all metamodel columns.
            if (NorrorelApplication.CurrentApplication.IsInternalScope)
            {
                gridContext.AddFieldText(NorrorelTranslateToken.Field_Debug, x => x.DebugValue);
            }
            gridContext.SelectedItemChanged = selectedItemChanged;
            gridContext.ContextMenuItems = contextMenuItems;
            gridContext.Items = fixedList;
            // The auto-filter row is shown and cannot be hidden. The footer shows the total count
            // rather than the selected count.
            gridContext.ShowAutoFilterRow = true;
            gridContext.EnableHideUnhideAutoFilterRow = false;
            gridContext.ImmediateUpdateRowPosition = true;
            gridContext.ShowSelectedOnFooter = false;
            gridContext.ShowTotalOnFooter = true;

            // The user settings key depends only on T, so every overview grid of the same list
            // type shares one setting.
            var userSettingKeyOverview = NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<T>();
            gridContext.UserSettings = (IControlUserSetting)_userSettingsService.Controls.GetOrCreateUserSetting(userSettingKeyOverview);
            return gridContext;
        }

        public NorrorelGridContext<T> CreateOverviewContext<T>(Expression<Func<IEnumerable<T>>> entities, Func<T, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null) where T : class, IListObject
        {
            var ctx = CreateOverviewContext<T>((IEnumerable<T>)null, selectedItemChanged, contextMenuItems);
            ctx.DynamicItems = entities;
            return ctx;
        }

        public INorrorelGridContext CreateOverviewContext(Type domaintype, Func<IListObject, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null)
        {
            // Binds to CreateOverviewContextForGeneric through reflection. domaintype must be a
            // class that implements IListObject, and that method must remain unique by name.
            return (INorrorelGridContext)GetType()
                .GetMethod(nameof(CreateOverviewContextForGeneric))
                .MakeGenericMethod(domaintype)
                .Invoke(this, new object[] { selectedItemChanged, contextMenuItems });
        }

        public NorrorelGridContext<T> CreateOverviewContextForGeneric<T>(Func<T, Task> selectedItemChanged, NorrorelMenuItemCollection contextMenuItems)
            where T : class, IListObject
        {
            // With only a delegate and a menu collection as arguments, this resolves to the
            // overload that starts with no items and no dynamic items.
            return CreateOverviewContext(selectedItemChanged, contextMenuItems);
        }

        public NorrorelGridContext<T> CreateOverviewContext<T>(Func<T, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null) where T : class, IListObject
        {
            return CreateOverviewContext<T>((IEnumerable<T>)null, selectedItemChanged, contextMenuItems);
        }

        /// <summary>
        /// Uses TList's columns, or overrideGridContext's when given, to display TSelection rows.
        /// Its user setting uses the same key call as the TList overview grid, so the two grids
        /// share column settings.
        /// </summary>
        public NorrorelGridContext<TSelection> CreateEntitySelectionContext<TSelection, TList>(MetaModelGridFieldType gridFieldType = MetaModelGridFieldType.OverviewField, Func<TSelection, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null, INorrorelGridContext<TList> overrideGridContext = null) where TList : class, IListObject where TSelection : OverwritableObject
        {
            var listcontext = overrideGridContext ?? CreateContextFromMetaModelFieldInfos<TList>(gridFieldType);
            var context = CreateRowSelectionContext<TSelection, TList>(listcontext, selectedItemChanged, contextMenuItems);
            var userSettingKeyOverview = NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<TList>();
            context.UserSettings = (IControlUserSetting)_userSettingsService.Controls.GetOrCreateUserSetting(userSettingKeyOverview);
            return context;
        }

        /// <summary>
        /// Moves every field of gridContext into a new TSelection context. Each field is re-pointed
        /// through the row's Value member: a field bound to Code, for example, gets the override
        /// binding path Value.Code, while FieldBindingPath itself stays unchanged.
        /// </summary>
        public NorrorelGridContext<TSelection> CreateRowSelectionContext<TSelection, TRow>(INorrorelGridContext<TRow> gridContext, Func<TSelection, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null)
            where TRow : class, IHasDisplayValue
            where TSelection : OverwritableObject
        {
            var context = new NorrorelGridContext<TSelection>();
            gridContext.GridFields.ForEach((field) =>
            {
                field.FieldOverrideBindingPath = "Value." + field.FieldBindingPath;

                // The read-only and image paths are prefixed only when they are set, so empty
                // paths do not turn into a bare Value. binding.
                if (!string.IsNullOrEmpty(field.IsReadOnlyBindingPath))
                {
                    field.IsReadOnlyBindingPath = "Value." + field.IsReadOnlyBindingPath;
                }

                if (!string.IsNullOrEmpty(field.ImageBindingPath))
                {
                    field.ImageBindingPath = "Value." + field.ImageBindingPath;
                }

                // Extended description is always hidden here. It is matched by token name, so a
                // different token instance with the same name is also hidden.
                if (field.Token.Name == NorrorelTranslateToken.Field_ExtendedDescription.Name)
                {
                    field.IsVisible = false;
                }
                context.GridFields.Add(field);

            });
            context.SelectedItemChanged = selectedItemChanged;
            context.ContextMenuItems = contextMenuItems;
            context.ShowColumnHeaders = true;
            context.ShowAutoFilterRow = true;
            context.ImmediateUpdateRowPosition = true;
            return context;
        }

        /// <summary>
        /// Builds a single-column tree grid without headers, grid lines, alternate row colour or
        /// multi-select. It shows each item's translated display token, either with or without its
        /// image.
        /// </summary>
        public NorrorelGridContext<T> CreateTreeContext<T>(IEnumerable<T> fixedList, Func<T, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null, bool showImage = true)
            where T : class, IHierarchical, IHasDisplayToken, IHasImage
        {
            var gridContext = new NorrorelGridContext<T>();
            // The column token is the domain type's token only when T is a list object. Otherwise
            // it is the null token.
            var type = typeof(IListObject).IsAssignableFrom(typeof(T)) ? NorrorelDomainType.GetByType<T>().TranslateToken : NorrorelTranslateToken.NullToken;

            if (showImage)
            {
                gridContext.AddFieldImageLabel(type, x => x.DisplayToken.TokenTranslatedValue, x => x.Image).WidthInStars = 1;
            }
            else
            {
                gridContext.AddFieldLabel(type, x => x.DisplayToken.TokenTranslatedValue).WidthInStars = 1;
            }

            gridContext.ContextMenuItems = contextMenuItems;
            gridContext.SelectedItemChanged = selectedItemChanged;
            gridContext.Items = fixedList;
            gridContext.ShowAutoFilterRow = false;
            gridContext.ShowColumnHeaders = false;
            gridContext.ShowGridLines = false;
            gridContext.IsMultiSelect = false;
            gridContext.AlternateRowColor = NorrorelColor.None;
            gridContext.LookupDisplayMember = "DisplayValue";
            gridContext.LookupValueMember = null;
            gridContext.IsHierarchical = true;
            return gridContext;
        }

        public NorrorelGridContext<T> CreateTreeContext<T>(Expression<Func<IEnumerable<T>>> entities, Func<T, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null, bool showImage = true)
            where T : class, IHierarchical, IHasDisplayToken, IHasImage
        {
            var ctx = CreateTreeContext<T>((IEnumerable<T>)null, selectedItemChanged, contextMenuItems, showImage);
            ctx.DynamicItems = entities;
            return ctx;
        }

        public NorrorelGridContext<T> CreateTreeContext<T>(Func<T, Task> selectedItemChanged = null, NorrorelMenuItemCollection contextMenuItems = null, bool showImage = true)
            where T : class, IHierarchical, IHasDisplayToken, IHasImage
        {
            return CreateTreeContext<T>((IEnumerable<T>)null, selectedItemChanged, contextMenuItems, showImage);
        }

        public NorrorelGridContext<T> CreateListContext<T>(IEnumerable<T> fixedList, Func<T, Task> selectedItemChanged = null, NorrorelGridContextItemsInvalidator<T> invalidator = null) where T : class, IListObject
        {
            // Uses the metamodel list-view fields. Every field becomes a plain label whatever its
            // type, so no per-type formatting applies.
            var bindingpaths = NorrorelMetaModel.GetClassInfo(typeof(T)).GetGridFieldInfos(MetaModelGridFieldType.ListviewField);

            var gridContext = new NorrorelGridContext<T>();
            foreach (var bindingpath in bindingpaths)
            {
                var bindingPath = bindingpath.Key;
                var token = bindingpath.Value.Item1;
                gridContext.AddFieldLabel(token, bindingPath);
            }
            // The flat list uses the same headerless, single-select and hierarchical settings as
            // the tree context, and sets no context menu.
            gridContext.ContextMenuItems = null;
            gridContext.SelectedItemChanged = selectedItemChanged;
            gridContext.Items = fixedList;
            gridContext.ShowAutoFilterRow = false;
            gridContext.ShowColumnHeaders = false;
            gridContext.ShowGridLines = false;
            gridContext.IsMultiSelect = false;
            gridContext.AlternateRowColor = NorrorelColor.None;
            gridContext.LookupDisplayMember = "DisplayValue";
            gridContext.LookupValueMember = null;
            gridContext.IsHierarchical = true;
            return gridContext;
        }
    }
}
