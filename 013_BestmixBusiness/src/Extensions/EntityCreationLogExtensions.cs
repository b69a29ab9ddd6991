/*
 * Turns an EntityCreationLog into a list of translated, human-readable log lines. GetLogLines
 * checks each kind of recorded problem in a fixed order, so that order is the output order. For
 * each kind it builds logging keys through the shared business services and formats them with
 * translate tokens. Most kinds are grouped by CreateDataList into one entry: a header with a
 * bulleted block. Composition loops, product version conflicts and mismatched customers instead
 * add one line per item. Sections whose collected list ends up empty contribute a null entry
 * rather than nothing.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Text;

namespace Bestmix.Business.Extensions
{
    public static class EntityCreationLogExtensions
    {
        /// <summary>
        /// Returns all sections in one list. Callers should expect null items wherever
        /// CreateDataList had nothing to group.
        /// </summary>
        public static async Task<List<string>> GetLogLines(this EntityCreationLog entityCreationLog, ISharedBusinessServices sharedBusinessServices)
        {
            List<string> logLines = new List<string>();

            // Each composition error becomes its own line, not a grouped block. An ingredient key
            // selects the two-key message; without one, the substitution message with only the
            // product key is used.
            if (entityCreationLog.ConsolidatedCompositionErrors.Any())
            {
                foreach (var compositionError in entityCreationLog.ConsolidatedCompositionErrors)
                {
                    var productLoggingKey = compositionError.ProductLoggingKeyData.CreateLoggingKey(sharedBusinessServices);

                    if (compositionError.IngredientLoggingKeyData != null)
                    {
                        var ingredientLoggingKey = compositionError.IngredientLoggingKeyData.CreateLoggingKey(sharedBusinessServices);

                        logLines.Add(NorrorelTranslateToken.MsgBox_SelfReferencingLoopForProductsDetected.WithParams(productLoggingKey, ingredientLoggingKey));
                    }
                    else
                    {
                        logLines.Add(NorrorelTranslateToken.MsgBox_SelfReferencingLoopForProductsDetectedSubstitution.WithParams(productLoggingKey));
                    }
                }
            }

            // Line building for classification errors is delegated to
            // ClassificationErrorLogHelper. This method only adds the GHS header.
            if (entityCreationLog.DomainKeyWithClassifyErrors.Any())
            {
                var dataLines = ClassificationErrorLogHelper.GetLogLines(entityCreationLog.DomainKeyWithClassifyErrors, sharedBusinessServices);
                logLines.Add(CreateDataList(dataLines, BestmixToken.MsgBox_PostProcessingHasGhsClassificationErrors));
            }

            // A single unit nutrient converter is built once per section and shared by all records
            // for formatting clause values.
            if (entityCreationLog.ProductComplianceRecords.Any())
            {
                var complianceErrors = new List<string>();
                var complianceWarnings = new List<string>();

                var sharedBusinessServicesExtended = new BestmixSharedBusinessServices(sharedBusinessServices);
                var unitNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(sharedBusinessServicesExtended, null);

                foreach (var record in entityCreationLog.ProductComplianceRecords)
                {
                    // The product master is read from the list object cache. Its code, site and
                    // customer form the logging key, with no version, unlike the recipe section
                    // below.
                    var productMaster = sharedBusinessServices.ListObjectCache.Get<ListProductMaster>(record.Product.ProductMasterId);
                    var productMasterCode = productMaster.Code;
                    var productMasterSiteId = productMaster.SiteId;
                    var productMasterCustomerId = productMaster.CustomerId;

                    var loggingKey = new EntityCreationLoggingKeyData(productMasterCode, siteId: productMasterSiteId, customerId: productMasterCustomerId).CreateLoggingKey(sharedBusinessServices);

                    // A record flagged for a sub-level error gets one generic line. Its
                    // non-compliant clauses and settings are not listed.
                    if (record.IndicatesErrorOnSubLevel)
                    {
                        complianceErrors.Add(BestmixToken.MsgBox_PostProcessingComplianceErrorOnSubProduct.WithParams(loggingKey));
                    }
                    else
                    {
                        foreach (ComplianceMessageData key in record.NonCompliantClauses)
                        {
                            // The clause is deserialized even when the framework is blocked. It is
                            // only formatted, which needs the converter, when the framework is not
                            // blocked.
                            var filterClause = key.DeserializeClause();
                            string formattedValue;
                            if (!record.ComplianceFrameworkIsBlocked)
                            {
                                formattedValue = await filterClause.ToFormattedValue(sharedBusinessServices, unitNutrientConverter);
                            }
                            else
                            {
                                formattedValue = "<blocked>";
                            }

                            // Level is matched by name against the Error level. Any other level
                            // name, including an unknown one, is treated as a warning.
                            if (record.ComplianceLevelName == BestmixComplianceLevel.Error.Name)
                            {
                                complianceErrors.Add(BestmixToken.MsgBox_PostProcessingComplianceLogLine.WithParams(loggingKey, record.ComplianceFrameworkDescription, formattedValue));
                            }
                            else
                            {
                                complianceWarnings.Add(BestmixToken.MsgBox_PostProcessingComplianceLogLine.WithParams(loggingKey, record.ComplianceFrameworkDescription, formattedValue));
                            }
                        }

                        foreach (ComplianceSettingMessageData settingMessageData in record.NonCompliantSettings)
                        {
                            if (record.ComplianceLevelName == BestmixComplianceLevel.Error.Name)
                            {
                                // For products, a setting is described by its token label.
                                complianceErrors.Add(BestmixToken.MsgBox_PostProcessingComplianceSettingLogLine.WithParams(loggingKey, record.ComplianceFrameworkDescription, settingMessageData.GetTokenLabel()));
                            }
                            else
                            {
                                complianceWarnings.Add(BestmixToken.MsgBox_PostProcessingComplianceSettingLogLine.WithParams(loggingKey, record.ComplianceFrameworkDescription, settingMessageData.GetTokenLabel()));
                            }
                        }
                    }
                }

                // Both lists are always added once the section is entered, errors before warnings.
                // An empty list yields a null entry.
                logLines.Add(CreateDataList(complianceErrors, BestmixToken.MsgBox_PostProcessingHasComplianceErrors));
                logLines.Add(CreateDataList(complianceWarnings, BestmixToken.MsgBox_PostProcessingHasComplianceWarnings));
            }

            // Same flow as the product section, but keyed by recipe with its version, and with no
            // sub-level shortcut.
            if (entityCreationLog.RecipeComplianceRecords.Any())
            {
                var complianceWarnings = new List<string>();
                var complianceErrors = new List<string>();

                // A separate converter is built here, so one log holding both product and recipe
                // records builds two.
                var sharedBusinessServicesExtended = new BestmixSharedBusinessServices(sharedBusinessServices);
                var unitNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(sharedBusinessServicesExtended, null);

                foreach (var @record in entityCreationLog.RecipeComplianceRecords)
                {
                    var recipe = record.Recipe;
                    var loggingKey = new EntityCreationLoggingKeyData(recipe.Code, version: recipe.Version, siteId: recipe.SiteId, customerId: recipe.CustomerId).CreateLoggingKey(sharedBusinessServices);

                    foreach (ComplianceMessageData key in record.NonCompliantClauses)
                    {
                        var filterClause = key.DeserializeClause();
                        string formattedValue;
                        if (!record.ComplianceFrameworkIsBlocked)
                        {
                            formattedValue = await filterClause.ToFormattedValue(sharedBusinessServices, unitNutrientConverter);
                        }
                        else
                        {
                            formattedValue = "<blocked>";
                        }

                        // Error-level lines go into the list named complianceWarnings. Below, that
                        // list is given the errors header, so the output itself is consistent.
                        if (record.ComplianceLevelName == BestmixComplianceLevel.Error.Name)
                        {
                            complianceWarnings.Add(BestmixToken.MsgBox_PostProcessingComplianceLogLine.WithParams(loggingKey, record.ComplianceFrameworkDescription, formattedValue));
                        }
                        else
                        {
                            complianceErrors.Add(BestmixToken.MsgBox_PostProcessingComplianceLogLine.WithParams(loggingKey, record.ComplianceFrameworkDescription, formattedValue));
                        }
                    }
                    foreach (ComplianceSettingMessageData settingMessageData in record.NonCompliantSettings)
                    {
                        // For recipes, a setting is described by the translated value of its error
                        // token and a different log line token than for products.
                        var tokenValue = settingMessageData.GetTokenError().TokenTranslatedValue;
                        if (record.ComplianceLevelName == BestmixComplianceLevel.Error.Name)
                        {
                            complianceWarnings.Add(BestmixToken.MsgBox_PostProcessingComplianceSettingTokenLogLine.WithParams(loggingKey, record.ComplianceFrameworkDescription, tokenValue));
                        }
                        else
                        {
                            complianceErrors.Add(BestmixToken.MsgBox_PostProcessingComplianceSettingTokenLogLine.WithParams(loggingKey, record.ComplianceFrameworkDescription, tokenValue));
                        }
                    }
                }

                // complianceWarnings (Error-level lines) gets the batch errors header.
                // complianceErrors (other levels) gets the batch warnings header.
                logLines.Add(CreateDataList(complianceWarnings, BestmixToken.MsgBox_BatchProcessingHasComplianceErrors));
                logLines.Add(CreateDataList(complianceErrors, BestmixToken.MsgBox_BatchProcessingHasComplianceWarnings));
            }

            // The next several sections share one shape. A collection of logging key data is
            // turned into keys in one call, then grouped under a fixed header.
            if (entityCreationLog.PendingApprovalLogData.Any())
            {
                var dataLines = entityCreationLog.PendingApprovalLogData.CreateLoggingKey(sharedBusinessServices);
                logLines.Add(CreateDataList(dataLines, BestmixToken.MsgBox_SendProductsPendingApprovalOnProducts));
            }

            if (entityCreationLog.CompendiumRuleLogData.Any())
            {
                var dataLines2 = entityCreationLog.CompendiumRuleLogData.CreateLoggingKey(sharedBusinessServices);
                logLines.Add(CreateDataList(dataLines2, BestmixToken.MsgBox_ProductsNoCompendiumRuleSelected));
            }

            if (entityCreationLog.PriceAnalysisRecalculationLogData.IngredientAnalysisLogData.Any())
            {
                // The recursive-update flag picks between two header wordings for the same missing
                // analysis permission. The price section below uses the same flag.
                var tokenResult = entityCreationLog.PriceAnalysisRecalculationLogData.isRecursiveUpdate ? BestmixToken.MsgBox_RecursiveUpdateInsufficientAnalysisPermission : BestmixToken.MsgBox_UpdatePremixInsufficientAnalysisPermission;
                var dataLines3 = entityCreationLog.PriceAnalysisRecalculationLogData.IngredientAnalysisLogData.CreateLoggingKey(sharedBusinessServices);
                logLines.Add(CreateDataList(dataLines3, tokenResult));
            }

            if (entityCreationLog.PriceAnalysisRecalculationLogData.IngredientPricelistLogData.Any())
            {
                var tokenResult = entityCreationLog.PriceAnalysisRecalculationLogData.isRecursiveUpdate ? BestmixToken.MsgBox_RecursiveUpdateInsufficientPricePermission : BestmixToken.MsgBox_UpdatePremixInsufficientPricePermission;
                var dataLines4 = entityCreationLog.PriceAnalysisRecalculationLogData.IngredientPricelistLogData.CreateLoggingKey(sharedBusinessServices);
                logLines.Add(CreateDataList(dataLines4, tokenResult));
            }

            if (entityCreationLog.ProductLogData.Any())
            {
                var dataLines5 = entityCreationLog.ProductLogData.CreateLoggingKey(sharedBusinessServices);
                logLines.Add(CreateDataList(dataLines5, BestmixToken.MsgBox_RecursiveUpdateInsufficientProductPermission));
            }

            if (entityCreationLog.ProductMasterErrorInfo.Any())
            {
                var dataLines6 = entityCreationLog.ProductMasterErrorInfo.CreateLoggingKey(sharedBusinessServices);
                logLines.Add(CreateDataList(dataLines6, BestmixToken.MsgBox_MBCreateProductsNoFloaterMaterial));
            }

            if (entityCreationLog.PostProcessingActiveProductMissing.Any())
            {
                var dataLines10 = entityCreationLog.PostProcessingActiveProductMissing.CreateLoggingKey(sharedBusinessServices);
                logLines.Add(CreateDataList(dataLines10, BestmixToken.MsgBox_PostProcessActiveProductFromSamePostProcessMissing));
            }

            if (entityCreationLog.PriceAnalysisRecalculationLogData.LoopDetectionLogData.Any())
            {
                var dataLines7 = entityCreationLog.PriceAnalysisRecalculationLogData.LoopDetectionLogData.CreateLoggingKey(sharedBusinessServices);
                logLines.Add(CreateDataList(dataLines7, BestmixToken.MsgBox_UpdatePremixLoopDetected));
            }

            // Each entry pairs a recipe key with an ingredient key on one bullet, under a single
            // header.
            if (entityCreationLog.MBSaveAsIngredientErrorInfo.Any())
            {
                var lineArray = new List<string>();
                foreach (var mbSaveAsIngredientErrorInfo in entityCreationLog.MBSaveAsIngredientErrorInfo)
                {
                    var recipeText = mbSaveAsIngredientErrorInfo.RecipeLoggingKeyData.CreateLoggingKey(sharedBusinessServices);
                    var ingredientText = mbSaveAsIngredientErrorInfo.IngredientLoggingKeyData.CreateLoggingKey(sharedBusinessServices);

                    lineArray.Add(BestmixToken.MsgBox_MBSaveAsIngredientLogLine.WithParams(recipeText, ingredientText));
                }

                logLines.Add(CreateDataList(lineArray, BestmixToken.MsgBox_RecipeCouldNotBeSavedAsIngredients));
            }

            if (entityCreationLog.ImportExportLogInfo.Any())
            {
                List<string> importexportLines = new();
                foreach (ImportExportLogInfo item in entityCreationLog.ImportExportLogInfo)
                {
                    // When a prefix key exists, it is added as its own bullet ahead of the item's
                    // main line.
                    if (item.Log.PrefixDomainKey.IsNotNullOrEmpty())
                    {
                        // The translated display name of the domain type is used when the type is
                        // known. Otherwise the raw type name is the fallback, via the
                        // null-conditional and coalescing operators.
                        importexportLines.Add($"{item.Log.PrefixDomainType?.DisplayToken.TokenTranslatedValue ?? item.Log.PrefixDomainTypeName} <{item.Log.PrefixDomainKey}>: ");
                    }

                    // Without parameters, the line reads "type <key>: message", and the token gets
                    // the sub-domain type and key as its single parameter. With parameters, the
                    // token is filled with them directly.
                    if (item.Log.Parameters.IsNullOrEmpty())
                    {
                        importexportLines.Add($"{item.Log.DomainType?.DisplayToken.TokenTranslatedValue ?? item.Log.DomainTypeName} <{item.Log.DomainKey}>: {item.Log.Token.WithParams($"{item.Log.SubDomainType?.DisplayToken.TokenTranslatedValue ?? item.Log.SubDomainTypeName} <{item.Log.SubDomainKey}>").TokenTranslatedValue}");
                    }
                    else
                    {
                        // A null translation becomes an empty string so the bullet still appears.
                        importexportLines.Add(item.Log.Token.WithParams(item.Log.Parameters.ToArray()).TokenTranslatedValue ?? "");
                    }
                }
                logLines.Add(CreateDataList(importexportLines, BestmixToken.UiLabel_MultiblendProject_PP_NotSuccessfullyExported));
            }

            if (entityCreationLog.LabelEquationErrors.Any())
            {
                var eiaLines = new List<string>();
                foreach (MultiblendLabelEquationLogInfo item in entityCreationLog.LabelEquationErrors)
                {
                    var recipeText = item.ProductLoggingKeyData.CreateLoggingKey(sharedBusinessServices);
                    var labelText = item.LabelLoggingKeyData.CreateLoggingKey(sharedBusinessServices);
                    eiaLines.Add(BestmixToken.MsgBox_LabelEquationLogLine.WithParams(recipeText, labelText));
                }
                // The same lines get a different header depending on whether the current
                // permissions report product specification mode.
                if (sharedBusinessServices.Context.Permissions.IsProductSpecification())
                {
                    logLines.Add(CreateDataList(eiaLines, BestmixToken.MsgBox_ProductSpecificationsCouldNotBeCreatedDueToEquationErrors));
                }
                else
                {
                    logLines.Add(CreateDataList(eiaLines, BestmixToken.MsgBox_LabelsCouldNotBeCreatedDueToEquationErrors));
                }
            }

            if (entityCreationLog.ProductVersionErrors.Any())
            {
                foreach (ProductVersionErrorInfo item in entityCreationLog.ProductVersionErrors)
                {
                    var productLogKey = item.ProductLoggingKeyData.CreateLoggingKey(sharedBusinessServices);
                    var productMasterLogKey = item.ProductMasterLoggingKeyData.CreateLoggingKey(sharedBusinessServices);
                    // Conflicting versions are joined with a comma and space, so versions 2 and 5
                    // appear as "2, 5".
                    logLines.Add(BestmixToken.MsgBox_ProductVersionMultipleTimesInComposition.WithParams(productLogKey, string.Join(", ", item.ConflictedVersions), productMasterLogKey));
                }
            }

            if (entityCreationLog.MismatchedCustomerErrors.Any())
            {
                foreach (MismatchedCustomerErrorInfo item in entityCreationLog.MismatchedCustomerErrors)
                {
                    var productLogKey = item.ProductLoggingKeyData.CreateLoggingKey(sharedBusinessServices);
                    var materialLogKey = item.MaterialLoggingKeyData.CreateLoggingKey(sharedBusinessServices);
                    logLines.Add(BestmixToken.MsgBox_ProductVersionMismatchedCustomerInComposition.WithParams(productLogKey, materialLogKey));
                }
            }

            // Entries keep the section order above. Nothing is sorted or deduplicated.
            return logLines;
        }

        /// <summary>
        /// Builds one entry from a header token with a {0} placeholder and a bulleted list. For
        /// points "A" and "B", the block is "- A", newline, "- B", newline, inserted at {0}. Null
        /// or empty input returns null instead of a header with no bullets.
        /// </summary>
        private static string CreateDataList(IEnumerable<string> dataToProcess, NorrorelTranslateToken listHeader)
        {
            if (dataToProcess.IsNullOrEmpty())
            {
                return null;
            }

            var builder = new StringBuilder();

            foreach (string point in dataToProcess)
            {
                builder.AppendLine($"- {point}");
            }

            var translation = listHeader.TokenTranslatedValue;
            // When the token's translation is this placeholder text, the token's default value is
            // used as the format string instead.
            if (translation == "NO PROVIDER SET")
            {
                translation = listHeader.TokenDefaultValue;
            }

            // The whole bullet block is the single format argument, so the header must use {0}
            // where the list belongs.
            translation = string.Format(translation, builder.ToString());

            return translation;
        }
    }
}
