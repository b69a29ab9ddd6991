/*
 * Builds the rows of a formula's nutrient analysis table and hands them to the entity view model.
 * Every nutrient from the context's nutrient list is paired with every constraint type. Each pair
 * is filled with the formula's stored analysis value, remark and constraint where one exists, or
 * with a new default object where none does. The resulting query is stored under the
 * "AnalysisValuesData" key.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using AutoMapper;
using Caliburn.Micro;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Calnobex.Exess.Services;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel,
        IHasEntity, IHasNutrientSelectionTable, IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
        IHandle<RecipeSwingHelper.SwingUseConstraintsChanged> where TFormula : Formula
    {

        /// <summary>
        /// The guard below runs before the nutrient list is awaited, so an entity whose root
        /// formula owner has no id gets no table at all.
        /// </summary>
        private async void LoadData()
        {
            // A BestmixId of zero on the root formula's owner stops the load; the cast requires
            // PartOwner to be a BestmixListObject.
            if (Entity == null ||
                ((BestmixListObject)Entity.RootFormula.PartOwner).BestmixId == 0)
                return;

            var nutrients = await Context.GetList<ListNutrient>();

            // These three settings are read once here and captured by the query, so the defaults
            // built later use the values current at this point.
            var unitSystemId = DataFormula.RootBestmix.BestmixOptions.UnitSystemId;
            var systemNutrientDryMatterId = DataFormula.SystemNutrientDryMatterId;
            var allowSuboptimalDM = DataFormula.AllowSuboptimalDryMatterOnProduct;

            // The join on 1 equals 1 is a cross join, so 3 nutrients and 2 constraint types give 6
            // rows, plus one more row for each extra match on a key. Each "into ...
            // DefaultIfEmpty" is a left join, so a missing match leaves null, which the select
            // replaces.
            var analysisValuesSet =
                from nutrient in nutrients
                join analysisValue in DataFormula.AnalysisDisplayValueData on nutrient.Id equals analysisValue
                    .NutrientId into leftJoined1
                from analysisValue in leftJoined1.DefaultIfEmpty()
                join historicalValue in HistoricalData on nutrient.Id equals historicalValue.NutrientId into
                    leftJoinedHistorical
                from historicalValue in leftJoinedHistorical.DefaultIfEmpty()
                join nutrientConstraintType in NutrientConstraintTypeDisplayData on 1 equals 1
                join analysisRemark in DataRootFormula.AnalysisRemarkData on new
                {
                    // Remarks match on nutrient id and constraint type name together, so one
                    // nutrient can carry a different remark for each constraint type.
                    nutrient.Id,
                    nutrientConstraintType.Name
                } equals new
                {
                    Id = analysisRemark.NutrientId,
                    Name = analysisRemark.NutrientConstraintName
                } into leftJoinedRemark
                from analysisRemark in leftJoinedRemark.DefaultIfEmpty()
                join nutrientConstraint in DataFormula.NutrientConstraints on new
                {
                    // A missing constraint defaults to in use. It is suboptimal unless it is the
                    // dry matter nutrient, which is suboptimal only when the formula allows it.
                    // With allowSuboptimalDM false, the dry matter row gets SubOptimal false and
                    // every other row gets true.
                    nutrient.Id,
                    nutrientConstraintType.Name
                } equals new
                {
                    Id = nutrientConstraint.NutrientId,
                    Name = nutrientConstraint.ConstraintTypeName
                } into leftJoined2
                from nutrientConstraint in leftJoined2.DefaultIfEmpty()
                select new
                {
                    // A missing value gets a new object for its row with every display value empty
                    // and Calculated set to No, so no row holds a null value.
                    analysisValue = analysisValue ?? new AnalysisValue()
                    {
                        NutrientId = nutrient.Id,
                        UnitSystemId = unitSystemId,
                        Calculated = AnalysisValue.eCalculated.No,
                        DisplayValueAbsolute = new AnalysisDisplayValue(),
                        DisplayValueOnDryMatter = new AnalysisDisplayValue(),
                        DisplayValueOnProduct = new AnalysisDisplayValue(),
                        DisplayValueOnReferenceNutrient = new AnalysisDisplayValue(),
                        DisplayValueInConcentrate = new AnalysisDisplayValue(),
                    },
                    analysisRemark = analysisRemark ??
                                     new AnalysisRemarkValue()
                                     {
                                         NutrientId = nutrient.Id,
                                         NutrientConstraintName = nutrientConstraintType.Name
                                     },
                    nutrientConstraint = nutrientConstraint ?? new NutrientConstraint()
                    {
                        NutrientId = nutrient.Id,
                        ConstraintTypeName = nutrientConstraintType.Name,
                        Use = true,
                        SubOptimal = nutrient.Id != systemNutrientDryMatterId || allowSuboptimalDM
                    }
                };

            // The query is handed over unevaluated: it runs when enumerated, and each run creates
            // new default objects.
            EntityViewModel.SetValue("AnalysisValuesData", analysisValuesSet);
        }
    }
}
