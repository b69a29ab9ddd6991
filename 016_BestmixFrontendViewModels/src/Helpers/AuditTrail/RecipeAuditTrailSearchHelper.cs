/*
 * Narrows the change lists of a recipe audit record to those matching a search string. For each of
 * sixteen change categories, a RecipeAuditTrailRowHelper builds display rows from the record,
 * using the permission flag or related data that category needs. FilterRows from the base class
 * then receives those rows together with the category's current change list, and its result
 * replaces that list on the record. Permissions and related data are held in fields, so
 * SetPermissions and SetRelatedData have to be called before FilterBySearchString for their values
 * to take effect.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.Dtos.AuditTrail.Records.Recipe;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Helpers.AuditTrail
{
    /// <summary>
    /// Specializes the base search helper for AuditRecipeChanges; the base class receives the
    /// search string and supplies FilterRows.
    /// </summary>
    public class RecipeAuditTrailSearchHelper: AuditTrailSearchHelper<AuditRecipeChanges>
    {
        /// <summary>
        /// Builds the display rows for each category. It is given once in the constructor and used
        /// on every FilterBySearchString call.
        /// </summary>
        private readonly RecipeAuditTrailRowHelper _rowHelper;
        /// <summary>
        /// Passed as it stands to GetDeclarationRows only, and null until SetRelatedData runs.
        /// </summary>
        private Dictionary<int, Dictionary<int, List<IngredientDeclarationValue>>> _declarationSetDataBySetId;
        /// <summary>
        /// Passed only to GetListOfIngredientsRows.
        /// </summary>
        private AuditTrailListOfIngredientsRelatedData _listOfIngredientsRelatedData;
        /// <summary>
        /// Passed to GetParameterSettingsRows, which takes this period in place of a permission
        /// flag.
        /// </summary>
        private int? _wdsSwingPeriod;
        /// <summary>
        /// Each flag starts false and is set only through SetPermissions. The composition flag is
        /// shared by the material constraint, main material constraint, analysis, nutrient
        /// constraint and composition categories.
        /// </summary>
        private bool _hasCompositionPermission;
        private bool _hasConsolidatedCompositionPermission;
        private bool _hasExternalConstraintsPermission;
        private bool _hasParametersPermission;
        private bool _hasSwingPermission;
        /// <summary>
        /// Governs both the declaration category and the list of ingredients category.
        /// </summary>
        private bool _hasRecipeDeclarationPermission;
        private bool _hasProductionParametersPermission;
        private bool _hasAllergenPermission;
        private bool _hasClaimsPermission;

        /// <summary>
        /// The search string goes to the base constructor, and this class never reads it directly.
        /// </summary>
        public RecipeAuditTrailSearchHelper(RecipeAuditTrailRowHelper rowHelper, string searchString)
            : base(searchString)
        {
            _rowHelper = rowHelper;
        }

        /// <summary>
        /// All nine flags are positional bools of the same type, so swapping two arguments compiles
        /// and silently hands a category the wrong permission. hasClaimPermission fills
        /// _hasClaimsPermission.
        /// </summary>
        public void SetPermissions(bool hasCompositionPermission, bool hasConsolidatedCompositionPermission, bool hasExternalConstraintsPermission, bool hasParametersPermission, bool hasSwingPermission, bool hasRecipeDeclarationPermission, bool hasProductionParametersPermission, bool hasAllergenPermission, bool hasClaimPermission)
        {
            _hasCompositionPermission = hasCompositionPermission;
            _hasConsolidatedCompositionPermission= hasConsolidatedCompositionPermission;
            _hasExternalConstraintsPermission = hasExternalConstraintsPermission;
            _hasParametersPermission = hasParametersPermission;
            _hasSwingPermission = hasSwingPermission;
            _hasRecipeDeclarationPermission = hasRecipeDeclarationPermission;
            _hasProductionParametersPermission = hasProductionParametersPermission;
            _hasAllergenPermission = hasAllergenPermission;
            _hasClaimsPermission = hasClaimPermission;
        }

        /// <summary>
        /// Stores the data that the declaration, list of ingredients and parameter settings rows
        /// need. It may be called again to replace all three values at once.
        /// </summary>
        public void SetRelatedData(
            Dictionary<int, Dictionary<int, List<IngredientDeclarationValue>>> declarationSetDataBySetId,
            AuditTrailListOfIngredientsRelatedData listOfIngredientsRelatedData,
            int? wdsSwingPeriod)
        {
            _declarationSetDataBySetId = declarationSetDataBySetId;
            _listOfIngredientsRelatedData = listOfIngredientsRelatedData;
            _wdsSwingPeriod = wdsSwingPeriod;
        }

        /// <summary>
        /// Changes the record in place and returns nothing. Categories are processed in the order
        /// below, so each row builder sees the record with earlier categories already replaced by
        /// their filtered lists. General information is filtered without any permission flag.
        /// </summary>
        public override void FilterBySearchString(AuditRecord<AuditRecipeChanges> auditRecord)
        {
            // General information
            auditRecord.Changes.GeneralInformationChanges = FilterRows<AuditTrailGeneralInformationHistoryGridDataRow, AuditTrailGeneralInformationHistorySearchItem, AuditRecipeGeneralInformationChange>(
                _rowHelper.GetGeneralInformationRows(auditRecord), auditRecord.Changes.GeneralInformationChanges);

            // Material constraints
            auditRecord.Changes.MaterialConstraintChanges = FilterRows<AuditTrailMaterialConstraintsHistoryGridDataRow, AuditTrailMaterialConstraintsHistorySearchItem, AuditRecipeMaterialConstraintChange>(
                _rowHelper.GetMaterialConstraintsRows(auditRecord, _hasCompositionPermission), auditRecord.Changes.MaterialConstraintChanges);

            // Main material constraints use the same composition flag as the material constraints
            // above.
            auditRecord.Changes.MainMaterialConstraintChanges = FilterRows<AuditTrailMainMaterialConstraintsHistoryGridDataRow, AuditTrailMainMaterialConstraintsHistorySearchItem, AuditRecipeMainMaterialConstraintChange>(
                _rowHelper.GetMainMaterialConstraintsRows(auditRecord, _hasCompositionPermission), auditRecord.Changes.MainMaterialConstraintChanges);

            // Consolidated constraints have their own flag rather than the composition one.
            auditRecord.Changes.ConsolidatedMaterialConstraintChanges = FilterRows<AuditTrailConsolidatedMaterialConstraintsHistoryGridDataRow, AuditTrailConsolidatedMaterialConstraintsHistorySearchItem, AuditRecipeConsolidatedMaterialConstraintChange>(
                _rowHelper.GetConsolidatedMaterialConstraintsRows(auditRecord, _hasConsolidatedCompositionPermission), auditRecord.Changes.ConsolidatedMaterialConstraintChanges);

            // External constraint changes are built by GetExtraMaterialConstraintsRows with the
            // external constraints flag.
            auditRecord.Changes.ExternalMaterialConstraintChanges = FilterRows<AuditTrailExtraMaterialConstraintsHistoryGridDataRow, AuditTrailExtraMaterialConstraintsHistorySearchItem, AuditRecipeExternalMaterialConstraintChange>(
                _rowHelper.GetExtraMaterialConstraintsRows(auditRecord, _hasExternalConstraintsPermission), auditRecord.Changes.ExternalMaterialConstraintChanges);

            // Analysis
            auditRecord.Changes.AnalysisValueChanges = FilterRows<AuditTrailRecipeAnalysisHistoryGridDataRow, AuditTrailRecipeAnalysisHistorySearchItem, AuditRecipeAnalysisValueChange>(
                _rowHelper.GetAnalysisRows(auditRecord, _hasCompositionPermission), auditRecord.Changes.AnalysisValueChanges);

            // Nutrient constraints also depend on the composition flag.
            auditRecord.Changes.NutrientConstraintChanges = FilterRows<AuditTrailNutrientConstraintsHistoryGridDataRow, AuditTrailNutrientConstraintsHistorySearchItem, AuditRecipeNutrientConstraintChange>(
                _rowHelper.GetNutrientConstraintsRows(auditRecord, _hasCompositionPermission), auditRecord.Changes.NutrientConstraintChanges);

            // Parameters
            auditRecord.Changes.ParameterChanges = FilterRows<AuditTrailParametersHistoryGridDataRow, AuditTrailParametersHistorySearchItem, AuditRecipeParameterChange>(
                _rowHelper.GetParametersRows(auditRecord, _hasParametersPermission), auditRecord.Changes.ParameterChanges);

            // Parameter settings take the period from SetRelatedData in place of a permission
            // flag.
            auditRecord.Changes.ParameterSettingsChanges = FilterRows<AuditTrailParameterSettingsHistoryGridDataRow, AuditTrailParametersSettingsHistorySearchItem, AuditRecipeParameterSettingsChange>(
                _rowHelper.GetParameterSettingsRows(auditRecord, _wdsSwingPeriod), auditRecord.Changes.ParameterSettingsChanges);

            // Swing deviation rows are gated by the swing flag alone. The categories that follow,
            // declaration, list of ingredients, production, allergen, composition and claims, use
            // the same pattern with the flags and data shown.
            auditRecord.Changes.SwingDeviationChanges = FilterRows<AuditTrailSwingHistoryGridDataRow, AuditTrailSwingHistorySearchItem, AuditRecipeSwingDeviationChange>(
                _rowHelper.GetSwingRows(auditRecord, _hasSwingPermission), auditRecord.Changes.SwingDeviationChanges);

            // Declaration

            auditRecord.Changes.DeclarationChanges = FilterRows<AuditTrailRecipeDeclarationHistoryGridDataRow, AuditTrailRecipeDeclarationHistorySearchItem, AuditRecipeDeclarationChange>(
                _rowHelper.GetDeclarationRows(auditRecord, _hasRecipeDeclarationPermission, _declarationSetDataBySetId), auditRecord.Changes.DeclarationChanges);

            // List of ingredients
            auditRecord.Changes.ListIngredientsSettingsChanges = FilterRows<AuditTrailRecipeListOfIngredientsHistoryGridDataRow, AuditTrailRecipeListOfIngredientsHistorySearchItem, AuditRecipeListIngredientsSettingsChange>(
                _rowHelper.GetListOfIngredientsRows(auditRecord, _hasRecipeDeclarationPermission, _listOfIngredientsRelatedData), auditRecord.Changes.ListIngredientsSettingsChanges);

            // Production
            auditRecord.Changes.ProductionPropertyChanges = FilterRows<AuditTrailProductionParametersHistoryGridDataRow, AuditTrailProductionParametersHistorySearchItem, AuditRecipeProductionPropertyChange>(
                _rowHelper.GetProductionParametersRows(auditRecord, _hasProductionParametersPermission), auditRecord.Changes.ProductionPropertyChanges);

            // Allergen
            auditRecord.Changes.AllergenChanges = FilterRows<AuditTrailAllergensHistoryGridDataRow, AuditTrailAllergensHistorySearchItem, AuditRecipeAllergenChange>(
                _rowHelper.GetAllergenRows(auditRecord, _hasAllergenPermission), auditRecord.Changes.AllergenChanges);

            // Direct recipe composition
            auditRecord.Changes.CompositionChanges = FilterRows<AuditTrailRecipeCompositionHistoryGridDataRow, AuditTrailRecipeCompositionHistorySearchItem, AuditRecipeCompositionChange>(
                _rowHelper.GetCompositionRows(auditRecord, _hasCompositionPermission), auditRecord.Changes.CompositionChanges);

            // Claims
            auditRecord.Changes.ClaimChanges = FilterRows<AuditTrailClaimsHistoryGridDataRow, AuditTrailClaimsHistorySearchItem, AuditRecipeClaimChange>(
                _rowHelper.GetClaimRows(auditRecord, _hasClaimsPermission), auditRecord.Changes.ClaimChanges);
        }
    }
}
