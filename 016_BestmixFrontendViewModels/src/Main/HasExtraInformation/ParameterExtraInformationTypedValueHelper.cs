/*
 * Turns configured extra information entries into display rows for a parameter-backed entity, and
 * gives each row an editor that writes changes back through the push-pull framework.
 * GetTypedValues builds the rows. CreateEditableExtraInformation then picks an editor for each row
 * from its parameter's data type name. Every editor callback first awaits SetValue and then calls
 * UpdateValues on the whole row set, so all rows re-read their values from the entity's parameter
 * values after each change. Several rows showing the value, target, minimum or maximum of the same
 * parameter therefore stay in step. One cache helper, built in the constructor, is shared by every
 * SetValue call made through this instance.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.ExtraInformation;

namespace Bestmix.Frontend.ViewModels.Main.HasExtraInformation;

public class ParameterExtraInformationTypedValueHelper
{
    /// <summary>
    /// Built once per helper instance and passed to every push-pull set made by the editors that
    /// this instance creates.
    /// </summary>
    private readonly FormulaPushPullFrameworkCacheHelper _pushPullFrameworkCacheHelper;

    public ParameterExtraInformationTypedValueHelper(ISharedBusinessServices sharedBusinessServices)
    {
        _pushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(sharedBusinessServices);
    }

    /// <summary>
    /// Returns two lists in input order: the first leaves out entries marked Additional, the second
    /// holds every entry. CreateTypedValue runs separately for each list, so a non-additional entry
    /// gets two distinct row objects. Updating a row in one list does not touch its twin in the
    /// other list.
    /// </summary>
    public (List<ParameterExtraInformationTypedValue>, List<ParameterExtraInformationTypedValue>) GetTypedValues(List<ExtraParameterInformationValue> extraParameterInformationValues,
                                                                                                                IHasExtraInformationValues? hasExtraInformationValues)
    {
        // An empty input returns two empty lists before the owner is read.
        if (!extraParameterInformationValues.Any())
        {
            return ([], []);
        }

        // With no owner object, the unit description is shown by default.
        bool showDisplayUnitOnTop = hasExtraInformationValues?.ShowDisplayUnitOnTop ?? true;

        List<ParameterExtraInformationTypedValue> typedValues = extraParameterInformationValues.Where(x => !x.Additional)
                                                                                               .Select(x => CreateTypedValue(x, showDisplayUnitOnTop))
                                                                                               .ToList();

        List<ParameterExtraInformationTypedValue> typedValuesWithAdditional = extraParameterInformationValues.Select(x => CreateTypedValue(x, showDisplayUnitOnTop))
                                                                                                             .ToList();

        return (typedValues, typedValuesWithAdditional);
    }

    /// <summary>
    /// Rows are handled one at a time, and each is matched to its parameter value by ParameterId. A
    /// data type name that matches no case leaves the editor null, and that null still overwrites
    /// the row's EditableExtraInformation. Bool, Date, Numeric, Price, Text and MultiLanguageText
    /// get direct editors bound to VisualValue. The four field list types get a lookup editor from
    /// CreateEditableFieldList instead.
    /// </summary>
    public void CreateEditableExtraInformation<TEntity>(TEntity entity,
                                                        IEnumerable<ParameterExtraInformationTypedValue> parameterExtraInformationTypedValues,
                                                        ViewModelBase viewModel) where TEntity : class, IDomainObject, IHasParameterValues
    {
        foreach (ParameterExtraInformationTypedValue typedValue in parameterExtraInformationTypedValues)
        {
            ParameterValue? parameterValue = entity.ParameterValues.GetParameterValue(typedValue.ParameterId);

            if (parameterValue == null)
            {
                // A parameter with no value skips only this row, which keeps its previous editor.
                continue;
            }

            // Starts as null, so a row whose type name is unhandled ends up with no editor rather
            // than keeping an old one.
            IEditableExtraInformation? editableExtraInformation = null;

            switch (typedValue.DataTypeName)
            {
                case "Bool":
                    editableExtraInformation = new EditableCheckBoxExtraInformation(parameterValue,
                        nameof(ParameterValue.VisualValue),
                        async x =>
                        {
                            // The refresh runs only after the awaited set finishes, so rows read
                            // the values the push-pull framework has just written.
                            await SetValue(viewModel, parameterValue, entity, x);
                            UpdateValues(parameterExtraInformationTypedValues, entity.ParameterValues);
                        });

                    break;

                case "Date":
                    editableExtraInformation = new EditableDateExtraInformation(parameterValue,
                                                                                nameof(ParameterValue.VisualValue),
                                                                                async x =>
                                                                                {
                                                                                    await SetValue(viewModel, parameterValue, entity, x);
                                                                                    UpdateValues(parameterExtraInformationTypedValues, entity.ParameterValues);
                                                                                });

                    break;

                case "Numeric":
                    editableExtraInformation = new EditableNumericExtraInformation(parameterValue,
                                                                                nameof(ParameterValue.VisualValue),
                                                                                async x =>
                                                                                {
                                                                                    await SetValue(viewModel, parameterValue, entity, x);
                                                                                    UpdateValues(parameterExtraInformationTypedValues, entity.ParameterValues);
                                                                                });
                    break;

                case "NumericFieldList":
                    editableExtraInformation = CreateEditableFieldList(entity, viewModel, parameterValue, true, parameterExtraInformationTypedValues);
                    break;

                // A Price is edited with the same numeric editor as Numeric; only the type name
                // differs.
                case "Price":
                    editableExtraInformation = new EditableNumericExtraInformation(parameterValue,
                                                                                nameof(ParameterValue.VisualValue),
                                                                                async x =>
                                                                                {
                                                                                    await SetValue(viewModel, parameterValue, entity, x);
                                                                                    UpdateValues(parameterExtraInformationTypedValues, entity.ParameterValues);
                                                                                });
                    break;

                // A price field list is passed as numeric (true), the same as a numeric field
                // list.
                case "PriceFieldList":
                    editableExtraInformation = CreateEditableFieldList(entity, viewModel, parameterValue, true, parameterExtraInformationTypedValues);
                    break;

                case "Text":
                    editableExtraInformation = new EditableTextExtraInformation(parameterValue,
                                                                                nameof(ParameterValue.VisualValue),
                                                                                async x =>
                                                                                {
                                                                                    await SetValue(viewModel, parameterValue, entity, x);
                                                                                    UpdateValues(parameterExtraInformationTypedValues, entity.ParameterValues);
                                                                                });

                    break;

                case "MultiLanguageText":
                    editableExtraInformation = new EditableMultiLanguageTextExtraInformation(parameterValue,
                                                                                             NorrorelTranslateToken.Field_Value,
                                                                                             nameof(ParameterValue.VisualValue),
                                                                                             async x =>
                                                                                             {
                                                                                                 await SetValue(viewModel, parameterValue, entity, x);
                                                                                                 UpdateValues(parameterExtraInformationTypedValues, entity.ParameterValues);
                                                                                             });

                    break;

                // Text-like field lists pass false for the numeric flag.
                case "MultiLanguageTextFieldList":
                    editableExtraInformation = CreateEditableFieldList(entity, viewModel, parameterValue, false, parameterExtraInformationTypedValues);

                    break;


                case "TextFieldList":
                    editableExtraInformation = CreateEditableFieldList(entity, viewModel, parameterValue, false, parameterExtraInformationTypedValues);

                    break;
            }

            // Assigned even when no case matched, which replaces any earlier editor with null.
            typedValue.EditableExtraInformation = editableExtraInformation;
        }
    }

    /// <summary>
    /// Refreshes every row in the given set from the collection. Callbacks pass the same set they
    /// were built with, so only those rows are refreshed.
    /// </summary>
    public void UpdateValues(IEnumerable<ParameterExtraInformationTypedValue> parameterExtraInformationBase, ParameterValueCollection parameterValues)
    {
        foreach (ParameterExtraInformationTypedValue valueBase in parameterExtraInformationBase)
        {
            UpdateValue(valueBase, parameterValues);
        }
    }

    private static void UpdateValue(ParameterExtraInformationTypedValue typedValue, ParameterValueCollection parameterValues)
    {
        // A row whose parameter is no longer in the collection keeps its previous values.
        ParameterValue? parameterValue = parameterValues.GetParameterValue(typedValue.ParameterId);

        if (parameterValue == null)
        {
            return;
        }

        // The row's value type name chooses which field of the parameter value it mirrors. For
        // example, a row typed Minimum reads MinimumVisualValue. Only the Value case also copies
        // ReferenceVisualValue. An unrecognised type name leaves the row unchanged.
        switch (typedValue.ParameterValueTypeName)
        {
            case nameof(BestmixParameterValueType.Value):
                typedValue.VisualValue = parameterValue.VisualValue;
                typedValue.ReferenceVisualValue = parameterValue.ReferenceVisualValue;
                break;

            case nameof(BestmixParameterValueType.Target):
                typedValue.VisualValue = parameterValue.TargetVisualValue;
                break;

            case nameof(BestmixParameterValueType.Minimum):
                typedValue.VisualValue = parameterValue.MinimumVisualValue;
                break;

            case nameof(BestmixParameterValueType.Maximum):
                typedValue.VisualValue = parameterValue.MaximumVisualValue;
                break;
        }
    }

    /// <summary>
    /// Copies the parameter's metadata and the entry's sequence and edit flag into a new row. The
    /// row's visual values are not filled here; UpdateValues fills them later from the parameter
    /// values.
    /// </summary>
    private static ParameterExtraInformationTypedValue CreateTypedValue(ExtraParameterInformationValue extraParameterInformationValue, bool showDisplayUnitOnTop)
    {
        ParameterExtraInformationTypedValue typedValue = new()
                                                         {
                                                             DataTypeName = extraParameterInformationValue.Parameter.DataTypeName,
                                                             ParameterId = extraParameterInformationValue.ParameterId,
                                                             ParameterValueTypeName = extraParameterInformationValue.ParameterValueType ??
                                                                                      BestmixParameterValueType.Value.Name,
                                                             DisplaySequence = extraParameterInformationValue.Sequence,
                                                             DescriptionOvl = GetDescription(extraParameterInformationValue),
                                                             NumberOfDecimals = extraParameterInformationValue.Parameter.NumberOfDecimals,
                                                             IsEditable = extraParameterInformationValue.Edit
                                                         };

        // When the flag is false, UnitDescriptionOvl is never assigned and keeps its initial
        // value.
        if (showDisplayUnitOnTop)
        {
            typedValue.UnitDescriptionOvl = extraParameterInformationValue.Parameter.Unit?.DescriptionOrNoDescription;
        }

        return typedValue;
    }

    /// <summary>
    /// Builds the row label from the parameter description plus a suffix for the value type. For
    /// example, a Maximum entry gives the description, a space, then the Field_Max token. Value and
    /// null types get the bare description, with an empty string if the description is null. Any
    /// type name not checked here is appended as raw text.
    /// </summary>
    private static string GetDescription(ExtraParameterInformationValue e)
    {
        if (e.ParameterValueType == BestmixParameterValueType.Minimum.Name)
        {
            return e.Parameter.DescriptionOrNoDescription + " " + NorrorelTranslateToken.Field_Min;
        }

        if (e.ParameterValueType == BestmixParameterValueType.Maximum.Name)
        {
            return e.Parameter.DescriptionOrNoDescription + " " + NorrorelTranslateToken.Field_Max;
        }

        if (e.ParameterValueType == BestmixParameterValueType.Value.Name || e.ParameterValueType == null)
        {
            return e.Parameter.DescriptionOrNoDescription ?? "";
        }

        if (e.ParameterValueType == BestmixParameterValueType.Target.Name)
        {
            return e.Parameter.DescriptionOrNoDescription + " " + BestmixToken.Field_Target;
        }

        // Reached only for a value type name that is not Minimum, Maximum, Value or Target.
        return e.Parameter.DescriptionOrNoDescription + " " + e.ParameterValueType;
    }

    /// <summary>
    /// The current value is captured before the set, so the old and new values both reach the
    /// push-pull helper. Values are always set as the plain Value, whatever the entity
    /// type.
    /// </summary>
    private async Task SetValue(ViewModelBase viewModel, ParameterValue parameterValue, IDomainObject entity, object valueToSet)
    {
        object? oldValue = parameterValue.VisualValue;
        await FormulaPushPullFrameworkViewModelHelper.SetParameterValue(viewModel, parameterValue, _pushPullFrameworkCacheHelper, ParameterType.Value, valueToSet, oldValue, entity);
    }

    /// <summary>
    /// Builds a single-column, headerless grid with no filter row and no grid lines, listing the
    /// parameter value's list entries. That grid is wrapped in a lookup editor bound to
    /// VisualValue. The isValueNumeric flag is passed straight to the editor.
    /// </summary>
    private IEditableExtraInformation CreateEditableFieldList<TEntity>(TEntity entity,
                                                                       ViewModelBase viewModel,
                                                                       ParameterValue parameterValue,
                                                                       bool isValueNumeric,
                                                                       IEnumerable<ParameterExtraInformationTypedValue> parameterExtraInformationTypedValues)
        where TEntity : class, IDomainObject, IHasParameterValues
    {
        NorrorelGridContext<ParameterListValue> fieldListGridContext = new NorrorelGridContext<ParameterListValue>();
        fieldListGridContext.AddFieldLabel(BestmixToken.Field_FieldList,
                                           x => x.CodeValueDisplayValue)
                            .WithWidthInStars();

        fieldListGridContext.ShowAutoFilterRow = false;
        fieldListGridContext.ShowColumnHeaders = false;
        fieldListGridContext.EmptyStatesManager.ViewSize = EEmptyStatesViewSize.None;
        fieldListGridContext.LookupDisplayMember = nameof(ParameterListValue.DisplayValue);
        fieldListGridContext.LookupValueMember = null;
        fieldListGridContext.IsUsedInStandaloneLookupEdit = true;
        // A delegate rather than a fixed list, so the items are read from
        // parameterValue.ListValues each time the grid asks for them.
        fieldListGridContext.DynamicItems = () => parameterValue.ListValues;
        fieldListGridContext.ShowGridLines = false;

        // One callback serves both the grid's selection change and the lookup editor. Both paths
        // therefore share the same early return and the same set-then-refresh order.
        Func<object?, Task> selectChanged = async x =>
                                            {
                                                // Both operands are typed object, so this compares
                                                // references. Picking the same instance that is
                                                // already the value skips the set and the refresh.
                                                if (parameterValue.VisualValue == x)
                                                {
                                                    return;
                                                }

                                                await SetValue(viewModel, parameterValue, entity, x!);
                                                UpdateValues(parameterExtraInformationTypedValues, entity.ParameterValues);
                                            };

        // Set on the grid as well as passed to the editor below, so a selection made in either
        // place triggers the same update.
        fieldListGridContext.SelectedItemChanged = selectChanged;

        return new EditableLookupExtraInformation(parameterValue, nameof(ParameterValue.VisualValue), selectChanged, fieldListGridContext, isValueNumeric);
    }
}
