/*
 * Turns domain parameter values (stored parameter values, table cells, selection values and bare
 * values of a parameter) into import/export DTOs. Each public Map overload creates a fresh DTO
 * and, except the bare-value one, first resolves the parameter code through ExportHelper.SetCode.
 * It then calls ExportValue once per slot (value, target, minimum, maximum) and finally
 * ExportUnit. ExportValue branches on the parameter's data type and writes to the properties for
 * the requested slot, handing field lists and table rows to the field list and table data mappers.
 * The first false from any step makes the overload return null, so a partly filled DTO is never
 * returned.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export;

/// <summary>
/// Holds no state: configuration, helpers and language id arrive as arguments, so each call stands
/// alone.
/// </summary>
public static class ExportParameterValueMapper
{
    #region MAPPERS

        /// <summary>
        /// Maps a stored parameter value with all four slots, the unit and the sequence. Returns
        /// null as soon as the parameter code, any slot or the unit fails.
        /// </summary>
        public static async Task<ImportExportParameterValue?> Map(
            ParameterValue parameterValue,
            Configuration configuration,
            ExportHelper exportHelper,
            Func<CodeInfo, bool> isValidAndLog,
            int dataLanguageId,
            ParameterValueHelper parameterValueHelper)
        {
            var parameter = parameterValue.Parameter;
            var exportParameterValue = new ImportExportParameterValue();

            // SetCode is given a setter lambda rather than a value, so the code reaches the DTO
            // through that callback. Its bool result decides whether the export goes on.
            var parameterCodeIsValid = await exportHelper.SetCode<ListParameter>(code => exportParameterValue.ParameterCode = code, parameter.Id, isValidAndLog, configuration.Settings);
            if (!parameterCodeIsValid)
                return null;

            exportParameterValue.ParameterDescription = parameterValue.Parameter?.DescriptionText;

            // All four slots go into the same DTO, and each ExportValue call fills only the
            // properties for its ParameterType, so they do not overwrite each other. Table
            // parameters are the exception: their rows are appended on every call.
            var valueValid = await ExportValue(parameter, parameterValue.VisualValue, configuration,
                exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Value);
            if (!valueValid)
                return null;

            var targetValueValid = await ExportValue(parameter, parameterValue.TargetVisualValue, configuration,
                exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Target);
            if (!targetValueValid)
                return null;

            var minimumValueValid = await ExportValue(parameter, parameterValue.MinimumVisualValue, configuration,
                exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Minimum);
            if (!minimumValueValid)
                return null;

            var maximumValueValid = await ExportValue(parameter, parameterValue.MaximumVisualValue, configuration,
                exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Maximum);
            if (!maximumValueValid)
                return null;

            var unitValid = await ExportUnit(parameter, configuration, exportHelper, isValidAndLog, exportParameterValue);
            if (!unitValid)
                return null;

            // Sequence is copied only after every check has passed. Of the four overloads, only
            // this one sets it.
            exportParameterValue.Sequence = parameterValue.Sequence;
            return exportParameterValue;
        }

        /// <summary>
        /// Maps one table cell. A cell has a single value, so only the Value slot and the unit are
        /// exported, and no Sequence is set.
        /// </summary>
        public static async Task<ImportExportParameterValue?> Map(
            TableParameterCellValue cellValue,
            Configuration configuration,
            ExportHelper exportHelper,
            Func<CodeInfo, bool> isValidAndLog,
            int dataLanguageId,
            ParameterValueHelper parameterValueHelper)
        {
            var parameter = cellValue.Parameter;
            var exportParameterValue = new ImportExportParameterValue();

            var parameterCodeIsValid = await exportHelper.SetCode<ListParameter>(code => exportParameterValue.ParameterCode = code, parameter.Id, isValidAndLog, configuration.Settings);
            if (!parameterCodeIsValid)
                return null;

            exportParameterValue.ParameterDescription = cellValue.Parameter?.DescriptionText;

            var valueValid = await ExportValue(parameter, cellValue.Value, configuration, exportHelper, isValidAndLog,
                dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Value);
            if (!valueValid)
                return null;

            var unitValid = await ExportUnit(parameter, configuration, exportHelper, isValidAndLog, exportParameterValue);
            if (!unitValid)
                return null;

            return exportParameterValue;
        }

        /// <summary>
        /// Maps a selection value into the selection DTO, which is passed wherever an
        /// ImportExportParameterValue is expected. Target is exported before value here. Because
        /// each slot writes its own properties, the order only changes which failure, and which log
        /// entry, comes first.
        /// </summary>
        public static async Task<ImportExportParameterSelectionValue?> Map(
            ParameterSelectionValue parameterSelectionValue,
            Configuration configuration,
            ExportHelper exportHelper,
            Func<CodeInfo, bool> isValidAndLog,
            int dataLanguageId,
            ParameterValueHelper parameterValueHelper)
        {
            var parameter = parameterSelectionValue.Parameter;
            var exportParameterValue = new ImportExportParameterSelectionValue();

            var parameterCodeIsValid = await exportHelper.SetCode<ListParameter>(code => exportParameterValue.ParameterCode = code, parameter.Id, isValidAndLog, configuration.Settings);
            if (!parameterCodeIsValid)
                return null;

            exportParameterValue.ParameterDescription = parameterSelectionValue.Parameter?.DescriptionText;

            var targetValueValid = await ExportValue(parameter, parameterSelectionValue.TargetVisualValue, configuration,
                exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Target);
            if (!targetValueValid)
                return null;
            
            var valueValid = await ExportValue(parameter, parameterSelectionValue.VisualValue, configuration,
                exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Value);
            if (!valueValid)
                return null;

            var minimumValueValid = await ExportValue(parameter, parameterSelectionValue.MinimumVisualValue, configuration,
                exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Minimum);
            if (!minimumValueValid)
                return null;

            var maximumValueValid = await ExportValue(parameter, parameterSelectionValue.MaximumVisualValue, configuration,
                exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Maximum);
            if (!maximumValueValid)
                return null;

            var unitValid = await ExportUnit(parameter, configuration, exportHelper, isValidAndLog, exportParameterValue);
            if (!unitValid)
                return null;

            return exportParameterValue;
        }

        /// <summary>
        /// Maps a bare value for a parameter that has no stored value object. Unlike the other
        /// overloads, it sets no ParameterCode, description or Sequence, and a null value gives
        /// null before any lookup is made.
        /// </summary>
        public static async Task<ImportExportParameterValue?> Map(
            Parameter parameter,
            object valueToExport,
            Configuration configuration,
            ExportHelper exportHelper,
            Func<CodeInfo, bool> isValidAndLog,
            int dataLanguageId,
            ParameterValueHelper parameterValueHelper)
        {
            if (valueToExport is null)
                return null;

            var exportParameterValue = new ImportExportParameterValue();

            var valueValid = await ExportValue(parameter, valueToExport, configuration,
                exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Value);
            if (!valueValid)
                return null;

            // Table rows are exported once, as the value only.
            if (parameter.DataType == NorrorelDataType.Table)
                return await ExportUnit(parameter, configuration, exportHelper, isValidAndLog, exportParameterValue) ? exportParameterValue : null;

            // The same value is exported as value, target, minimum and maximum, so all four fields
            // carry the same number.
            var targetValueValid = await ExportValue(parameter, valueToExport, configuration,
                exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Target);
            if (!targetValueValid)
                return null;

            var minimumValueValid = await ExportValue(parameter, valueToExport, configuration,
                exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Minimum);
            if (!minimumValueValid)
                return null;

            var maximumValueValid = await ExportValue(parameter, valueToExport, configuration,
                exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper, exportParameterValue, ParameterType.Maximum);
            if (!maximumValueValid)
                return null;

            var unitValid = await ExportUnit(parameter, configuration, exportHelper, isValidAndLog, exportParameterValue);
            if (!unitValid)
                return null;

            return exportParameterValue;
        }
    #endregion

    #region FORMAT
    
        /// <summary>
        /// Resolves the parameter's UnitId to a unit code and stores it on the DTO through the
        /// setter lambda. The bool is SetCode's verdict, returned as is.
        /// </summary>
        private static async Task<bool> ExportUnit(IParameter parameter,
            Configuration configuration,
            ExportHelper exportHelper,
            Func<CodeInfo, bool> isValidAndLog,
            ImportExportParameterValue exportParameterValue)
        {
            var unitCodeIsValid = await exportHelper.SetCode<ListUnit>(code => exportParameterValue.UnitCode = code, parameter.UnitId, isValidAndLog, configuration.Settings);
            return unitCodeIsValid;
        }

        /// <summary>
        /// Writes one slot of valueToExport into the DTO, chosen by parameter.DataType. Returns
        /// false only when a table row fails to map or the data type has no branch. It returns true
        /// in every other case, even when that type ignores the slot; minimum and maximum for text,
        /// date or field list types, for example, write nothing.
        /// </summary>
        private static async Task<bool> ExportValue(IParameter parameter,
            object valueToExport,
            Configuration configuration,
            ExportHelper exportHelper,
            Func<CodeInfo, bool> isValidAndLog,
            int dataLanguageId,
            ParameterValueHelper parameterValueHelper,
            ImportExportParameterValue exportParameterValue,
            ParameterType parameterType)
        {
            // Multi-language text fills only the Value and Target slots. Minimum and maximum calls
            // fall through to the final return true without writing anything.
            if (parameter.DataType == NorrorelDataType.MultiLanguageText)
            {
                if (parameterType == ParameterType.Value)
                {
                    // The text is used directly when the value is a MultiLanguageText, otherwise
                    // it is taken from the VisualValue of a typed list value. Anything else, null
                    // included, becomes an empty MultiLanguageText, so the slot ends up as an
                    // empty list rather than null.
                    var multiLanguageText = valueToExport as MultiLanguageText
                                             ?? (valueToExport as ITypedListValue)?.VisualValue as MultiLanguageText
                                             ?? new MultiLanguageText();

                    List<ImportExportTranslation> translations = [];

                    // Entries with null or empty text are skipped. MapDescription adds each
                    // remaining entry to the translations list, which is then assigned to the
                    // slot.
                    foreach (var text in multiLanguageText.Where(x => x.Text.IsNotNullOrEmpty()))
                        await ExportHelper.MapDescription(translations, configuration, exportHelper, isValidAndLog, text);

                    exportParameterValue.DescriptionValue = translations;
                }

                if (parameterType == ParameterType.Target)
                {
                    var multiLanguageText = valueToExport as MultiLanguageText
                                             ?? (valueToExport as ITypedListValue)?.VisualValue as MultiLanguageText
                                             ?? new MultiLanguageText();

                    List<ImportExportTranslation> translations = [];

                    foreach (var text in multiLanguageText.Where(x => x.Text.IsNotNullOrEmpty()))
                        await ExportHelper.MapDescription(translations, configuration, exportHelper, isValidAndLog, text);

                    exportParameterValue.DescriptionTargetValue = translations;
                }
            }
            else if (parameter.DataType == NorrorelDataType.MultiLanguageTextFieldList)
            {
                // Only a typed list value is mapped. Any other value, null included, leaves the
                // field list slot unset and still counts as success.
                if (valueToExport is ITypedListValue typedListValue and not null)
                {
                    if (parameterType == ParameterType.Value)
                        exportParameterValue.FieldListValue = await ExportParameterFieldListValueMapper.Map(typedListValue, configuration, exportHelper, isValidAndLog, parameter.Id);

                    if (parameterType == ParameterType.Target)
                        exportParameterValue.FieldListTargetValue = await ExportParameterFieldListValueMapper.Map(typedListValue, configuration, exportHelper, isValidAndLog, parameter.Id);
                }
            }
            else if (parameter.DataType == NorrorelDataType.Numeric || parameter.DataType == NorrorelDataType.Price)
            {
                // This is an unboxing cast, so valueToExport must be null or a boxed double. A
                // null gives a null slot, while a boxed value of another type, such as an int,
                // throws InvalidCastException.
                double? valueDouble = (double?)valueToExport;

                // Rounding happens only when there is a value, the configuration exports products
                // and a unit system is configured. The number of decimals comes from that unit
                // system's setting for this parameter.
                if (valueDouble is not null && configuration.DomainTypeName == BestmixDomainType.Product.Name
                    && configuration.Settings.UnitSystemId is not null)
                {
                    var unitSystem = await exportHelper.GetConfigurationUnitSystem(configuration);

                    ParameterDecimalsValue? parameterDecimalValue = unitSystem.GetParameterDecimalValue(parameter.Id);
                    // MidpointRounding.AwayFromZero moves midpoints away from zero: at zero
                    // decimals, 2.5 becomes 3 and -2.5 becomes -3, where the to-even rule would
                    // give 2 and -2.
                    valueDouble = valueDouble.Value.Round(parameterDecimalValue?.NumberOfDecimals, MidpointRounding.AwayFromZero);
                }

                // Numeric and price types are the only ones that fill all four slots, each into
                // its own property.
                if (parameterType == ParameterType.Value)
                    exportParameterValue.NumericValue = valueDouble;

                if (parameterType == ParameterType.Target)
                    exportParameterValue.NumericTargetValue = valueDouble;

                if (parameterType == ParameterType.Minimum)
                    exportParameterValue.NumericMinimumValue = valueDouble;

                if (parameterType == ParameterType.Maximum)
                    exportParameterValue.NumericMaximumValue = valueDouble;
            }
            else if (parameter.DataType == NorrorelDataType.PriceFieldList || parameter.DataType == NorrorelDataType.NumericFieldList || parameter.DataType == NorrorelDataType.TextFieldList)
            {
                // As with multi-language field lists, only a typed list value is mapped, and only
                // for the Value and Target slots.
                if (valueToExport is ITypedListValue typedListValue and not null)
                {
                    if (parameterType == ParameterType.Value)
                    {
                        // The explicit cast requires the typed list value to be a
                        // ParameterListValue, otherwise it throws InvalidCastException. The visual
                        // value is computed on the source object before mapping, so whatever the
                        // helper sets is in place when the field list mapper runs. This changes
                        // the domain object being exported.
                        parameterValueHelper.CalculateAndSetVisualValue((ParameterListValue)typedListValue);

                        exportParameterValue.FieldListValue = await ExportParameterFieldListValueMapper.Map(typedListValue, configuration, exportHelper, isValidAndLog, parameter.Id);
                    }

                    if (parameterType == ParameterType.Target)
                    {
                        parameterValueHelper.CalculateAndSetVisualValue((ParameterListValue)typedListValue);

                        exportParameterValue.FieldListTargetValue = await ExportParameterFieldListValueMapper.Map(typedListValue, configuration, exportHelper, isValidAndLog, parameter.Id);
                    }
                }
            }
            else if (parameter.DataType == NorrorelDataType.Table)
            {
                // A whole TableParameterValue and a bare TableParameterRowCollection are handled
                // the same way. ParameterType is not checked, so every call that receives rows
                // appends them to TableValue.
                if (valueToExport is TableParameterValue tableParameterValue and not null)
                {
                    List<ImportExportParameterTableValue> exportTableValues = [];

                    foreach (var tableRow in tableParameterValue.TableParameterRowCollection)
                    {
                        var exportParameterTableValue = await ExportParameterTableDataValueMapper.Map(tableRow,
                            configuration, exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper);

                        // A single row that fails to map aborts the slot with false. Rows mapped
                        // so far live only in the local list, so they are dropped.
                        if (exportParameterTableValue is null)
                            return false;

                        exportTableValues.Add(exportParameterTableValue);
                    }

                    // Rows are attached only after the whole loop succeeds. An existing TableValue
                    // is extended rather than replaced, so rows from earlier calls on the same DTO
                    // are kept.
                    if (exportParameterValue.TableValue is null)
                        exportParameterValue.TableValue = exportTableValues;
                    else
                        exportParameterValue.TableValue.AddRange(exportTableValues);
                }
                else if (valueToExport is TableParameterRowCollection rows and not null)
                {
                    List<ImportExportParameterTableValue> exportTableValues = [];

                    foreach (var row in rows)
                    {
                        var exportParameterTableValue = await ExportParameterTableDataValueMapper.Map(row,
                           configuration, exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper);
                        
                        // Same rule as for a TableParameterValue: one failing row makes the whole
                        // parameter value export return null.
                        if (exportParameterTableValue is null)
                            return false;

                        exportTableValues.Add(exportParameterTableValue);
                    }

                    if (exportParameterValue.TableValue is null)
                        exportParameterValue.TableValue = exportTableValues;
                    else
                        exportParameterValue.TableValue.AddRange(exportTableValues);
                }
            }
            else if (parameter.DataType == NorrorelDataType.Date)
            {
                // DateValue and DateTargetValue are set only for a boxed DateTime. Other values
                // leave them unset.
                if (valueToExport is DateTime dateTime)
                {
                    if (parameterType == ParameterType.Value)
                        exportParameterValue.DateValue = dateTime;

                    if (parameterType == ParameterType.Target)
                        exportParameterValue.DateTargetValue = dateTime;
                }

                // The string form uses ToShortDateString, so its format follows the current thread
                // culture. A null or non-DateTime value gives a null string.
                if (parameterType == ParameterType.Value)
                    exportParameterValue.Value = (valueToExport as DateTime?)?.ToShortDateString();

                if (parameterType == ParameterType.Target)
                    exportParameterValue.TargetValue = (valueToExport as DateTime?)?.ToShortDateString();
            }
            else if (parameter.DataType == NorrorelDataType.Bool || parameter.DataType == NorrorelDataType.Text)
            {
                // Booleans and text are exported in their ToString form, so true becomes "True". A
                // null value gives a null string, and minimum and maximum are not written.
                if (parameterType == ParameterType.Value)
                    exportParameterValue.Value = valueToExport?.ToString();

                if (parameterType == ParameterType.Target)
                    exportParameterValue.TargetValue = valueToExport?.ToString();
            }
            else
            {
                // Any other data type makes the calling Map overload return null for the whole
                // parameter value.
                return false;
            }

            // Reached by every handled type, including calls that wrote nothing because the slot
            // does not apply to that type.
            return true;
        }
    #endregion
}
