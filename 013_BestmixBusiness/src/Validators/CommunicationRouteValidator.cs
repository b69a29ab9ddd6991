/*
 * Validates a CommunicationRoute by registering one rule per property; each rule returns a
 * translatable token when its condition fails and null when it has nothing to report. Most rules
 * fall into two groups. Product-side rules are skipped unless HasProductFields is set, and
 * label-side rules are skipped unless HasLabelFields is set. The two endpoint-code rules check no
 * flag and depend only on the layout name. Which fields are required, and whether the CSV
 * separators must differ, depends on the chosen product FileLayout or LabelLayoutName, so the same
 * entity can pass or fail as the layout changes.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain;
using System.Linq.Expressions;

namespace Bestmix.Business.Validators
{
    public class CommunicationRouteValidator : Validator<CommunicationRoute>
    {
        public CommunicationRouteValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
        {
            // Default rules are registered before the property-specific rules below.
            AddDefaultRules();

            AddRule(x => x.NutrientSelectionTableId, ValidateNutrientSelectionTableId);
            AddRule(x => x.FileActionName, ValidateFileActionName);
            AddRule(x => x.ExportFilePath, ValidateExportFilePath);
            AddRule(x => x.UnitSystemId, ValidateUnitSystem);
            AddRule(x => x.EndpointCode, ValidateEndpointCode);
            AddRule(x => x.DelimiterName, ValidateDelimiter);
            AddRule(x => x.DecimalSignName, ValidateDecimalSign);
            AddRule(x => x.ThousandSeparatorName, ValidateThousandSeparator);
            AddRule(x => x.AllergenSelectionTableId, ValidateAllergenSelectionTableId);
            // This rule is keyed on a property of the nested CommunicationRouteSettings object,
            // and its validator reads the Claims flag from that same object.
            AddRule(x => x.CommunicationRouteSettings.ClaimSelectionTableId, ValidateClaimSelectionTableId);
            AddRule(x => x.DataLanguageId, ValidateDataLanguageId);

            AddRule(x => x.LabelLayoutName, ValidateLabelLayoutName);
            AddRule(x => x.LabelActionName, ValidateLabelActionName);
            AddRule(x => x.ExportLabelFilePath, ValidateExportLabelFilePath);
            AddRule(x => x.LabelEndpointCode, ValidateLabelEndpointCode);
        }

        private TokenWithParameters ValidateNutrientSelectionTableId(CommunicationRoute entity)
        {
            if (!entity.HasProductFields)
                return null;

            // A nutrient selection table is required only when Analysis is set, and only on routes
            // with product fields; otherwise a missing id is accepted.
            if (entity.Analysis)
            {
                if (!entity.NutrientSelectionTableId.HasValue)
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        private static TokenWithParameters ValidateFileActionName(CommunicationRoute entity)
        {
            if (!entity.HasProductFields)
                return null;

            // A file action name is required for every layout except PublicAPI and the three
            // Bestmix Connect variants. For example, Csv with a blank name yields RequiredValue,
            // while BestmixConnectXML with a blank name yields null. Whitespace-only text counts
            // as blank.
            if (entity.FileLayout != BestmixImportExportFileLayoutType.PublicAPI &&
                entity.FileLayout != BestmixImportExportFileLayoutType.BestmixConnect &&
                entity.FileLayout != BestmixImportExportFileLayoutType.BestmixConnectAscii &&
                entity.FileLayout != BestmixImportExportFileLayoutType.BestmixConnectXML &&
                string.IsNullOrWhiteSpace(entity.FileActionName))
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
            return null;
        }

        private static TokenWithParameters ValidateExportFilePath(CommunicationRoute entity)
        {
            if (!entity.HasProductFields)
                return null;

            // Uses the same layout exemption list as ValidateFileActionName, so the action name
            // and export path are required together for the same layouts.
            if (entity.FileLayout != BestmixImportExportFileLayoutType.PublicAPI &&
                entity.FileLayout != BestmixImportExportFileLayoutType.BestmixConnect &&
                entity.FileLayout != BestmixImportExportFileLayoutType.BestmixConnectAscii &&
                entity.FileLayout != BestmixImportExportFileLayoutType.BestmixConnectXML &&
                string.IsNullOrWhiteSpace(entity.ExportFilePath))
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
            return null;
        }

        private TokenWithParameters ValidateUnitSystem(CommunicationRoute entity)
        {
            if (!entity.HasProductFields)
                return null;

            if (!entity.UnitSystemId.HasValue)
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);

            return null;
        }

        private static TokenWithParameters ValidateEndpointCode(CommunicationRoute entity)
        {
            // Unlike the other product rules, this does not check HasProductFields. It tests the
            // layout by name through HasBestmixConnectFileLayout instead of comparing enum values
            // one by one.
            if (BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(entity.FileLayoutName) &&
                string.IsNullOrWhiteSpace(entity.EndpointCode))
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
            return null;
        }

        private static TokenWithParameters ValidateLabelEndpointCode(CommunicationRoute entity)
        {
            // This is the label-side counterpart of ValidateEndpointCode and likewise does not
            // check HasLabelFields. It requires an endpoint code exactly when the label layout
            // name equals BestmixConnect's name.
            if (entity.LabelLayoutName == BestmixFileLayoutType.BestmixConnect.Name && string.IsNullOrWhiteSpace(entity.LabelEndpointCode))
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            
            return null;
        }

        private static TokenWithParameters ValidateThousandSeparator(CommunicationRoute entity)
        {
            if (!entity.HasProductFields)
                return null;

            // Separator uniqueness is enforced only for the Csv layout. The three separator rules
            // compare names, not characters.
            if (entity.FileLayoutName == BestmixImportExportFileLayoutType.Csv.Name)
            {
                // Each separator rule checks the two pairs that involve its own field, so one
                // clash flags both fields. For example, if DelimiterName equals
                // ThousandSeparatorName and DecimalSignName differs, this rule and
                // ValidateDelimiter return NotUnique, while ValidateDecimalSign returns null.
                if (entity.DelimiterName == entity.ThousandSeparatorName ||
                    entity.DecimalSignName == entity.ThousandSeparatorName)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
                }
            }
            return null;
        }

        private static TokenWithParameters ValidateDelimiter(CommunicationRoute entity)
        {
            if (!entity.HasProductFields)
                return null;

            if (entity.FileLayoutName == BestmixImportExportFileLayoutType.Csv.Name)
            {
                // Together with the other two separator rules, this covers all three pairs, and
                // each pair is checked by two rules.
                if (entity.DelimiterName == entity.DecimalSignName ||
                    entity.DelimiterName == entity.ThousandSeparatorName)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
                }
            }
            return null;
        }

        private static TokenWithParameters ValidateDecimalSign(CommunicationRoute entity)
        {
            if (!entity.HasProductFields)
                return null;

            if (entity.FileLayoutName == BestmixImportExportFileLayoutType.Csv.Name)
            {
                if (entity.DelimiterName == entity.DecimalSignName ||
                    entity.DecimalSignName == entity.ThousandSeparatorName)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
                }
            }
            return null;
        }

        private TokenWithParameters ValidateAllergenSelectionTableId(CommunicationRoute entity)
        {
            if (!entity.HasProductFields)
                return null;

            if (entity.Allergen)
            {
                if (!entity.AllergenSelectionTableId.HasValue)
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        private TokenWithParameters ValidateClaimSelectionTableId(CommunicationRoute entity)
        {
            if (!entity.HasProductFields)
                return null;

            // Claim settings are validated only for the BestmixXMLFood and BestmixJSON layouts;
            // for any other layout this rule returns null.
            if (entity.FileLayoutName != BestmixImportExportFileLayoutType.BestmixXMLFood.Name &&
                entity.FileLayoutName != BestmixImportExportFileLayoutType.BestmixJSON.Name)
                return null;

            // When Claims is switched on in the settings, a claim selection table becomes
            // required.
            if (entity.CommunicationRouteSettings.Claims)
            {
                if (!entity.CommunicationRouteSettings.ClaimSelectionTableId.HasValue)
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        private TokenWithParameters ValidateDataLanguageId(CommunicationRoute entity)
        {
            if (!entity.HasProductFields)
                return null;

            // Only the XF1 layout requires a data language; other layouts accept a missing
            // DataLanguageId.
            if (entity.FileLayoutName == BestmixImportExportFileLayoutType.XF1.Name)
            {
                if (!entity.DataLanguageId.HasValue)
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        private static TokenWithParameters ValidateLabelLayoutName(CommunicationRoute entity)
        {
            if (!entity.HasLabelFields)
                return null;

            // On routes with label fields, a label layout name is always required, and
            // whitespace-only text counts as missing.
            if (string.IsNullOrWhiteSpace(entity.LabelLayoutName))
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);

            return null;
        }

        private static TokenWithParameters ValidateLabelActionName(CommunicationRoute entity)
        {
            if (!entity.HasLabelFields)
                return null;

            // The label action name is required unless the label layout is BestmixConnect. This is
            // the reverse of ValidateLabelEndpointCode, so a BestmixConnect label route needs an
            // endpoint code and other label routes need an action.
            if (entity.LabelLayoutName != BestmixFileLayoutType.BestmixConnect.Name && string.IsNullOrWhiteSpace(entity.LabelActionName))
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);

            return null;
        }

        private static TokenWithParameters ValidateExportLabelFilePath(CommunicationRoute entity)
        {
            if (!entity.HasLabelFields)
                return null;

            // Follows the same BestmixConnect exemption as ValidateLabelActionName, so the action
            // name and export path are demanded together.
            if (entity.LabelLayoutName != BestmixFileLayoutType.BestmixConnect.Name && string.IsNullOrWhiteSpace(entity.ExportLabelFilePath))
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);

            return null;
        }
    }
}
