/*
 * Collects the errors and records produced while entities are created during post-processing, with
 * one list per kind, and merges another log into this one without adding duplicates. Each list
 * kind has an equality comparer that CreateComparers builds once per instance, and both
 * constructors call it so that merging can work. CombineCreationLogs first uses AnyLoggedEvents to
 * check whether the other log holds anything. It then walks the same seventeen lists, three of
 * which sit inside the price analysis recalculation object, and appends each item that has no
 * equal entry yet.
 */
using Bestmix.Domain.Dtos;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.FunctionArguments.PostProcessing
{
    public class EntityCreationLog
    {
        #region Comparers
        /// <summary>
        /// One instance compares the eight key-data lists directly and is also passed to the
        /// constructors of six of the other comparers.
        /// </summary>
        private EntityCreationLoggingKeyDataComparer _loggingKeyDataComparer;
        private RecursiveLoopErrorInfoComparer _recursiveLoopErrorComparer;
        private ProductComplianceRecordComparer _productComplianceRecordComparer;
        private RecipeComplianceRecordComparer _recipeComplianceRecordComparer;
        private DomainKeyWithClassifyErrorsComparer _domainKeyWithClassifyErrorsComparer;
        private MultiblendSaveAsIngredientErrorInfoComparer _mbSaveAsIngredientErrorInfoComparer;
        private ImportExportLogInfoComparer _importExportLogInfoComparer;
        /// <summary>
        /// Only used as a constructor argument for the multiblend label-equation comparer; no list
        /// is merged with it directly.
        /// </summary>
        private LabelLoggingKeyDataComparer _labelLoggingKeyDataComparer;
        private MultiblendLabelEquationLogInfoComparer _multiblendLabelEquationLogInfoComparer;
        private ProductVersionErrorInfoComparer _productVersionErrorInfoComparer;
        private MismatchedCustomerErrorInfoComparer _mismatchedCustomerErrorInfoComparer;
        #endregion

        #region Public properties
        /// <summary>
        /// These get-only lists start empty, so a default-constructed log can be merged into or
        /// checked with AnyLoggedEvents without null checks; the constructor with arguments may
        /// replace them.
        /// </summary>
        public List<RecursiveLoopErrorInfo> ConsolidatedCompositionErrors { get; } = new List<RecursiveLoopErrorInfo>();
        public List<ProductComplianceRecord> ProductComplianceRecords { get; } = new List<ProductComplianceRecord>();
        public List<RecipeComplianceRecord> RecipeComplianceRecords { get; } = new List<RecipeComplianceRecord>();
        public List<DomainKeyWithClassifyErrors> DomainKeyWithClassifyErrors { get; } = new List<DomainKeyWithClassifyErrors>();
        public List<EntityCreationLoggingKeyData> PendingApprovalLogData { get; } = new List<EntityCreationLoggingKeyData>();
        public List<EntityCreationLoggingKeyData> CompendiumRuleLogData { get; } = new List<EntityCreationLoggingKeyData>();
        /// <summary>
        /// This is not a list: its three inner lists are merged and checked one by one, and the
        /// object itself stays the same instance across merges.
        /// </summary>
        public PriceAnalysisRecalculationErrorInfo PriceAnalysisRecalculationLogData { get; } = new PriceAnalysisRecalculationErrorInfo();
        public List<EntityCreationLoggingKeyData> ProductLogData { get; } = new List<EntityCreationLoggingKeyData>();
        public List<EntityCreationLoggingKeyData> ProductMasterErrorInfo { get; } = new List<EntityCreationLoggingKeyData>();
        public List<EntityCreationLoggingKeyData> PostProcessingActiveProductMissing { get; } = new List<EntityCreationLoggingKeyData>();
        public List<MultiblendSaveAsIngredientErrorInfo> MBSaveAsIngredientErrorInfo { get; } = new List<MultiblendSaveAsIngredientErrorInfo>();
        public List<ImportExportLogInfo> ImportExportLogInfo { get; } = new List<ImportExportLogInfo>();
        /// <summary>
        /// Unlike the lists above, these three have public setters, so a caller can replace the
        /// whole list after construction.
        /// </summary>
        public List<MultiblendLabelEquationLogInfo> LabelEquationErrors { get; set; } = new List<MultiblendLabelEquationLogInfo>();
        public List<ProductVersionErrorInfo> ProductVersionErrors { get; set; } = new List<ProductVersionErrorInfo>();
        public List<MismatchedCustomerErrorInfo> MismatchedCustomerErrors { get; set; } = new List<MismatchedCustomerErrorInfo>();
        #endregion

        #region Constructors
        /// <summary>
        /// Every list keeps its empty initializer; only the comparers need setting up.
        /// </summary>
        public EntityCreationLog()
        {
            CreateComparers();
        }

        /// <summary>
        /// Every argument may be null, including the positional consolidatedCompositionErrors, and
        /// a null gets a fresh empty list or object, so no property is null afterwards. A non-null
        /// list is stored by reference, not copied, so later merges into this log also add to the
        /// caller's list.
        /// </summary>
        public EntityCreationLog(List<RecursiveLoopErrorInfo> consolidatedCompositionErrors,
                                 List<ProductComplianceRecord> productComplianceRecords = null,
                                 List<DomainKeyWithClassifyErrors> domainKeyWithClassifyErrors = null,
                                 List<EntityCreationLoggingKeyData> pendingApprovalLogData = null,
                                 List<EntityCreationLoggingKeyData> compendiumRuleLogData = null,
                                 PriceAnalysisRecalculationErrorInfo priceAnalysisRecalculationLogData = null,
                                 List<EntityCreationLoggingKeyData> productLogData = null,
                                 List<EntityCreationLoggingKeyData> productMasterErrorInfo = null,
                                 List<EntityCreationLoggingKeyData> postProcessingActiveProductMissing = null,
                                 List<MultiblendSaveAsIngredientErrorInfo> mbSaveAsIngredientErrorInfo = null,
                                 List<ImportExportLogInfo> importExportLogInfo = null,
                                 List<MultiblendLabelEquationLogInfo> labelEquationErrors = null,
                                 List<ProductVersionErrorInfo> productVersionErrors = null,
                                 List<MismatchedCustomerErrorInfo> mismatchedCustomerErrors = null,
                                 List<RecipeComplianceRecord> recipeComplianceRecords = null)
        {
            CreateComparers();

            ConsolidatedCompositionErrors = consolidatedCompositionErrors ?? new List<RecursiveLoopErrorInfo>();
            ProductComplianceRecords = productComplianceRecords ?? new List<ProductComplianceRecord>();
            RecipeComplianceRecords = recipeComplianceRecords ?? new List<RecipeComplianceRecord>();
            DomainKeyWithClassifyErrors = domainKeyWithClassifyErrors ?? new List<DomainKeyWithClassifyErrors>();
            PendingApprovalLogData = pendingApprovalLogData ?? new List<EntityCreationLoggingKeyData>();
            CompendiumRuleLogData = compendiumRuleLogData ?? new List<EntityCreationLoggingKeyData>();
            PriceAnalysisRecalculationLogData = priceAnalysisRecalculationLogData ?? new PriceAnalysisRecalculationErrorInfo();
            ProductLogData = productLogData ?? new List<EntityCreationLoggingKeyData>(); 
            ProductMasterErrorInfo = productMasterErrorInfo ?? new List<EntityCreationLoggingKeyData>();
            PostProcessingActiveProductMissing = postProcessingActiveProductMissing ?? new List<EntityCreationLoggingKeyData>();
            MBSaveAsIngredientErrorInfo = mbSaveAsIngredientErrorInfo ?? new List<MultiblendSaveAsIngredientErrorInfo>();
            ImportExportLogInfo = importExportLogInfo ?? new List<ImportExportLogInfo>();
            LabelEquationErrors = labelEquationErrors ?? new List<MultiblendLabelEquationLogInfo>();
            ProductVersionErrors = productVersionErrors ?? new List<ProductVersionErrorInfo>();
            MismatchedCustomerErrors = mismatchedCustomerErrors ?? new List<MismatchedCustomerErrorInfo>();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Merges otherCreationLog into this log list by list. This log's entries keep their order,
        /// and only the other log's entries with no match under that list's comparer are appended.
        /// The appended items are the same objects, not copies, and otherCreationLog is only read,
        /// never changed.
        /// </summary>
        public void CombineCreationLogs(EntityCreationLog otherCreationLog)
        {
            // A null log, or one whose lists are all empty, has nothing to add, so all seventeen
            // merges are skipped.
            if (otherCreationLog == null || !otherCreationLog.AnyLoggedEvents())
                return;

            CombineCreationLogs(ConsolidatedCompositionErrors, otherCreationLog.ConsolidatedCompositionErrors, _recursiveLoopErrorComparer);
            CombineCreationLogs(ProductComplianceRecords, otherCreationLog.ProductComplianceRecords, _productComplianceRecordComparer);
            CombineCreationLogs(RecipeComplianceRecords, otherCreationLog.RecipeComplianceRecords, _recipeComplianceRecordComparer);
            CombineCreationLogs(DomainKeyWithClassifyErrors, otherCreationLog.DomainKeyWithClassifyErrors, _domainKeyWithClassifyErrorsComparer);
            CombineCreationLogs(PendingApprovalLogData, otherCreationLog.PendingApprovalLogData, _loggingKeyDataComparer);
            CombineCreationLogs(CompendiumRuleLogData, otherCreationLog.CompendiumRuleLogData, _loggingKeyDataComparer);
            // The price analysis object is merged through its three inner lists, so this log keeps
            // its own instance and only its lists grow.
            CombineCreationLogs(PriceAnalysisRecalculationLogData.IngredientAnalysisLogData, otherCreationLog.PriceAnalysisRecalculationLogData.IngredientAnalysisLogData, _loggingKeyDataComparer);
            CombineCreationLogs(PriceAnalysisRecalculationLogData.IngredientPricelistLogData, otherCreationLog.PriceAnalysisRecalculationLogData.IngredientPricelistLogData, _loggingKeyDataComparer);
            CombineCreationLogs(PriceAnalysisRecalculationLogData.LoopDetectionLogData, otherCreationLog.PriceAnalysisRecalculationLogData.LoopDetectionLogData, _loggingKeyDataComparer);
            CombineCreationLogs(ProductLogData, otherCreationLog.ProductLogData, _loggingKeyDataComparer);
            CombineCreationLogs(ProductMasterErrorInfo, otherCreationLog.ProductMasterErrorInfo, _loggingKeyDataComparer);
            CombineCreationLogs(PostProcessingActiveProductMissing, otherCreationLog.PostProcessingActiveProductMissing, _loggingKeyDataComparer);
            CombineCreationLogs(MBSaveAsIngredientErrorInfo, otherCreationLog.MBSaveAsIngredientErrorInfo, _mbSaveAsIngredientErrorInfoComparer);
            CombineCreationLogs(ImportExportLogInfo, otherCreationLog.ImportExportLogInfo, _importExportLogInfoComparer);
            CombineCreationLogs(LabelEquationErrors, otherCreationLog.LabelEquationErrors, _multiblendLabelEquationLogInfoComparer);
            CombineCreationLogs(ProductVersionErrors, otherCreationLog.ProductVersionErrors, _productVersionErrorInfoComparer);
            CombineCreationLogs(MismatchedCustomerErrors, otherCreationLog.MismatchedCustomerErrors, _mismatchedCustomerErrorInfoComparer);
        }

        /// <summary>
        /// Returns true once any of the seventeen lists that CombineCreationLogs merges holds an
        /// entry; the || chain stops at the first non-empty list and does not inspect the rest.
        /// </summary>
        public bool AnyLoggedEvents()
        {
            return ConsolidatedCompositionErrors.Any()
                || ProductComplianceRecords.Any()
                || RecipeComplianceRecords.Any()
                || DomainKeyWithClassifyErrors.Any()
                || PendingApprovalLogData.Any()
                || CompendiumRuleLogData.Any()
                || PriceAnalysisRecalculationLogData.IngredientAnalysisLogData.Any()
                || PriceAnalysisRecalculationLogData.IngredientPricelistLogData.Any()
                || PriceAnalysisRecalculationLogData.LoopDetectionLogData.Any()
                || ProductLogData.Any()
                || ProductMasterErrorInfo.Any()
                || PostProcessingActiveProductMissing.Any()
                || MBSaveAsIngredientErrorInfo.Any()
                || ImportExportLogInfo.Any()
                || LabelEquationErrors.Any()
                || ProductVersionErrors.Any()
                || MismatchedCustomerErrors.Any();
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Builds the comparers in dependency order. The key-data comparer comes first because six
        /// others take it in their constructors, and the label key-data comparer comes before the
        /// label-equation comparer that takes both. Moving a line above the creation of a field it
        /// uses would pass that constructor a null.
        /// </summary>
        private void CreateComparers()
        {
            _loggingKeyDataComparer = new EntityCreationLoggingKeyDataComparer();
            _recursiveLoopErrorComparer = new RecursiveLoopErrorInfoComparer(_loggingKeyDataComparer);
            _productComplianceRecordComparer = new ProductComplianceRecordComparer();
            _recipeComplianceRecordComparer = new RecipeComplianceRecordComparer();
            _domainKeyWithClassifyErrorsComparer = new DomainKeyWithClassifyErrorsComparer(_loggingKeyDataComparer);
            _mbSaveAsIngredientErrorInfoComparer = new MultiblendSaveAsIngredientErrorInfoComparer(_loggingKeyDataComparer);
            _importExportLogInfoComparer = new ImportExportLogInfoComparer();
            _labelLoggingKeyDataComparer = new LabelLoggingKeyDataComparer();
            _multiblendLabelEquationLogInfoComparer = new MultiblendLabelEquationLogInfoComparer(_loggingKeyDataComparer, _labelLoggingKeyDataComparer);
            _productVersionErrorInfoComparer = new ProductVersionErrorInfoComparer(_loggingKeyDataComparer);
            _mismatchedCustomerErrorInfoComparer = new MismatchedCustomerErrorInfoComparer(_loggingKeyDataComparer);
        }

        /// <summary>
        /// Appends each new item unless the current list already holds one equal to it under
        /// equalityComparer. The check runs against the growing list, so duplicates inside
        /// newLoggedEvents are dropped too: current [A] and new [A2, B, B2], where A2 equals A and
        /// B2 equals B, give [A, B]. Each check scans the whole current list, so the cost grows
        /// with the product of both lengths.
        /// </summary>
        private void CombineCreationLogs<T>(ICollection<T> currentLoggedEvents, IEnumerable<T> newLoggedEvents, IEqualityComparer<T> equalityComparer)
        {
            foreach(var newLog in newLoggedEvents)
            {
                // Contains with a comparer argument is the LINQ overload, so matching follows
                // equalityComparer rather than the items' own Equals.
                if (!currentLoggedEvents.Contains(newLog, equalityComparer))
                {
                    currentLoggedEvents.Add(newLog);
                }
            }
        }
        #endregion
    }
}
