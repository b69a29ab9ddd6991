/*
 * Reads a line-oriented product export into ImportExportProducts, with one field per line, walking
 * a single running index through the lines. After checking the file type marker and reading the
 * site code, each pass of the loop reads one product. It reads header fields at fixed offsets
 * inside a body whose length is stored in the file, then a memo, a counted block of ingredient
 * lines and a counted block of nutrient lines. Each block read leaves the index on the first line
 * of the next block, so the reads must stay in this order.
 */
using System.Text;
using System.Threading.Tasks;

using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;

namespace Bestmix.ImportExport.Domain.Transformations.Import;

public class ImportProductExpTransformation : IImportTransformation
{
    public async Task<IImportExport> Transform(ImportTransformationData transformationData)
    {
        var result = new ImportExportProducts { Products = [] };

        var fileLines = await System.IO.File.ReadAllLinesAsync(transformationData.TempFile, Encoding.Default);

        // Files whose third line is neither "PR" nor "FM" give an empty product list rather than
        // an error.
        if (fileLines.GetValueAtIndex(2) != "PR"
            && fileLines.GetValueAtIndex(2) != "FM")
        {
            return result;
        }

        var siteCode = fileLines.GetValueAtIndex(1);

        // SkipAndMoveIndex returns the index to continue from, so its result replaces index
        // instead of being added to it.
        var index = fileLines.SkipAndMoveIndex(7);
        index += 1; //skip version code 
        while (true)
        {
            var product = new ImportExportProduct();

            var productCode = fileLines.GetValueAtIndex(index);
            // Only a null code ends the loop, because the file holds no product count.
            if (productCode is null)
            {
                break;
            }

            product.ProductCode = productCode;
            product.ProductSiteCode = siteCode;

            index += 1;

            var description = fileLines.GetValueAtIndex(index);
            product.Description = new List<ImportExportTranslation>
            {
                new() { Description = description, LanguageCode = "Unspecified" }
            };

            index += 1;
            // The body length is counted from the line that holds it. A length of 12 stored at
            // index 20 gives endBody 32, and reading resumes at 33 after the header fields.
            var endBody = fileLines.GetIntValueAtIndex(index) + index;
            index += 1;

            product.CreatedOn = fileLines.GetDateTimeValueAtIndex(index);
            index += 1;

            product.ModifiedOn = fileLines.GetDateTimeValueAtIndex(index);

            index += 2; //skip percentage and convert to weight

            product.BatchWeight = fileLines.GetDoubleValueAtIndex(index);

            index += 1;

            var animalTypeCode = fileLines.GetValueAtIndex(index);
            product.AnimalTypeCode = animalTypeCode;

            // Steps from the animal type past the pattern and format lines to the version line.
            index += 3;
            //skip pattern
            //skip format
            var productVersion = fileLines.GetIntValueAtIndex(index);
            // A missing or unparseable version becomes 0.
            product.ProductVersion = productVersion ?? default(int);

            // Jumping to endBody discards any body lines the header reads did not use, so extra
            // fields inside the body need no change here.
            index = endBody.Value + 1;

            //skip FormulaPointer
            index = fileLines.SkipAndMoveIndex(index);
            index += 1; //skip last version code match format

            // Index is passed by ref and comes back pointing past the memo, at the ingredient
            // count.
            var memo = fileLines.GetMemoAddMoveIndex(ref index);
            product.Memo = memo;

            var compositionValues = new List<ImportExportCompositionValue>();
            var constraintValues = new List<ImportExportMaterialConstraint>();
            var ngrsCount = fileLines.GetIntValueAtIndex(index);
            index += 1;
            // If the count is null, index + ngrsCount is null and the comparison is false, so the
            // loop does not run and index is advanced by 0 below.
            for (var j = index; j < index + ngrsCount; j++)
            {
                var compValue = new ImportExportCompositionValue();
                var compValueData = fileLines.GetDoubleValueAtIndex(j);
                // The file stores percentages, so a value of 25 becomes an ingoing weight of 0.25.
                compValue.IngoingWeight = compValueData / 100;
                var materialCode = fileLines.GetValueAtIndex(j, 1);
                compValue.MaterialCode = materialCode;
                compValue.MaterialTypeName =
                    BestmixDomainType.Ingredient.Name;
                compositionValues.Add(compValue);

                // Each ingredient also gets a used constraint with no limits, so the material list
                // matches the composition one to one.
                var materialConstraint = new ImportExportMaterialConstraint
                {
                    MaterialCode = materialCode,
                    ConstraintTypeName = "Unspecified",
                    MaterialTypeName = BestmixDomainType.Ingredient.Name,
                    Use = true
                };
                constraintValues.Add(materialConstraint);
            }

            product.Composition = compositionValues;
            product.MaterialConstraints = constraintValues;
            index += ngrsCount.GetValueOrDefault();

            var analysisValues = new List<ImportExportAnalysisValue>();
            var nutrsCount = fileLines.GetIntValueAtIndex(index);
            index += 1;
            for (var j = index; j < index + nutrsCount; j++)
            {
                var analysisValue = new ImportExportAnalysisValue();
                // Nutrient lines whose second field is 0 are left out of the analysis but still
                // stepped over, since index is advanced by the full nutrsCount afterwards.
                var included = fileLines.GetIntValueAtIndex(j, 1) != 0;
                if (included)
                {
                    var percentage = fileLines.GetDoubleValueAtIndex(j);
                    analysisValue.Value = percentage;
                    var nutrCode = fileLines.GetValueAtIndex(j, 2);
                    analysisValue.NutrientCode = nutrCode;

                    analysisValues.Add(analysisValue);
                }
            }

            product.Analysis = analysisValues;

            product.DomainSubTypeName =
                BestmixRecipeSubType.PercentualRecipe.Name;

            // Leaves index on the line read as the next product code.
            index += nutrsCount.GetValueOrDefault();

            result.Products.Add(product);
        }

        return result;
    }
}
