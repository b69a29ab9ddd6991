/*
 * Edits and classifies the GHS (hazard) data of an ingredient as one part of an ingredient edit
 * screen. OnInitialized builds the classifier, the result grid and the classify command, and
 * OnAfterEntityOpen clones Entity.GhsCasValues into GhsCasValuesCopy and builds the form and the
 * mixture grid over that copy. Grid and form edits change only the copy, and SyncGhsValuesToEntity
 * then rebuilds Entity.GhsCasValues from it. For mixtures the copy always ends in one blank row,
 * which AddNewLineMixture adds back after each change. ExecuteClassify checks the input, runs the
 * classifier and writes the returned library ids to Entity.GhsLibraries.EntityIds, which the
 * result grid shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Exess;
using Bestmix.Business.Helpers.Exess.Dto;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Cloning;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

/// <summary>
/// Operates on the Ingredient supplied by the edit base class, and holds per-entity view state that
/// OnAfterEntityOpen resets each time an entity is opened.
/// </summary>
public class IngredientGhsViewModel :
    EditViewModelPartBase<Ingredient>
{
    /// <summary>
    /// Starts true so the classification label shows before any entity state is known.
    /// </summary>
    private bool _showClassificationLabel = true;
    private IngredientClassifier _ingredientClassifier = null!;
    private INorrorelFormContext _ghsFormContext= null!;
    private ICommand _ghsClassifyCommand = null!;
    private INorrorelGridContext _ghsClassificationContext = null!;
    private NorrorelGridContext<GhsCasValue> _ghsMixtureContext = null!;
    private IControlUserSetting _mixtureGridSplitterUserSettings = null!;
    private IControlUserSetting _mixtureGridUserSettings = null!;
    private bool _isGhsTypeComponent;
    private NorrorelTranslateToken _classifyErrorMessage = null!;
    /// <summary>
    /// Set by ExecuteClassify and cleared on entity open or type change; while false, both cell
    /// decorators return nothing and the result grid stays in the Empty state.
    /// </summary>
    private bool _classifyButtonIsClicked;
    /// <summary>
    /// Working copy edited by the mixture grid; Entity.GhsCasValues is only rewritten from it by
    /// SyncGhsValuesToEntity.
    /// </summary>
    private GhsCasValueCollection _ghsCasValuesCopy = null!;

    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_Ghs;
    /// <summary>
    /// Null when the parent view model is of another type, because of the as-cast.
    /// </summary>
    public IngredientEditViewModel IngredientEditViewModel => ParentViewModel as IngredientEditViewModel;

    #region Property Database connected
    
    public INorrorelFormContext GhsFormContext
    {
        get => _ghsFormContext;
        set => SetPropertyValue(ref _ghsFormContext, value);
    }

    public ICommand GhsClassifyCommand
    {
        get => _ghsClassifyCommand;
        set => SetPropertyValue(ref _ghsClassifyCommand, value);
    }

    public INorrorelGridContext GhsClassificationContext
    {
        get => _ghsClassificationContext;
        private set => SetPropertyValue(ref _ghsClassificationContext, value);
    }

    public NorrorelGridContext<GhsCasValue> GhsMixtureContext
    {
        get => _ghsMixtureContext;
        private set => SetPropertyValue(ref _ghsMixtureContext, value);
    }

    public IControlUserSetting MixtureGridSplitterUserSettings
    {
        get => _mixtureGridSplitterUserSettings;
        set => SetPropertyValue(ref _mixtureGridSplitterUserSettings, value);
    }

    public IControlUserSetting MixtureGridUserSettings
    {
        get => _mixtureGridUserSettings;
        set => SetPropertyValue(ref _mixtureGridUserSettings, value);
    }

    public bool IsGhsTypeComponent
    {
        get => _isGhsTypeComponent;
        set => SetPropertyValue(ref _isGhsTypeComponent, value);
    }

    public NorrorelTranslateToken ClassifyErrorMessage
    {
        get => _classifyErrorMessage;
        set => SetPropertyValue(ref _classifyErrorMessage, value);
    }

    public bool ClassifyButtonIsClicked
    {
        get => _classifyButtonIsClicked;
        set => SetPropertyValue(ref _classifyButtonIsClicked, value);
    }

    public bool ShowClassificationLabel
    {
        get => _showClassificationLabel;
        set => SetPropertyValue(ref _showClassificationLabel, value);
    }

    #endregion

    public bool HasClassifyPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_GhsClassify);
    public GhsCasValueCollection GhsCasValuesCopy
    {
        get => _ghsCasValuesCopy;
        set => SetPropertyValue(ref _ghsCasValuesCopy, value);
    }

    /// <summary>
    /// The result grid reads Entity.GhsLibraries.ListObjects through a lambda, so it always shows
    /// the current entity's libraries rather than a snapshot taken here.
    /// </summary>
    public override Task OnInitialized()
    {
        _ingredientClassifier = new IngredientClassifier(this, ClientContext);

        GhsClassificationContext = CommonGridContexts.CreateGridContextForEntityIdBlobCollection(() => Entity.GhsLibraries.ListObjects, Entity.GhsLibraries.DomainType.ListObjectType)
            .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineResultCtxCurrentEmptyStateCallback, EEmptyStatesViewSize.Normal)
                .WithPropertiesForState(NorrorelViewEmptyState.Empty.Name, NorrorelTranslateToken.NoGridItems, NorrorelTranslateToken.Empty)
                .WithPropertiesForState(NorrorelViewEmptyState.NoResults.Name, NorrorelTranslateToken.NoResults, NorrorelTranslateToken.Empty));

        GhsClassifyCommand = CommandBuilder.CreateAsync(ExecuteClassify, null);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Picks the empty-state message of the result grid: NoResults only after classify was clicked
    /// and either filters are active or no library ids came back, otherwise Empty. For example,
    /// before any click it is Empty; after a classify that returned zero ids it is NoResults.
    /// </summary>
    protected virtual void DetermineResultCtxCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (ctx.EmptyStatesManager.HoldCurrentState)
            return;

        if (ClassifyButtonIsClicked)
        {
            if (gridFiltersActive 
                || !Entity.GhsLibraries.EntityIds.Any())
            {
                // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }
        }

        ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
    }

    /// <summary>
    /// The clone must come before CreateGhsMixtureContext, which adds the trailing blank row to the
    /// copy and binds the grid to it. The label is shown only when the entity has no stored library
    /// ids yet.
    /// </summary>
    protected override Task OnAfterEntityOpen()
    {
        MixtureGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_Ghs_MixtureGrid);
        MixtureGridSplitterUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_Ghs_MixtureGridSplitter);

        GhsCasValuesCopy = NorrorelCloner.Clone(Entity.GhsCasValues);

        CreateAndSetGhsFormContext();
        CreateGhsMixtureContext();

        ClassifyButtonIsClicked = false;
        ShowClassificationLabel = !Entity.GhsLibraries.EntityIds.Any();

        ClassifyErrorMessage = null;

        return Task.CompletedTask;
    }

    /// <summary>
    /// SetIsGhsTypeComponent runs first so the CAS field's dynamic visibility and required state
    /// match the entity when the form is built. That field appears and is required only for the
    /// Component type, and its edits go through OnGhsComponentCasValueChanged.
    /// </summary>
    private void CreateAndSetGhsFormContext()
    {
        SetIsGhsTypeComponent();

        var ghsFormContext = new NorrorelFormContext<Ingredient>(null)
        {
            Entity = Entity
        };

        ghsFormContext.AddFieldMultiLanguage(BestmixToken.Field_GhsDescription, x => x.GhsDescription, displayWidth: DisplayWidth.Percent100);

        ghsFormContext.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type
            , x => x.GhsType.Name
            , BestmixIngredientGhsType.GetAll()
            , ChangeGhsType
            , DisplayWidth.Percent50);

        ghsFormContext.AddFieldText(BestmixToken.Field_CasNumber, x => x.GhsComponentCasValue, displayWidth: DisplayWidth.Percent50, onFieldUserEdited: OnGhsComponentCasValueChanged)
            .WithIndentation(25)
            .WithDynamicIsVisible(() => IsGhsTypeComponent)
            .WithDynamicIsRequired(() => IsGhsTypeComponent)
            .WithShowFailureIndicator(false);

        ghsFormContext.AddFieldEnumLookup(BestmixToken.Field_PhysicalState, x => x.GhsPhysicalState.Name, BestmixGhsPhysicalState.GetAll(), ChangeGhsPhysicalState, DisplayWidth.Percent50);

        ghsFormContext.AddFieldText(BestmixToken.Field_EGNumber, x => x.GhsEgNumber, displayWidth: DisplayWidth.NormalText).WithMaxLength(50);
        ghsFormContext.AddFieldText(BestmixToken.Field_EUIDnumber, x => x.GhsEuIdNumber, displayWidth: DisplayWidth.NormalText).WithMaxLength(50);

        GhsFormContext = ghsFormContext;
    }

    private void SetIsGhsTypeComponent()
    {
        // The null-conditional gives false when there is no entity.
        IsGhsTypeComponent = Entity?.GhsTypeName == BestmixIngredientGhsType.Component.Name;
    }

    /// <summary>
    /// After the API call, clears everything tied to the old type: the copy, the component CAS, the
    /// error text, the click flag and the classification result. AddNewLineMixture and
    /// SyncGhsValuesToEntity both read Entity.GhsType, so they run last; for a Mixture the emptied
    /// copy gets one blank row, and for a Component the entity gets a single entry with a null CAS
    /// number.
    /// </summary>
    private async Task ChangeGhsType(string arg)
    {
        await ExecuteFunction(ApiFunction.SetGhsTypeName, Entity
            , new FunctionArgument().WithEnum(BestmixIngredientGhsType.GetByName(arg)));

        GhsCasValuesCopy.RemoveAll();
        Entity.GhsComponentCasValue = null;
        ClassifyErrorMessage = null;
        ShowClassificationLabel = true;
        ClassifyButtonIsClicked = false;

        Entity.GhsLibraries.EntityIds.RemoveAll();

        SetIsGhsTypeComponent();
        AddNewLineMixture();
        SyncGhsValuesToEntity();
    }

    private async Task ChangeGhsPhysicalState(string arg)
    {
        await ExecuteFunction(ApiFunction.SetGhsPhysicalStateName, Entity
            , new FunctionArgument().WithEnum(BestmixGhsPhysicalState.GetByName(arg)));
    }


    /// <summary>
    /// Setting NoValidationRequired keeps the form from flagging the field while typing;
    /// ExecuteClassify sets it back to false when the CAS number is missing.
    /// </summary>
    private Task OnGhsComponentCasValueChanged(string arg)
    {
        SyncGhsValuesToEntity();

        GhsFormContext.NoValidationRequired = true;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Flags are set before validation so the decorators and empty-state callback react even when
    /// classification stops early. Each early return and each classifier error clears the library
    /// ids, so the grid never shows results for input that failed.
    /// </summary>
    private async Task ExecuteClassify()
    {
        // Disposing the indicator at the end of the using block also covers the early returns.
        using (new BusyIndicator(this, new ICanBeBusy[] { GhsClassificationContext }))
        {
            ShowClassificationLabel = false;
            ClassifyErrorMessage = null;
            ClassifyButtonIsClicked = true;

            if (IsGhsTypeComponent)
            {
                if (Entity.GhsComponentCasValue == null)
                {
                    GhsFormContext.NoValidationRequired = false;
                    GhsFormContext.CalculateValidity(true);

                    ClassifyErrorMessage = NorrorelTranslateToken.FillInCasNumber; 
                    Entity.GhsLibraries.EntityIds.RemoveAll();
                    return;
                }
            }
            else
            {
                if (!CheckMixtureGridCorrect())
                {
                    ClassifyErrorMessage = NorrorelTranslateToken.FillInCasNumberAndConcentration;
                    Entity.GhsLibraries.EntityIds.RemoveAll();
                    // Flipping ToggleValidation changes no data; it is the property passed as
                    // colprops to both cell decorators, so each row's CAS and concentration cells
                    // are redecorated.
                    GhsCasValuesCopy.ForEach(x => x.ToggleValidation = !x.ToggleValidation);
                    return;
                }
            }

            var classifyIngredientArg = new ClassifyIngredientArg(Entity, new ApplicationSettings(ClientContext));
            var classifyResult = await _ingredientClassifier.Classify(classifyIngredientArg);

            var errors = classifyResult.ClassifyErrors.GetErrors();
            // Errors are written to a log and offered to the user; the current hazard entries are
            // cleared in that case.
            if (errors.Any())
            {
                Entity.GhsLibraries.EntityIds.RemoveAll();
                ClassificationErrorFrontendLogHelper.WriteToLogFileAndShowOpenLogFileDialog(this, "ClassifyIngredientErrors", errors);
                ShowClassificationLabel = true;
                return;
            }

            ShowClassificationLabel = false;

            // Replaces the whole collection with a new observable one built from the classifier's
            // ids.
            Entity.GhsLibraries.EntityIds = new NorrorelObservableCollection<int>(classifyResult.GhsLibraryIds);

            // Warnings do not block the result; they are only written to a log file named with the
            // current local time.
            if (classifyResult.ClassifyErrors.ExessWarnings != null)
            {
                File.WriteAllLines(LogFileHelper.GetLogFilePath("ClassifyIngredientWarnings", NorrorelDateTime.UtcNow.ToLocalTime()), classifyResult.ClassifyErrors.ExessWarnings);
            }
        }
    }

    /// <summary>
    /// Relies on the mixture's trailing blank row and on rows keeping their order. For example,
    /// [A,1],[B,2],[blank] passes; [A,1],[A,2],[blank] fails on the duplicate CAS; a copy holding
    /// only [blank] fails because no filled rows remain.
    /// </summary>
    private bool CheckMixtureGridCorrect()
    {
        // check laatste row, die mag leeg zijn, anders is mixture ingredient incorrect
        var lastEntry = GhsCasValuesCopy[GhsCasValuesCopy.Count - 1];
        if (lastEntry.CasNumber != null || lastEntry.Concentration != null)
            return false;

        // eerste n-1 rows moeten compleet zijn met Cas en Concentration
        var rows = GhsCasValuesCopy.Take(GhsCasValuesCopy.Count - 1).ToArray();
        if (rows.Length < 1)
            return false;

        if (!rows.All(x => x.CasNumber != null && x.Concentration != null))
            return false;

        // en CasNumbers moeten uniek zijn
        var caseNumbers = rows.Select(x => x.CasNumber);
        if (caseNumbers.Distinct().Count() != rows.Length)
            return false;
        return true;
    }

    /// <summary>
    /// Marks CAS cells only after classify was clicked. The trailing row is skipped when there are
    /// more rows, but a lone row is still marked. A missing CAS gets a red cell with a required
    /// icon, and a CAS that occurs more than once gets a red cell without an icon, on every row
    /// holding it.
    /// </summary>
    private NorrorelGridCellDecoration GhsCasValuesCellCasNumberDecorator(RowCellValue<GhsCasValue> arg)
    {
        if (!ClassifyButtonIsClicked)
            return null;

        var row = arg.CurrentRow;
        if (GhsCasValuesCopy.IndexOf(row) == GhsCasValuesCopy.Count - 1 && GhsCasValuesCopy.Count > 1)
            return null;

        if (row.CasNumber == null)
        {
            return new NorrorelGridCellDecoration(NorrorelImage.Cancel, BestmixToken.Field_Required, isRowError: false)
            {
                BackgroundColor = BestmixColor.LightRed
            };
        }
        
        if (GhsCasValuesCopy.Count(x => x.CasNumber == row.CasNumber) > 1)
        {
            return new NorrorelGridCellDecoration()
            {
                BackgroundColor = BestmixColor.LightRed
            };
        }

        return null;
    }

    /// <summary>
    /// Same rules as the CAS decorator without the duplicate check: only a missing concentration is
    /// marked.
    /// </summary>
    private NorrorelGridCellDecoration GhsCasValuesCellConcentrationDecorator(RowCellValue<GhsCasValue> arg)
    {
        if (!ClassifyButtonIsClicked)
            return null;

        var row = arg.CurrentRow;
        if (GhsCasValuesCopy.IndexOf(row) == GhsCasValuesCopy.Count - 1 && GhsCasValuesCopy.Count > 1)
            return null;

        if (row.Concentration == null)
        {
            return new NorrorelGridCellDecoration(NorrorelImage.Cancel, BestmixToken.Field_Required, isRowError: false)
            {
                BackgroundColor = BestmixColor.LightRed
            };
        }
        
        return null;
    }

    /// <summary>
    /// AddNewLineMixture runs first so a Mixture grid opens with its blank input row. DynamicItems
    /// returns the current copy each time, and sorting is off so the blank row stays last, which
    /// CheckMixtureGridCorrect and the decorators assume when they check positions.
    /// </summary>
    private void CreateGhsMixtureContext()
    {
        AddNewLineMixture();

        Expression<Func<GhsCasValue, object>>[] colprops = [x => x.ToggleValidation];

        var ghsMixtureContext = new NorrorelGridContext<GhsCasValue>
        {
            ShowAutoFilterRow = false
        };

        ghsMixtureContext.AddFieldText(BestmixToken.Field_CasNumber, x => x.CasNumber, true, OnGridMixtureCasNumberCellEdited)
            .WithDecorator(GhsCasValuesCellCasNumberDecorator, colprops);

        ghsMixtureContext.AddFieldNumeric(BestmixToken.Field_Concentration, x => x.Concentration, true, 2, OnGridMixtureConcentrationCellEdited)
            .WithDecorator(GhsCasValuesCellConcentrationDecorator, colprops);

        // Delete key and context menu remove the current row after confirmation, gated by
        // HasAccessRead.
        ghsMixtureContext.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_RemoveCasNumberValue, NorrorelImage.Delete, CommandBuilder.CreateAsync(async o => await RemoveMixtureValue((GhsCasValue) ghsMixtureContext.CurrentItem), null, Key.Delete), () => HasAccessRead)
        };

        ghsMixtureContext.UserSettings = MixtureGridUserSettings;

        ghsMixtureContext.AllowSorting = false;
        ghsMixtureContext.DynamicItems = () => GhsCasValuesCopy;

        GhsMixtureContext = ghsMixtureContext;
    }

    /// <summary>
    /// Fully blank rows are ignored, which keeps the trailing input row in place. A row with only a
    /// concentration shows an empty CAS in the confirmation text.
    /// </summary>
    private Task RemoveMixtureValue(GhsCasValue valueToRemove)
    {
        if (valueToRemove.CasNumber == null && valueToRemove.Concentration == null)
        {
            return Task.CompletedTask;
        }

        var doAction = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_IngredientRemoveCasNumberValue.WithParams(valueToRemove.CasNumber ?? ""), BestmixToken.MsgBox_IngredientRemoveCasNumberValueTitle, MsgBoxButton.YesNo, image: MsgBoxImage.QuestionBlue);
        if (doAction == false)
            return Task.CompletedTask;

        GhsCasValuesCopy.Remove(valueToRemove);
        SyncGhsValuesToEntity();

        return Task.CompletedTask;
    }

    /// <summary>
    /// A row is offered for removal only when clearing the CAS leaves it fully blank; No restores
    /// the old CAS text and Yes drops the row. Clearing the CAS of a row that still has a
    /// concentration keeps the row, but sync leaves it out of the entity. Afterwards a blank
    /// trailing row is ensured, all cells are redecorated and the entity is rebuilt.
    /// </summary>
    private Task OnGridMixtureCasNumberCellEdited(RowCellValue rowcell)
    {
        var row = (GhsCasValue)rowcell.CurrentRow;
        if (row.CasNumber == null)
        {
            if (row.Concentration == null)
            {
                var doAction = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_IngredientRemoveCasNumberValue.WithParams(rowcell.OldCellValue.ToString()!), BestmixToken.MsgBox_IngredientRemoveCasNumberValueTitle, MsgBoxButton.YesNo, image: MsgBoxImage.QuestionBlue);

                if (doAction == false)
                {
                    row.CasNumber = rowcell.OldCellValue.ToString()!;
                }
                else
                {
                    GhsCasValuesCopy.Remove(row);
                }
            }
        }

        AddNewLineMixture();
        GhsCasValuesCopy.ForEach(x => x.ToggleValidation = !x.ToggleValidation);
        SyncGhsValuesToEntity();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Mirrors the CAS handler for the concentration column. On No the old value is restored as a
    /// double when it already is one, and through GetInt otherwise.
    /// </summary>
    private Task OnGridMixtureConcentrationCellEdited(RowCellValue rowcell)
    {
        var row = (GhsCasValue)rowcell.CurrentRow;
        if (row.CasNumber == null)
        {
            if (row.Concentration == null)
            {
                var doAction = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_IngredientRemoveCasNumberValue.WithParams(""), BestmixToken.MsgBox_IngredientRemoveCasNumberValueTitle, MsgBoxButton.YesNo, image: MsgBoxImage.QuestionBlue);

                if (doAction == false)
                {
                    row.Concentration = rowcell.OldCellValue is double oldConcentration
                        ? oldConcentration
                        : rowcell.OldCellValue.GetInt();
                }
                else
                {
                    GhsCasValuesCopy.Remove(row);
                }
            }
        }
        
        AddNewLineMixture();
        GhsCasValuesCopy.ForEach(x => x.ToggleValidation = !x.ToggleValidation);
        SyncGhsValuesToEntity();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Rebuilds Entity.GhsCasValues from scratch. For a Mixture, rows without a CAS number are
    /// dropped, including the trailing blank row and rows holding only a concentration. For a
    /// Component there is exactly one entry carrying GhsComponentCasValue, and for any other type
    /// the list stays empty.
    /// </summary>
    private void SyncGhsValuesToEntity()
    {
        Entity.GhsCasValues.Clear();
        if (Entity.GhsType == BestmixIngredientGhsType.Mixture)
        {
            Entity.GhsCasValues.AddRange(GhsCasValuesCopy.Where(x => x.CasNumber != null));
        }
        else if (Entity.GhsType == BestmixIngredientGhsType.Component)
        {
            Entity.GhsCasValues.Add(new GhsCasValue
            {
                CasNumber = Entity.GhsComponentCasValue
            });
        }
    }

    /// <summary>
    /// Keeps the rule that a Mixture copy ends in exactly one blank row. An empty copy gets a blank
    /// row with Sequence 0 and nothing more; if the last row has a CAS or a concentration, a blank
    /// row follows with the next sequence, so a filled row at Sequence 2 gets a blank row at
    /// Sequence 3.
    /// </summary>
    private void AddNewLineMixture()
    {
        if (Entity.GhsType != BestmixIngredientGhsType.Mixture)
            return;

        if (!GhsCasValuesCopy.Any())
        {
            GhsCasValuesCopy.Add(new GhsCasValue
            {
                Sequence = 0,
            });
        }

        var last = GhsCasValuesCopy.Last();
        if (last.CasNumber != null || last.Concentration != null)
        {
            GhsCasValuesCopy.Add(new GhsCasValue
            {
                Sequence = GhsCasValuesCopy.Last().Sequence + 1
            });
        }
    }
}
