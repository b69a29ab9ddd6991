/*
 * Pastes a table of text into an empty formula composition grid, and sets or clears a material's
 * limit type. The first pasted row must hold the trimmed display headers of the paste fields. Each
 * later row's code cell is looked up among the candidate ingredients, and the matching materials
 * are added to the composition. The numeric cells are then written column by column into the new
 * rows. Writing must wait until AddMaterialsToComposition has finished, because rows are found by
 * material code, not by position. The limit-type change runs a shared function on Formula and
 * reports the result to Controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Core;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Sites;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Caliburn.Micro;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using MessageBoxResult = Norrorel.Framework.Frontend.Enums.MsgBoxResult;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler
    where TFormula : Formula
{

            /// <summary>
            /// The matrix's row 0 is treated as headers and every later row as one material; the
            /// method returns early, with or without a message box, if the paste cannot be mapped.
            /// </summary>
            public async Task HandlePasteContent(INorrorelGridContext ctx, string pasteContent, System.Collections.IList visibleRows, IEnumerable<string> visibleGridColumnHeaders)
    {
        // Pasting only fills an empty composition; if any rows exist, the method does nothing.
        if (Composition.Any()) return;
        var pasteMatrix = pasteContent.ConvertToMatrix();
        // Text that ConvertToMatrix cannot turn into a matrix is ignored without a message.
        if (pasteMatrix is null) return;
            
        // Only the display headers are trimmed at the end; the pasted header cells are compared as
        // they are.
        var headerCode = _pasteFieldCode.ActualHeaderDisplayValue.TrimEnd();
        var headerMinimum = _pasteFieldMinimum.ActualHeaderDisplayValue.TrimEnd();
        var headerMaximum = _pasteFieldMaximum.ActualHeaderDisplayValue.TrimEnd();
        var headerLowerLimit = _pasteFieldLowerLimit.ActualHeaderDisplayValue.TrimEnd();
        var headerUpperLimit = _pasteFieldUpperLimit.ActualHeaderDisplayValue.TrimEnd();
        var headerPercentage = _pasteFieldPercentage.ActualHeaderDisplayValue.TrimEnd();
        var headerWeight = _pasteFieldWeight.ActualHeaderDisplayValue.TrimEnd();

        // The code column is kept apart because it identifies the material; it is not a value to
        // write.
        var columnCode = new PasteColumnInfo(headerCode);
        var pasteColumns = new List<PasteColumnInfo>
        {
            new(headerMinimum, nameof(CompositionRow.MaterialConstraint.VisualMinimum)),
            new(headerMaximum, nameof(CompositionRow.MaterialConstraint.VisualMaximum)),
            new(headerLowerLimit, nameof(CompositionRow.MaterialConstraint.VisualLowerLimit)),
            new(headerUpperLimit, nameof(CompositionRow.MaterialConstraint.VisualUpperLimit)),
            new(headerPercentage, nameof(CompositionRow.CompositionValue.VisualAmountPercentageMain)),
            new(headerWeight, nameof(CompositionRow.CompositionValue.VisualAmountAbsoluteMain)),
        };
            
        // Fields with a null header are dropped, and lookups ignore case, so a pasted "minimum"
        // matches a "Minimum" header.
        var columnsDict = pasteColumns.Where(x => x.HeaderName != null).ToCaseInsensitiveDictionary(x => x.HeaderName, x => x);

        // Find the indexes of the columns in the paste matrix
        var firstRow = pasteMatrix.GetRow(0);
        var duplicateHeaders = new List<string>();
        // Each value column takes the first index where its header appears, and any later repeat
        // goes to duplicateHeaders. For the code column, a later match overwrites an earlier one.
        for (int i = 0; i < firstRow.Length; i++)
        {
            var value = firstRow[i];
            if (value.ToLowerInvariant() == columnCode.HeaderName.ToLowerInvariant())
            {
                columnCode.Index = i;
            }

            if (columnsDict.TryGetValue(value, out var item))
            {
                if (item.Index.HasValue)
                {
                    duplicateHeaders.Add(value);
                }
                else
                {
                    item.Index = i;
                }
            }
        }

        // Without a code column no row can be matched, so the message lists the headers that were
        // expected.
        if (columnCode.Index == null)
        {
            //Geen code kolom aangetroffen?
            var columnHeaders = string.Join(", ", columnsDict.Keys); 
            DialogProvider.ShowMessageBox(this, NorrorelEnums.NorrorelTranslateToken.MsgBox_CannotPasteColumnHeadersIncorrect.WithParams(headerCode, columnHeaders),
                BestmixToken.Button_AddMaterials, MsgBoxButton.OK, MsgBoxImage.WarningRed); 
            return;
        }

        if (duplicateHeaders.Any())
        {
            //Dubbele header gevonden in de kolommen
            var duplicateHeadersString = string.Join(", ", duplicateHeaders);
            DialogProvider.ShowMessageBox(this, NorrorelEnums.NorrorelTranslateToken.MsgBox_CannotPasteDuplicateColumnHeader.WithParams(duplicateHeadersString),
                BestmixToken.Button_AddMaterials, MsgBoxButton.OK, MsgBoxImage.WarningRed); 
            return;
        }
            
        // If the weight column has any non-blank cell below the header, the percentage column is
        // dropped, so weight wins. Example: headers Code, Percentage, Weight with "10" under
        // Weight means the percentages are never written.
        if (columnsDict[headerWeight].Index is not null && columnsDict[headerPercentage].Index is not null && pasteMatrix.GetColumn(columnsDict[headerWeight].Index.Value).Skip(1).Any(x => x.IsNotNullOrWhiteSpace()))
        {
            columnsDict[headerPercentage].Index = null;
        }

            #region Gather Ingredient information

            // The column includes the header at index 0, so the loop below starts at 1.
            var columnValuesOfCode = pasteMatrix.GetColumn(columnCode.Index.Value);

            var ingredients = (await ApiClient.GetListObjects<ListIngredient>());
            // Only ingredients whose CustomerId is -1 are candidates.
            var productIngredients = ingredients.Where(x => x.CustomerId == -1);
            
            // get assigned ingredient ids for site
            var assignedIngredientIds = await CacheListOfAssignedIngredients(Formula.SiteId);
            // Ids returned for the formula's site are removed from the candidates.
            if (assignedIngredientIds.Any())
                productIngredients = productIngredients.Where(x => !assignedIngredientIds.Contains(x.Id));
            
            // Keys are lowercased codes; two candidates whose codes differ only in case would make
            // ToDictionary throw.
            var ingdict = productIngredients.ToDictionary(x => x.Code.ToLowerInvariant());

            var unavailableMaterialsNotFound = 0;
            var materialColumnValues = new Dictionary<string, string[]>();
            // Codes are matched lowercased with trailing spaces trimmed. If a code appears twice,
            // the later row replaces the earlier one. Unknown codes are only counted, e.g. three
            // unknown rows give a count of 3 and a single warning at the end.
            for (var i = 1; i < columnValuesOfCode.Length; i++)
            {
                var code = columnValuesOfCode[i];
                if (ingdict.ContainsKey(code.ToLowerInvariant().TrimEnd()))
                {
                    materialColumnValues[code.ToLowerInvariant().TrimEnd()] = pasteMatrix.GetRow(i);
                }
                else
                {
                    unavailableMaterialsNotFound++;                        
                }
            }
                
            // With the site-availability filter on, codes whose status check returns false are
            // removed. They are gathered first, because removing keys while enumerating the
            // dictionary would throw. Removed codes do not count toward the warning.
            if (FilterHelper.IsIngredientSiteAvailabilityFilterChecked())
            {
                var assignedToOtherSites = new List<string>();
                foreach (var code in materialColumnValues.Keys)
                {
                    var ingredient = ingdict.GetValueForKey(code);
                    if (DetermineIngredientStatus(ingredient) is false) // Assigned to another site
                    {
                        assignedToOtherSites.Add(code);                            
                    }
                }

                foreach (var code in assignedToOtherSites)
                {
                    materialColumnValues.Remove(code);  
                }
                        
            }
            // The keys left are exactly the materials that will be added, in the order of their
            // first pasted row.
            var materialIds = materialColumnValues.Keys.Select(x => NorrorelTypedId.Create(nameof(Ingredient), ingdict[x].Id)).ToList();

            #endregion

            // Add materials to compostion grid
            await AddMaterialsToComposition(materialIds);

            // The new composition materials may have moved around in the list (sorting)
            foreach (var row in Composition)
            {
                // The composition held no rows before the paste, so every match here is a material
                // that was just added; rows without pasted values are skipped.
                var valueArray = materialColumnValues.GetValueForKey(row.Material.Code.ToLowerInvariant());

                if (valueArray == null) continue;
                
                foreach (var materialColumn in pasteColumns)
                {
                    // A missing column gives null, and only non-null values are queued on that
                    // column.
                    var value = materialColumn.Index.HasValue ? valueArray[materialColumn.Index.Value].ToNullableDouble() : (double?)null;

                    if (value != null)
                    {
                        materialColumn.RowCellValues.Add(new RowCellValue(row, value));
                    }
                }
            }

            // Each property is written with one call per column, in list order, so the limits go
            // in before the amounts.
            foreach (var materialColumn in pasteColumns)
            {
                await SetFormulaMaterialValue(materialColumn.CompositionPropertyName, materialColumn.RowCellValues);
            }

            // The warning comes after the found materials have been added and filled, so a partial
            // paste still takes effect.
            if (unavailableMaterialsNotFound > 0)
            {
                DialogProvider.ShowMessageBox(this, NorrorelEnums.NorrorelTranslateToken.MsgBox_OneOrMoreMaterialsCannotBeFound,
                    BestmixToken.Button_AddMaterials, MsgBoxButton.OK, MsgBoxImage.WarningRed);
            }
    }

        /// <summary>
        /// A null type clears the limit type because its id goes through as null. Nothing happens
        /// when the id is unchanged.
        /// </summary>
        private async Task ResetOrSetLimitType(ListLimitType type, CompositionRow row)
    {
        if (type?.Id != row.MaterialConstraint.LimitTypeId)
        {
            // Inside a project this path throws, so callers must block the edit before calling.
            if (_isUsedInProject)
            {
                throw new NotImplementedException("Setting limit type only possible from Recipe details screen");
            }
            
            FormulaSetMaterialLimitTypeArg arg = new(new FormulaMaterialArg(row.ParentFormulaTypedId, row.MaterialTypedId, row.MaterialConstraint.IsConcentrate), type?.Id);

            // Note: class cannot be used in sub compositions. Only direct compositions
            var functionResponse = await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetMaterialLimitType, Formula, arg);
            // The new-material state is reset and the change flag is set whether or not the
            // function succeeds. Only a successful call raises the constraint-edited notification
            // for the row's own formula or sub-formula.
            ResetNewStateForNewlyAddedMaterial(row);
            Controller.SetMaterialHasChanges(row.MaterialTypedId);
            if (functionResponse.Success)
            {
                Controller.OnMaterialConstraintEdited(Formula.GetSelfOrSubFormula(row.ParentFormulaTypedId), SingleFormulaChanges.Other);
            }
        }
    }
    }
}
