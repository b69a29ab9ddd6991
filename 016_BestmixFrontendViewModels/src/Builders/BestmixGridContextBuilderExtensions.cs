using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Builders
{
    /// <summary>
    /// Provides helper methods for creating and configuring grid context builders with Bestmix-specific behaviors and fields.
    /// This class contains extension methods applied to <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext{TEntity}"/>
    /// and utility properties to obtain builder instances from the application view-model base.
    /// </summary>
    public static class BestmixGridContextBuilderExtensions
    {
        /// <summary>
        /// Gets the grid context builder instance from <see cref="Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase.Builders"/>.
        /// </summary>
        public static IGridContextBuilder GridContextBuilder
        {
            get { return ViewModelBase.Builders.GridContextBuilder; }
        }

        /// <summary>
        /// Gets the header form context builder instance from <see cref="Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase.Builders"/>.
        /// </summary>
        public static IHeaderFormContextBuilder FormContextBuilder
        {
           get { return ViewModelBase.Builders.HeaderFormContextBuilder; }
        }

        /// <summary>
        /// Gets the command builder instance from <see cref="Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase.Builders"/>.
        /// </summary>
        public static ICommandBuilder CommandBuilder
        {
            get { return ViewModelBase.Builders.CommandBuilder; }
        }

        /// <summary>
        /// Gets the dialog provider from the application services.
        /// </summary>
        public static Norrorel.Framework.Frontend.Interfaces.Dialog.IDialogProvider DialogProvider
        {
            get { return ViewModelBase.ApplicationServices.DialogProvider; }
        }

        /// <summary>
        /// Gets the UI thread invoker for invoking actions on the UI thread.
        /// </summary>
        public static Norrorel.Framework.Helpers.IUiThreadInvoker UiThreadInvoker
        {
            get { return ViewModelBase.ApplicationServices.UiThreadInvoker; }
        }

        /// <summary>
        /// Gets the API client used by the current application for backend requests.
        /// </summary>
        public static Norrorel.Framework.ApiInterfaces.INorrorelApiClient ApiClient
        {
            get { return NorrorelApplication.CurrentApplication.ApiClient; }
        }

        /// <summary>
        /// Gets the permission set for the current client context.
        /// </summary>
        public static PermissionSet Permissions
        {
            get { return ViewModelBase.ApplicationServices.ClientContext.Permissions; }
        }

        /// <summary>
        /// Adds a combobox-style lookup field to a grid context using an enum list and filter.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TEnum">Enum/lookup type.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="gridFieldKey">Key identifying the grid field.</param>
        /// <param name="enumNameProperty">Expression path to the entity property holding the enum name.</param>
        /// <param name="enumList">Available enum values for the combobox.</param>
        /// <param name="listFilter">Optional fixed filter for the combobox items.</param>
        /// <param name="filterValueBindingPath">Expression path used to bind a dynamic filter value.</param>
        /// <param name="isEditable">Indicates whether the combobox is editable.</param>
        /// <param name="selectedItemChanged">Optional async handler invoked when selection changes.</param>
        /// <param name="allowNullInput">Whether null input is allowed.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldComboboxStyleLookup<TEntity, TEnum>(this NorrorelGridContext<TEntity> ctx, NorrorelGridFieldKey gridFieldKey, Expression<Func<TEntity, TEnum>> enumNameProperty, IEnumerable<TEnum> enumList, NorrorelFilter<TEnum> listFilter, Expression<Func<TEntity, object>> filterValueBindingPath, bool isEditable = true, Func<TEntity, TEnum, Task> selectedItemChanged = null, bool allowNullInput = false) where TEntity : class where TEnum : class, IHasTranslateToken
        {
            var comboBoxContext = GridContextBuilder.CreateComboBoxContext<TEnum>(enumList, null, x => x.TranslateToken.TokenTranslatedValue).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
            // A null filter is replaced by an empty one, so FixedFilter is never null on combobox
            // lookups.
            comboBoxContext.FixedFilter = listFilter ?? new NorrorelFilter<TEnum>();
            // The wrapper always exists; the caller's handler runs only when one was supplied,
            // with the row and the new value cast to the field's types.
            return ctx.AddFieldLookup<TEnum>(gridFieldKey, enumNameProperty, comboBoxContext, filterValueBindingPath, isEditable, async r => { if (selectedItemChanged != null) { await selectedItemChanged((TEntity)r?.CurrentRow, (TEnum)r?.CellValue); } }).WithAllowNullInput(allowNullInput);
        }

        /// <summary>
        /// Adds a combobox-style lookup field to a grid context using an enumerable expression for enum list and filter.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TEnum">Enum/lookup type.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="gridFieldKey">Key identifying the grid field.</param>
        /// <param name="enumNameProperty">Expression path to the entity property holding the enum name.</param>
        /// <param name="enumList">Expression to enumerate available enum values.</param>
        /// <param name="listFilter">Optional fixed filter for the combobox items.</param>
        /// <param name="filterValueBindingPath">Expression path used to bind a dynamic filter value.</param>
        /// <param name="isEditable">Indicates whether the combobox is editable.</param>
        /// <param name="selectedItemChanged">Optional async handler invoked when selection changes.</param>
        /// <param name="allowNullInput">Whether null input is allowed.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldComboboxStyleLookup<TEntity, TEnum>(this NorrorelGridContext<TEntity> ctx, NorrorelGridFieldKey gridFieldKey, Expression<Func<TEntity, TEnum>> enumNameProperty, Expression<Func<IEnumerable<TEnum>>> enumList, NorrorelFilter<TEnum> listFilter, Expression<Func<TEntity, object>> filterValueBindingPath, bool isEditable = true, Func<TEntity, TEnum, Task> selectedItemChanged = null, bool allowNullInput = false) where TEntity : class where TEnum : class, IHasTranslateToken
        {
            var comboBoxContext = GridContextBuilder.CreateComboBoxContext<TEnum>(enumList, null, x => x.TranslateToken.TokenTranslatedValue).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
            comboBoxContext.FixedFilter = listFilter ?? new NorrorelFilter<TEnum>();
            return ctx.AddFieldLookup<TEnum>(gridFieldKey, enumNameProperty, comboBoxContext, filterValueBindingPath, isEditable, async r => { if (selectedItemChanged != null) { await selectedItemChanged((TEntity)r?.CurrentRow, (TEnum)r?.CellValue); } }).WithAllowNullInput(allowNullInput);
        }

        /// <summary>
        /// Adds a combobox-style lookup field by token using an enum list and filter.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TEnum">Enum/lookup type.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="translateToken">Token used to label the field.</param>
        /// <param name="enumNameProperty">Expression path to the entity property holding the enum name.</param>
        /// <param name="enumList">Available enum values for the combobox.</param>
        /// <param name="listFilter">Optional fixed filter for the combobox items.</param>
        /// <param name="filterValueBindingPath">Expression path used to bind a dynamic filter value.</param>
        /// <param name="isEditable">Indicates whether the combobox is editable.</param>
        /// <param name="selectedItemChanged">Optional async handler invoked when selection changes.</param>
        /// <param name="allowNullInput">Whether null input is allowed.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldComboboxStyleLookup<TEntity, TEnum>(this NorrorelGridContext<TEntity> ctx, NorrorelTranslateToken translateToken, Expression<Func<TEntity, TEnum>> enumNameProperty, IEnumerable<TEnum> enumList, NorrorelFilter<TEnum> listFilter, Expression<Func<TEntity, object>> filterValueBindingPath, bool isEditable = true, Func<TEntity, TEnum, Task> selectedItemChanged = null, bool allowNullInput = false) where TEntity : class where TEnum : class, IHasTranslateToken
        {
            var comboBoxContext = GridContextBuilder.CreateComboBoxContext<TEnum>(enumList, null, x => x.TranslateToken.TokenTranslatedValue).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
            comboBoxContext.FixedFilter = listFilter ?? new NorrorelFilter<TEnum>();
            return ctx.AddFieldLookup<TEnum>(translateToken, enumNameProperty, comboBoxContext, filterValueBindingPath, isEditable, async r => { if (selectedItemChanged != null) { await selectedItemChanged((TEntity)r?.CurrentRow, (TEnum)r?.CellValue); } }).WithAllowNullInput(allowNullInput);
        }

        /// <summary>
        /// Adds a combobox-style lookup field by token using an enumerable expression for enum list and filter.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TEnum">Enum/lookup type.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="translateToken">Token used to label the field.</param>
        /// <param name="enumNameProperty">Expression path to the entity property holding the enum name.</param>
        /// <param name="enumList">Expression to enumerate available enum values.</param>
        /// <param name="listFilter">Optional fixed filter for the combobox items.</param>
        /// <param name="filterValueBindingPath">Expression path used to bind a dynamic filter value.</param>
        /// <param name="isEditable">Indicates whether the combobox is editable.</param>
        /// <param name="selectedItemChanged">Optional async handler invoked when selection changes.</param>
        /// <param name="allowNullInput">Whether null input is allowed.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldComboboxStyleLookup<TEntity, TEnum>(this NorrorelGridContext<TEntity> ctx, NorrorelTranslateToken translateToken, Expression<Func<TEntity, TEnum>> enumNameProperty, Expression<Func<IEnumerable<TEnum>>> enumList, NorrorelFilter<TEnum> listFilter, Expression<Func<TEntity, object>> filterValueBindingPath, bool isEditable = true, Func<TEntity, TEnum, Task> selectedItemChanged = null, bool allowNullInput = false) where TEntity : class where TEnum : class, IHasTranslateToken
        {
            var comboBoxContext = GridContextBuilder.CreateComboBoxContext<TEnum>(enumList, null, x => x.TranslateToken.TokenTranslatedValue).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
            comboBoxContext.FixedFilter = listFilter ?? new NorrorelFilter<TEnum>();
            return ctx.AddFieldLookup<TEnum>(translateToken, enumNameProperty, comboBoxContext, filterValueBindingPath, isEditable, async r => { if (selectedItemChanged != null) { await selectedItemChanged((TEntity)r?.CurrentRow, (TEnum)r?.CellValue); } }).WithAllowNullInput(allowNullInput);
        }

        #region EnumLookup
        /// <summary>
        /// Adds a combobox-style lookup field to a grid context using an enum list (no filter).
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TEnum">Enum/lookup type.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="gridFieldKey">Key identifying the grid field.</param>
        /// <param name="enumNameProperty">Expression path to the entity property holding the enum name.</param>
        /// <param name="enumList">Available enum values for the combobox.</param>
        /// <param name="selectedItemChanged">Optional async handler invoked when selection changes.</param>
        /// <param name="allowNullInput">Whether null input is allowed.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldComboboxStyleLookup<TEntity, TEnum>(this NorrorelGridContext<TEntity> ctx, NorrorelGridFieldKey gridFieldKey, Expression<Func<TEntity, TEnum>> enumNameProperty, IEnumerable<TEnum> enumList, Func<TEntity, TEnum, Task> selectedItemChanged = null, bool allowNullInput = false) where TEntity : class where TEnum : class, IHasTranslateToken
        {
            return ctx.AddFieldLookup<TEnum>(gridFieldKey, enumNameProperty, GridContextBuilder.CreateComboBoxContext<TEnum>(enumList, null, x => x.TranslateToken.TokenTranslatedValue).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState()), true, async r => { if (selectedItemChanged != null) { await selectedItemChanged((TEntity)r?.CurrentRow, (TEnum)r?.CellValue); } }).WithAllowNullInput(allowNullInput);
        }

        /// <summary>
        /// Adds a combobox-style lookup field by token using an enum list (no filter).
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TEnum">Enum/lookup type.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="translateToken">Token used to label the field.</param>
        /// <param name="enumNameProperty">Expression path to the entity property holding the enum name.</param>
        /// <param name="enumList">Available enum values for the combobox.</param>
        /// <param name="selectedItemChanged">Optional async handler invoked when selection changes.</param>
        /// <param name="allowNullInput">Whether null input is allowed.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldComboboxStyleLookup<TEntity, TEnum>(this NorrorelGridContext<TEntity> ctx, NorrorelTranslateToken translateToken, Expression<Func<TEntity, TEnum>> enumNameProperty, IEnumerable<TEnum> enumList, Func<TEntity, TEnum, Task> selectedItemChanged = null, bool allowNullInput = false) where TEntity : class where TEnum : class, IHasTranslateToken
        {
            return ctx.AddFieldLookup<TEnum>(translateToken, enumNameProperty, GridContextBuilder.CreateComboBoxContext<TEnum>(enumList, null, x => x.TranslateToken.TokenTranslatedValue).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState()), true, async r => { if (selectedItemChanged != null) { await selectedItemChanged((TEntity)r?.CurrentRow, (TEnum)r?.CellValue); } }).WithAllowNullInput(allowNullInput);
        }

        /// <summary>
        /// Adds an enum-based lookup field using a label and enum list.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TEnum">Enum/lookup type.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="enumNameProperty">Expression path to the entity property holding the enum name.</param>
        /// <param name="enumList">Available enum values for the combobox.</param>
        /// <param name="selectedItemChanged">Optional async handler invoked when selection changes.</param>
        /// <param name="allowNullInput">Whether null input is allowed.</param>
        /// <param name="isReadonly">Builds the combobox as not editable.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldEnumLookup<TEntity, TEnum>(this NorrorelGridContext<TEntity> ctx, NorrorelTranslateToken label, Expression<Func<TEntity, TEnum>> enumNameProperty, IEnumerable<TEnum> enumList, Func<TEntity, TEnum, Task> selectedItemChanged = null, bool allowNullInput = false, bool isReadonly = false) where TEntity : class where TEnum : NorrorelEnum, IHasTranslateToken
        {
            return ctx.AddFieldLookup<TEnum>(label, enumNameProperty, GridContextBuilder.CreateComboBoxContext<TEnum>(enumList, null, x => x.TranslateToken.TokenTranslatedValue, x => x).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState()), !isReadonly, async r => { if (selectedItemChanged != null) { await selectedItemChanged((TEntity)r?.CurrentRow, (TEnum)r?.CellValue); } }, null).WithAllowNullInput(allowNullInput);
        }

        /// <summary>
        /// Adds an enum-based lookup field using a label and enum list with filter and dynamic filter value.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TEnum">Enum/lookup type.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="enumNameProperty">Expression path to the entity property holding the enum name.</param>
        /// <param name="enumList">Available enum values for the combobox.</param>
        /// <param name="listFilter">Optional fixed filter for the combobox items.</param>
        /// <param name="filterValueBindingPath">Expression path used to bind a dynamic filter value.</param>
        /// <param name="isEditable">Indicates whether the combobox is editable.</param>
        /// <param name="selectedItemChanged">Optional async handler invoked when selection changes.</param>
        /// <param name="allowNullInput">Whether null input is allowed.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldEnumLookup<TEntity, TEnum>(this NorrorelGridContext<TEntity> ctx, NorrorelTranslateToken label, Expression<Func<TEntity, TEnum>> enumNameProperty, IEnumerable<TEnum> enumList, NorrorelFilter<TEnum> listFilter, Expression<Func<TEntity, object>> filterValueBindingPath, bool isEditable = true, Func<TEntity, TEnum, Task> selectedItemChanged = null, bool allowNullInput = false) where TEntity : class where TEnum : NorrorelEnum, IHasTranslateToken
        {
            // The extra x => x selector makes the enum item itself the value member, so the cell
            // holds the enum object.
            var comboBoxContext = GridContextBuilder.CreateComboBoxContext<TEnum>(enumList, null, x => x.TranslateToken.TokenTranslatedValue, x => x).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
            comboBoxContext.FixedFilter = listFilter ?? new NorrorelFilter<TEnum>();
            return ctx.AddFieldLookup<TEnum>(label, enumNameProperty, comboBoxContext, filterValueBindingPath, isEditable, async r => { if (selectedItemChanged != null) { await selectedItemChanged((TEntity)r?.CurrentRow, (TEnum)r?.CellValue); } }).WithAllowNullInput(allowNullInput);
        }

        /// <summary>
        /// Adds an enum-based lookup field using a grid field key and enum list, with filter and dynamic filter value.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TEnum">Enum/lookup type.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="gridFieldKey">Key identifying the grid field.</param>
        /// <param name="enumNameProperty">Expression path to the entity property holding the enum name.</param>
        /// <param name="enumList">Available enum values for the combobox.</param>
        /// <param name="listFilter">Optional fixed filter for the combobox items.</param>
        /// <param name="filterValueBindingPath">Expression path used to bind a dynamic filter value.</param>
        /// <param name="isEditable">Indicates whether the combobox is editable.</param>
        /// <param name="selectedItemChanged">Optional async handler invoked when selection changes.</param>
        /// <param name="allowNullInput">Whether null input is allowed.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldEnumLookup<TEntity, TEnum>(this NorrorelGridContext<TEntity> ctx, NorrorelGridFieldKey gridFieldKey, Expression<Func<TEntity, TEnum>> enumNameProperty, IEnumerable<TEnum> enumList, NorrorelFilter<TEnum> listFilter, Expression<Func<TEntity, object>> filterValueBindingPath, bool isEditable = true, Func<TEntity, TEnum, Task> selectedItemChanged = null, bool allowNullInput = false) where TEntity : class where TEnum : NorrorelEnum, IHasTranslateToken
        {
            // Unlike the label overload, no value-member selector is passed here.
            var comboBoxContext = GridContextBuilder.CreateComboBoxContext<TEnum>(enumList, null, x => x.TranslateToken.TokenTranslatedValue).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
            comboBoxContext.FixedFilter = listFilter ?? new NorrorelFilter<TEnum>();
            return ctx.AddFieldLookup<TEnum>(gridFieldKey, enumNameProperty, comboBoxContext, filterValueBindingPath, isEditable, async r => { if (selectedItemChanged != null) { await selectedItemChanged((TEntity)r?.CurrentRow, (TEnum)r?.CellValue); } }).WithAllowNullInput(allowNullInput);
        }

        /// <summary>
        /// Adds an enum-based lookup field using a label, whose values are read from a list property on the row entity, with filter and dynamic filter value.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TEnum">Enum/lookup type.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="enumNameProperty">Expression path to the entity property holding the enum name.</param>
        /// <param name="enumList">Expression path to the entity property holding the available enum values.</param>
        /// <param name="listFilter">Optional fixed filter for the combobox items.</param>
        /// <param name="filterValueBindingPath">Expression path used to bind a dynamic filter value.</param>
        /// <param name="isEditable">Indicates whether the combobox is editable.</param>
        /// <param name="selectedItemChanged">Optional async handler invoked when selection changes.</param>
        /// <param name="allowNullInput">Whether null input is allowed.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldEnumLookup<TEntity, TEnum>(this NorrorelGridContext<TEntity> ctx, NorrorelTranslateToken label, Expression<Func<TEntity, TEnum>> enumNameProperty, Expression<Func<TEntity, IEnumerable<TEnum>>> enumList, NorrorelFilter<TEnum> listFilter, Expression<Func<TEntity, object>> filterValueBindingPath, bool isEditable = true, Func<TEntity, TEnum, Task> selectedItemChanged = null, bool allowNullInput = false) where TEntity : class where TEnum : NorrorelEnum, IHasTranslateToken
        {
            // Items are not given here; they come from the list property on each row, which is set
            // below through ListValuesBindingPath.
            var comboBoxContext = GridContextBuilder.CreateComboBoxContext<TEnum>((IEnumerable<TEnum>)null, null, x => x.TranslateToken.TokenTranslatedValue).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
            comboBoxContext.FixedFilter = listFilter ?? new NorrorelFilter<TEnum>();
            var field = ctx.AddFieldLookup<TEnum>(label, enumNameProperty, comboBoxContext, filterValueBindingPath, isEditable, async r => { if (selectedItemChanged != null) { await selectedItemChanged((TEntity)r?.CurrentRow, (TEnum)r?.CellValue); } }).WithAllowNullInput(allowNullInput);
            field.ListValuesBindingPath = enumList.PropertyPath();
            return field;
        }

        /// <summary>
        /// Adds an enum-based lookup field using a label and an enumerable expression for enum list, with filter and dynamic filter value.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TEnum">Enum/lookup type.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="enumNameProperty">Expression path to the entity property holding the enum name.</param>
        /// <param name="enumList">Expression to enumerate available enum values.</param>
        /// <param name="listFilter">Optional fixed filter for the combobox items.</param>
        /// <param name="filterValueBindingPath">Expression path used to bind a dynamic filter value.</param>
        /// <param name="isEditable">Indicates whether the combobox is editable.</param>
        /// <param name="selectedItemChanged">Optional async handler invoked when selection changes.</param>
        /// <param name="allowNullInput">Whether null input is allowed.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldEnumLookup<TEntity, TEnum>(this NorrorelGridContext<TEntity> ctx, NorrorelTranslateToken label, Expression<Func<TEntity, TEnum>> enumNameProperty, Expression<Func<IEnumerable<TEnum>>> enumList, NorrorelFilter<TEnum> listFilter, Expression<Func<TEntity, object>> filterValueBindingPath, bool isEditable = true, Func<TEntity, TEnum, Task> selectedItemChanged = null, bool allowNullInput = false) where TEntity : class where TEnum : NorrorelEnum, IHasTranslateToken
        {
            var comboBoxContext = GridContextBuilder.CreateComboBoxContext<TEnum>(enumList, null, x => x.TranslateToken.TokenTranslatedValue).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
            comboBoxContext.FixedFilter = listFilter ?? new NorrorelFilter<TEnum>();
            return ctx.AddFieldLookup<TEnum>(label, enumNameProperty, comboBoxContext, filterValueBindingPath, isEditable, async r => { if (selectedItemChanged != null) { await selectedItemChanged((TEntity)r?.CurrentRow, (TEnum)r?.CellValue); } }).WithAllowNullInput(allowNullInput);
        }

        /// <summary>
        /// Adds an enum-based lookup field using a grid field key, whose values are read from a list property on the row entity, with filter and dynamic filter value.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TEnum">Enum/lookup type.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="gridFieldKey">Key identifying the grid field.</param>
        /// <param name="enumNameProperty">Expression path to the entity property holding the enum name.</param>
        /// <param name="enumList">Expression path to the entity property holding the available enum values.</param>
        /// <param name="listFilter">Optional fixed filter for the combobox items.</param>
        /// <param name="filterValueBindingPath">Expression path used to bind a dynamic filter value.</param>
        /// <param name="isEditable">Indicates whether the combobox is editable.</param>
        /// <param name="selectedItemChanged">Optional async handler invoked when selection changes.</param>
        /// <param name="allowNullInput">Whether null input is allowed.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldEnumLookup<TEntity, TEnum>(this NorrorelGridContext<TEntity> ctx, NorrorelGridFieldKey gridFieldKey, Expression<Func<TEntity, TEnum>> enumNameProperty, Expression<Func<TEntity, IEnumerable<TEnum>>> enumList, NorrorelFilter<TEnum> listFilter, Expression<Func<TEntity, object>> filterValueBindingPath, bool isEditable = true, Func<TEntity, TEnum, Task> selectedItemChanged = null, bool allowNullInput = false) where TEntity : class where TEnum : NorrorelEnum, IHasTranslateToken
        {
            var comboBoxContext = GridContextBuilder.CreateComboBoxContext<TEnum>((IEnumerable<TEnum>)null, null, x => x.TranslateToken.TokenTranslatedValue).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
            comboBoxContext.FixedFilter = listFilter ?? new NorrorelFilter<TEnum>();
            var field = ctx.AddFieldLookup<TEnum>(gridFieldKey, enumNameProperty, comboBoxContext, filterValueBindingPath, isEditable, async r => { if (selectedItemChanged != null) { await selectedItemChanged((TEntity)r?.CurrentRow, (TEnum)r?.CellValue); } }).WithAllowNullInput(allowNullInput);
            field.ListValuesBindingPath = enumList.PropertyPath();
            return field;
        }
        #endregion
        #region Other Methods

        /// <summary>
        /// Returns a filtered collection of grid fields excluding known audit field names.
        /// </summary>
        /// <param name="gridfields">Grid fields to filter.</param>
        /// <returns>Enumerable of non-audit grid fields.</returns>
        private static IEnumerable<NorrorelGridField> WithoutAuditFields(this IEnumerable<NorrorelGridField> gridfields)
        {
            // Fields are matched by token name, so any field whose token name equals an audit
            // token name is excluded, regardless of its binding path.
            return gridfields.Where(x => !AuditFieldNames.Contains(x.Token.Name));
        }

        /// <summary>
        /// Returns a filtered collection of grid fields excluding known unit-related field names.
        /// </summary>
        /// <param name="gridfields">Grid fields to filter.</param>
        /// <returns>Enumerable of non-unit grid fields.</returns>
        private static IEnumerable<NorrorelGridField> WithoutUnitFields(this IEnumerable<NorrorelGridField> gridfields)
        {
            return gridfields.Where(x => !UnitFieldNames.Contains(x.Token.Name));
        }

        private static readonly HashSet<string> AuditFieldNames =
            new HashSet<string>
        {
            NorrorelTranslateToken.Field_ModifiedBy.Name,
                NorrorelTranslateToken.Field_ModifiedOn.Name,
                NorrorelTranslateToken.Field_CreatedBy.Name,
                NorrorelTranslateToken.Field_CreatedOn.Name
        };

        private static readonly HashSet<string> UnitFieldNames =
                new HashSet<string>
            {
                BestmixToken.Field_Unit.Name,
                    BestmixToken.Field_Currency.Name,
            };

        /// <summary>
        /// Removes audit-related grid fields from the provided grid context and returns the context.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <param name="ctx">The grid context to modify.</param>
        /// <returns>The modified <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext{TEntity}"/>.</returns>
        public static NorrorelGridContext<TEntity> WithoutAuditFields<TEntity>(this NorrorelGridContext<TEntity> ctx) where TEntity : class
        {
            // ToList snapshots the matches before removal so the collection is not modified while
            // it is being enumerated.
            var fields = ctx.GridFields.Where(x => AuditFieldNames.Contains(x.Token.Name)).ToList();

            if (fields.Any())
            {
                ctx.GridFields.RemoveRange(fields);
            }

            return ctx;
        }

        /// <summary>
        /// Adds lookup edit fields for a sub-entity (foreign) by merging foreign grid fields into the parent grid.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Foreign entity type which is included as sub entity.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="foreignKeyObject">Expression selecting the foreign object on the entity.</param>
        /// <param name="foreignDomainTypeOverride">Optional domain type override for the foreign type.</param>
        /// <param name="isSortable">Whether the added fields are sortable.</param>
        public static void AddSubEntityLookupEditFields<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx, Expression<Func<TEntity, TForeign>> foreignKeyObject, Type foreignDomainTypeOverride = null, bool isSortable = true)
            where TEntity : class
            where TForeign : class, IListObject
        {
            var foreign = GridContextBuilder.CreateLookupEditContext(foreignDomainTypeOverride ?? typeof(TForeign));

            var fkPath = foreignKeyObject.PropertyPath();

            foreign.GridFields.WithoutAuditFields().ForEach(f => {
                // Copies are bound through the foreign key path, for example Code becomes
                // Material.Code when the path is Material; the copies do not keep the source
                // field's visibility.
                var newField = new NorrorelGridField(f.FieldType, f.Token, fkPath + "." + f.FieldBindingPath, false).WithIsSortable(isSortable).WithAlignment(f.HorizontalAlignment);

                // The extended description column is still added so it is available, but it starts
                // hidden.
                if (newField.Token.Name == NorrorelTranslateToken.Field_ExtendedDescription.Name) { 
                    newField.IsVisible= false;
                }
                ctx.GridFields.Add(newField);
            });
        }

        /// <summary>
        /// Adds lookup edit fields for a sub-entity (foreign) while excluding audit and unit fields.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Foreign entity type which is included as sub entity.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="foreignKeyObject">Expression selecting the foreign object on the entity.</param>
        /// <param name="foreignDomainTypeOverride">Optional domain type override for the foreign type.</param>
        /// <param name="isSortable">Whether the added fields are sortable.</param>
        public static void AddSubEntityLookupWithoutUnitFields<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx, Expression<Func<TEntity, TForeign>> foreignKeyObject, Type foreignDomainTypeOverride = null, bool isSortable = true)
            where TEntity : class
            where TForeign : class, IListObject
        {
            var foreign = GridContextBuilder.CreateLookupEditContext(foreignDomainTypeOverride ?? typeof(TForeign));

            var fkPath = foreignKeyObject.PropertyPath();

            foreign.GridFields.WithoutAuditFields().WithoutUnitFields().ForEach(f => {
                // Same as AddSubEntityLookupEditFields, but unit and currency columns are also
                // left out.
                var newField = new NorrorelGridField(f.FieldType, f.Token, fkPath + "." + f.FieldBindingPath, false).WithIsSortable(isSortable).WithAlignment(f.HorizontalAlignment);

                if (newField.Token.Name == NorrorelTranslateToken.Field_ExtendedDescription.Name) { 
                    newField.IsVisible= false;
                }
                ctx.GridFields.Add(newField);
            });
        }

        /// <summary>
        /// Adds the lookup edit fields (without audit fields) of a domain type to the given grid context.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="domainTypeOverride">Domain type override to obtain fields from.</param>
        public static void AddEntityLookupEditFields<TEntity>(this NorrorelGridContext<TEntity> ctx, Type domainTypeOverride) where TEntity : class, IListObject
        {
            var entity = GridContextBuilder.CreateLookupEditContext(domainTypeOverride);

            foreach (var f in entity.GridFields.WithoutAuditFields())
            {
                // Fields are copied so the parent grid does not share them with the lookup
                // context; a null binding path becomes an empty string.
                ctx.GridFields.Add(new NorrorelGridField(f.FieldType, f.Token, f.FieldBindingPath ?? "", false).WithAlignment(f.HorizontalAlignment).WithIsVisible(f.IsVisible));
            }
        }

        /// <summary>
        /// Adds overview-style fields for an entity (including audit fields) to the given grid context,
        /// skipping the version and status fields when these are not used.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="domainTypeOverride">Domain type override to obtain overview fields from.</param>
        public static void AddEntityLookupEditOverviewFieldsWithAudit<TEntity>(this NorrorelGridContext<TEntity> ctx, Type domainTypeOverride) where TEntity : class, IListObject
        {
            ApplicationSettings applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

            var entity = GridContextBuilder.CreateOverviewContext(domainTypeOverride);

            foreach (var f in entity.GridFields)
            {
                // The version column is shown only when recipe versions are enabled in the
                // application settings.
                if (f.HeaderTokenName == NorrorelTranslateToken.Field_Version.Name && !applicationSettings.UseRecipeVersions)
                {
                    continue;
                }

                // Status is dropped only when both general statuses and recipe statuses are off.
                if (f.HeaderTokenName == BestmixToken.Field_Status.Name && !applicationSettings.UseStatuses && !applicationSettings.UseRecipeStatuses)
                {
                    continue;
                }

                ctx.GridFields.Add(new NorrorelGridField(f.FieldType, f.Token, f.FieldBindingPath ?? "", false).WithAlignment(f.HorizontalAlignment).WithIsVisible(f.IsVisible));
            }
        }

        /// <summary>
        /// Adds overview fields for a sub-entity (foreign) to the parent entity's grid context, optionally hiding specified columns.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Foreign entity type to be included as sub entity.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="foreignKeyObject">Expression selecting the foreign object on the entity.</param>
        /// <param name="domainTypeOverride">Optional domain type override for the foreign type.</param>
        /// <param name="columnsToHide">Optional list of column names to hide in the sub-entity overview.</param>
        public static void AddSubEntityOverviewFields<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx,  Expression<Func<TEntity, TForeign>> foreignKeyObject, Type domainTypeOverride = null, List<string> columnsToHide = null)
            where TEntity : class, new()
            where TForeign : class, IListObject
        {
            if (columnsToHide == null) { columnsToHide= new List<string>(); };

            ApplicationSettings applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

            var foreign = domainTypeOverride != null ? GridContextBuilder.CreateOverviewContext(domainTypeOverride) : GridContextBuilder.CreateOverviewContext<TForeign>();

            var fkPath = foreignKeyObject.PropertyPath();

            // Hidden columns are matched by token name before audit fields are dropped; ToList
            // takes a snapshot of the fields before the loop changes them.
            foreach (var f in foreign.GridFields.Where(x => !columnsToHide.Contains(x.Token.Name)).WithoutAuditFields().ToList())
            {
                if (f.HeaderTokenName == NorrorelTranslateToken.Field_Version.Name && !applicationSettings.UseRecipeVersions)
                {
                    continue;
                }

                if (f.HeaderTokenName == BestmixToken.Field_Status.Name && !applicationSettings.UseStatuses && !applicationSettings.UseRecipeStatuses)
                {
                    continue;
                }

                // The foreign overview field objects themselves are reused and rebound through the
                // foreign key path, for example Name becomes Customer.Name when the path is
                // Customer.
                f.FieldOverrideBindingPath = fkPath + "." + f.FieldBindingPath;
                ctx.GridFields.Add(f);
            }
        }

        /// <summary>
        /// Adds a multi-entity lookup field where the entity type is determined by a type binding path property.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Possible foreign entity types managed by the lookup.</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="owner">The view model that owns the field.</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="foreignKeyObject">Expression selecting the foreign object on the entity.</param>
        /// <param name="typeBindingPath">Expression selecting the <see cref="Norrorel.Framework.NorrorelEnums.NorrorelDomainType"/> property on the entity.</param>
        /// <param name="emtitiesGridContexts">Mapping between <see cref="Norrorel.Framework.NorrorelEnums.NorrorelDomainType"/> and grid contexts for those domain types.</param>
        /// <param name="onSelectItemChanged">Optional handler invoked when item selection changes.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldLookupMultiEntities<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx,
            INorrorelViewModel owner,
            NorrorelTranslateToken label,
            Expression<Func<TEntity, TForeign>> foreignKeyObject,
            Expression<Func<TEntity, NorrorelDomainType>> typeBindingPath,
            Dictionary<NorrorelDomainType, INorrorelGridContext> emtitiesGridContexts,
            Func<TEntity, IListObject, Task> onSelectItemChanged = null)
            where TEntity : class, new() where TForeign : class
        {
            var fk = ctx.AddFieldLookupWithMultiEntities(
                label, foreignKeyObject.PropertyPath(),
                emtitiesGridContexts,
                typeBindingPath.PropertyPath());

            // One-way binding means the selected entity reaches the row only through
            // onSelectItemChanged.
            fk.IsOneWayBinding = true;
            fk.OnGridCellUserEdited = async (rowcell) =>
            {
                var newTForeign = rowcell.CellValue as IListObject;
                var rowEntity = rowcell.CurrentRow as TEntity;

                // Rows that are not TEntity are ignored; a null selection is still passed on,
                // since this field is never marked required.
                if (rowEntity == null) { return; }
                if (onSelectItemChanged != null) { await onSelectItemChanged(rowEntity, newTForeign); }
            };

            return fk;
        }

        /// <summary>
        /// Adds a lookup field for a foreign key using a ViewModel owner, label, a fixed list of items and change handler.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Foreign entity type being looked up (list object).</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="owner">The view model that owns the field (used for dialogs and UI interactions).</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="foreignKeyObject">Expression selecting the foreign object on the entity.</param>
        /// <param name="lookupItemList">List of possible lookup items.</param>
        /// <param name="onSelectItemChanged">Optional handler invoked when item selection changes (entity, newValue).</param>
        /// <param name="isRequired">Marks the field as required (default true).</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldForeignKeyLookup<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx,
            INorrorelViewModel owner,
            NorrorelTranslateToken label,
            Expression<Func<TEntity, TForeign>> foreignKeyObject,
            IList<TForeign> lookupItemList,
            Func<TEntity, TForeign, Task> onSelectItemChanged = null, bool isRequired = true)
            where TEntity : class, new() where TForeign : class, IListObject, new()
        {
            return AddFieldForeignKeyLookup(ctx, owner, label, foreignKeyObject, lookupItemList, null, null, onSelectItemChanged, isRequired);
        }

        /// <summary>
        /// Adds a lookup field for a foreign key using a ViewModel owner, label, dynamic items and change handler.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Foreign entity type being looked up (list object).</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="owner">The view model that owns the field (used for dialogs and UI interactions).</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="foreignKeyObject">Expression selecting the foreign object on the entity.</param>
        /// <param name="dynamicEntities">Expression returning entities for the lookup control (dynamic combobox items).</param>
        /// <param name="onSelectItemChanged">Optional handler invoked when item selection changes (entity, newValue).</param>
        /// <param name="isRequired">Marks the field as required (default true).</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldForeignKeyLookup<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx,
            INorrorelViewModel owner,
            NorrorelTranslateToken label,
            Expression<Func<TEntity, TForeign>> foreignKeyObject,
            Expression<Func<IEnumerable<TForeign>>> dynamicEntities,
            Func<TEntity, TForeign, Task> onSelectItemChanged = null, bool isRequired = true
           )
            where TEntity : class, new() where TForeign : class, IListObject, new()
        {
            return AddFieldForeignKeyLookup(ctx, owner, label, foreignKeyObject, dynamicEntities, null, null, onSelectItemChanged, isRequired);
        }

        /// <summary>
        /// Adds a lookup field for a foreign key using a ViewModel owner, label, dynamic items, filters and change handler.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Foreign entity type being looked up (list object).</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="owner">The view model that owns the field (used for dialogs and UI interactions).</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="foreignKeyObject">Expression selecting the foreign object on the entity.</param>
        /// <param name="dynamicEntities">Expression returning entities for the lookup control (dynamic combobox items).</param>
        /// <param name="listFilter">Optional fixed filter for the combobox items.</param>
        /// <param name="dynamicFilterValue">Expression used to bind a dynamic filter value.</param>
        /// <param name="onSelectItemChanged">Optional handler invoked when item selection changes (entity, newValue).</param>
        /// <param name="isRequired">Marks the field as required (default true).</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldForeignKeyLookup<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx,
            INorrorelViewModel owner,
            NorrorelTranslateToken label,
            Expression<Func<TEntity, TForeign>> foreignKeyObject,
            Expression<Func<IEnumerable<TForeign>>> dynamicEntities, NorrorelFilter<TForeign> listFilter, Expression<Func<TEntity, object>> dynamicFilterValue,
            Func<TEntity, TForeign, Task> onSelectItemChanged = null, bool isRequired = true)
            where TEntity : class, new() where TForeign : class, IListObject
        {
            Ensure.NotNull(foreignKeyObject, "foreignKeyIdProperty != null");

            var domainType = NorrorelDomainType.GetByType<TForeign>();
            bool hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);

            var ds = GridContextBuilder.CreateLookupEditContext<TForeign>(dynamicEntities).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
            NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, hasReadPermissionForDomainType)));

            // With no value member the lookup yields the whole TForeign object, matching the
            // object-typed foreign key binding.
            ds.LookupValueMember = null;
            ds.FixedFilter = listFilter;

            var dynamicFilterValueBindingPath = dynamicFilterValue?.PropertyPath();

            ds.SelectFromListCommand = CommandBuilder.CreateAsync(async arg =>
            {
                var rowEntity = arg as TEntity;
                if (rowEntity == null) return;

                // The value is wrapped in a one-element list, or null when no dynamic filter path
                // was given.
                List<object> filterValues = dynamicFilterValueBindingPath != null ? new List<object> { rowEntity.GetNestedPropValue(dynamicFilterValueBindingPath) } : null;
                var selectionListItems = await ApiClient.GetListObjects<ListSelection>();
                var selections = selectionListItems.Where(x => x.DomainType.DomainObjectType == typeof(TForeign));

                IEnumerable<ListQueryDefinition> queries = (await ApiClient.GetListObjects<ListQueryDefinition>()).Where(x => x.DomainType.DomainObjectType == typeof(TForeign));

                var queryDefinitionSelectionHelper= new QueryDefinitionSelectionHelper(ApiClient);

                var dlg = new SelectFromListDialogViewModel<TForeign>(false, listFilter, () => filterValues, selections, queries, queryDefinitionSelectionHelper.QueryExecutor);

                if (await DialogProvider.ShowDialog(dlg, owner))
                {
                    var newTForeign = dlg.SelectedItem;
                    if (newTForeign == null) { return; }

                    if (onSelectItemChanged != null) { await onSelectItemChanged(rowEntity, newTForeign); }
                    UiThreadInvoker.FocusResetter.SetFocus(null);
                }
            });

            var r = ctx.AddFieldLookup<TForeign>(label, foreignKeyObject, ds, dynamicFilterValue, true, null, null, LookupType.Entity);


            // One-way binding keeps the grid from writing the selection back; the row changes only
            // through onSelectItemChanged.
            r.IsOneWayBinding = true;
            r.IsRequired = isRequired;

            r.OnGridCellUserEdited = async (rowcell) =>
            {
                var newTForeign = rowcell.CellValue as TForeign;
                var rowEntity = rowcell.CurrentRow as TEntity;

                // IsRequired is read when the edit happens, so changing it on the returned field
                // after this call still takes effect.
                if (rowEntity == null || r.IsRequired && newTForeign == null) { return; }
                if (onSelectItemChanged != null) { await onSelectItemChanged(rowEntity, newTForeign); }
            };

            return r;
        }

        /// <summary>
        /// Adds a lookup field for a foreign key using a ViewModel owner, label, a fixed list of items, filters and change handler.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Foreign entity type being looked up (list object).</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="owner">The view model that owns the field (used for dialogs and UI interactions).</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="foreignKeyObject">Expression selecting the foreign object on the entity.</param>
        /// <param name="lookupItemList">List of possible lookup items.</param>
        /// <param name="listFilter">Optional fixed filter for the combobox items.</param>
        /// <param name="dynamicFilterValue">Expression used to bind a dynamic filter value.</param>
        /// <param name="onSelectItemChanged">Optional handler invoked when item selection changes (entity, newValue).</param>
        /// <param name="isRequired">Marks the field as required (default true).</param>
        /// <param name="displayFieldBindingPath">Optional binding path of the value displayed in the cell.</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldForeignKeyLookup<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx,
            INorrorelViewModel owner,
            NorrorelTranslateToken label,
            Expression<Func<TEntity, TForeign>> foreignKeyObject,
            IList<TForeign> lookupItemList, NorrorelFilter<TForeign> listFilter, Expression<Func<TEntity, object>> dynamicFilterValue,
            Func<TEntity, TForeign, Task> onSelectItemChanged = null, bool isRequired = true, Expression<Func<TEntity, object>> displayFieldBindingPath = null)
            where TEntity : class, new() where TForeign : class, IListObject
        {
            Ensure.NotNull(foreignKeyObject, "foreignKeyIdProperty != null");

            var domainType = NorrorelDomainType.GetByType<TForeign>();
            bool hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);

            var ds = GridContextBuilder.CreateLookupEditContext<TForeign>(lookupItemList).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
            NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, hasReadPermissionForDomainType)));

            ds.LookupValueMember = null;
            ds.FixedFilter = listFilter;

            var dynamicFilterValueBindingPath = dynamicFilterValue?.PropertyPath();

            ds.SelectFromListCommand = CommandBuilder.CreateAsync(async arg =>
            {
                var rowEntity = arg as TEntity;
                if (rowEntity == null) return;

                List<object> filterValues = dynamicFilterValueBindingPath != null ? new List<object> { rowEntity.GetNestedPropValue(dynamicFilterValueBindingPath) } : null;
                var selectionListItems = await ApiClient.GetListObjects<ListSelection>();
                var selections = selectionListItems.Where(x => x.DomainType.DomainObjectType == typeof(TForeign));

                IEnumerable<ListQueryDefinition> queries = (await ApiClient.GetListObjects<ListQueryDefinition>()).Where(x => x.DomainType.DomainObjectType == typeof(TForeign));
                var queryDefinitionSelectionHelper = new QueryDefinitionSelectionHelper(ApiClient);

                var dlg = new SelectFromListDialogViewModel<TForeign>(false, listFilter, () => filterValues, selections, queries, queryDefinitionSelectionHelper.QueryExecutor);

                if (await DialogProvider.ShowDialog(dlg, owner))
                {
                    var newTForeign = dlg.SelectedItem;
                    if (newTForeign == null) { return; }

                    if (onSelectItemChanged != null) { await onSelectItemChanged(rowEntity, newTForeign); }
                    UiThreadInvoker.FocusResetter.SetFocus(null);
                }
            });

            var r = ctx.AddFieldLookup<TForeign>(label, foreignKeyObject, ds, dynamicFilterValue, true, null, null, LookupType.Entity, displayFieldBindingPath);
            r.IsOneWayBinding = true;
            r.IsRequired = isRequired;

            r.OnGridCellUserEdited = async (rowcell) =>
            {
                var newTForeign = rowcell.CellValue as TForeign;
                var rowEntity = rowcell.CurrentRow as TEntity;

                if (rowEntity == null || r.IsRequired && newTForeign == null) { return; }
                if (onSelectItemChanged != null) { await onSelectItemChanged(rowEntity, newTForeign); }
            };

            return r;
        }

        /// <summary>
        /// Adds a lookup field for a foreign key whose items are read from a list property on the row entity.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Foreign entity type being looked up (list object).</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="owner">The view model that owns the field (used for dialogs and UI interactions).</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="foreignKeyObject">Expression selecting the foreign object on the entity.</param>
        /// <param name="lookupItemListExpression">Expression selecting the list of items for the lookup control on the entity.</param>
        /// <param name="onSelectItemChanged">Optional handler invoked when item selection changes (entity, newValue).</param>
        /// <param name="isRequired">Marks the field as required (default true).</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldForeignKeyLookup<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx,
            INorrorelViewModel owner,
            NorrorelTranslateToken label,
            Expression<Func<TEntity, TForeign>> foreignKeyObject,
            Expression<Func<TEntity, IList<TForeign>>> lookupItemListExpression,
            Func<TEntity, TForeign, Task> onSelectItemChanged = null, bool isRequired = true)
            where TEntity : class, new() where TForeign : class, IListObject, new()
        {
            return AddFieldForeignKeyLookup(ctx, owner, label, foreignKeyObject, lookupItemListExpression.PropertyPath(), null, null, onSelectItemChanged, isRequired);
        }

        /// <summary>
        /// Adds a lookup field for a foreign key whose items are read from the given binding path, with filters and change handler.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Foreign entity type being looked up (list object).</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="owner">The view model that owns the field (used for dialogs and UI interactions).</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="foreignKeyObject">Expression selecting the foreign object on the entity.</param>
        /// <param name="listValuesBindingPath">Binding path for provided list values.</param>
        /// <param name="listFilter">Optional fixed filter for the combobox items.</param>
        /// <param name="dynamicFilterValue">Expression used to bind a dynamic filter value.</param>
        /// <param name="onSelectItemChanged">Optional handler invoked when item selection changes (entity, newValue).</param>
        /// <param name="isRequired">Marks the field as required (default true).</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldForeignKeyLookup<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx,
            INorrorelViewModel owner,
            NorrorelTranslateToken label,
            Expression<Func<TEntity, TForeign>> foreignKeyObject,
            string listValuesBindingPath,
            NorrorelFilter<TForeign> listFilter, Expression<Func<TEntity, object>> dynamicFilterValue,
            Func<TEntity, TForeign, Task> onSelectItemChanged = null, bool isRequired = true)
            where TEntity : class, new() where TForeign : class, IListObject
        {
            Ensure.NotNull(foreignKeyObject, "foreignKeyIdProperty != null");

            var domainType = NorrorelDomainType.GetByType<TForeign>();
            bool hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);

            // The lookup starts with an empty list; its items come from listValuesBindingPath on
            // each row, assigned at the end.
            var tmpItems = new List<TForeign>();
            var ds = GridContextBuilder.CreateLookupEditContext<TForeign>(tmpItems).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
            NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, hasReadPermissionForDomainType)));

            ds.LookupValueMember = null;
            ds.FixedFilter = listFilter;

            var dynamicFilterValueBindingPath = dynamicFilterValue?.PropertyPath();

            ds.SelectFromListCommand = CommandBuilder.CreateAsync(async arg =>
            {
                var rowEntity = arg as TEntity;
                if (rowEntity == null) return;

                List<object> filterValues = dynamicFilterValueBindingPath != null ? new List<object> { rowEntity.GetNestedPropValue(dynamicFilterValueBindingPath) } : null;
                var selectionListItems = await ApiClient.GetListObjects<ListSelection>();               
                var selections = selectionListItems.Where(x => x.DomainType.DomainObjectType == typeof(TForeign));

                IEnumerable<ListQueryDefinition> queries =(await ApiClient.GetListObjects<ListQueryDefinition>()).Where(x=>x.DomainType.DomainObjectType== typeof(TForeign));
                var queryDefinitionSelectionHelper = new QueryDefinitionSelectionHelper(ApiClient);


                var dlg = new SelectFromListDialogViewModel<TForeign>(false, listFilter, () => filterValues, selections, queries, queryDefinitionSelectionHelper.QueryExecutor);

                if (await DialogProvider.ShowDialog(dlg, owner))
                {
                    var newTForeign = dlg.SelectedItem;
                                 if (newTForeign == null) { return; }

                    if (onSelectItemChanged != null) { await onSelectItemChanged(rowEntity, newTForeign); }
                    UiThreadInvoker.FocusResetter.SetFocus(null);

                }
            });

            var r = ctx.AddFieldLookup<TForeign>(label, foreignKeyObject, ds, dynamicFilterValue, true, null, null, LookupType.Entity);
            r.IsOneWayBinding = true;
            r.IsRequired = isRequired;

            r.OnGridCellUserEdited = async (rowcell) =>
            {
                var newTForeign = rowcell.CellValue as TForeign;
                var rowEntity = rowcell.CurrentRow as TEntity;

                if (rowEntity == null || r.IsRequired && newTForeign == null) { return; }
                if (onSelectItemChanged != null) { await onSelectItemChanged(rowEntity, newTForeign); }
            };

            // Set after the field exists so the per-row list replaces the empty starting list.
            r.ListValuesBindingPath = listValuesBindingPath;

            return r;
        }

        /// <summary>
        /// Adds a lookup field for a foreign key identifier (int) using a lookup list.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Foreign entity type being looked up (list object).</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="owner">The view model that owns the field (used for dialogs and UI interactions).</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="foreignKeyId">Expression selecting the foreign key id property on the entity.</param>
        /// <param name="lookupItemList">List of possible lookup items.</param>
        /// <param name="listFilter">Optional fixed filter applied to selection lists.</param>
        /// <param name="dynamicfiltervalue">Optional expression used to bind a dynamic filter value.</param>
        /// <param name="onSelectItemChanged">Optional handler invoked when item selection changes (entity, newValue).</param>
        /// <param name="isRequired">Marks the field as required (default true).</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldForeignKeyLookup<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx,
            INorrorelViewModel owner,
            NorrorelTranslateToken label,
            Expression<Func<TEntity, int>> foreignKeyId,
            IList<TForeign> lookupItemList,
            NorrorelFilter<TForeign> listFilter, Expression<Func<TEntity, object>> dynamicfiltervalue,
            Func<TEntity, TForeign, Task> onSelectItemChanged = null, bool isRequired = true)
            where TEntity : class, new()
            where TForeign : class, IListObject
        {
            // The id expression is reduced to its property path; a null expression yields a null
            // path, which the shared overload rejects.
            return AddFieldForeignKeyLookup(ctx, owner, label, foreignKeyId?.PropertyPath(), lookupItemList, listFilter, dynamicfiltervalue?.PropertyPath(), onSelectItemChanged, isRequired);
        }

        /// <summary>
        /// Adds a lookup field for a nullable foreign key identifier (int?) using a lookup list.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Foreign entity type being looked up (list object).</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="owner">The view model that owns the field (used for dialogs and UI interactions).</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="foreignKeyId">Expression selecting the nullable foreign key id property on the entity.</param>
        /// <param name="lookupItemList">List of possible lookup items.</param>
        /// <param name="listFilter">Optional fixed filter applied to selection lists.</param>
        /// <param name="dynamicfiltervalue">Optional expression used to bind a dynamic filter value.</param>
        /// <param name="onSelectItemChanged">Optional handler invoked when item selection changes (entity, newValue).</param>
        /// <param name="isRequired">Marks the field as required (default true).</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        public static NorrorelGridField AddFieldForeignKeyLookup<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx,
            INorrorelViewModel owner,
            NorrorelTranslateToken label,
            Expression<Func<TEntity, int?>> foreignKeyId,
            IList<TForeign> lookupItemList,
            NorrorelFilter<TForeign> listFilter, Expression<Func<TEntity, object>> dynamicfiltervalue,
            Func<TEntity, TForeign, Task> onSelectItemChanged = null, bool isRequired = true)
            where TEntity : class, new()
            where TForeign : class, IListObject
        {
            return AddFieldForeignKeyLookup(ctx, owner, label, foreignKeyId?.PropertyPath(), lookupItemList, listFilter, dynamicfiltervalue?.PropertyPath(), onSelectItemChanged, isRequired);
        }

        /// <summary>
        /// Adds a lookup field for a foreign key identifier binding path and a lookup list.
        /// The field is bound to the foreign object property that belongs to the foreign key id.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <typeparam name="TForeign">Foreign entity type being looked up (list object).</typeparam>
        /// <param name="ctx">The grid context to extend.</param>
        /// <param name="owner">The view model that owns the field (used for dialogs and UI interactions).</param>
        /// <param name="label">Label token for the field.</param>
        /// <param name="foreignKeyIdBindingPath">Binding path name for the foreign key id on the entity.</param>
        /// <param name="lookupItemList">List of possible lookup items bound to the field.</param>
        /// <param name="listFilter">Optional fixed filter applied to selection lists.</param>
        /// <param name="dynamicFilterValueBindingPath">Optional binding path to a dynamic filter value.</param>
        /// <param name="onSelectItemChanged">Optional handler invoked when item selection changes (entity, newValue).</param>
        /// <param name="isRequired">Marks the field as required (default true).</param>
        /// <returns>The configured <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridField"/>.</returns>
        private static NorrorelGridField AddFieldForeignKeyLookup<TEntity, TForeign>(this NorrorelGridContext<TEntity> ctx,
            INorrorelViewModel owner,
            NorrorelTranslateToken label,
            string foreignKeyIdBindingPath,
            IList<TForeign> lookupItemList,
            NorrorelFilter<TForeign> listFilter, string dynamicFilterValueBindingPath,
            Func<TEntity, TForeign, Task> onSelectItemChanged = null, bool isRequired = true)
            where TEntity : class, new()
            where TForeign : class, IListObject
        {
            Ensure.NotNull(foreignKeyIdBindingPath, "foreignKeyIdProperty != null");

            var domainType = NorrorelDomainType.GetByType<TForeign>();
            // Read permission is evaluated once when the field is built; it decides which empty
            // state the lookup shows, and later permission changes are not picked up.
            bool hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);

            var ds = GridContextBuilder.CreateLookupEditContext<TForeign>(lookupItemList).WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
            NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, hasReadPermissionForDomainType)));

            // With no value member the lookup yields the whole foreign object rather than a key,
            // which matches the object binding set up below.
            ds.LookupValueMember = null;
            ds.FixedFilter = listFilter;

            ds.SelectFromListCommand = CommandBuilder.CreateAsync(async arg =>
            {
                var rowEntity = arg as TEntity;
                if (rowEntity == null) return;

                // The dynamic filter value is read from the row when the dialog opens, so it
                // reflects the row's current state rather than the state when the field was built.
                List<object> filterValues = dynamicFilterValueBindingPath != null ? new List<object> { rowEntity.GetNestedPropValue(dynamicFilterValueBindingPath) } : null;
                var selectionListItems = await ApiClient.GetListObjects<ListSelection>();
                // Only saved selections and query definitions for TForeign are offered; both lists
                // are fetched from the backend each time the dialog opens.
                var selections = selectionListItems.Where(x => x.DomainType.DomainObjectType == typeof(TForeign));

                IEnumerable<ListQueryDefinition> queries = (await ApiClient.GetListObjects<ListQueryDefinition>()).Where(x => x.DomainType.DomainObjectType == typeof(TForeign));
                var queryDefinitionSelectionHelper = new QueryDefinitionSelectionHelper(ApiClient);

                var dlg = new SelectFromListDialogViewModel<TForeign>(false, listFilter, () => filterValues, selections, queries, queryDefinitionSelectionHelper.QueryExecutor);

                if (await DialogProvider.ShowDialog(dlg, owner))
                {
                    var newTForeign = dlg.SelectedItem;
                                 // A confirmed dialog with nothing selected leaves the row
                                 // unchanged and skips the focus reset.
                                 if (newTForeign == null) { return; }

                    if (onSelectItemChanged != null) { await onSelectItemChanged(rowEntity, newTForeign); }
                    // Focus is cleared after a selection made through the dialog; the cell-edit
                    // path below does not do this.
                    UiThreadInvoker.FocusResetter.SetFocus(null);
                }
            });

            // The field is bound to the foreign object property the meta model pairs with the id
            // path, not to the id itself; the id path must be a field known to the meta model for
            // TEntity.
            var foreignType = NorrorelMetaModel.GetClassInfo(typeof(TEntity)).GetFieldInfo(foreignKeyIdBindingPath).ForeignObjectPropertyName;

            // Passing null for the selection change handler here leaves user edits to
            // OnGridCellUserEdited, assigned below.
            var r = ctx.AddFieldLookup(label, foreignType, ds, dynamicFilterValueBindingPath, true, null, null, null, LookupType.Entity);
            r.IsOneWayBinding = true;
            r.IsRequired = isRequired;

            r.OnGridCellUserEdited = async (rowcell) =>
            {
                var newTForeign = rowcell.CellValue as TForeign;
                var rowEntity = rowcell.CurrentRow as TEntity;

                // When the field is required a cleared cell is ignored and the handler is not
                // called; when it is optional the handler receives null.
                if (rowEntity == null || r.IsRequired && newTForeign == null) { return; }
                if (onSelectItemChanged != null) { await onSelectItemChanged(rowEntity, newTForeign); }
            };

            return r;
        }
        #endregion

        /// <summary>
        /// Creates a non-merged, readonly NorrorelGridContext for a collection of used entities.
        /// </summary>
        /// <param name="usedEntities">Observable collection of used entities.</param>
        /// <param name="removeUnitField">If true the Unit field (when present) will be removed from the created grid contexts.</param>
        /// <returns>An <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext{UsedEntity}"/> populated with the used entities.</returns>
        public static NorrorelGridContext<UsedEntity> CreateUsedEntitiesGridContext(this NorrorelObservableCollection<Bestmix.Domain.Dtos.UsedEntity> usedEntities, bool removeUnitField = false)
        {
            // DynamicItems captures the collection itself, so the grid reads later changes to it,
            // but the columns below are built once from the items present now; a collection that
            // starts empty keeps the bare context with no columns and no empty-state manager.
            var ctx = new NorrorelGridContext<UsedEntity>()
            {
                DynamicItems = () => usedEntities
            };

            // No items -> return empty context
            if (usedEntities == null || usedEntities.Count == 0)
            {
                return ctx;
            }

            // Distinct domain types of the used entities, in first-seen order; every entity of the
            // same type contributes its columns only once to the merged set.
            List<NorrorelDomainType> entities = new List<NorrorelDomainType>();

            foreach (UsedEntity usedEntity in usedEntities)
            {
                if (!entities.Contains(usedEntity.DomainType))
                {
                    entities.Add(usedEntity.DomainType);
                }
            }

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ItemType, x => x.DomainTypeName);

            // The merged overview columns span all types found, so a row whose type lacks a column
            // shows no value there.
            NorrorelGridFieldCollection mergedFields = GridContextBuilder.CreateMergedGridFields(MetaModelGridFieldType.Overview, entities, true);
            NorrorelGridField unitField = null;

            foreach (NorrorelGridField field in mergedFields)
            {
                // The unit column is set aside rather than removed inside the loop, since removing
                // it from the collection while enumerating it would invalidate the enumeration.
                if (removeUnitField && field.Token == BestmixToken.Field_Unit)
                {
                    unitField = field;
                }
                else if(field.Token== NorrorelTranslateToken.Field_Code)
                {
                    // Code binds directly to the used-entity row rather than to its list object,
                    // unlike every other merged column.
                    field.FieldOverrideBindingPath = "Code";

                }else
                {
                    // Each remaining column reads through the row's ListObject, for example a
                    // binding path of Name becomes ListObject.Name.
                    field.FieldOverrideBindingPath = "ListObject." + field.FieldBindingPath;
                }
            }

            // unitField stays null when removeUnitField is false or no unit column exists, so this
            // call then receives null.
            mergedFields.Remove(unitField);

            ctx.GridFields.AddRange(mergedFields);

            // Rows here are DTOs rather than domain entities, so the non-entity empty-state
            // callback is used and no read permission is consulted.
            return ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(NorrorelGridControlEmptyStatesManager.DetermineNonEntityGridCurrentEmptyStateCallback));
        }

        /// <summary>
        /// Adds a Select from Overview button to the given grid context and configures the SelectFromListCommand.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <param name="ctx">The grid context to modify.</param>
        /// <param name="itemSelected">Optional async callback invoked when an item is selected.</param>
        /// <returns>The same <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext{TEntity}"/> instance for fluent chaining.</returns>
        public static NorrorelGridContext<TEntity> WithSelectFromListButton<TEntity>(this NorrorelGridContext<TEntity> ctx, Func<TEntity, Task> itemSelected = null) where TEntity : class, IListObject
        {
            ctx.SelectFromListCommand = CommandBuilder.CreateAsync(async () =>
            {
                var filter = ctx.DynamicFixedFilter;
                var i = ctx.DynamicItems;
                // DynamicItems is compiled and evaluated when the button is clicked, so the dialog
                // receives the items current at that moment; with no item source null is passed.
                var dynamicItems = i?.Compile()()?.ToList();

                var entity = await CommonDialogs.SelectFromListSingle<TEntity>(null, filter, dynamicItems);

                if (entity != null)
                {
                    // SelectedItem and the callback are only touched when an item was actually
                    // picked; cancelling the dialog leaves both unchanged.
                    ctx.SelectedItem = entity;

                    if (itemSelected != null)
                    {
                        await itemSelected(entity);
                    }
                }
            });

            return ctx;
        }

        /// <summary>
        /// Adds a Select from Overview button to the given grid context and configures the SelectFromListCommand.
        /// When an item is selected, optionally invokes a callback.
        /// This variant excludes defined NorrorelTranslationTokens from the view.
        /// </summary>
        /// <typeparam name="TEntity">Entity type of the grid context.</typeparam>
        /// <param name="ctx">The grid context to modify.</param>
        /// <param name="itemSelected">Optional async callback invoked when an item is selected.</param>
        /// <param name="dynamicFixedFilterOverride">Dynamic filter override</param>
        /// <param name="fieldsToRemove">Field names to remove from the displayed columns.</param>
        /// <returns>The same <see cref="Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext{TEntity}"/> instance for fluent chaining.</returns>
        public static NorrorelGridContext<TEntity> WithSelectFromListButtonWithoutFields<TEntity>(this NorrorelGridContext<TEntity> ctx, Func<TEntity, Task> itemSelected = null, Expression<Func<INorrorelFilter>> dynamicFixedFilterOverride = null, params NorrorelTranslateToken[] fieldsToRemove) where TEntity : class, IListObject
        {
            ctx.SelectFromListCommand = CommandBuilder.CreateAsync(async () =>
            {
                var selectFromListContext = new SelectFromListContext<TEntity>()
                {
                    HideFolderNavigationPane = false,
                    HideSelectedItemsPane = true,
                    GridOptions = new SelectGridOptions().WithExcludeHeaders(fieldsToRemove)
                };

                // An explicit filter override takes precedence over the grid's own dynamic fixed
                // filter.
                var dlg = new SelectFromListDialogViewModel<TEntity>(false, dynamicFixedFilterOverride ?? ctx.DynamicFixedFilter, null, ctx.DynamicItems?.Compile()()?.ToList(), null, null, null, null, false, false, selectFromListContext);

                if (await DialogProvider.ShowDialog(dlg))
                {
                    var entity = dlg.SelectedItem;

                    if (entity != null)
                    {
                        ctx.SelectedItem = dlg.SelectedItem;

                        if (itemSelected != null)
                        {
                            await itemSelected(entity);
                        }
                    }
                }
            });

            return ctx;
        }

        /// <summary>
        /// Keeps only the whitelisted fields (and the debug field) in the given grid context.
        /// </summary>
        /// <param name="gridContext">Grid context whose fields are filtered.</param>
        /// <param name="whitelistFieldTokenNames">Header token names of the fields to keep.</param>
        public static void WhitelistGridContextFields<TList>(this NorrorelGridContext<TList> gridContext, IEnumerable<string> whitelistFieldTokenNames) where TList : class, IListObject
        {
            // The debug field is always kept, in addition to the whitelisted fields; the field
            // collection is replaced rather than changed in place.
            gridContext.GridFields = new NorrorelGridFieldCollection(gridContext.GridFields.Where(field => field.HeaderTokenName == "Field_Debug" || whitelistFieldTokenNames.Contains(field.HeaderTokenName)));
        }
    }
}
