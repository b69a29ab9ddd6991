/*
 * Builds the grids for this configuration editor and keeps its functional permission checkboxes
 * consistent. The material evaluation grid edits minimum, maximum and constraint type per
 * ingredient. Each edit is sent to a shared function, and minimum/maximum cells get an error icon
 * when the minimum exceeds the maximum. The overview grid reuses the audit grid with some columns
 * dropped. Permission rows are built from the entity's custom values; editing one pushes its value
 * down to child rows, recomputes parent rows from their children, then updates required
 * permissions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Configurations;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Main;

public sealed partial class ConfigurationEditViewModel : EditViewModelBase<Configuration>, IHasTabIndexValidation
{
    /// <summary>
    /// Returns a grid context whose minimum and maximum columns share one edit handler and one
    /// decorator, told apart by the property name passed in; numberOfDecimals sets the precision of
    /// both numeric columns.
    /// </summary>
    private NorrorelGridContext<MaterialEvaluationIngredient> CreateMaterialEvaluationGridContext(int numberOfDecimals)
    {
        var ctx = new NorrorelGridContext<MaterialEvaluationIngredient>();

        // This array of the two constraint properties is handed to both decorators together with
        // the decorator function.
        Expression<Func<MaterialEvaluationIngredient, object>>[] nonVisibleFields = [
            x => x.VisualMinimum,
            x => x.VisualMaximum,
        ];

        ctx.AddFieldLabel( NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code );
        ctx.AddFieldLabel( NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText );
        ctx.AddFieldLabel( NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText ).WithIsVisible( false );
        ctx.AddFieldLabel( BestmixToken.Field_Customer, x => x.Ingredient.CustomerDescription );
        ctx.AddFieldNumeric( BestmixToken.Field_Minimum, x => x.VisualMinimum, true, numberOfDecimals, arg => SetMaterialConstraintValue( arg, nameof(MaterialEvaluationIngredient.VisualMinimum) ) )
           .WithDecorator<MaterialEvaluationIngredient>( x => MinMaxConstraintsDecorator( x, nameof(MaterialEvaluationIngredient.VisualMinimum) ), nonVisibleFields );
        ctx.AddFieldNumeric( BestmixToken.Field_Maximum, x => x.VisualMaximum, true, numberOfDecimals, arg => SetMaterialConstraintValue( arg, nameof(MaterialEvaluationIngredient.VisualMaximum) ) )
           .WithDecorator<MaterialEvaluationIngredient>( x => MinMaxConstraintsDecorator( x, nameof(MaterialEvaluationIngredient.VisualMaximum) ), nonVisibleFields );
        ctx.AddFieldComboboxStyleLookup( NorrorelTranslateToken.Field_Type, x => x.TranslatedMaterialType, TranslatedMaterialEvaluationConstraintTypes, (row, constraint) => ConstraintTypeChanged( row, constraint ), false );
        var actionRemove = BestmixToken.Button_RemoveEntities.WithParams( BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization() );
        // Removal runs on the Delete key or from the context menu. The selection is cleared
        // afterwards, so the grid no longer holds the removed rows as selected.
        var removeMaterialEvaluationIngredientsObjectCollectionCommand = CommandBuilder.CreateAsync( async o =>
        {
            await EntityIdBlobCollectionHelper.RemoveFromCollection( this, BestmixDomainType.Ingredient, ApiFunction.RemoveIdsFromMaterialEvaluationIngredientsObjectCollection, ctx.SelectedItems );
            ctx.SelectedItems.Clear();
        }, null, Key.Delete, ModifierKeys.None, true );
        // The menu button takes HasAccessUpdate through a lambda, so the current value is read
        // each time instead of once here.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection( [ new NorrorelMenuButton( actionRemove, NorrorelImage.Delete, removeMaterialEvaluationIngredientsObjectCollectionCommand, () => HasAccessUpdate, false ) ] );
        // The collection is captured once when the context is built. DynamicItems keeps returning
        // this same reference, or null when Entity or Settings was null at that moment, even if
        // Settings is replaced later.
        var materialIngredientCollection = Entity?.Settings?.MaterialEvaluationIngredientCollection;
        ctx.DynamicItems = () => materialIngredientCollection;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting( UserSettingKey.Configuration_Edit_SelectionGrid );
        return ctx;
    }

    private async Task<INorrorelGridContext> CreateOverviewGridContext()
    {
        // The last argument is the negation of ShouldShowBlockedEntitiesForMainGridCtx.
        var overviewGridContext = await CreateOverviewGridContextWithAudit( () => MainDomainObjectCollection.ListObjects, MainDomainObjectCollection.DomainType, ApiFunction.RemoveIdsFromMainObjectCollection, true, false, !ShouldShowBlockedEntitiesForMainGridCtx );
        var fieldsToRemove = new List<string>( [
            NorrorelTranslateToken.Field_Folder.Name,
            NorrorelTranslateToken.Field_Type.Name,
            BestmixToken.Field_CompositionState.Name,
            BestmixToken.Field_AsSubrecipe.Name,
            BestmixToken.Field_ReportCustomer.Name,
        ] );
        // Columns are matched by their token name, so every column carrying one of these tokens is
        // removed.
        overviewGridContext.GridFields.RemoveAll( x => fieldsToRemove.Contains( x.Token.Name ) );
        // Every DateTime column shows the full date and time.
        overviewGridContext.GridFields.Where( x => x.FieldType == NorrorelGridFieldType.DateTime ).ForEach( x => x.ShowFullDateTime = true );
        return overviewGridContext;
    }

    private Task ConstraintTypeChanged( MaterialEvaluationIngredient row, BestmixFormulaMaterialConstraintType constraintType )
    {
        // Sends the material id and the constraint type's Name as arguments; the row object itself
        // is not passed.
        return ExecuteSharedFunction( SharedFunction.SetConstraintType, Entity, new FunctionArgument().WithInt( row.MaterialId ).WithString( constraintType.Name ) );
    }

    private static NorrorelGridCellDecoration MinMaxConstraintsDecorator( RowCellValue rowCellValue, string propertyName )
    {
        var row = (MaterialEvaluationIngredient) rowCellValue.CurrentRow;
        var minimum = row.VisualMinimum;
        var maximum = row.VisualMaximum;
        NorrorelGridCellDecoration decoration = new();

        // A tolerance of 0.000001 avoids flagging values that differ only by rounding. For
        // example, min 5.0000005 and max 5 gives 4.9999995 > 5, which is false, so no icon
        // appears; min 5.1 and max 5 is flagged. If either value is null, nothing is flagged.
        if( minimum.HasValue && maximum.HasValue && minimum - 0.000001 > maximum )
        {
            // Only the column being decorated gets its own message, so both cells show an icon,
            // each with different text.
            if( propertyName == nameof(row.VisualMinimum) )
            {
                decoration.Icons.Add( new NorrorelGridIcon( NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum ) );
            }

            if( propertyName == nameof(row.VisualMaximum) )
            {
                decoration.Icons.Add( new NorrorelGridIcon( NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum ) );
            }
        }

        return decoration;
    }

    private async Task SetMaterialConstraintValue( RowCellValue rowCellValue, string nameOfProperty )
    {
        // The value is null when the cell was cleared or does not hold a double, and that null is
        // forwarded as is.
        var newValue = rowCellValue.CellValue as double?;
        var row = rowCellValue.CurrentRow as MaterialEvaluationIngredient;
        // The absolute/relative flag comes from the row's material type, so the shared function
        // receives it alongside the row id and the property name.
        var isAbsolute = row.MaterialType.IsAbsoluteConstraint();
        var callArg = new MaterialEvaluationValueArg( row.Id, nameOfProperty, newValue, isAbsolute );
        await ExecuteSharedFunction( SharedFunction.SetMaterialEvaluationIngredientConstraint, callArg );
    }

    /// <summary>
    /// Inittriggers an update of all permissions which are linked to the edited permission.
    /// </summary>
    private async Task FunctionalPermissionEdited( RowCellValue arg )
    {
        // No asynchronous work happens here; all of the following steps run synchronously.
        await Task.CompletedTask;
        var permissionRow = (FunctionPermission) arg.CurrentRow;
        // Order matters: the edited row is reported first, then child and parent rows are synced
        // from its new value, and required permissions are handled last.
        FunctionalPermissionValueChanged( permissionRow );

        UpdateChildAndParentPermissions( permissionRow );
        UpdateRequiredPermissions( permissionRow, recursive: true );
    }

    /// <summary>
    /// Updates all child permissions and parent permissions.
    /// </summary>
    /// <param name="permissionRow">The row with the permission.</param>
    private void UpdateChildAndParentPermissions( FunctionPermission permissionRow )
    {
        UpdateChildPermissions( permissionRow );

        // Parent recomputation runs only for permissions that declare a parent; children are
        // always processed.
        if( permissionRow.Enum.ParentFunctionPermissionName != null )
        {
            UpdateParentPermission( permissionRow );
        }
    }

    /// <summary>
    /// Propagates the allowed value of the given permission to child permissions.
    /// </summary>
    /// <param name="permissionRow">The permission to check for child permissions</param>
    private void UpdateChildPermissions( FunctionPermission permissionRow )
    {
        // Collects two levels only: the direct children, then each child's own children. For
        // example, if A has children B and C and B has child D, the lists are [B,C], [D] and []
        // for C. Deeper descendants are not reached.
        var allLinkedPermissions = new List<List<NorrorelFunctionPermission>>();
        var linkedPermissions = NorrorelFunctionPermission.GetChildPermissions( permissionRow.Enum );

        if( linkedPermissions.Any() )
        {
            allLinkedPermissions.Add( linkedPermissions );
            allLinkedPermissions.AddRange( linkedPermissions.Select( childPermission => NorrorelFunctionPermission.GetChildPermissions( childPermission ) ) );
        }

        allLinkedPermissions.ForEach( listOfChildFunctionPermission =>
        {
            FunctionalPermissions.Where( p => listOfChildFunctionPermission.Contains( p.Enum ) ).ForEach( x =>
            {
                // A child whose required permission is present in the grid and not allowed keeps
                // its current value. The return inside the lambda skips only that row.
                var requiredPermissionEnum = NorrorelFunctionPermission.GetRequiredFunctionPermission( x.Enum );

                if( requiredPermissionEnum != null )
                {
                    var requiredPermission = FunctionalPermissions.FirstOrDefault( p => requiredPermissionEnum.Name == p.Enum.Name );

                    if( requiredPermission != null && !requiredPermission.Allowed )
                    {
                        return;
                    }
                }

                // The child simply copies the edited row's value, whether it was allowed or
                // denied.
                x.Allowed = permissionRow.Allowed;
                FunctionalPermissionValueChanged( x );
            } );
        } );
    }

    /// <summary>
    /// Updates the parent permission of the given permission based on its child permissions. If the child permissions are checked, the parent permission is also checked.
    /// </summary>
    /// <param name="permissionRow">The permission to check for parent permissions</param>
    private void UpdateParentPermission( FunctionPermission permissionRow )
    {
        var parentPermission = NorrorelFunctionPermission.GetByName( permissionRow.Enum.ParentFunctionPermissionName );
        var linkedPermissions = NorrorelFunctionPermission.GetChildPermissions( parentPermission );
        // If the parent has no row in the grid, nothing changes and the upward recursion stops.
        var parent = FunctionalPermissions.FirstOrDefault( p => p.PermissionName == parentPermission.Name );

        if( parent != null )
        {
            // The parent is allowed when any of its children in the grid is allowed. For example,
            // if A has children B and C, unchecking B while C is still checked leaves A checked;
            // unchecking both unchecks A.
            parent.Allowed = FunctionalPermissions.Where( p => linkedPermissions.Contains( p.Enum ) ).Any( p => p.Allowed );
            FunctionalPermissionValueChanged( parent );

            if( parent.Enum.ParentFunctionPermissionName != null )
            {
                // Recurses up the chain so grandparents are recomputed from their now-updated
                // children.
                UpdateParentPermission( parent );
            }
        }
    }

    private List<FunctionPermission> FetchFunctionalPermissions()
    {
        var allPermissions = new List<FunctionPermission>();

        // Builds one row per custom value of the entity's selections, using the token name and the
        // boolean value.
        foreach( var cv in Entity.Selections.CustomValueCollection )
        {
            allPermissions.Add( new FunctionPermission
            {
                PermissionName = cv.TokenName,
                Allowed = cv.Value
            } );
        }

        // Keeps only rows that have a category, have Mode None, and either have no domain type or
        // one the user can navigate to.
        var filteredPermissions = allPermissions.Where( x => x.Enum.PermissionCategory != FunctionPermissionCategory.None &&
                                                             x.Enum.Mode == ApiFunctionPermissionMode.None &&
                                                             (x.Enum.DomainType == null || Permissions.HasNavigateFeature( x.Enum.DomainType ))
        ).ToList();

        // Gathers the distinct names of permissions required by the rows that were kept.
        var requiredPermissionNames = filteredPermissions
            .Where( x => x.Enum.RequiresFunctionPermissionName.IsNotNullOrEmpty() )
            .Select( x => x.Enum.RequiresFunctionPermissionName )
            .ToHashSet();
        var existingPermissionNames = filteredPermissions
            .Select( p => p.PermissionName )
            .ToHashSet();

        // Required permissions that were filtered out are added back so the required-permission
        // checks can find them. The added rows are not filtered themselves, and their own
        // requirements are not followed.
        foreach( var requiredFunction in requiredPermissionNames )
        {
            if( !existingPermissionNames.Contains( requiredFunction ) )
            {
                // First throws InvalidOperationException when no custom value carries the required
                // name.
                var customValue = Entity.Selections.CustomValueCollection.First( cv => cv.TokenName == requiredFunction );
                filteredPermissions.Add( new FunctionPermission
                {
                    PermissionName = customValue.TokenName,
                    Allowed = customValue.Value
                } );
            }
        }

        return filteredPermissions;
    }

    private IList _visibleFunctionPermissions;
    public IList VisibleFunctionPermissions
    {
        get => _visibleFunctionPermissions;
        set
        {
            // Uses the static Equals, so assigning the same instance or another null does nothing.
            // Unless the list type overrides Equals, changing the contents of the current list and
            // assigning it again raises no notification.
            if( Equals( _visibleFunctionPermissions, value ) )
            {
                return;
            }

            _visibleFunctionPermissions = value;
            OnPropertyChanged();
        }
    }
}
