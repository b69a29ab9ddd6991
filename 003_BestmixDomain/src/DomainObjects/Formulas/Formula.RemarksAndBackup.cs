/*
 * Holds the density values, the analysis and composition remarks, a small backup of the visual
 * prices and a helper that widens a set of sub-recipe ids through clone links. Each setter returns
 * early when the value is unchanged and otherwise stores it and raises change notifications. The
 * remark getters prefer the remarks on FormulaDimension and fall back on the formula's own stored
 * collections. CreateBackup captures the visual prices so that Restore can write them back later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public abstract partial class Formula : DomainObjectWithCodeDescFolder, IMaterial, IHasReportData, IHasCustomerParameterValues, IHasCustomerCheck
    , IHasInputResultOnTopParameters, IHasAnalysis, IHasReferenceNutrient, IHasDensity, IHasNutrientConstraints,
    IHasSnapshot, IHasTotalWeight, IHasAddIngredientsFromProductMaster, IHasFormulateAsConcentrate,
    IHasTemplate, IHasDefaultBatchWeight, IHasEquation, IUsesClientSideBusinessLogic, IHasModelAnimalGroup, ICanOptimize, 
    IHasCustomerIdAndSiteId, IHasBatchWeight, IHasCosts, IMetaModelObject, IBackupable
    ,IHasEvaporation, ICanBeSaved, IHasInclusionRate, IHasFloater, IHasLibraryValues, IDeclarationMainFormula, IHasLiquidRecipe
    {
        public virtual double? Density
        {
            get { return _density; }
            set
            {
                // Nullable.Equals treats two nulls as equal, so assigning null over null raises no
                // notification.
                if (Nullable.Equals(_density, value)) return;
                _density = value;
                NotifyOfPropertyChange(nameof(Density));
            }
        }

        public double? VisualDensity
        {
            get { return _visualDensity; }
            set
            {
                if (Nullable.Equals(_visualDensity, value)) return; 
                _visualDensity = value;
                NotifyOfPropertyChange(nameof(VisualDensity));
            }
        }

        [JsonIgnore]
        public double? VisualTotalVolume => VisualTotalVolumeOnTop?.VisualValue as double?;

        [DatabaseField]
        [RefMapId(195)]
        public AnalysisRemarkValueCollection FormulaAnalysisRemark
        {
            get { return _formulaAnalysisRemark; }
            set
            {
                if (Equals(_formulaAnalysisRemark, value)) return;
                _formulaAnalysisRemark = value;
                // AnalysisRemark is also notified, because it falls back to this field whenever
                // FormulaDimension or its remark is null.
                NotifyOfPropertyChange(nameof(AnalysisRemark));
                NotifyOfPropertyChange(nameof(FormulaAnalysisRemark));
            }
        }

        [JsonIgnore]
        public AnalysisRemarkValueCollection AnalysisRemark => FormulaDimension?.AnalysisRemark ?? FormulaAnalysisRemark;

        [DatabaseField]
        [RefMapId(197)]
        public CompositionRemarkValueCollection FormulaCompositionRemark
        {
            get { return _formulaCompositionRemark; }
            set
            {
                if (Equals(_formulaCompositionRemark, value)) return;
                _formulaCompositionRemark = value;
                NotifyOfPropertyChange(nameof(CompositionRemark));
                NotifyOfPropertyChange(nameof(FormulaCompositionRemark));
            }
        }

        /// <summary>
        /// Gets the composition remark.
        /// </summary>
        [JsonIgnore]
        public CompositionRemarkValueCollection CompositionRemark => FormulaDimension?.CompositionRemark ?? FormulaCompositionRemark;

        [FieldToken("Field_AllowManualAnalysis")]
        public virtual bool AllowManualAnalysis { get => false; set { } }

        [JsonIgnore]
        public bool HasTotalOnSub => false;

        public IBackup CreateBackup()
        {
            return new BackupData(this);
        }

        /// <summary>
        /// Keeps a reference to the live formula, not a copy, and snapshots only the two visual
        /// prices. Restore writes only those two values back, so any other edits made after the
        /// backup stay in place.
        /// </summary>
        private sealed class BackupData : IBackup
        {
            private readonly Formula _original;
            private readonly double? _visualTotalPrice;
            private readonly double? _visualTotalPriceOnProduct;

            public BackupData(Formula original)
            {
                _original = original;
                _visualTotalPrice = _original.VisualTotalPrice;
                _visualTotalPriceOnProduct = _original.VisualTotalPriceOnProduct;
            }

            public void Restore()
            {
                _original.VisualTotalPrice = _visualTotalPrice;
                _original.VisualTotalPriceOnProduct = _visualTotalPriceOnProduct;
            }
        }

        /// <summary>
        /// Defaults of 1.00 apply until something assigns another value.
        /// </summary>
        private double _recipeEvaporation = 1.00;

        private double _formulaLabelRate = 1.00;
        private bool? _mimicProcessLoss = false;

        /// <summary>
        /// Explicit interface member that reads and writes the base class's OriginalJson directly.
        /// </summary>
        string IUsesClientSideBusinessLogic.OriginalJson { get => base.OriginalJson; set => base.OriginalJson = value; }

        /// <summary>
        /// Adds clone relatives of included sub-recipes in two passes. The first adds the clone
        /// source of each included sub-recipe already in the set, and the second adds each included
        /// sub-recipe whose clone source is in the set, including sources added by the first pass.
        /// A CloneFromId of zero is skipped. Example: sub-recipe 5 cloned from 3 turns {5} into {5,
        /// 3} and {3} into {3, 5}.
        /// </summary>
        private void AddIncludedSubRecipeCloneIds(HashSet<NorrorelTypedId> subRecipes)
        {
            // ToList materialises the matches before AddRange changes the set that the Where
            // filter reads.
            subRecipes.AddRange(IncludedSubRecipes.Where(x => x.CloneFromId != 0 && subRecipes.Contains(x.GetTypedId()))
                                                  .Select(x => NorrorelTypedId.Create(x.GetTypedId().DomainType, x.CloneFromId))
                                                  .ToList());

            subRecipes.AddRange(IncludedSubRecipes.Where(x => x.CloneFromId != 0 && subRecipes.Contains(NorrorelTypedId.Create(x.GetTypedId().DomainType, x.CloneFromId)))
                                                  .Select(x => x.GetTypedId())
                                                  .ToList());
        }
    }
}
