/*
 * Adds lookup fields to Norrorel form contexts: foreign-key lookups that write the chosen object's
 * id back to the entity, enum and combobox lookups bound to a name or value, and paired product
 * master and version selectors. Each foreign-key and entity-bound enum builder reads the bound
 * property expression and the domain metamodel to choose between an editable lookup and a
 * read-only text box for entities that already exist. Editable lookups get a grid context from the
 * shared builder and an OnFieldUserEditing callback. That callback skips unchanged values, shows
 * wait and busy indicators, then runs an API or shared function. A select-from-list dialog
 * command, when added, feeds the same callback. Overloads that take plain lists or filters wrap
 * them in lambdas and forward to the expression-based versions, which hold the logic.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Extensions.Expressions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

namespace Bestmix.Frontend.ViewModels.Builders;

/// <summary>
/// The static properties below are expression-bodied, so each access reads the current
/// ViewModelBase builders, application services or application again rather than a cached value;
/// those must already be set up when a field is built.
/// </summary>
public static class BestmixFormContextBuilderExtensions {

    /// <summary>
    /// Builds available Commands in the application.
    /// </summary>
    public static ICommandBuilder CommandBuilder => ViewModelBase.Builders.CommandBuilder;

    /// <summary>
    /// Builds a GridControlContext instance.
    /// </summary>
    public static IGridContextBuilder
        GridContextBuilder => ViewModelBase.Builders.GridContextBuilder;
    
    /// <summary>
    /// Builds the FormContext instance.
    /// </summary>
    public static IHeaderFormContextBuilder FormContextBuilder => ViewModelBase.Builders.HeaderFormContextBuilder;
    public static IDialogProvider DialogProvider => ViewModelBase.ApplicationServices.DialogProvider;
    public static IUserSettingsService UserSettingsService => ViewModelBase.ApplicationServices.UserSettingsService;
    /// <summary>
    /// Unlike the other services, the API client comes from the current NorrorelApplication rather
    /// than from ViewModelBase.ApplicationServices.
    /// </summary>
    public static INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;
    public static INorrorelClientContext ClientContext => ViewModelBase.ApplicationServices.ClientContext;
    /// <summary>
    /// Read through ClientContext on every access, so a permission check uses the permission set of
    /// the client context at the moment it is made.
    /// </summary>
    public static PermissionSet Permissions => ClientContext.Permissions;
    
    /// <summary>
    /// Builds a form context that assists the user in linking an entity to foreign key object.
    /// </summary>
    /// <param name="viewmodel">
    /// ViewModel that hosts our EditViewForm. This window needs to be refreshed when a new fk object is selected by the user.
    /// </param>
    /// <param name="label">
    /// Label for our combo box.
    /// </param>
    /// <param name="foreignKeyObjectProperty">
    /// The entity's property that holds the foreign key id.
    /// </param>
    /// <param name="lookupItemList">
    /// The list of possible foreign key objects that we want to select from.
    /// </param>   
    /// <param name="overridefunctionToExecute">Explicit FunctionName to execute on the selected fk entity. Required when the defaults SetForeignKey is overriden in the EntityClient.</param>
    /// <param name="filter">
    /// Filters the possible foreign key objects to those that are valid to be selected.
    /// </param>
    /// <param name="additionalOnSelectItemChanged">
    /// A method that is executed when the user selects a new item. Runs after the SetForeignKey function is executed.
    /// </param>
    /// <returns>NorrorelFormField</returns>
    /// <exception cref="NorrorelException">Gets thrown when an unexpected error occurs. Often caused by discrepancy between the TForeign and the list type of the foreignKeyObjectProperty.</exception>
    public static NorrorelFormField<TForeign>
        AddFieldForeignKeyLookup<TViewModel, TEntity, TForeign>(
            this NorrorelFormContext2<TViewModel> ctx,
            TViewModel viewmodel,
            NorrorelTranslateToken label,
            Expression<Func<TViewModel, TForeign>> foreignKeyObjectProperty,
            IEnumerable<TForeign> lookupItemList,
            NorrorelFilter<TForeign>? filter = null,
            NorrorelApiFunction? overridefunctionToExecute = null,
            Func<TForeign, Task>? additionalOnSelectItemChanged = null,
            bool synchronizeSingleSelectFromListWithLookupSelectedItem = false,
            bool disableSelectFromList = false,
            NorrorelGridContext<TForeign>? customContext = null,
            Expression<Func<TForeign, object>>? displayMember = null,
            bool setDefaultValue = false)
        where TViewModel : class, INorrorelViewModel, IHasEntity<TEntity>
        where TEntity : class, IDomainObject
        where TForeign : class, IListObject =>
        AddFieldForeignKeyLookup<TViewModel, TEntity, TForeign>(
            ctx, viewmodel, label, foreignKeyObjectProperty, () => lookupItemList,
            () => filter ?? new NorrorelFilter<TForeign>(), overridefunctionToExecute,
            additionalOnSelectItemChanged, synchronizeSingleSelectFromListWithLookupSelectedItem,
            disableSelectFromList, customContext, displayMember, setDefaultValue);
    
    /// <summary>
    /// Builds a form context that assists the user in linking an entity to foreign key object.
    /// </summary>
    /// <param name="viewmodel">
    /// ViewModel that hosts our EditViewForm. This window needs to be refreshed when a new fk object is selected by the user.
    /// </param>
    /// <param name="label">
    /// Label for our combo box.
    /// </param>
    /// <param name="foreignKeyObjectProperty">
    /// The entity's property that holds the foreign key id.
    /// </param>
    /// <param name="lookupItemList">
    /// The list of possible foreign key objects that we want to select from.
    /// </param>   
    /// <param name="overridefunctionToExecute">Explicit FunctionName to execute on the selected fk entity. Required when the defaults SetForeignKey is overriden in the EntityClient.</param>
    /// <param name="dynamicFilter">
    /// Filters the possible foreign key objects to those that are valid to be selected.
    /// </param>
    /// <param name="additionalOnSelectItemChanged">
    /// A method that is executed when the user selects a new item. Runs after the SetForeignKey function is executed.
    /// </param>
    /// <returns>NorrorelFormField</returns>
    /// <exception cref="NorrorelException">Gets thrown when an unexpected error occurs. Often caused by discrepancy between the TForeign and the list type of the foreignKeyObjectProperty.</exception>
    public static NorrorelFormField<TForeign>
        AddFieldForeignKeyLookup<TViewModel, TEntity, TForeign>(
            this NorrorelFormContext2<TViewModel> ctx,
            TViewModel? viewmodel,
            NorrorelTranslateToken label,
            Expression<Func<TViewModel, TForeign>> foreignKeyObjectProperty,
            Expression<Func<IEnumerable<TForeign>>> lookupItemList,
            Expression<Func<INorrorelFilter>>? dynamicFilter = null,
            NorrorelApiFunction? overridefunctionToExecute = null,
            Func<TForeign, Task>? additionalOnSelectItemChanged = null,
            bool synchronizeSingleSelectFromListWithLookupSelectedItem = false,
            bool disableSelectFromList = false,
            NorrorelGridContext<TForeign>? customContext = null,
            Expression<Func<TForeign, object>>? displayMember = null,
            bool setDefaultValue = false)
        where TViewModel : class, INorrorelViewModel, IHasEntity<TEntity>
        where TEntity : class, IDomainObject
        where TForeign : class, IListObject
    {
        // The second argument is the message Ensure reports when the expression is null; it is
        // kept as written.
        Ensure.NotNull(foreignKeyObjectProperty, "foreignKeyIdProperty != null");

        // GetBaseFilteredItems compiles and invokes lookupItemList once, so the list getter
        // already runs here, while the field is being built.
        var baseFilteredItems = GetBaseFilteredItems(lookupItemList);
        // Only when the item type implements IPermissionNoneAllowed and the list is a
        // NorrorelObservableCollection is the list swapped for a live view holding only readable
        // items. Otherwise it is used unchanged.
        if (baseFilteredItems != null) lookupItemList = () => baseFilteredItems;

        // The dotted property path is used twice: as the base of the read-only text box binding
        // and, in the edit callback, to read the value the entity currently holds.
        var foreignKeyObjectPropertyPath = foreignKeyObjectProperty.PropertyPath();

        // The expression tree is walked as a linked list of member steps. The class that declares
        // the foreign-key property is the return type of the step before the last one. For vm =>
        // vm.Entity.Supplier that is the type of Entity. A single-step lambda has no previous
        // node, so the lookup falls back to typeof(TEntity).
        var hierarchy = foreignKeyObjectProperty.GetExpressionTree();
        var fkIdClassType = hierarchy.Last!.Previous?.Value.GetReturnType() ?? typeof(TEntity);
        // classInfo may be null, which is why the next lookups use ?.; then fkObjectFieldInfo and
        // fkIdInfo stay null, the read-only shortcut is skipped, and SetForeignKey later gets a
        // null field name and returns without a call.
        var classInfo = NorrorelMetaModel.GetClassInfo(fkIdClassType);
        
        // The last step is cast to ExpressionTreeProperty, so the lambda must end in a property
        // access; any other final node makes this cast throw InvalidCastException.
        var fkObjectPropName = ((ExpressionTreeProperty)hierarchy.Last!.Value).PropertyInfo.Name;
        var fkObjectFieldInfo = classInfo?.GetFieldInfo(fkObjectPropName);
        // Maps the foreign-key object property to its id field in the metamodel; that field's
        // FieldName is what SetForeignKey sends, and its IsReadOnlyForExistingEntity flag drives
        // the shortcut below.
        var fkIdInfo = classInfo?.GetFkIdInfoForFkObject(fkObjectPropName);

        // The shortcut applies only when a view model is given, the id field is read-only for
        // existing entities, and the view model is not an IHasEntity reporting
        // IsNewlyCreatedEntity; a new entity keeps the editable lookup.
        if (viewmodel != null && fkIdInfo is { IsReadOnlyForExistingEntity: true } && viewmodel is not IHasEntity { IsNewlyCreatedEntity: true })
        {
            // The text box binds to the object's DisplayValue, for example
            // "Entity.Supplier.DisplayValue", one-way, so it never writes back. It is added
            // straight to FormFields, so it gets no grid context, edit callback or
            // select-from-list command.
            var attachedFormfield = new NorrorelFormField<TForeign>(ctx, NorrorelFormFieldType.TextBox, label, $"{foreignKeyObjectPropertyPath}.DisplayValue", DisplayWidth.M);
            attachedFormfield.IsReadOnly = true;
            attachedFormfield.IsOneWayBinding = true;
            ctx.FormFields.Add(attachedFormfield);
            return attachedFormfield;
        }

        // Read permission is worked out once here. The empty-state callback captures the resulting
        // bool, so it reflects the permission at build time and not later changes.
        var domainType = NorrorelDomainType.GetByType<TForeign>();
        var hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);

        NorrorelGridContext<TForeign> gridContext;
        // With no custom context a new lookup-edit context is created from the item list; a custom
        // one is hydrated with the list instead. The settings that follow are applied to both, so
        // they replace whatever the custom context held for those properties.
        if (customContext == null)
        {
            gridContext = GridContextBuilder
                .CreateLookupEditContext(lookupItemList);
        }
        else
        {
            gridContext = GridContextBuilder
                .HydrateLookupEditContext(customContext, lookupItemList);
        }
        // The lambda's ctx parameter is the grid context handed in by the empty-state manager, not
        // the form context; the empty state it picks also depends on whether grid filters are
        // active and on the captured read permission.
        gridContext.EmptyStatesManager =
            NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured((ctx, gridFiltersActive) =>
                NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(
                    ctx,
                    gridFiltersActive,
                    hasReadPermissionForDomainType));
        // When true, the select-from-list command sets the lookup's SelectedItem instead of
        // calling the edit callback directly.
        gridContext.SynchronizeSingleSelectFromListWithLookupSelectedItem =
            synchronizeSingleSelectFromListWithLookupSelectedItem;

        // NorrorelApiFunction.Nothing can be passed as the override; the edit callback then skips
        // the server call, as its own comment says.
        var functionToExecute =
            overridefunctionToExecute ??
            NorrorelApiFunction.SetForeignKey;

        // No value member is set, so the lookup works with the whole TForeign object, which
        // matches the type of the bound property. CreateSimpleLookupContext below does the
        // opposite and binds to Value.
        gridContext.LookupValueMember = null;
            
        // The display member expression is turned into a path string because the grid context
        // takes the member by name.
        if (displayMember != null)
            gridContext.LookupDisplayMember = displayMember.PropertyPath();
        
        // The lambda-wrapping overload above turns a null filter into () => new NorrorelFilter, so
        // calls through it always reach this branch. Only direct callers that pass null get the
        // static empty FixedFilter in the else branch.
        if (dynamicFilter != null) {
            gridContext.DynamicFixedFilter = dynamicFilter;
        }
        else {
            gridContext.FixedFilter = new NorrorelFilter<TForeign>();
        }
        
        gridContext.HideEntitiesBlockedBySecurity = true;

        // AddFieldLookupedit creates the field, binds it to the property and registers it with the
        // form, so the settings after this line act on a field the form already holds.
        var formField = ctx.AddFieldLookupedit(label, foreignKeyObjectProperty, gridContext, DisplayWidth.Auto);
        formField.SetDefaultValue = setDefaultValue;

        // Runs each time the user picks an item. When the user clears the field, fkObj is null,
        // fkId becomes null, and a null id is sent.
        Func<TForeign, Task> onFieldUserEditing = async (fkObj) =>
        {
            var fkId = (fkObj as IHasId)?.Id;
            // DynamicEntity is an expression that is compiled and invoked on every edit, so the
            // callback always sees the entity the form holds at that moment.
            var entity = ctx.DynamicEntity?.Compile()?.Invoke();
            // NorrorelApiFunction.Nothing turns off the server call but still lets the extra
            // callback run.
            if (entity != null && functionToExecute != NorrorelApiFunction.Nothing)
            {
                // The comparison is by object reference. Re-picking the very instance already held
                // returns early, and that also skips additionalOnSelectItemChanged. A different
                // instance with the same id still triggers the call.
                if (TypeExtensions.GetNestedPropValue(entity, foreignKeyObjectPropertyPath) == (object?)fkObj)
                    return;

                // Without a view model no foreign key is set, but the extra callback below still
                // runs.
                if (viewmodel != null)
                {
                    // The wait cursor is only created when the view model derives from
                    // ViewModelBase; a null resource in a using statement is allowed and does
                    // nothing. The busy indicator is disposed before the wait cursor.
                    using ((viewmodel as ViewModelBase)?.WaitCursor.CreateWaitCursor())
                    {
                        using (new BusyIndicator(viewmodel))
                        {
                            // A null FieldName, for example when the metamodel had no class info,
                            // makes SetForeignKey return without any call.
                            await SetForeignKey((IHasEntity)viewmodel, fkIdInfo?.FieldName, fkId, functionToExecute);
                        }
                    }
                }
            }
            
            // Awaited only after the foreign key call has finished. It also runs when there is no
            // entity or the function is Nothing.
            if (additionalOnSelectItemChanged != null) {
                await additionalOnSelectItemChanged(fkObj);
            }
        };
        formField.OnFieldUserEditing = onFieldUserEditing;

        // The list expression is compiled once here. The dialog calls the compiled delegate each
        // time it opens, so it sees the items current at that time.
        if (!disableSelectFromList) {
            Func<IEnumerable<TForeign>>? itemsFunc = null;
            if (lookupItemList != null)
                itemsFunc = lookupItemList.Compile();
            AddSelectFromListSingle<TViewModel, TForeign>(gridContext, viewmodel, itemsFunc, onFieldUserEditing);
        }

        // Applies even when the text-box shortcut was not taken. For an existing entity whose
        // object field, but not its id field, is read-only for existing entities, this yields a
        // read-only lookup. For a new entity it sets IsReadOnly to false.
        if (viewmodel != null) {
            if(fkObjectFieldInfo?.IsReadOnlyForExistingEntity == true || fkIdInfo?.IsReadOnlyForExistingEntity == true)
                formField.IsReadOnly = !viewmodel.IsNewlyCreatedEntity;
        }
        
        return formField;
    }
    
    
    /// <summary>
    /// Opens a dialog to allow the user to select a single item from a given list.
    /// </summary>
    public static void AddSelectFromListSingle<TViewModel, TForeign>(
        this NorrorelGridContext<TForeign> lookupCtx,
        TViewModel viewModel,
        Func<IEnumerable<TForeign>>? itemsFunc,
        Func<TForeign, Task> execute)
        where TViewModel : class, INorrorelViewModel
        where TForeign : class, IListObject
    {
        // The command is stored on the grid context. The lookup control shows and runs it, and
        // each run builds the dialog input afresh.
        lookupCtx.SelectFromListCommand = CommandBuilder.CreateAsync(
            async () => {
                // The items are copied into a list on every run. A null delegate or a null result
                // leaves items null, which is what the dialog receives.
                IList<TForeign>? items = null;
                if (itemsFunc != null)
                    items = itemsFunc()?.ToList();

                // Only the dynamic filter reaches the dialog; the static FixedFilter set when no
                // dynamic filter was given is not passed on.
                var fixedFilter = lookupCtx.DynamicFixedFilter;
                // A null result is treated as nothing picked, for example a cancelled dialog, and
                // leaves the field untouched.
                var result = await CommonDialogs.SelectFromListSingle(viewModel, fixedFilter, items);
                if (result != null)
                {
                    // In sync mode the choice becomes the lookup's SelectedItem. Otherwise it goes
                    // straight to execute, which for foreign-key fields is the same callback used
                    // for manual edits.
                    if (lookupCtx.SynchronizeSingleSelectFromListWithLookupSelectedItem)
                        lookupCtx.SelectedItem = result;
                    else await execute(result);
                }
            });
    }
    
    /// <summary>
    /// Wraps the plain list in a lambda and forwards to the expression overload below.
    /// </summary>
    public static NorrorelFormField<string> AddFieldEnumLookup<TViewModel, TEnum>(this NorrorelFormContext2<TViewModel> ctx,
	    NorrorelTranslateToken label, 
	    Expression<Func<TViewModel, string>> enumNameProperty, 
	    IEnumerable<TEnum> enumList,
	    Func<string, Task> selectedItemChanged = null,
	    DisplayWidth displayWidth = DisplayWidth.Auto,
	    bool allowNullInput = false) 
	    where TViewModel : class, INorrorelViewModel where TEnum : NorrorelEnum =>
	    AddFieldEnumLookup(ctx, label, enumNameProperty, () => enumList, selectedItemChanged, displayWidth, allowNullInput);
    
    /// <summary>
    /// Binds a string property to a NorrorelEnum list. The combobox shows each item's DisplayValue
    /// and stores its Name, so the bound property holds enum names, not instances.
    /// </summary>
    public static NorrorelFormField<string> AddFieldEnumLookup<TViewModel, TEnum>(this NorrorelFormContext2<TViewModel> ctx,
	    NorrorelTranslateToken label, 
	    Expression<Func<TViewModel, string>> enumNameProperty, 
	    Expression<Func<IEnumerable<TEnum>>> enumList,
	    Func<string, Task>? selectedItemChanged,
	    DisplayWidth displayWidth,
	    bool allowNullInput = false) 
	    where TViewModel : class, INorrorelViewModel
	    where TEnum : NorrorelEnum
    {
	    // The empty-states manager only covers the empty and no-result states, unlike the entity
	    // lookups, which configure all default states.
	    var enumContext = GridContextBuilder.CreateComboBoxContext(enumList, null, x=>x.DisplayValue, x=> x.Name)
		    .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
	    // Hiding the clear button exactly when null input is not allowed keeps the two settings
	    // consistent: a clear button is only shown when an empty value is accepted.
	    var attr = ctx.AddFieldLookupedit<string>(label, enumNameProperty,
		    enumContext, displayWidth)
		    .WithAllowNullInput(allowNullInput)
		    .WithHideClear(!allowNullInput);
	    
	    // The selected name is passed on unchanged; this overload makes no server call of its own.
	    attr.OnFieldUserEditing = selectedItemChanged;

	    return attr;
    }
    
    public static NorrorelFormField<string> AddFieldEnumLookup<TViewModel, TEntity, TEnum>(this NorrorelFormContext2<TViewModel> ctx,
        TViewModel viewmodel,
        NorrorelTranslateToken label, 
        Expression<Func<TViewModel, string>> enumNameProperty, 
        IEnumerable<TEnum> enumList,
        NorrorelApiFunction functionToExecute,
        Func<TEnum, Task>? additionalOnSelectItemChanged = null,
        NorrorelTranslateToken? watermarkToken = null,
        bool allowNullInput = false)
        where TViewModel : class, INorrorelViewModel, IHasEntity<TEntity> 
        where TEntity : class, IDomainObject, new()
        where TEnum : NorrorelEnum =>
        AddFieldEnumLookup<TViewModel, TEntity, TEnum>(ctx, viewmodel, label, enumNameProperty, () => enumList, functionToExecute,
            additionalOnSelectItemChanged, watermarkToken, allowNullInput);

    /// <summary>
    /// Adds an enum lookup that, beyond binding the name, runs an API function on the entity with
    /// the chosen enum value.
    /// </summary>
    public static NorrorelFormField<string> AddFieldEnumLookup<TViewModel, TEntity, TEnum>(this NorrorelFormContext2<TViewModel> ctx,
        TViewModel viewmodel,
        NorrorelTranslateToken label, 
        Expression<Func<TViewModel, string>> enumNameProperty, 
        Expression<Func<IEnumerable<TEnum>>> enumList,
        NorrorelApiFunction functionToExecute,
        Func<TEnum, Task>? additionalOnSelectItemChanged = null,
        NorrorelTranslateToken? watermarkToken = null,
        bool allowNullInput = false)
        where TViewModel : class, INorrorelViewModel, IHasEntity<TEntity> 
        where TEntity : class, IDomainObject, new()
        where TEnum : NorrorelEnum
    {
        // The view model is required here because the edit callback and the read-only rule both
        // read its entity and IsNewlyCreatedEntity.
        Ensure.NotNull(viewmodel, nameof(viewmodel) + " != null");
        Ensure.NotNull(enumNameProperty, "foreignKeyIdProperty != null");

        // Same walk as in the foreign-key lookup. For vm => vm.Entity.StatusName the property name
        // is StatusName and the class comes from the return type of Entity, or from TEntity when
        // the lambda has a single step.
        var propertyTree = enumNameProperty.GetExpressionTree();
        var enumPropertyName = ((ExpressionTreeProperty)propertyTree.Last!.Value).PropertyInfo.Name;
        
        var enumClassType = propertyTree.Last!.Previous?.Value.GetReturnType() ?? typeof(TEntity);
        // Neither the class info nor the field info is null-checked, so the property must exist in
        // the metamodel for the declaring class.
        var propInfo = NorrorelMetaModel.GetClassInfo(enumClassType).GetFieldInfo(enumPropertyName);
        // ForEnumField names the member that holds the enum object for this name field; the
        // read-only text box binds through it.
        var enumTypeName = propInfo.ForEnumField;

        // For existing entities with a read-only enum name, a text box bound to
        // "<ForEnumField>.DisplayValue" replaces the combobox. A missing ForEnumField only throws
        // on this path; editable fields never read it.
        if (propInfo.IsReadOnlyForExistingEntity && viewmodel is not IHasEntity { IsNewlyCreatedEntity: true })
        {
            if (enumTypeName == null)
                throw new NorrorelException(NorrorelExceptionCode.DomainException, "No EnumType found for " + enumPropertyName + ". Did you forget to set the [EnumNameField] attribute?");
                
            var attachedFormfield = new NorrorelFormField<string>(ctx, NorrorelFormFieldType.TextBox, label, enumTypeName + ".DisplayValue", DisplayWidth.M);
            attachedFormfield.IsReadOnly = true;
            attachedFormfield.IsOneWayBinding = true;
            ctx.FormFields.Add(attachedFormfield);
            return attachedFormfield;
        }
        
        var enumContext = GridContextBuilder.CreateComboBoxContext(enumList, null, x=>x.DisplayValue, x=> x.Name)
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
        // The watermark is set on the combobox context, not on the field.
        enumContext.WatermarkToken = watermarkToken;
        
        var attr = ctx.AddFieldLookupedit<string>(label, enumNameProperty,
                enumContext, DisplayWidth.Auto)
            .WithAllowNullInput(allowNullInput)
            .WithHideClear(!allowNullInput);
        
        // Reads the current name from viewmodel.Entity by the last property name only. If it
        // equals the picked name, or there is no entity, the callback returns before both the
        // server call and the extra callback.
        attr.OnFieldUserEditing = async (enumName) =>
        {
            if (viewmodel?.Entity == null || (string) LambdaExtensions.GetPropertyValue(viewmodel.Entity, enumPropertyName) == enumName) return;

            // Turns the picked name back into an instance of TEnum. The as-cast gives null when no
            // instance matches or the type differs, and that null is what the function argument
            // and the callback receive.
            var enumValue = NorrorelEnum.GetByName(typeof(TEnum), enumName) as TEnum;
            
            using ((viewmodel as ViewModelBase)?.WaitCursor.CreateWaitCursor())
            {
                using (new BusyIndicator(viewmodel))
                {
                    // A null function skips the server call but still lets the extra callback run
                    // inside the busy indicator.
                    if (functionToExecute != null)
                    {
                        await ApiClient.ExecuteFunction(functionToExecute, viewmodel.Entity, new FunctionArgument().WithEnum(enumValue));
                    }

                    if (additionalOnSelectItemChanged != null) {
                        await additionalOnSelectItemChanged(enumValue);
                    }
                }
            }
        };
        
        // Only reached when the text-box shortcut was not taken. Since the shortcut covers
        // existing entities, this mostly leaves IsReadOnly false for new ones.
        if (propInfo.IsReadOnlyForExistingEntity)
        {
            attr.IsReadOnly = !viewmodel.IsNewlyCreatedEntity;
        }
        
        return attr;
    }
    
    /// <summary>
    /// Binds a property of type TEnum to the objects themselves, not to a name. Each item is shown
    /// by its translated token text. The user callback is wrapped so that a null selectItemChanged
    /// is a no-op.
    /// </summary>
    public static NorrorelFormField<TEnum> AddFieldComboboxStyleLookup<TViewModel, TEnum>(this NorrorelFormContext2<TViewModel> ctx,
	    NorrorelTranslateToken label,
	    Expression<Func<TViewModel, TEnum>> enumNameProperty, 
	    Expression<Func<IEnumerable<TEnum>>> enumList,
	    Func<TEnum, Task>? selectItemChanged = null,
	    NorrorelTranslateToken? watermarkToken = null,
	    bool allowNullInput = false) 
	    where TViewModel : class, INorrorelViewModel 
	    where TEnum : class, IHasTranslateToken
    {
	    // The empty state is drawn in its small size, unlike the string enum lookups, which use
	    // the default size.
	    var enumContext = GridContextBuilder.CreateComboBoxContext(enumList, null, x=>x.TranslateToken.TokenTranslatedValue)
		    .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState(null, EEmptyStatesViewSize.Small));
	    enumContext.WatermarkToken = watermarkToken;
	    var field = ctx.AddFieldLookupedit<TEnum>(label, enumNameProperty,
		    enumContext, DisplayWidth.M, !allowNullInput, async (enumValue) =>
		    {
			    if (selectItemChanged != null)
				    await selectItemChanged(enumValue);
		    })
		    .WithAllowNullInput(allowNullInput)
		    .WithHideClear(!allowNullInput);

	    return field;
    }
    
    /// <summary>
    /// Same as the view-model overload above, but for entity-bound form contexts. The edit lambda
    /// is passed without the extra boolean argument.
    /// </summary>
    public static NorrorelFormField<TEnum> AddFieldComboboxStyleLookup<TEntity, TEnum>(this NorrorelFormContext<TEntity> ctx,
	    NorrorelTranslateToken label,
	    Expression<Func<TEntity, TEnum>> enumNameProperty, 
	    Expression<Func<IEnumerable<TEnum>>> enumList,
	    Func<TEnum, Task>? selectItemChanged = null,
	    NorrorelTranslateToken? watermarkToken = null,
	    bool allowNullInput = false) 
	    where TEntity : class, IDomainObject 
	    where TEnum : class, IHasTranslateToken
    {
	    // Display text is the translated token value; no value member is given, matching the
	    // TEnum-typed binding.
	    var enumContext = GridContextBuilder.CreateComboBoxContext(enumList, null, x=>x.TranslateToken.TokenTranslatedValue)
		    .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState(null, EEmptyStatesViewSize.Small));
	    enumContext.WatermarkToken = watermarkToken;
	    var field = ctx.AddFieldLookupedit<TEnum>(label, enumNameProperty,
		    enumContext, DisplayWidth.M, async (enumValue) =>
		    {
			    if (selectItemChanged != null)
				    await selectItemChanged(enumValue);
		    })
		    .WithAllowNullInput(allowNullInput)
		    .WithHideClear(!allowNullInput);

	    return field;
    }
    
    /// <summary>
    /// Forwards to the expression overload below with the list wrapped in a lambda.
    /// </summary>
    public static NorrorelFormField<string> AddFieldEnumLookup<TEntity, TEnum>(this NorrorelFormContext<TEntity> ctx,
        IHasEntity<TEntity> viewmodel,
        NorrorelTranslateToken label, 
        Expression<Func<TEntity, string>> enumNameProperty, 
        IEnumerable<TEnum> enumList,
        NorrorelApiFunction functionToExecute,
        Func<TEnum, Task>? additionalOnSelectItemChanged = null,
        NorrorelTranslateToken? watermarkToken = null,
        bool allowNullInput = false)
        where TEntity : class, IDomainObject 
        where TEnum : NorrorelEnum =>
        AddFieldEnumLookup(ctx, viewmodel, label, enumNameProperty, () => enumList, functionToExecute,
            additionalOnSelectItemChanged, watermarkToken, allowNullInput);

    /// <summary>
    /// Entity-bound version of the enum lookup that runs an API function on the entity with the
    /// chosen enum value.
    /// </summary>
    public static NorrorelFormField<string> AddFieldEnumLookup<TEntity, TEnum>(this NorrorelFormContext<TEntity> ctx,
        IHasEntity<TEntity> viewmodel,
        NorrorelTranslateToken label, 
        Expression<Func<TEntity, string>> enumNameProperty, 
        Expression<Func<IEnumerable<TEnum>>> enumList,
        NorrorelApiFunction functionToExecute,
        Func<TEnum, Task>? additionalOnSelectItemChanged = null,
        NorrorelTranslateToken? watermarkToken = null,
        bool allowNullInput = false)
        where TEntity : class, IDomainObject 
        where TEnum : NorrorelEnum
    {
        Ensure.NotNull(viewmodel, nameof(viewmodel) + " != null");
        Ensure.NotNull(enumNameProperty, "foreignKeyIdProperty != null");

        // Here the full property path is used as the field name on TEntity, both for the metamodel
        // lookup and in the edit callback. For x => x.StatusName that is simply StatusName.
        var enumPropertyName = enumNameProperty.PropertyPath();

        var propInfo = NorrorelMetaModel.GetClassInfo(typeof(TEntity)).GetFieldInfo(enumPropertyName);
        var enumTypeName = propInfo.ForEnumField;

        // viewmodel is typed IHasEntity<TEntity>; the pattern checks the non-generic IHasEntity
        // view of it for IsNewlyCreatedEntity.
        if (propInfo.IsReadOnlyForExistingEntity && viewmodel is not IHasEntity { IsNewlyCreatedEntity: true })
        {
            if (enumTypeName == null)
                throw new NorrorelException(NorrorelExceptionCode.DomainException, "No EnumType found for " + enumPropertyName + ". Did you forget to set the [EnumNameField] attribute?");
                
            var attachedFormfield = new NorrorelFormField<string>(ctx, NorrorelFormFieldType.TextBox, label, enumTypeName + ".DisplayValue", DisplayWidth.M);
            attachedFormfield.IsReadOnly = true;
            attachedFormfield.IsOneWayBinding = true;
            ctx.FormFields.Add(attachedFormfield);
            return attachedFormfield;
        }
        
        var enumContext = GridContextBuilder.CreateComboBoxContext(enumList, null, x=>x.DisplayValue, x=> x.Name)
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
        enumContext.WatermarkToken = watermarkToken;
        
        var attr = ctx.AddFieldLookupedit<string>(label, enumNameProperty,
                enumContext, DisplayWidth.Auto)
            .WithAllowNullInput(allowNullInput)
            .WithHideClear(!allowNullInput);
        
        // Same flow as the view-model version: compare with the current value, resolve the enum,
        // then run the function and the extra callback under wait and busy indicators.
        attr.OnFieldUserEditing = async (enumName) =>
        {
            if (viewmodel?.Entity == null || (string) LambdaExtensions.GetPropertyValue(viewmodel.Entity, enumPropertyName) == enumName) return;

            var enumValue = NorrorelEnum.GetByName(typeof(TEnum), enumName) as TEnum;
            
            using ((viewmodel as ViewModelBase)?.WaitCursor.CreateWaitCursor())
            {
                // The view model is passed as INorrorelViewModel because the parameter type here
                // is only IHasEntity<TEntity>.
                using (new BusyIndicator(viewmodel as INorrorelViewModel))
                {
                    if (functionToExecute != null)
                    {
                        await ApiClient.ExecuteFunction(functionToExecute, viewmodel.Entity, new FunctionArgument().WithEnum(enumValue));
                    }

                    if (additionalOnSelectItemChanged != null) {
                        await additionalOnSelectItemChanged(enumValue);
                    }
                }
            }
        };
        
        // Same rule as the read-only shortcut above: editable only while the entity is newly
        // created.
        if (propInfo.IsReadOnlyForExistingEntity)
        {
            attr.IsReadOnly = !viewmodel.IsNewlyCreatedEntity;
        }
        
        return attr;
    }

    /// <summary>
    /// Forwards the plain list as a lambda to the overload below.
    /// </summary>
    public static NorrorelFormField<string> AddFieldEnumLookup<T, TEnum>(this NorrorelFormContext<T> ctx,
	    NorrorelTranslateToken label,
	    Expression<Func<T, string>> enumNameProperty,
	    IEnumerable<TEnum> enumList,
	    Func<string, Task> selectedItemChanged,
	    DisplayWidth displayWidth,
	    bool allowNullInput = false) where TEnum : NorrorelEnum =>
	    AddFieldEnumLookup(ctx, label, enumNameProperty, () => enumList, selectedItemChanged, displayWidth,
		    allowNullInput);
    
    /// <summary>
    /// Plain string enum lookup for entity-bound contexts; the callback receives the selected name
    /// and no API function is run.
    /// </summary>
    public static NorrorelFormField<string> AddFieldEnumLookup<T, TEnum>(this NorrorelFormContext<T> ctx,
        NorrorelTranslateToken label,
        Expression<Func<T, string>> enumNameProperty,
        Expression<Func<IEnumerable<TEnum>>> enumList,
        Func<string, Task> selectedItemChanged,
        DisplayWidth displayWidth,
        bool allowNullInput = false)
        where TEnum : NorrorelEnum
    {
        var enumContext = GridContextBuilder.CreateComboBoxContext(enumList, null, x => x.DisplayValue, x => x.Name)
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
        var attr = ctx.AddFieldLookupedit<string>(label, enumNameProperty,
                enumContext, displayWidth)
            .WithAllowNullInput(allowNullInput)
            .WithHideClear(!allowNullInput);

        attr.OnFieldUserEditing = selectedItemChanged;

        return attr;
    }
    
    /// <summary>
    /// Overload with a watermark that forwards the list as a lambda.
    /// </summary>
    public static NorrorelFormField<string> AddFieldEnumLookup<T, TEnum>(this NorrorelFormContext<T> ctx,
	    NorrorelTranslateToken label,
	    NorrorelTranslateToken watermarkToken,
	    Expression<Func<T, string>> enumNameProperty,
	    IEnumerable<TEnum> enumList,
	    Func<string, Task> selectedItemChanged,
	    DisplayWidth displayWidth,
	    bool allowNullInput = false) where TEnum : NorrorelEnum =>
	    AddFieldEnumLookup(ctx, label, watermarkToken, enumNameProperty, () => enumList, selectedItemChanged, displayWidth,
		    allowNullInput);
    
    /// <summary>
    /// The watermark goes on the field here, not on the grid context as in the overloads that run
    /// an API function.
    /// </summary>
    public static NorrorelFormField<string> AddFieldEnumLookup<T, TEnum>(this NorrorelFormContext<T> ctx,
	    NorrorelTranslateToken label,
	    NorrorelTranslateToken watermarkToken,
	    Expression<Func<T, string>> enumNameProperty,
	    Expression<Func<IEnumerable<TEnum>>> enumList,
	    Func<string, Task>? selectedItemChanged,
	    DisplayWidth displayWidth,
	    bool allowNullInput = false) where TEnum : NorrorelEnum
    {
	    var enumContext = GridContextBuilder.CreateComboBoxContext(enumList, null, x=>x.DisplayValue, x=> x.Name)
		    .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState());
	    var field = ctx.AddFieldLookupedit<string>(label, enumNameProperty,
		    enumContext, displayWidth)
		    .WithAllowNullInput(allowNullInput)
		    .WithHideClear(!allowNullInput);
	    
	    field.OnFieldUserEditing = selectedItemChanged;
	    field.WatermarkToken = watermarkToken;

	    return field;
    }
    

    /// <summary>
    /// Builds a lookup over a CLR enum rather than a NorrorelEnum. For a nullable enum type, values
    /// come from its underlying enum. Each value is paired with the translated text of a token
    /// named Enum_&lt;type name&gt;_&lt;value&gt;, created if missing with the value's ToString as
    /// default. For enum Shift, value Night gives token "Enum_Shift_Night" and default text
    /// "Night".
    /// </summary>
    public static NorrorelFormField<TEnum>
	    AddFieldEnumLookup<TContext, TEnum>(
		    this NorrorelFormContext<TContext> ctx,
		    NorrorelTranslateToken translateToken,
		    Expression<Func<TContext, TEnum>> enumNameProperty,
		    DisplayWidth displayWidth,
		    Func<TEnum, Task>? onFieldUserEdited = null)
    {
	    var customlookupDataProvider =
		    CreateSimpleLookupContext<TEnum, string>(
				    Enum.GetValues((Nullable.GetUnderlyingType(typeof(TEnum)) ?? typeof(TEnum))).Cast<TEnum>()
					    .Select(x =>
						    new SimpleLookupDto<TEnum, string>(x,
							    NorrorelTranslateToken.GetOrCreateToken($"Enum_{typeof(TEnum).Name}_{x}", false, 
								    new DefaultTranslationAttribute(x.ToString())).TokenTranslatedValue)));

	    // The lookup writes the SimpleLookupDto's Value into the property.
	    // WithIsOneWayBinding(false) makes the binding two-way, so the chosen value reaches the
	    // bound property.
	    return ctx.AddFieldLookupedit(translateToken, enumNameProperty, customlookupDataProvider,
		    displayWidth, onFieldUserEdited).WithIsOneWayBinding(false);
    }
    
    /// <summary>
    /// Makes a one-column lookup grid over display/value pairs. The column shows Display, cast to
    /// IComparable, with one star of width. The lookup shows Display and stores Value, both set by
    /// member name.
    /// </summary>
    public static NorrorelGridContext<SimpleLookupDto<TValue, TDisplay>>
	    CreateSimpleLookupContext<TValue, TDisplay>(IEnumerable<SimpleLookupDto<TValue, TDisplay>> entities) where TDisplay : IComparable
    {
	    var customGridContext = new NorrorelGridContext<SimpleLookupDto<TValue, TDisplay>>();
	    customGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Display as IComparable)
		    .WithWidthInStars(1);
	    customGridContext.Items = entities;

	    customGridContext.LookupDisplayMember = nameof(SimpleLookupDto<TValue, TDisplay>.Display);
	    customGridContext.LookupValueMember = nameof(SimpleLookupDto<TValue, TDisplay>.Value);

	    return customGridContext;
    }

    /// <summary>
    /// Builds a form context that assists the user in linking an entity to foreign key object.
    /// </summary>
    /// <param name="viewmodel">
    /// ViewModel that hosts our EditViewForm. This window needs to be refreshed when a new fk object is selected by the user.
    /// </param>
    /// <param name="owner">
    /// ViewModel that "owns" the given entity references.
    /// </param>> 
    /// <param name="foreignKeyObjectProperty">
    /// The entity's property that holds the foreign key id.
    /// </param>
    /// <param name="lookupItemList">
    /// The list of possible foreign key objects that we want to select from.
    /// </param>
    /// <param name="filter">
    /// Filters the possible foreign key objects to those that are valid to be selected.
    /// </param>
    /// <param name="additionalOnSelectItemChanged">
    /// A method that is executed when the user selects a new item.
    /// </param>
    /// <returns>NorrorelFormField</returns>
    /// <exception cref="Norrorel.Framework.Exceptions.NorrorelException"></exception>
    public static NorrorelFormField<TForeign>
        AddFieldForeignKeyLookup<TEntity, TForeign>(
            this NorrorelFormContext<TEntity> ctx,
            IHasEntity viewmodel,
            INorrorelViewModel owner,
            NorrorelFormFieldKey formFieldKey,
            Expression<Func<TEntity, TForeign>> foreignKeyObjectProperty,
            IEnumerable<TForeign> lookupItemList,
            NorrorelFilter<TForeign>? filter = null,
            NorrorelApiFunction? overridefunctionToExecute = null,
            Func<TForeign, Task>? additionalOnSelectItemChanged = null,
            bool synchronizeSingleSelectFromListWithLookupSelectedItem = false,
            bool disableSelectFromList = false,
            string? lookupDisplayMember = null,
            bool hideEditValueWhenNoPermission = false,
            bool setDefaultValue = false,
            IHasId? nullObject = null,
            bool hideSystemEntities = false)
        where TEntity : class
        where TForeign : class, IListObject =>
        AddFieldForeignKeyLookup(ctx, viewmodel, owner, formFieldKey, foreignKeyObjectProperty, () => lookupItemList,
            () => filter ?? new NorrorelFilter<TForeign>(), overridefunctionToExecute,
            additionalOnSelectItemChanged, synchronizeSingleSelectFromListWithLookupSelectedItem,
            disableSelectFromList, lookupDisplayMember, hideEditValueWhenNoPermission, setDefaultValue, nullObject, hideSystemEntities);

    /// <summary>
    /// Builds a form context that assists the user in linking an entity to foreign key object.
    /// </summary>
    /// <param name="viewmodel">
    /// ViewModel that hosts our EditViewForm. This window needs to be refreshed when a new fk object is selected by the user.
    /// </param>
    /// <param name="owner">
    /// ViewModel that "owns" the given entity references.
    /// </param>
    /// <param name="label">
    /// Label that identifies this combobox field on the user's screen.
    /// </param>
    /// <param name="foreignKeyObjectProperty">
    /// The entity's property that holds the foreign key id.
    /// </param>
    /// <param name="lookupItemList">
    /// The list of possible foreign key objects that we want to select from.
    /// </param>
    /// <param name="filter">
    /// Filters the possible foreign key objects to those that are valid to be selected.
    /// </param>
    /// <param name="additionalOnSelectItemChanged">
    /// A method that is executed when the user selects a new item.
    /// </param>
    /// <returns>NorrorelFormField</returns>
    public static NorrorelFormField<TForeign>
        AddFieldForeignKeyLookup<TEntity, TForeign>(
            this NorrorelFormContext<TEntity> ctx,
            IHasEntity viewmodel,
            INorrorelViewModel owner,
            NorrorelTranslateToken label,
            Expression<Func<TEntity, TForeign>> foreignKeyObjectProperty,
            IEnumerable<TForeign> lookupItemList,
            NorrorelFilter<TForeign>? filter = null,
            NorrorelApiFunction? overridefunctionToExecute = null,
            Func<TForeign, Task>? additionalOnSelectItemChanged = null,
            bool synchronizeSingleSelectFromListWithLookupSelectedItem = false,
            bool disableSelectFromList = false,
            string? lookupDisplayMember = null,
            bool hideEditValueWhenNoPermission = false,
            bool setDefaultValue = false,
            IHasId? nullObject = null,
            bool hideSystemEntities = false)
        where TEntity : class
        where TForeign : class, IListObject =>
        AddFieldForeignKeyLookup(ctx, viewmodel, owner, label, foreignKeyObjectProperty, () => lookupItemList,
            () => filter ?? new NorrorelFilter<TForeign>(), overridefunctionToExecute,
            additionalOnSelectItemChanged, synchronizeSingleSelectFromListWithLookupSelectedItem,
            disableSelectFromList, lookupDisplayMember, hideEditValueWhenNoPermission, setDefaultValue, nullObject, hideSystemEntities);

    /// <summary>
    /// Same as above, with the view model that hosts the form also acting as the owner.
    /// </summary>
    public static NorrorelFormField<TForeign>
        AddFieldForeignKeyLookup<TEntity, TForeign>(
            this NorrorelFormContext<TEntity> ctx,
            IHasEntity viewmodel,
            NorrorelTranslateToken label,
            Expression<Func<TEntity, TForeign>> foreignKeyObjectProperty,
            IEnumerable<TForeign> lookupItemList,
            NorrorelFilter<TForeign>? filter = null,
            NorrorelApiFunction? overridefunctionToExecute = null,
            Func<TForeign, Task>? additionalOnSelectItemChanged = null,
            bool synchronizeSingleSelectFromListWithLookupSelectedItem = false,
            bool disableSelectFromList = false)
        where TEntity : class
        where TForeign : class, IListObject =>
        AddFieldForeignKeyLookup(ctx, viewmodel, viewmodel as INorrorelViewModel, label, foreignKeyObjectProperty, lookupItemList,
            filter, overridefunctionToExecute, additionalOnSelectItemChanged,
            synchronizeSingleSelectFromListWithLookupSelectedItem, disableSelectFromList);

    /// <summary>
    /// Builds a form context that assists the user in linking an entity to foreign key object.
    /// The field's label is taken from the given form field key, which is also attached to the field.
    /// </summary>
    public static NorrorelFormField<TForeign>
        AddFieldForeignKeyLookup<TEntity, TForeign>(
            this NorrorelFormContext<TEntity> ctx,
            IHasEntity? viewmodel,
            INorrorelViewModel? owner,
            NorrorelFormFieldKey formFieldKey,
            Expression<Func<TEntity, TForeign>> foreignKeyObjectProperty,
            Expression<Func<IEnumerable<TForeign>>> lookupItemList,
            Expression<Func<INorrorelFilter>>? dynamicFilter = null,
            NorrorelApiFunction? overridefunctionToExecute = null,
            Func<TForeign, Task>? additionalOnSelectItemChanged = null,
            bool synchronizeSingleSelectFromListWithLookupSelectedItem = false,
            bool disableSelectFromList = false,
            string? lookupDisplayMember = null,
            bool hideEditValueWhenNoPermission = false,
            bool setDefaultValue = false,
            IHasId? nullObject = null,
            bool hideSystemEntities = false)
        where TEntity : class
        where TForeign : class, IListObject =>
        AddFieldForeignKeyLookup(ctx, viewmodel, owner, formFieldKey.TranslateToken, foreignKeyObjectProperty, lookupItemList,
            dynamicFilter, overridefunctionToExecute,
            additionalOnSelectItemChanged, synchronizeSingleSelectFromListWithLookupSelectedItem,
            disableSelectFromList, lookupDisplayMember, hideEditValueWhenNoPermission, setDefaultValue, nullObject, hideSystemEntities).WithKey(formFieldKey);
    
    /// <summary>
    /// Builds a form context that assists the user in linking an entity to foreign key object.
    /// </summary>
    /// <param name="viewmodel">
    /// ViewModel that hosts our EditViewForm. This window needs to be refreshed when a new fk object is selected by the user.
    /// </param>
    /// <param name="owner">
    /// ViewModel that "owns" the given entity references.
    /// </param>> 
    /// <param name="label">
    /// Label that identifies this combobox field on the user's screen.
    /// </param>
    /// <param name="foreignKeyObjectProperty">
    /// The entity's property that holds the foreign key id.
    /// </param>
    /// <param name="lookupItemList">
    /// The list of possible foreign key objects that we want to select from.
    /// </param>
    /// <param name="dynamicFilter">
    /// Filters the possible foreign key objects to those that are valid to be selected.
    /// </param>
    /// <param name="additionalOnSelectItemChanged">
    /// A method that is executed when the user selects a new item.
    /// </param>
    /// <returns>NorrorelFormField</returns>
    /// <exception cref="Norrorel.Framework.Exceptions.NorrorelException"></exception>
    public static NorrorelFormField<TForeign>
        AddFieldForeignKeyLookup<TEntity, TForeign>(
            this NorrorelFormContext<TEntity> ctx,
            IHasEntity? viewmodel,
            INorrorelViewModel? owner,
            NorrorelTranslateToken label,
            Expression<Func<TEntity, TForeign>> foreignKeyObjectProperty,
            Expression<Func<IEnumerable<TForeign>>> lookupItemList,
            Expression<Func<INorrorelFilter>>? dynamicFilter = null,
            NorrorelApiFunction? overridefunctionToExecute = null,
            Func<TForeign, Task>? additionalOnSelectItemChanged = null,
            bool synchronizeSingleSelectFromListWithLookupSelectedItem = false,
            bool disableSelectFromList = false,
            string? lookupDisplayMember = null,
            bool hideEditValueWhenNoPermission = false,
            bool setDefaultValue = false,
            IHasId? nullObject = null,
            bool hideSystemEntities = false,
            params string[] excludedHeaderTokenNames)
        where TEntity : class
        where TForeign : class, IListObject
    {
        // Entity-bound foreign-key lookup with owner, null object, permission and column options.
        // It follows the same flow as the view-model version above, with the differences noted
        // below.
        Ensure.NotNull(foreignKeyObjectProperty, "foreignKeyIdProperty != null");

        // The same early list evaluation as in the view-model overload; the items getter runs once
        // while the field is built.
        var baseFilteredItems = GetBaseFilteredItems(lookupItemList);
        // Only when the item type implements IPermissionNoneAllowed and the list is a
        // NorrorelObservableCollection is the list swapped for a live view holding only readable
        // items. Otherwise it is used unchanged.
        if (baseFilteredItems != null) lookupItemList = () => baseFilteredItems;

        var foreignKeyObjectPropertyPath = foreignKeyObjectProperty.PropertyPath();
        var hierarchy = foreignKeyObjectProperty.GetExpressionTree();
        // As above: the class that declares the foreign-key property comes from the step before
        // the last, or TEntity for a single-step lambda.
        var fkIdClassType = hierarchy.Last!.Previous?.Value.GetReturnType() ?? typeof(TEntity);
        var classInfo = NorrorelMetaModel.GetClassInfo(fkIdClassType);
        
        var fkObjectPropName = ((ExpressionTreeProperty)hierarchy.Last!.Value).PropertyInfo.Name;
        var fkObjectFieldInfo = classInfo?.GetFieldInfo(fkObjectPropName);
        var fkIdInfo = classInfo?.GetFkIdInfoForFkObject(fkObjectPropName);
        
        // Unlike the view-model overload, IsNewlyCreatedEntity is read directly from the
        // IHasEntity parameter. An existing entity with a read-only foreign-key id gets a one-way
        // text box showing the object's DisplayValue.
        if (viewmodel != null && fkIdInfo is { IsReadOnlyForExistingEntity: true } && !viewmodel.IsNewlyCreatedEntity)
        {
            var attachedFormfield = new NorrorelFormField<TForeign>(ctx, NorrorelFormFieldType.TextBox, label, $"{foreignKeyObjectPropertyPath}.DisplayValue", DisplayWidth.M);
            attachedFormfield.IsReadOnly = true;
            attachedFormfield.IsOneWayBinding = true;
            ctx.FormFields.Add(attachedFormfield);
            return attachedFormfield;
        }

        // Read permission is fixed at build time and captured by the empty-state callback, as in
        // the other overload.
        var domainType = NorrorelDomainType.GetByType<TForeign>();
        var hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(domainType, EntityPermission.Read);
        
        // This overload always creates a fresh lookup context; there is no custom-context path.
        var lookupCtx = GridContextBuilder.CreateLookupEditContext(lookupItemList)
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured((ctx,
                gridFiltersActive) => NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(
                    ctx,
                    gridFiltersActive,
                    hasReadPermissionForDomainType)));
        lookupCtx.SynchronizeSingleSelectFromListWithLookupSelectedItem =
            synchronizeSingleSelectFromListWithLookupSelectedItem;

        var functionToExecute =
            overridefunctionToExecute ??
            NorrorelApiFunction.SetForeignKey;

        // No value member, so the lookup works with the whole TForeign object, as the bound
        // property expects.
        lookupCtx.LookupValueMember = null;

        // An empty or null display member leaves the context's own default in place.
        if (lookupDisplayMember.IsNotNullOrEmpty())
            lookupCtx.LookupDisplayMember = lookupDisplayMember;

        // The wrapping overloads always pass a non-null filter lambda, so only direct callers
        // reach the empty static filter.
        if (dynamicFilter != null) {
	        lookupCtx.DynamicFixedFilter = dynamicFilter;
        }
        else {
	        lookupCtx.FixedFilter = new NorrorelFilter<TForeign>();
        }


        lookupCtx.HideEntitiesBlockedBySecurity = true;
        // These two flags pass the caller's choices on to the lookup context: whether the shown
        // value is hidden when the user lacks permission, and whether system entities are hidden.
        lookupCtx.HideLookupEditValueWhenNoPermission = hideEditValueWhenNoPermission;
        lookupCtx.HideSystemEntities = hideSystemEntities;

        // excludedHeaderTokenNames is a params array and is empty when none are given, so no
        // column is removed. The matches are copied with ToList before RemoveRange so the query is
        // not enumerating GridFields while it is changed.
        var gridFields = lookupCtx.GridFields
            .Where(x => excludedHeaderTokenNames.Contains(x.HeaderTokenName))
            .ToList();
        
        lookupCtx.GridFields.RemoveRange(gridFields);
        
        var formField = ctx.AddFieldLookupedit(label, foreignKeyObjectProperty, lookupCtx, DisplayWidth.Auto);
        formField.SetDefaultValue = setDefaultValue;
		
        // Only replaces the field's NullObject when one is given. Clearing the field then sends
        // that object's id instead of null.
        if (nullObject != null)
            formField.NullObject = nullObject;
        
        // Edit callback for this overload. Compared with the view-model version, it maps a cleared
        // value to the null object's id, refreshes a ViewModelBase after setting the key, and
        // locks the field while the extra callback runs.
        Func<TForeign, Task> onFieldUserEditing = async (fkObj) =>
        {
	        // A picked item is cast to IHasId for its id. A cleared field uses NullObject's id, or
	        // null when no null object is set.
	        var fkId = fkObj != null ? ((IHasId)fkObj).Id : formField.NullObject?.Id;
	        var entity = ctx.DynamicEntity?.Compile()?.Invoke();
	        // NorrorelApiFunction.Nothing turns off the server call but still lets the extra
	        // callback run.
	        if (entity != null && functionToExecute != NorrorelApiFunction.Nothing)
	        {
		        // Reference comparison: re-picking the instance already held returns early and
		        // skips the extra callback too.
		        if (TypeExtensions.GetNestedPropValue(entity, foreignKeyObjectPropertyPath) == (object?)fkObj)
			        return;

		        if (viewmodel != null)
		        {
			        using ((viewmodel as ViewModelBase)?.WaitCursor.CreateWaitCursor())
			        {
				        using (new BusyIndicator(viewmodel as INorrorelViewModel))
				        {
					        // After the key is set, a ViewModelBase view model is refreshed so the
					        // form shows the state of the updated entity.
					        await SetForeignKey(viewmodel, fkIdInfo?.FieldName, fkId, functionToExecute);
					        
					        (viewmodel as ViewModelBase)?.Refresh();
				        }
			        }
		        }
	        }

	        // The field is read-only while the extra callback is awaited, so the user cannot pick
	        // another item during it. It is set back to editable afterwards, whatever its
	        // read-only state was before.
	        if (additionalOnSelectItemChanged != null) {
		        formField.IsReadOnly = true;
		        await additionalOnSelectItemChanged(fkObj);
		        formField.IsReadOnly = false;
	        }
        };
        formField.OnFieldUserEditing = onFieldUserEditing;

        if (!disableSelectFromList) {
            Func<IEnumerable<TForeign>>? itemsFunc = null;
            if (lookupItemList != null)
                itemsFunc = lookupItemList.Compile();
            // Unlike AddSelectFromListSingle, the dialog is opened for the owner view model and
            // also gets the hide-system-entities flag and the excluded columns. It calls the local
            // callback in a specific way, described below.
            lookupCtx.SelectFromListCommand = CommandBuilder.CreateAsync(
                async () => {
                    IList<TForeign>? items = null;
                    if (itemsFunc != null)
                        items = itemsFunc()?.ToList();

                    var fixedFilter = lookupCtx.DynamicFixedFilter;
                    // The dialog receives the same column exclusions as the lookup grid, so both
                    // views show the same columns.
                    var result = await CommonDialogs.SelectFromListSingle(owner, fixedFilter, items, hideSystemEntities, excludedHeaderTokenNames);
                    if (result != null)
                    {
                        if (lookupCtx.SynchronizeSingleSelectFromListWithLookupSelectedItem)
                            lookupCtx.SelectedItem = result;
                        else
                        {
                            // The field's handler is removed while the dialog's choice is applied,
                            // so any edit raised on the field during that time does not run the
                            // callback a second time. finally puts it back even when the call
                            // throws.
                            formField.OnFieldUserEditing = null;
                            try
                            {
                                await onFieldUserEditing(result);
                            }
                            finally
                            {
                                formField.OnFieldUserEditing = onFieldUserEditing;
                            }
                        }
                    }
                });
        }

        // Same read-only rule as the view-model overload: a read-only object field or id field
        // makes the lookup editable only for new entities.
        if (viewmodel != null)
        {
            if(fkObjectFieldInfo?.IsReadOnlyForExistingEntity == true || fkIdInfo?.IsReadOnlyForExistingEntity == true)
                formField.IsReadOnly = !viewmodel.IsNewlyCreatedEntity;
        }

        return formField;
    }

    /// <summary>
    /// Writes a foreign-key id onto the view model's entity. It quietly does nothing without an
    /// entity or a field name. A null fkId is sent as is, which clears the key.
    /// </summary>
    private static async Task SetForeignKey(IHasEntity viewModel, string? fieldName, int? fkId, NorrorelApiFunction? overrideFunctionToExecute = null)
    {
       var entity = viewModel.Entity;
       if (entity == null || string.IsNullOrEmpty(fieldName))
           return;

       // Callers in this class pass a function already defaulted to SetForeignKey; the fallback
       // here covers a null argument.
       var functionToExecute = overrideFunctionToExecute ?? NorrorelApiFunction.SetForeignKey;
       
       // Only the default SetForeignKey on an entity with client-side business logic runs locally
       // as a shared function; any override always goes to the API. The cast requires the view
       // model to implement ICanExecuteSharedFunction, or it throws.
       if(functionToExecute == NorrorelApiFunction.SetForeignKey && entity is IUsesClientSideBusinessLogic)
       {
           // The shared function gets the field name first and the id second; the API call below
           // gets them in the opposite order.
           await ((ICanExecuteSharedFunction)viewModel).ExecuteSharedFunction(SharedFunction.SetForeignKey, entity, new FunctionArgument()
               .WithString(fieldName)
               .WithInt(fkId));
       }
       else
       {
           await ApiClient.ExecuteFunction(functionToExecute, entity, new FunctionArgument()
               .WithInt(fkId)
               .WithString(fieldName));
       }
    }
    
    /// <summary>
    /// Forwards with the static filter wrapped in a lambda; a null filter gives a lambda that
    /// returns null.
    /// </summary>
    public static NorrorelFormField<TForeign> AddFieldBlobForeignKeyLookup<TEntity, TForeign>(
        this NorrorelFormContext<TEntity> ctx,
        EditViewModelBase<TEntity> viewModel,
        NorrorelTranslateToken label,
        Expression<Func<TEntity, TForeign>> foreignKeyObjectProperty,
        Expression<Func<IEnumerable<TForeign>>> lookupItemList,
        NorrorelApiFunction functionToExecute,
        NorrorelFilter<TForeign>? filter = null,
        Func<TForeign, Task>? additionalOnSelectItemChanged = null)
        where TEntity : class, IDomainObject, new()
        where TForeign : class, IListObject, new() =>
        AddFieldBlobForeignKeyLookup(ctx, viewModel, label, foreignKeyObjectProperty, lookupItemList,  
            functionToExecute, () => filter, additionalOnSelectItemChanged);
    
    /// <summary>
    /// Foreign-key lookup that sets the key through a caller-chosen function run by the view model,
    /// not through SetForeignKey.
    /// </summary>
    public static NorrorelFormField<TForeign> AddFieldBlobForeignKeyLookup<TEntity, TForeign>(
        this NorrorelFormContext<TEntity> ctx,
        EditViewModelBase<TEntity> viewModel,
        NorrorelTranslateToken label,
        Expression<Func<TEntity, TForeign>> foreignKeyObjectProperty,
        Expression<Func<IEnumerable<TForeign>>> lookupItemList,
        NorrorelApiFunction functionToExecute,
        Expression<Func<INorrorelFilter>>? dynamicFilter = null,
        Func<TForeign, Task>? additionalOnSelectItemChanged = null)
        where TEntity : class, IDomainObject, new()
        where TForeign : class, IListObject, new()
    {
        // The metamodel is queried with the declaring type of the last property in the expression,
        // not with TEntity, so nested paths resolve against the class that owns the property.
        // fkIdInfo is not null-checked and must exist.
        var foreignKeyPropInfo = foreignKeyObjectProperty.PropertyInfo();
        var propInfo = NorrorelMetaModel.GetClassInfo(foreignKeyPropInfo.DeclaringType);
        var fkIdInfo = propInfo.GetFkIdInfoForFkObject(foreignKeyPropInfo.Name);

        // Passes Nothing, so the built-in key setting and its unchanged-value check are skipped.
        // Every pick, including re-picking the current item, runs only the extra callback. The
        // view model is both host and owner, and the field is read-only while the function runs.
        var formField = AddFieldForeignKeyLookup(ctx, viewModel, viewModel, label, foreignKeyObjectProperty,
            lookupItemList, dynamicFilter,
            NorrorelApiFunction.Nothing,
            additionalOnSelectItemChanged: async (selectedForeignKeyObject) => {

                // The function gets the id field name first, then the picked object's id. A
                // cleared value, or an object that is not IHasId, sends null.
                await viewModel.ExecuteFunction(functionToExecute,
                    new FunctionArgument().WithString(fkIdInfo.FieldName)
                        .WithInt((selectedForeignKeyObject as IHasId)?.Id));
            });
        return formField;
    }
    
    /// <summary>
    /// Adds the required product master lookup. With Nothing as the function, no key is set here;
    /// the caller's onProductMasterSelected does all the work. The method is async only because of
    /// the API fetch in the second branch.
    /// </summary>
    public static async Task<NorrorelFormField<ListProductMaster>> AddProductMasterSelectionField<TViewModel, TEntity>(
        this NorrorelFormContext2<TViewModel> ctx,
        TViewModel viewModel,
        Expression<Func<TViewModel, ListProductMaster>> propertyBinding,
        Func<ListProductMaster, Task> onProductMasterSelected,
        NorrorelFilter<ListProductMaster>? listItemsFilter = null)
        where TViewModel : ViewModelBase, IHasEntity<TEntity>, IHasVersionLinkedToProduct
        where TEntity : class, IDomainObject
    {
        // A view model that supplies its own ProductMasters is bound to that collection lazily, so
        // the lookup follows later changes to it.
        if (viewModel is IHasProductMasters hasProductMasters)
        {
            var masterField = ctx.AddFieldForeignKeyLookup<TViewModel, TEntity, ListProductMaster>(viewModel, 
                BestmixToken.Field_Product,
                propertyBinding,
                () => hasProductMasters.ProductMasters,
                () => listItemsFilter, 
                overridefunctionToExecute: NorrorelApiFunction.Nothing,
                additionalOnSelectItemChanged: onProductMasterSelected);
            masterField.DisplayWidth = DisplayWidth.XXL;
            masterField.IsRequired = true;
            masterField.HideClear = true;
            masterField.AllowNullInput = false;
            return masterField;
        }

        // Otherwise every ListProductMaster is fetched once from the API and only the readable
        // ones are kept. That list is fixed at build time and passes through the plain-list
        // overload.
        var items = await ApiClient.GetListObjects<ListProductMaster>(null);
        var itemsWithReadPermission = items.Where(x => x.HasReadPermission).ToList();
        var field = ctx.AddFieldForeignKeyLookup<TViewModel, TEntity, ListProductMaster>(viewModel, 
            BestmixToken.Field_Product,
            propertyBinding,
            itemsWithReadPermission,
            listItemsFilter, 
            overridefunctionToExecute: NorrorelApiFunction.Nothing,
            additionalOnSelectItemChanged: onProductMasterSelected);
        // Both branches end with the same settings: extra-wide, required, no clear button and no
        // empty value, so a master must always be chosen.
        field.DisplayWidth = DisplayWidth.XXL;
        field.IsRequired = true;
        field.HideClear = true;
        field.AllowNullInput = false;
        return field;
    }

    /// <summary>
    /// Adds the product version lookup. The items and the filter are read lazily from the view
    /// model, so they follow the currently chosen master. The grid uses the version columns below
    /// and shows the Version member in the field.
    /// </summary>
    public static NorrorelFormField<ListProduct> AddProductVersionSelectionField<TViewModel, TEntity>(
        this NorrorelFormContext2<TViewModel> ctx,
        TViewModel viewModel,
        Func<ListProduct, Task> onProductVersionSelected)
        where TViewModel : ViewModelBase, IHasEntity<TEntity>, IHasVersionLinkedToProduct
        where TEntity : class, IDomainObject
    {
        var field = ctx.AddFieldForeignKeyLookup<TViewModel, TEntity, ListProduct>(viewModel, BestmixToken.Field_ProductVersion, 
            versionModel => versionModel.Product,
            () => viewModel.ProductsFromMaster,
            () => viewModel.ProductsFilter,  
            overridefunctionToExecute: NorrorelApiFunction.Nothing,
            additionalOnSelectItemChanged: onProductVersionSelected,
            customContext: CreateProductVersionGridContext(),
            displayMember: x => x.Version);

        // DisplayWidth is set twice; the later S assignment is the one in effect.
        field.DisplayWidth = DisplayWidth.XXL;
        field.IsRequired = true;
        field.HideClear = true;
        field.DisplayWidth = DisplayWidth.S;
        field.AllowNullInput = false;
        // Read-only state is worked out on demand from the view model, not fixed when the field is
        // built.
        field.DynamicIsReadOnly = () => viewModel.IsVersionSelectionReadOnly;

        return field;
    }

    /// <returns>
    /// Field 1: Product Master
    /// Field 2: Product Version
    /// </returns>
    public static async Task<(NorrorelFormField<ListProductMaster> masterField, NorrorelFormField<ListProduct> versionField)> 
        AddGenericProductSelectionFields<TViewModel, TEntity>(
        this NorrorelFormContext2<TViewModel> ctx,
        TViewModel viewModel,
        Expression<Func<TViewModel, ListProductMaster>> productMasterBinding,
        Func<ListProductMaster, Task> onProductMasterSelected,
        Func<ListProduct, Task> onProductVersionSelected,
        NorrorelFilter<ListProductMaster>? productMasterFilter = null)
        where TViewModel : ViewModelBase, IHasEntity<TEntity>, IHasVersionLinkedToProduct
        where TEntity : class, IDomainObject
    {
        // The master field is added before the version field, which fixes their order on the form.
        // The version field's items come from the view model, which the master selection callback
        // is expected to update.
        var productMasterField = await ctx.AddProductMasterSelectionField<TViewModel, TEntity>(viewModel, productMasterBinding, onProductMasterSelected, productMasterFilter);
        var productVersionField = ctx.AddProductVersionSelectionField<TViewModel, TEntity>(viewModel, onProductVersionSelected);
        return (productMasterField, productVersionField);
    }

    /// <summary>
    /// Column layout for the product version lookup. The status column is only added when
    /// application services exist and the application settings enable statuses, and it starts
    /// hidden.
    /// </summary>
    public static NorrorelGridContext<ListProduct> CreateProductVersionGridContext()
    {
        var gridContext = new NorrorelGridContext<ListProduct>();
        
        gridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);

        // The null check lets this context be built even when no application services are set up;
        // the status column is then left out.
        if (ViewModelBase.ApplicationServices != null && (new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext).UseStatuses))
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }
                
        gridContext.AddFieldCheckBox(BestmixToken.Field_ActiveVersion, x => x.ActiveVersion);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, x => x.VersionInformationText);
        gridContext.AddFieldDate(BestmixToken.Field_ValidFrom, x => x.ValidFromLocal);
        gridContext.AddFieldDate(BestmixToken.Field_ValidTill, x => x.ValidTillLocal);
        gridContext.AddFieldDate(NorrorelTranslateToken.Field_CreatedOn, x => x.CreatedOnLocalTime);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_CreatedBy, x => x.CreatedByUserName);
        return gridContext;
    }

    /// <summary>
    /// Returns a filtered view of the lookup items that only shows items with read permission.
    /// </summary>
    /// <param name="lookupItemList"></param>
    /// <typeparam name="TForeign"></typeparam>
    /// <returns></returns>
    private static NorrorelObservableFilteredCollection<TForeign>? GetBaseFilteredItems<TForeign>(
        Expression<Func<IEnumerable<TForeign>>> lookupItemList) where TForeign : class, IListObject
    {
        // Invokes the list expression once. The type test is on TForeign itself, not on each item.
        // The filter casts every item to ISecurityItem, so such item types must implement it.
        var itemList = lookupItemList.Compile()?.Invoke();
        if (itemList != null && typeof(IPermissionNoneAllowed).IsAssignableFrom(typeof(TForeign)))
        {
	        // Lists that are not NorrorelObservableCollection are not filtered by permission here.
	        if (itemList is NorrorelObservableCollection<TForeign> itemCollection)
		        return new NorrorelObservableFilteredCollection<TForeign>( 
			        new NorrorelFilter<TForeign>(x => ((ISecurityItem)x).HasReadPermission, NorrorelFilterOperator.Equal, true), 
			        itemCollection); 
        }

        // A null return tells callers to keep their original list expression unchanged.
        return null;
    }
}
