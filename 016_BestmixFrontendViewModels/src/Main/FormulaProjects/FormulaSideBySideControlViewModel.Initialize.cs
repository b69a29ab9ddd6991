/*
 * Builds the list of analysis row keys that the side-by-side view uses and hands it to a sequencer
 * keyed by each row's DomainKey. When a nutrient selection table is referenced but its full
 * version isn't loaded yet, Initialize fetches it through the API client first. Keys of
 * constrained rows and the on-product dry matter row are collected as required. They are merged
 * either with keys picked by the loaded table's per-nutrient flags for the project's animal type,
 * or, with no loaded table, with every value type for every sequenced nutrient from the helper.
 * In-concentrate keys are only generated when the entity has concentrates.
 */
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public partial class FormulaSideBySideControlViewModel : ViewModelBase, IFormulaSideBySideControlViewModel, IHasEntity<SideBySide>, IHasEntity, IHasNutrientSelectionTable, ICanHaveMultipleViews
    {
        /// <summary>
        /// Reads Entity, Project, DryMatterId and the selection table properties, so these must be
        /// set before it is called; its result is the AnalysisContextSequencer assignment.
        /// </summary>
        public async Task Initialize()
        {
            // The fetch only runs while the full table is missing, so later calls reuse the loaded
            // table instead of calling the API again.
            if (this.FullNutrientSelectionTable is null && this.NutrientSelectionTable?.Id is not null)
            {
                this.FullNutrientSelectionTable = await this.ApiClient.Get<NutrientSelectionTable>(this.NutrientSelectionTable.Id);
            }
            var usedAnalysisRowKeys = new HashSet<string>();
            var requiredAnalyseRowKeys = new HashSet<string>();
            // With a selection table, rows that carry constraints and the dry matter row on
            // product must stay visible, so their keys are collected here.
            if (this.NutrientSelectionTable is not null)
            {
                // Every row with constraints counts, whatever its value type; dry matter is only
                // kept for the on-product value type.
                var dmAnalysisRows = this.Entity.AnalysisRows.Where(x => x.HasConstraints || (x.NutrientId == this.DryMatterId && x.NutrientValueTypeName == BestmixFormulaNutrientValueType.OnProduct.Name));
                foreach (var row in dmAnalysisRows)
                {
                    requiredAnalyseRowKeys.Add(row.DomainKey);
                }
            }
            if (this.FullNutrientSelectionTable?.Id is not null)
            {


                // Nutrients not linked to the project's animal type produce no keys in this loop,
                // and values are visited in Sequence order.
                var relevantNutrients = this.FullNutrientSelectionTable.NutrientSelectionValues.OrderBy(x => x.Sequence).Where(x => x.AnimalTypeIds.Contains(this.Project.AnimalTypeId)).ToList();

                foreach (var nutrient in relevantNutrients)
                {

                    // A temporary row is built only to get its DomainKey, so the key is formed the
                    // same way the sequencer reads it from real rows.
                    var absoluteKey = new SideBySideAnalysisRow
                    (
                        nutrient.NutrientId,
                        BestmixFormulaNutrientValueType.Absolute.Name
                    ).DomainKey;

                    // A key is used when the table flag asks for it or when the row is required.
                    // For example, a nutrient with Absolute false but a constrained absolute row
                    // still gets its absolute key, and if OnProduct is true that key is added as
                    // well.
                    if (nutrient.Absolute || requiredAnalyseRowKeys.Contains(absoluteKey))
                    {
                        usedAnalysisRowKeys.Add(absoluteKey);
                    }

                    //OnProduct
                    var onProductKey = new SideBySideAnalysisRow
                    (
                        nutrient.NutrientId,
                        BestmixFormulaNutrientValueType.OnProduct.Name
                    ).DomainKey;

                    if (nutrient.OnProduct || requiredAnalyseRowKeys.Contains(onProductKey))
                    {
                        usedAnalysisRowKeys.Add(onProductKey);
                    }

                    //OnDryMatter
                    var onDryMatterKey = new SideBySideAnalysisRow
                    (
                        nutrient.NutrientId,
                        BestmixFormulaNutrientValueType.OnDM.Name
                    ).DomainKey;

                    if (nutrient.OnDryMatter || requiredAnalyseRowKeys.Contains(onDryMatterKey))
                    {
                        usedAnalysisRowKeys.Add(onDryMatterKey);
                    }

                    //OnReferenceNutrient
                    var onRefNutrientKey = new SideBySideAnalysisRow
                    (
                        nutrient.NutrientId,
                        BestmixFormulaNutrientValueType.OnRef.Name
                    ).DomainKey;

                    if (nutrient.OnReferenceNutrient || requiredAnalyseRowKeys.Contains(onRefNutrientKey))
                    {
                        usedAnalysisRowKeys.Add(onRefNutrientKey);
                    }

                    //InConcentrate
                    if (this.Entity.HasConcentrates)
                    {
                        // In-concentrate keys are only built when the entity has concentrates; a
                        // required in-concentrate key would still come in through the merge below.
                        var inConcentrateKey = new SideBySideAnalysisRow
                        (
                            nutrient.NutrientId,
                            BestmixFormulaNutrientValueType.InConcentrate.Name
                        ).DomainKey;

                        if (nutrient.InConcentrate || requiredAnalyseRowKeys.Contains(inConcentrateKey))
                        {
                            usedAnalysisRowKeys.Add(inConcentrateKey);
                        }
                    }
                }
            }
            else
            {
                // This branch runs when no full table is loaded, meaning no table is referenced or
                // the loaded one has no Id. Every sequenced nutrient then gets all value types,
                // without any animal type filter.
                var allIds = await NutrientSelectionTableHelper.GetAllSequencedNutrientIds(false);
                foreach (var id in allIds)
                {
                    usedAnalysisRowKeys.Add(new SideBySideAnalysisRow
                    (
                        id,
                        BestmixFormulaNutrientValueType.Absolute.Name
                    ).DomainKey);
                    usedAnalysisRowKeys.Add(new SideBySideAnalysisRow
                    (
                        id,
                        BestmixFormulaNutrientValueType.OnProduct.Name
                    ).DomainKey);
                    usedAnalysisRowKeys.Add(new SideBySideAnalysisRow
                    (
                        id,
                        BestmixFormulaNutrientValueType.OnDM.Name
                    ).DomainKey);
                    usedAnalysisRowKeys.Add(new SideBySideAnalysisRow
                    (
                        id,
                        BestmixFormulaNutrientValueType.OnRef.Name
                    ).DomainKey);
                    // The concentrate value type follows the same entity check as in the table
                    // branch.
                    if (this.Entity.HasConcentrates)
                    {
                        usedAnalysisRowKeys.Add(new SideBySideAnalysisRow
                        (
                            id,
                            BestmixFormulaNutrientValueType.InConcentrate.Name
                        ).DomainKey);
                    }
                }
            }
            // Merging the required keys keeps constrained rows visible even for nutrients the
            // table or the animal type filter left out; duplicates are dropped by the set.
            usedAnalysisRowKeys.AddRange(requiredAnalyseRowKeys);
            // The sequencer matches rows to the collected key list through their DomainKey, which
            // is why every key above comes from a SideBySideAnalysisRow.
            this.AnalysisContextSequencer = new NorrorelSequencer<SideBySideAnalysisRow, string>(x => x.DomainKey, usedAnalysisRowKeys.ToList());

            if (this.NutrientSelectionTable is null)
            {
                var allIds = await Bestmix.Frontend.ViewModels.Helpers.NutrientSelectionTableHelper.GetAllSequencedNutrientIds(false);
            }
        }
    }
}
