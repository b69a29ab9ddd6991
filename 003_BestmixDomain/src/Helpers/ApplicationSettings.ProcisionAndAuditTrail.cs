using System;
using System.ComponentModel.DataAnnotations;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.SyncSettings;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Helpers
{
    public partial class ApplicationSettings : OverwritableObjectWithListObjects, IHasFieldErrors
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the product detailed settings for the master.
        /// </summary>
        /// <value>
        ///     The product detailed settings for the master.
        /// </value>
        public ProductMasterDetailSettings ProductMasterDetailsSettings
        {
            get { return _productMasterDetailsSettings; }
            set
            {
                // This skips the assignment and the notification when the value is unchanged, so
                // bindings do not refresh for nothing.
                if (Equals(_productMasterDetailsSettings, value))
                    return;
                _productMasterDetailsSettings = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the code settings details.
        /// </summary>
        /// <value>
        ///     The code settings details.
        /// </value>
        public CodeSettingsDetails CodeSettingsDetails
        {
            get { return _codeSettingsDetails; }
            set
            {
                // This returns early on an equal value to avoid a redundant change notification.
                if (Equals(_codeSettingsDetails, value))
                    return;
                _codeSettingsDetails = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the default folder templates for the product master.
        /// </summary>
        /// <value>
        ///     The default folder templates for the product master.
        /// </value>
        public FolderDefaultTemplates ProductMasterFolderDefaultTemplates
        {
            get { return _productMasterFolderDefaultTemplates; }
            set
            {
                // This returns early on an equal value to avoid a redundant change notification.
                if (Equals(_productMasterFolderDefaultTemplates, value))
                    return;
                _productMasterFolderDefaultTemplates = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the procision reference nutrient.
        /// </summary>
        /// <value>
        ///     The procision reference nutrient.
        /// </value>
        public int? ProcisionReferenceNutrientId
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.DratavikReferenceNutrient);
                return (int?)value?.Value;
            }
            set
            {
                // The comparison goes through the getter, so a missing entry reads as null.
                // Assigning null then returns here without touching the store, and no notification
                // is raised.
                if (ProcisionReferenceNutrientId == value) return;
                var value2 = Get(BestmixApplicationSettingKey.DratavikReferenceNutrient);
                value2.Value = value;
                // The ProcisionReferenceNutrient list object is derived from this id, so it is
                // notified as well.
                NotifyOfPropertyChange("ProcisionReferenceNutrient");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// This resolves the list object from the stored id on every read. It changes whenever
        /// ProcisionReferenceNutrientId is set.
        /// </summary>
        public ListNutrient ProcisionReferenceNutrient => GetListObject<ListNutrient>(ProcisionReferenceNutrientId, true);

        /// <summary>
        ///     Gets or sets the procision min weight lot.
        /// </summary>
        /// <value>
        ///     The procision min weight lot.
        /// </value>
        public double? ProcisionMinWeightLot
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.DratavikMinWeightLot);
                return (double?)value?.Value;
            }
            set
            {
                if (ProcisionMinWeightLot == value) return;
                var value2 = Get(BestmixApplicationSettingKey.DratavikMinWeightLot);
                value2.Value = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the procisions minimum weight lot with visual value
        /// </summary>
        /// <value>
        ///     The procision min weight lot.
        /// </value>
        public double? ProcisionMinWeightLotVisualValue
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.DratavikMinWeightLot);
                // This reads the same key as ProcisionMinWeightLot but returns the entry's
                // VisualValue instead of its Value.
                return (double?)value?.VisualValue;
            }
            set
            {
                if (ProcisionMinWeightLotVisualValue == value) return;
                var value2 = Get(BestmixApplicationSettingKey.DratavikMinWeightLot);
                // This writes the VisualValue of the same entry that ProcisionMinWeightLot reads
                // through Value. Only this property is notified, not ProcisionMinWeightLot.
                value2.VisualValue = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the procision on total.
        /// </summary>
        /// <value>
        ///     The procision on total.
        /// </value>
        public double? ProcisionToleranceOnTotal
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.DratavikToleranceOnTotal);
                return (double?)value?.Value;
            }
            set
            {
                if (ProcisionToleranceOnTotal == value) return;
                var value2 = Get(BestmixApplicationSettingKey.DratavikToleranceOnTotal);
                value2.Value = value;
                // The visual percentage is derived from this value, so its binding is notified
                // too, before this property's own notification.
                NotifyOfPropertyChange("ProcisionToleranceOnTotalVisual");
                NotifyOfPropertyChange();
            }
        }

        public double? ProcisionToleranceOnTotalVisual
        {
            // This shows the stored fraction as a percentage, so 0.05 reads as 5. When the stored
            // value is null, null * 100 stays null.
            get { return ProcisionToleranceOnTotal * 100; }
            set
            {
                if (ProcisionToleranceOnTotalVisual == value) return;
                // The percentage is stored as a fraction, so 5 becomes 0.05. A null input stays
                // null. Setting through ProcisionToleranceOnTotal writes the stored entry and
                // raises both change notifications there. The notification below repeats this
                // property's own one.
                ProcisionToleranceOnTotal = value / 100;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the procision report unavailable materials.
        /// </summary>
        /// <value>
        ///     The procision report unavailable materials.
        /// </value>
        public bool ProcisionReportUnavailableMaterials
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.DratavikReportUnavailableMaterials);
                // With no stored entry, the getter reports true. This is the only bool setting
                // here that defaults to true.
                return (bool?)value?.Value ?? true;
            }
            set
            {
                // The comparison goes through the getter, so the default counts as the current
                // value. When no entry is stored, assigning true returns here and writes nothing.
                if (ProcisionReportUnavailableMaterials == value) return;
                var value2 = Get(BestmixApplicationSettingKey.DratavikReportUnavailableMaterials);
                value2.Value = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the procision dry matter to be printed on report.
        /// </summary>
        /// <value>
        ///     The procision dry matter to be printed on report.
        /// </value>
        public int? ProcisionDryMatterToBePrintedOnReportId
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.DratavikDryMatterToBePrintedOnReport);
                return (int?)value?.Value;
            }
            set
            {
                if (ProcisionDryMatterToBePrintedOnReportId == value) return;
                var value2 = Get(BestmixApplicationSettingKey.DratavikDryMatterToBePrintedOnReport);
                value2.Value = value;
                NotifyOfPropertyChange("ProcisionDryMatterToBePrintedOnReport");
                NotifyOfPropertyChange();
            }
        }

        public ListNutrient ProcisionDryMatterToBePrintedOnReport => GetListObject<ListNutrient>(ProcisionDryMatterToBePrintedOnReportId, true);

        public string MinimalStatusForApprovalName
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.MinimalStatusForApproval);
                // With no stored entry, this falls back to the name of
                // BestmixFormulaOptimizationStatus.Loaded, so MinimalStatusForApproval always has
                // a name to look up.
                return (string)value?.Value ?? BestmixFormulaOptimizationStatus.Loaded.Name;
            }
            set
            {
                // The names are compared ordinally, so a value differing only in letter case
                // counts as a change and is written.
                if (string.Equals(MinimalStatusForApprovalName, value, StringComparison.Ordinal)) return;
                var value2 = Get(BestmixApplicationSettingKey.MinimalStatusForApproval);
                value2.Value = value;
                // MinimalStatusForApproval has no setter of its own. It is re-read from this name,
                // so its binding must be notified here.
                NotifyOfPropertyChange("MinimalStatusForApproval");
                NotifyOfPropertyChange();
            }
        }

        public BestmixFormulaOptimizationStatus MinimalStatusForApproval
        {
            // This is looked up by name on every read. Any name written through
            // MinimalStatusForApprovalName must match a status name for this to resolve.
            get { return BestmixFormulaOptimizationStatus.GetByName(MinimalStatusForApprovalName); }
        }

        public string DefaultProductVersionForProductionOrderName
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.DefaultProductVersionForProductionOrder);
                // The default is the UseActiveVersion name when nothing is stored.
                return (string)value?.Value ?? BestmixDefaultProductVersion.UseActiveVersion.Name;
            }
            set
            {
                if (string.Equals(DefaultProductVersionForProductionOrderName, value, StringComparison.Ordinal)) return;
                var value2 = Get(BestmixApplicationSettingKey.DefaultProductVersionForProductionOrder);
                value2.Value = value;
                // DefaultProductVersionForProductionOrder is derived from this name, so it is
                // notified before this property.
                NotifyOfPropertyChange("DefaultProductVersionForProductionOrder");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the procision only allow valid product versions.
        /// </summary>
        /// <value>
        ///     The procision only allow valid product versions.
        /// </value>
        public bool ProcisionOnlyAllowValidProductVersions
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.ProcisionOnlyAllowValidProductVersions);
                return (bool?)value?.Value ?? false;
            }
            set
            {
                // This is false when no entry is stored, so assigning false then writes nothing.
                if (ProcisionOnlyAllowValidProductVersions == value) return;
                var value2 = Get(BestmixApplicationSettingKey.ProcisionOnlyAllowValidProductVersions);
                value2.Value = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the procision optimization solver options.
        /// </summary>
        /// <value>
        ///     The procision optimization solver options.
        /// </value>
        public string ProcisionOptimizationSolverOptions
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.DratavikOptimizationSolverOptions);
                // Null means no options are stored. Ordinal comparison in the setter treats case
                // differences as changes.
                return (string)value?.Value;
            }
            set
            {
                if (string.Equals(ProcisionOptimizationSolverOptions, value, StringComparison.Ordinal)) return;
                var value2 = Get(BestmixApplicationSettingKey.DratavikOptimizationSolverOptions);
                value2.Value = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the multiblend optimization solver options.
        /// </summary>
        /// <value>
        ///     The multiblend optimization solver options.
        /// </value>
        public string MultiblendOptimizationSolverOptions
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.MultiblendOptimizationSolverOptions);
                return (string)value?.Value;
            }
            set
            {
                if (string.Equals(MultiblendOptimizationSolverOptions, value, StringComparison.Ordinal)) return;
                var value2 = Get(BestmixApplicationSettingKey.MultiblendOptimizationSolverOptions);
                value2.Value = value;
                NotifyOfPropertyChange();
            }
        }

        public BestmixDefaultProductVersion DefaultProductVersionForProductionOrder
        {
            // This is resolved from the stored name each time, and it has no setter. Change the
            // name property instead.
            get { return NorrorelEnum.GetByName<BestmixDefaultProductVersion>(DefaultProductVersionForProductionOrderName); }
        }

        public string LeadingWeightInProductionOrderName
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.LeadingWeightInProductionOrder);
                // The default is NetWeight when nothing is stored.
                return (string)value?.Value ?? BestmixLeadingWeight.NetWeight.Name;
            }
            set
            {
                if (string.Equals(LeadingWeightInProductionOrderName, value, StringComparison.Ordinal)) return;
                var value2 = Get(BestmixApplicationSettingKey.LeadingWeightInProductionOrder);
                value2.Value = value;
                // LeadingWeightInProductionOrder is derived from this name and needs its own
                // notification.
                NotifyOfPropertyChange("LeadingWeightInProductionOrder");
                NotifyOfPropertyChange();
            }
        }

        public BestmixLeadingWeight LeadingWeightInProductionOrder
        {
            // This is read-only and looked up by name from LeadingWeightInProductionOrderName.
            get { return NorrorelEnum.GetByName<BestmixLeadingWeight>(LeadingWeightInProductionOrderName); }
        }

        /// <summary>
        ///     Gets or sets the parameter for basal.
        /// </summary>
        /// <value>
        ///     The parameter for basal.
        /// </value>
        public int? ParameterForBasalId
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.ParameterForBasal);
                return (int?)value?.Value;
            }
            set
            {
                if (ParameterForBasalId == value) return;
                var value2 = Get(BestmixApplicationSettingKey.ParameterForBasal);
                value2.Value = value;
                // ParameterForBasal is resolved from this id, so its binding is refreshed too.
                NotifyOfPropertyChange("ParameterForBasal");
                NotifyOfPropertyChange();
            }
        }

        public ListParameter ParameterForBasal => GetListObject<ListParameter>(ParameterForBasalId, true);

        /// <summary>
        ///     Gets or sets the parameter for meat mix.
        /// </summary>
        /// <value>
        ///     The parameter for meat mix.
        /// </value>
        public int? ParameterForMeatMixId
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.ParameterForMeatMix);
                return (int?)value?.Value;
            }
            set
            {
                if (ParameterForMeatMixId == value) return;
                var value2 = Get(BestmixApplicationSettingKey.ParameterForMeatMix);
                value2.Value = value;
                // ParameterForMeatMix is resolved from this id, so its binding is refreshed too.
                NotifyOfPropertyChange("ParameterForMeatMix");
                NotifyOfPropertyChange();
            }
        }

        public ListParameter ParameterForMeatMix => GetListObject<ListParameter>(ParameterForMeatMixId, true);

        /// <summary>
        ///     Gets or sets if unallocated lots are removed when approving.
        /// </summary>
        /// <value>
        ///     True if unallocated lots are removed when approving.
        /// </value>
        public bool RemoveUnallocatedLotsWhenApproving
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.RemoveUnallocatedLotsWhenApproving);
                // This is false unless explicitly stored as true.
                return (bool?)value?.Value ?? false;
            }
            set
            {
                if (RemoveUnallocatedLotsWhenApproving == value) return;
                var value2 = Get(BestmixApplicationSettingKey.RemoveUnallocatedLotsWhenApproving);
                value2.Value = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the global reporting unit system.
        /// </summary>
        /// <value>
        ///     The global reporting unit system.
        /// </value>
        public ListUnitSystem GlobalReportingUnitSystem => GetListObject<ListUnitSystem>(GlobalReportingUnitSystemId, true);

        public int? GlobalReportingUnitSystemId
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.GlobalReportingUnitSystem);
                return (int?)value?.Value;
            }
            set
            {
                if (GlobalReportingUnitSystemId == value) return;
                var value2 = Get(BestmixApplicationSettingKey.GlobalReportingUnitSystem);
                value2.Value = value;
                // GlobalReportingUnitSystem is derived from this id, so it is notified as well.
                NotifyOfPropertyChange("GlobalReportingUnitSystem");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the global reporting data language.
        /// </summary>
        /// <value>
        ///     The global reporting data language.
        /// </value>
        [JsonIgnore]
        public ListDataLanguage GlobalReportingDataLanguage => GetListObject<ListDataLanguage>(GlobalReportingLanguageId, true);

        public int? GlobalReportingLanguageId
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.GlobalReportingLanguage);
                return (int?)value?.Value;
            }
            set
            {
                if (GlobalReportingLanguageId == value) return;
                var value2 = Get(BestmixApplicationSettingKey.GlobalReportingLanguage);
                value2.Value = value;
                // The notified name is GlobalReportingDataLanguage, the list object read from this
                // id. It is not the id property's own name.
                NotifyOfPropertyChange("GlobalReportingDataLanguage");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the global reporting consumption weight unit.
        /// </summary>
        /// <value>
        ///     The global reporting consumption weight unit.
        /// </value>
        [JsonIgnore]
        public ListUnit GlobalReportingConsumptionWeightUnit => GetListObject<ListUnit>(GlobalReportingConsumptionWeightUnitId, true);

        public int? GlobalReportingConsumptionWeightUnitId
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.GlobalReportingConsumptionWeightUnit);
                return (int?)value?.Value;
            }
            set
            {
                if (GlobalReportingConsumptionWeightUnitId == value) return;
                var value2 = Get(BestmixApplicationSettingKey.GlobalReportingConsumptionWeightUnit);
                value2.Value = value;
                // GlobalReportingConsumptionWeightUnit is derived from this id and is notified
                // with it.
                NotifyOfPropertyChange("GlobalReportingConsumptionWeightUnit");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets the global reporting price weight unit.
        /// </summary>
        /// <value>
        ///     The global reporting price weight unit.
        /// </value>
        [JsonIgnore]
        public ListUnit GlobalReportingPriceWeightUnit => GetListObject<ListUnit>(GlobalReportingPriceWeightUnitId, true);

        public int? GlobalReportingPriceWeightUnitId
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.GlobalReportingPriceWeightUnit);
                return (int?)value?.Value;
            }
            set
            {
                if (GlobalReportingPriceWeightUnitId == value) return;
                var value2 = Get(BestmixApplicationSettingKey.GlobalReportingPriceWeightUnit);
                value2.Value = value;
                // GlobalReportingPriceWeightUnit is derived from this id and is notified with it.
                NotifyOfPropertyChange("GlobalReportingPriceWeightUnit");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets if the audit trail is active.
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool AuditTrailActive { get { return IngredientAuditTrailActive || RecipeAuditTrailActive || ProductionOrderAuditTrailActive; } }

        /// <summary>
        ///     Gets or sets how long to keep ingredient audit trail information
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public int? IngredientAuditTrailKeepInformationFor
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.IngredientAuditTrailKeepInformationFor);
                return (int?)value?.Value;
            }
            set
            {
                // Retention has no effect on whether the audit trail is active, so only this
                // property is notified. Null means nothing is stored.
                if (IngredientAuditTrailKeepInformationFor == value) return;
                var value2 = Get(BestmixApplicationSettingKey.IngredientAuditTrailKeepInformationFor);
                value2.Value = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets if the reason for change should be asked when changing information
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool IngredientAuditTrailAskReasonForChange
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.IngredientAuditTrailAskReasonForChange);
                return (bool?)value?.Value ?? false;
            }
            set
            {
                // Asking for a reason is not part of IngredientAuditTrailActive, so no aggregate
                // notification is raised.
                if (IngredientAuditTrailAskReasonForChange == value) return;
                var value2 = Get(BestmixApplicationSettingKey.IngredientAuditTrailAskReasonForChange);
                value2.Value = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets if the Analysis Values for Ingredient should be traced
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool IngredientAuditTrailAnalysisValues
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.IngredientAuditTrailAnalysisValues);
                // A missing entry reads as not traced.
                return (bool?)value?.Value ?? false;
            }
            set
            {
                if (IngredientAuditTrailAnalysisValues == value) return;
                var value2 = Get(BestmixApplicationSettingKey.IngredientAuditTrailAnalysisValues);
                value2.Value = value;
                // This flag feeds IngredientAuditTrailActive, which in turn feeds
                // AuditTrailActive, so both derived values are notified before this property.
                NotifyOfPropertyChange("IngredientAuditTrailActive");
                NotifyOfPropertyChange("AuditTrailActive");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets if the Parameters for Ingredient should be traced
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool IngredientAuditTrailParameters
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.IngredientAuditTrailParameters);
                return (bool?)value?.Value ?? false;
            }
            set
            {
                if (IngredientAuditTrailParameters == value) return;
                var value2 = Get(BestmixApplicationSettingKey.IngredientAuditTrailParameters);
                value2.Value = value;
                // Like the other traced-value flags, this one changes IngredientAuditTrailActive
                // and AuditTrailActive.
                NotifyOfPropertyChange("IngredientAuditTrailActive");
                NotifyOfPropertyChange("AuditTrailActive");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets if the Allergen for Ingredient should be traced
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool IngredientAuditTrailAllergenValues
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.IngredientAuditTrailAllergenValues);
                return (bool?)value?.Value ?? false;
            }
            set
            {
                if (IngredientAuditTrailAllergenValues == value) return;
                var value2 = Get(BestmixApplicationSettingKey.IngredientAuditTrailAllergenValues);
                value2.Value = value;
                // Allergen tracing is part of IngredientAuditTrailActive, so both aggregate flags
                // are refreshed.
                NotifyOfPropertyChange("IngredientAuditTrailActive");
                NotifyOfPropertyChange("AuditTrailActive");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets if the Production Parameters for Ingredient should be traced
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool IngredientAuditTrailProductionParameters
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.IngredientAuditTrailProductionParameters);
                return (bool?)value?.Value ?? false;
            }
            set
            {
                if (IngredientAuditTrailProductionParameters == value) return;
                var value2 = Get(BestmixApplicationSettingKey.IngredientAuditTrailProductionParameters);
                value2.Value = value;
                // Production parameters count toward IngredientAuditTrailActive, so the aggregates
                // are notified.
                NotifyOfPropertyChange("IngredientAuditTrailActive");
                NotifyOfPropertyChange("AuditTrailActive");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets if the Claims for Ingredient should be traced
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool IngredientAuditTrailClaimValues
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.IngredientAuditTrailClaimValues);
                return (bool?)value?.Value ?? false;
            }
            set
            {
                if (IngredientAuditTrailClaimValues == value) return;
                var value2 = Get(BestmixApplicationSettingKey.IngredientAuditTrailClaimValues);
                value2.Value = value;
                // Claim tracing is part of IngredientAuditTrailActive, so both aggregates are
                // refreshed.
                NotifyOfPropertyChange("IngredientAuditTrailActive");
                NotifyOfPropertyChange("AuditTrailActive");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets if the Declaration for Ingredient should be traced
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool IngredientAuditTrailDeclarationValues
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.IngredientAuditTrailDeclarationValues);
                return (bool?)value?.Value ?? false;
            }
            set
            {
                if (IngredientAuditTrailDeclarationValues == value) return;
                var value2 = Get(BestmixApplicationSettingKey.IngredientAuditTrailDeclarationValues);
                value2.Value = value;
                // Declaration tracing is part of IngredientAuditTrailActive, so both aggregates
                // are refreshed.
                NotifyOfPropertyChange("IngredientAuditTrailActive");
                NotifyOfPropertyChange("AuditTrailActive");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets if any value for the Ingredient should be traced
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool IngredientAuditTrailActive
        {
            get
            {
                // Only the six traced-value flags count here. The retention period and the
                // ask-reason flag do not turn the ingredient audit trail on. A new traced flag
                // must be added here, and its setter must notify this property and
                // AuditTrailActive.
                return
                    // Analysis-, Production values and parameters
                    IngredientAuditTrailAnalysisValues || IngredientAuditTrailParameters || IngredientAuditTrailProductionParameters || IngredientAuditTrailAllergenValues ||
                    // Claim and Declaration Values
                    IngredientAuditTrailClaimValues || IngredientAuditTrailDeclarationValues;
            }
        }

        /// <summary>
        ///     Gets or sets how long to keep recipe audit trail information
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public int? RecipeAuditTrailKeepInformationFor
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.RecipeAuditTrailKeepInformationFor);
                return (int?)value?.Value;
            }
            set
            {
                // Retention does not affect whether the recipe audit trail is active, so no
                // aggregate notification is raised.
                if (RecipeAuditTrailKeepInformationFor == value) return;
                var value2 = Get(BestmixApplicationSettingKey.RecipeAuditTrailKeepInformationFor);
                value2.Value = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets if the reason for change should be asked when changing information
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool RecipeAuditTrailAskReasonForChange
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.RecipeAuditTrailAskReasonForChange);
                return (bool?)value?.Value ?? false;
            }
            set
            {
                // Asking for a reason is not one of the traced recipe values, so the aggregates
                // are not notified.
                if (RecipeAuditTrailAskReasonForChange == value) return;
                var value2 = Get(BestmixApplicationSettingKey.RecipeAuditTrailAskReasonForChange);
                value2.Value = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets if the General Information for Recipe should be traced
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool RecipeAuditTrailGeneralInformation
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.RecipeAuditTrailGeneralInformation);
                // A missing entry reads as not traced.
                return (bool?)value?.Value ?? false;
            }
            set
            {
                if (RecipeAuditTrailGeneralInformation == value) return;
                var value2 = Get(BestmixApplicationSettingKey.RecipeAuditTrailGeneralInformation);
                value2.Value = value;
                // General information tracing changes RecipeAuditTrailActive and hence
                // AuditTrailActive, so both are notified first.
                NotifyOfPropertyChange("RecipeAuditTrailActive");
                NotifyOfPropertyChange("AuditTrailActive");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets if, whilst recipe audit trail active and tracing ,
        ///     changes of sub recipes should also trigger audit trail changes
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool RecipeAuditTrailIncludeSubRecipes
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.RecipeAuditTrailIncludeSubRecipes);
                // A missing entry means sub-recipe changes are not included.
                return (bool?)value?.Value ?? false;
            }
            set
            {
                // Sub-recipe inclusion only qualifies recipe tracing and does not switch it on, so
                // only this property is notified.
                if (RecipeAuditTrailIncludeSubRecipes == value) return;
                var value2 = Get(BestmixApplicationSettingKey.RecipeAuditTrailIncludeSubRecipes);
                value2.Value = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        ///     Gets or sets if the Material constraints for Recipe should be traced
        /// </summary>
        /// <value>
        ///     The result for the audit trail function.
        /// </value>
        public bool RecipeAuditTrailMaterialConstraints
        {
            get
            {
                var value = Get(BestmixApplicationSettingKey.RecipeAuditTrailMaterialConstraints);
                return (bool?)value?.Value ?? false;
            }
            set
            {
                if (RecipeAuditTrailMaterialConstraints == value) return;
                var value2 = Get(BestmixApplicationSettingKey.RecipeAuditTrailMaterialConstraints);
                value2.Value = value;
                // Material constraint tracing changes RecipeAuditTrailActive and AuditTrailActive,
                // so both are notified.
                NotifyOfPropertyChange("RecipeAuditTrailActive");
                NotifyOfPropertyChange("AuditTrailActive");
                NotifyOfPropertyChange();
            }
        }

        #endregion Properties
    }
}
