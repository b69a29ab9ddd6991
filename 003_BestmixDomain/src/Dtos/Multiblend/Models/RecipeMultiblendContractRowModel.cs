/*
 * Flat row for one contract: ids, code, quantity, status and dry matter as plain values, with
 * descriptions, price data, analysis values and constraints kept as raw JSON strings for the
 * reader to parse.
 */
using System;

namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendContractRowModel
    {
        public RecipeMultiblendContractRowModel()
        {
        }

        public int Id { get; set; }
        public string Code { get; set; }
        public string DescriptionJson { get; set; }
        public string ExtendedDescriptionJson { get; set; }
        public string DomainSubTypeName { get; set; }
        /// <summary>
        /// Status, quantity and dry matter are nullable, so a missing value stays null and is not
        /// confused with zero.
        /// </summary>
        public int? StatusId { get; set; }
        public int IngredientId { get; set; }
        public double? Quantity { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string PriceDataJson { get; set; }
        public string AnalysisValuesJson { get; set; }
        public string ConstraintsJson { get; set; }
        public double? DryMatterValue { get; set; }
    }
}
