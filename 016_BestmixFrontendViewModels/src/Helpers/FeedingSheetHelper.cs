/*
 * Builds the feeding-sheet part of a ration form: a lookup for the feeding-sheet parameter plus
 * From, Till and Step numeric fields. The lookup's choices come from the API parameter list,
 * narrowed to the ids the caller supplies. Range edits go through an API function when a working
 * copy exists and through a shared function otherwise. After a parameter change, and once when the
 * form is built, the parameter's unit postfix and the range fields' decimals are refreshed from
 * the entity. The caller's field list is filled here and captured by the parameter callback, so
 * those refreshes reach the same three fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class FeedingSheetHelper
{
    /// <summary>
    /// The caller's range-field list is appended to, not replaced. The parameter callback captures
    /// that same list, so later refreshes format whatever fields it holds at that time.
    /// </summary>
    public static async Task CreateFeedingSheetParameterRangeContext<TViewModel>(bool hasWorkingCopy, NorrorelFormContext2<TViewModel> ctx, TViewModel viewModel, Ration entity, List<NorrorelFormField<double?>> feedingSheetParameterRangeFields, Action? changed, HashSet<int> filteredParameterIds)
        where TViewModel : ViewModelBase, IHasEntity<Ration>
    {
        var feedingSheetParameters = await viewModel.ApiClient
            .GetListObjects<ListParameter>();

        // Only parameters whose Id is in filteredParameterIds remain, so an empty set leaves the
        // lookup with no choices.
        var feedingSheetParameterList = feedingSheetParameters
            .Where(p => filteredParameterIds.Contains(p.Id))
            .ToList();

        // The variable is declared before it is assigned so the callback below can capture it. The
        // callback runs only after a selection, by which time the assignment has finished.
        NorrorelFormField<ListParameter>? feedingSheetParameterField = null;
        // With a working copy the lookup is bound to ApiFunction.SetFeedingSheetParameter,
        // otherwise to Nothing. The callback itself always runs the shared function.
        feedingSheetParameterField = ctx.AddFieldForeignKeyLookup<TViewModel, Ration, ListParameter>(
                viewModel, NorrorelTranslateToken.Field_Parameter,
                (TViewModel x) => x.Entity.FeedingSheetParameter,
                feedingSheetParameterList, ParameterFilterHelper.ParameterFilterNumericNoReport(),
                hasWorkingCopy ? ApiFunction.SetFeedingSheetParameter : NorrorelApiFunction.Nothing,
                async o =>
                {
                    // A cleared selection passes a null id.
                    await viewModel.ExecuteSharedFunction<Ration>(SharedFunction.SetFeedingSheetParameter, entity,
                        new FunctionArgument().WithInt(o?.Id));
                    // This runs after the shared function so that the unit and decimals are read
                    // from the newly set parameter.
                    await SetFeedingSheetParameterRangeFieldProperties(entity, feedingSheetParameterField,
                        feedingSheetParameterRangeFields);
                    changed?.Invoke();
                })
            .WithPostfixToken(NorrorelTranslateToken.FromText(entity.FeedingSheetParameter?.Unit
                ?.DescriptionOrNoDescription));

        // The read-only and required checks set below are lambdas. They are evaluated against the
        // entity's current state, so they follow each parameter change without rebuilding the
        // field.
        var feedingSheetParameterRangeFrom = ctx.AddFieldNumeric(
            BestmixToken.Field_From,
            (TViewModel x) => (double?)x.Entity.VisualFeedingSheetFrom,
            (DisplayWidth)150, false, 
            async o =>
            {
                await SetFeedingSheetPropertyValue(hasWorkingCopy, viewModel, entity, 
                    nameof(Ration.VisualFeedingSheetFrom), o);
                // Like the parameter callback, this tolerates passing null for changed once a
                // value is edited.
                changed?.Invoke();
            });
        // A range field is read-only when the parameter does not allow a range, and required when
        // it does.
        feedingSheetParameterRangeFrom.DynamicIsReadOnly = () => entity.FeedingSheetParameterRangeNotAllowed;
        feedingSheetParameterRangeFrom.DynamicIsRequired = () => entity.FeedingSheetParameterRangeAllowed;
        
        var feedingSheetParameterRangeTill = ctx.AddFieldNumeric(
            BestmixToken.Field_Till,
            (TViewModel x) => (double?)x.Entity.VisualFeedingSheetTill,
            (DisplayWidth)150, false, 
            async o =>
            {
                await SetFeedingSheetPropertyValue(hasWorkingCopy, viewModel, entity, 
                    nameof(Ration.VisualFeedingSheetTill), o);
                changed?.Invoke();
            });
        feedingSheetParameterRangeTill.DynamicIsReadOnly = () => entity.FeedingSheetParameterRangeNotAllowed;
        feedingSheetParameterRangeTill.DynamicIsRequired = () => entity.FeedingSheetParameterRangeAllowed;
        
        var feedingSheetParameterRangeStep = ctx.AddFieldNumeric(
            BestmixToken.Field_Step,
            (TViewModel x) => (double?)x.Entity.VisualFeedingSheetStep,
            (DisplayWidth)150, false, 
            async o =>
            {
                await SetFeedingSheetPropertyValue(hasWorkingCopy, viewModel, entity, 
                    nameof(Ration.VisualFeedingSheetStep), o);
                changed?.Invoke();
            });
        feedingSheetParameterRangeStep.DynamicIsReadOnly = () => entity.FeedingSheetParameterRangeNotAllowed;
        feedingSheetParameterRangeStep.DynamicIsRequired = () => entity.FeedingSheetParameterRangeAllowed;
        
        // The fields are added before the final refresh so that the call below formats all three.
        feedingSheetParameterRangeFields.AddRange(
        [
            feedingSheetParameterRangeFrom,
            feedingSheetParameterRangeTill,
            feedingSheetParameterRangeStep
        ]);

        // Sets the initial unit postfix and decimals to match the entity's parameter as loaded.
        await SetFeedingSheetParameterRangeFieldProperties(entity, feedingSheetParameterField, feedingSheetParameterRangeFields);
    }
    
    private static async Task SetFeedingSheetPropertyValue<TViewModel>(bool hasWorkingCopy, TViewModel viewModel, IDomainObject entity, string propertyName, object? value) 
        where TViewModel : ViewModelBase
    {
        // Only null or a boxed double casts here; any other boxed type throws
        // InvalidCastException.
        double? o = (double?)value;
        // Both branches send the same property name and value. Only the target differs: the API
        // function for a working copy, the shared function otherwise.
        if (hasWorkingCopy)
            await viewModel.ExecuteFunction(ApiFunction.SetFeedingSheetCalculationProperty, entity,
                    new FunctionArgument()
                        .WithString(propertyName)
                        .WithDouble(o));
        else
            await viewModel.ExecuteSharedFunction(SharedFunction.SetFeedingSheetCalculationProperty, entity,
                    new FunctionArgument()
                        .WithString(propertyName)
                        .WithDouble(o));
    }

    /// <summary>
    /// The unit text falls back to an empty string when no parameter is set. When a range is
    /// allowed, each range field takes the parameter's NumberOfDecimals, and the null-forgiving
    /// access assumes that a parameter is then present. Otherwise the decimals are reset to null.
    /// </summary>
    private static async Task SetFeedingSheetParameterRangeFieldProperties(Ration entity, NorrorelFormField<ListParameter> feedingSheetParameterField, List<NorrorelFormField<double?>> feedingSheetParameterRangeFields) 
    {
        // Determine display unit
        feedingSheetParameterField.PostfixToken = NorrorelTranslateToken.FromText(entity.FeedingSheetParameter?.Unit?.DescriptionOrNoDescription ?? string.Empty);

        // Determine displayed decimals
        if (entity.FeedingSheetParameterRangeAllowed)
            feedingSheetParameterRangeFields.ForEach(f => { f.NumberOfDecimals = entity.FeedingSheetParameter!.NumberOfDecimals;});
        else
            feedingSheetParameterRangeFields.ForEach(f => { f.NumberOfDecimals = null; });
    }
}
