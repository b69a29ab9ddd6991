/*
 * Edits the measure values of an entity with measures through a grid, an add button with a search
 * flyout, and a remove command on the grid's context menu. OnInitialized must run before the
 * button or grid is used, because it builds the unit converter, seeds the set of added measure ids
 * from the entity, and only then creates the button and grid context. Adding a measure appends a
 * MeasureValue row and records its id in that set. Removing asks for confirmation and calls an API
 * function to check whether the measures are referenced. It then either drops the rows and their
 * ids together, or writes a log file naming the blocking recipes and products.
 */
namespace Bestmix.Frontend.ViewModels.Main;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.HasMeasures;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

public class MeasuresViewModel<THasMeasures>
    : EditViewModelPartBase<THasMeasures>
    where THasMeasures : class, IDomainObject, IHasMeasures
{
    /// <summary>
    /// Decimal places for the weight column, read from the user setting, or 4 when the setting is
    /// absent.
    /// </summary>
    private readonly int _compositionDecimals;

    private readonly NorrorelTranslateToken _removeMeasuresToken;

    /// <summary>
    /// Assigned only in OnInitialized, which must run before any weight edit reaches
    /// OnWeightChanged.
    /// </summary>
    private UnitConverterWeightOrVolumeOrOther _unitConverter;
    /// <summary>
    /// Measure ids present in Entity.MeasureValues; the add handler and RemoveMeasures keep it in
    /// step with that list.
    /// </summary>
    private HashSet<int> _addedMeasureIds;

    /// <summary>
    /// isEditable decides whether the weight column can be edited and whether the remove command
    /// can execute.
    /// </summary>
    public MeasuresViewModel(bool showMeasuresInformation, bool isEditable = true)
    {
        ShowMeasuresInformation = showMeasuresInformation;
        IsEditable = isEditable;
        var compositionDecimals = UserSettingsService.Data.GetValueForKey(
            UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        // The stored setting is JSON, so a stored "2" gives 2 decimals.
        _compositionDecimals = compositionDecimals == null ? 4 : JsonExtensions.FromJson<int>(compositionDecimals);
        // One label serves as the remove menu button's text and as the title of both message
        // boxes.
        _removeMeasuresToken = BestmixToken.Button_RemoveEntities.WithParamsToLower(
            BestmixDomainType.Measure.TranslateToken);
    }

    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Measure.TranslateTokenPlural;
    public bool IsEditable { get; }

    public bool ShowMeasuresInformation { get; }

    public NorrorelMenuItemCollection Buttons
    {
        get;
        // SetProperty raises change notification, so a bound view picks up the collection replaced
        // in OnInitialized.
        private set => this.SetProperty(ref field, value, nameof(Buttons));
    }

    public INorrorelGridContext Context
    {
        get;
        private set => this.SetProperty(ref field, value, nameof(Context));
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        var unitConverter =
            await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(
                new BestmixSharedBusinessServices(SharedBusinessServices));
        _unitConverter = unitConverter;

        // Reset on each initialization from the loaded entity, so ids from an earlier load do not
        // block adding measures again.
        _addedMeasureIds = [.. Entity.MeasureValues.Select(x => x.MeasureId)];

        Buttons = new NorrorelMenuItemCollection { CreatePlusButton() };
        Context = CreateContext();
    }

    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        var selectFlyout =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListMeasure>();
        // Only entities that implement IHasLiquidRecipe with LiquidRecipe false get a filter
        // hiding measures with a volume unit; all others see every measure.
        if (Entity is IHasLiquidRecipe { LiquidRecipe: false })
        {
            selectFlyout.Filter = new NorrorelFilter<ListMeasure>(x => x.Unit.DomainSubTypeName,
                NorrorelFilterOperator.NotEqualTo,
                BestmixUnitType.VolumeUnit.Name);
        }
        selectFlyout.EntitiesSelected +=
            (_, args) =>
            {
                var measureIds = args.Entities.Select(x => x.Id);
                foreach (var measureId in measureIds)
                {
                    // Ids already added in this session are skipped, so selecting the same measure
                    // twice from the flyout never creates a duplicate measure value. The set
                    // starts with the entity's existing measures, so those are covered too.
                    if (!_addedMeasureIds.Contains(measureId))
                    {
                        Entity.MeasureValues.Add(new MeasureValue
                        {
                            MeasureId = measureId
                        });
                        _addedMeasureIds.Add(measureId);
                    }
                }
            };

        return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddMeasure, selectFlyout);
    }

    private NorrorelGridContext<MeasureValue> CreateContext()
    {
        var context = new NorrorelGridContext<MeasureValue>();
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Measure.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Measure.Description);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Measure.ExtendedDescription)
            .WithIsVisible(false);
        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Measure.Unit.Description);

        // The grid shows and edits VisualWeight, the value in the user's unit system;
        // OnWeightChanged derives the stored base-unit Weight from it.
        context.AddFieldNumeric(BestmixToken.Field_Weight, x => x.VisualWeight, IsEditable, _compositionDecimals,
                OnWeightChanged);
        // The list is read through a delegate, so rows added to or removed from
        // Entity.MeasureValues appear without rebuilding the context.
        context.DynamicItems = () => Entity.MeasureValues;
        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
                new NorrorelMenuButton(_removeMeasuresToken, NorrorelImage.Delete,
                        CommandBuilder.CreateAsync(RemoveMeasures, () => IsEditable, Key.Delete))
        };
        context.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Common_MeasuresGrid);
        return context;
    }

    private Task OnWeightChanged(RowCellValue rowCellValue)
    {
        // The context is typed for MeasureValue, so the edited row casts to it.
        var measureValue = (MeasureValue)rowCellValue.CurrentRow;
        // Weight holds the base-unit value while VisualWeight keeps what the user typed.
        measureValue.Weight =
            _unitConverter.ConvertWeightOrVolumeOrOtherFromUnitSystemToBase(measureValue.VisualWeight, measureValue);

        return Task.CompletedTask;
    }

    private async Task RemoveMeasures()
    {
        // The selection is copied into a new list so the removal loop does not iterate the grid's
        // own selection collection.
        var measuresToRemove = ((IList<MeasureValue>)Context.SelectedItems).ToList();
        // With nothing selected the method returns without showing a dialog.
        if (measuresToRemove.Any())
        {
            var result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedMeasures,
                _removeMeasuresToken,
                MsgBoxButton.YesNo, MsgBoxImage.Question);
            // A missing dialog result counts as No.
            if (result.GetValueOrDefault())
            {
                // All selected measure ids go in one argument with the entity's typed id, so a
                // single server call checks them together.
                var argument = new FunctionArgument().WithIntList(measuresToRemove.Select(x => x.MeasureId))
                    .WithTypedId(Entity.GetTypedId());
                var checkMeasuresResultJson = (await ApiClient.ExecuteFunction(
                    ApiFunction.CheckMeasuresRelationsForMaterial, Entity,
                    argument)).Result.Json;
                var checkMeasuresResult = JsonExtensions.FromJson<CheckMeasuresReferencesResult>(checkMeasuresResultJson)!;
                // Removal is all or nothing: if the check fails, no selected measure is removed,
                // including unreferenced ones.
                if (!checkMeasuresResult.Success)
                {
                    Log(checkMeasuresResult.Logs!);
                }
                else
                {
                    foreach (var measureValue in measuresToRemove)
                    {
                        Entity.MeasureValues.Remove(measureValue);
                        // Dropping the id lets the same measure be added again through the flyout.
                        _addedMeasureIds.Remove(measureValue.MeasureId);
                    }

                    // Clears the selection, which still points at rows that are no longer in the
                    // list.
                    Context.ResetSelectedItem();
                }
            }
        }
    }

    /// <summary>
    /// Writes the blocking references to a log file whose path comes from LogFileHelper with the
    /// current local time, then offers to open that file.
    /// </summary>
    private void Log(List<CheckMeasuresReferencesLog> logs)
    {
        var filePath = LogFileHelper.GetLogFilePath("RemoveMeasures",
            NorrorelDateTime.UtcNow.ToLocalTime());
        // The header is two translated sentences on one line, followed by one block per blocked
        // measure.
        var message = $"{BestmixToken.MsgBox_YouCannotRemoveTheMeasures.TokenTranslatedValue} " +
                      $"{BestmixToken.MsgBox_FollowingMeasuresCannotBeRemoved.TokenTranslatedValue}\n";
        foreach (var log in logs)
        {
            var measure = ApiClient.ListObjectCache.Get<ListMeasure>(log.MeasureId);
            // Only recipe and product blockers are written; typed ids of any other domain type are
            // left out of the message.
            message += CreateEntityLogs<ListRecipe>(measure, log.BlockingEntityTypedIds);
            message += CreateEntityLogs<ListProduct>(measure, log.BlockingEntityTypedIds);
        }

        // WriteAllText replaces any existing file at that path.
        File.WriteAllText(filePath, message);
        if (DialogProvider.ShowMessageBox(this,
                $"{BestmixToken.MsgBox_YouCannotRemoveTheMeasures.TokenTranslatedValue}\n{BestmixToken.MsgBox_DoYouWantToOpenTheLogFile.TokenTranslatedValue}"
                    .AsToken(), _removeMeasuresToken, MsgBoxButton.YesNo, MsgBoxImage.Info).GetValueOrDefault())
        {
            NorrorelProcess.Start(filePath);
        }
    }

    /// <summary>
    /// Keeps the blocking typed ids whose domain type name matches T, then writes a heading and one
    /// tab-indented line per entity. For example, ids [Recipe 5, Product 7, Recipe 9] with T as
    /// ListRecipe give a heading plus lines for 5 and 9, and no match gives an empty string.
    /// </summary>
    private string CreateEntityLogs<T>(ListMeasure blockedMeasure,
        List<NorrorelTypedId> blockingEntityIds)
        where T : class, IListObject
    {
        var message = string.Empty;
        var domainTypeName = NorrorelDomainType.GetByType(typeof(T)).Name;
        var ids = blockingEntityIds.Where(x => x.DomainTypeName == domainTypeName).Select(x => x.Id).ToList();
        if (ids.Count != 0)
        {
            message += $"{BestmixToken.MsgBox_MeasureUsedIn.WithParams(blockedMeasure.DisplayValue,
                domainTypeName.ToLower()).TokenTranslatedValue}\n";
            foreach (var id in ids)
            {
                // Display names come from the client's list object cache instead of a separate
                // server call.
                var entity = ApiClient.ListObjectCache.Get<T>(id);
                message += $"\t- {entity.DisplayValue}\n";
            }

            message += "\n";
        }

        return message;
    }
}
