/*
 * Extends the per-ration change-composition row with a display line naming the ration, its site
 * and, when present, its customer. A UseVersions flag adds the ration's version to that line. Two
 * constructors mirror the base ones: one takes a material constraint with its type list and
 * read-only flag, the other a consolidated constraint. Each forwards everything else to the base
 * and then stores UseVersions.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;

public class BatchProcessingRationChangeCompositionPerRationAndMaterialRow : BatchProcessingRationChangeCompositionPerRationRow
{
    /// <summary>
    /// This is a plain field, so assigning it raises no change notification. Both constructors set
    /// it.
    /// </summary>
    [JsonIgnore]
    public bool UseVersions;

    [JsonIgnore]
    public string RationInformation
    {
        get
        {
            // Rebuilt from Ration on every read. A CustomerId of -1 drops the customer segment,
            // and with UseVersions false the text ends after the site description: code, " - ",
            // description, " -  ", the site label and the site description.
            return Ration.Code + " - " + Ration.DescriptionOrNoDescription +
                (UseVersions ? " " + Ration.VersionDisplayValue : "") +
               " -  " + BestmixToken.Field_Site.TokenTranslatedValue + " " + Ration.Site.DescriptionOrNoDescription +
               (Ration.CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Ration.Customer.DescriptionOrNoDescription);
        }
    }
    public BatchProcessingRationChangeCompositionPerRationAndMaterialRow(int rationId, NorrorelTypedId materialTypedId, MaterialConstraint currentConstraint,
                                                                                 string translatedEnumKey, string changeCompositionResultName, string alternateChangeCompositionResultName,
                                                                                 string possibleConstraintTypesFilterValue, List<BestmixFormulaMaterialConstraintType> constraintTypes, string originalConstraintSnapshot, bool isReadOnly, bool useVersions)
                                                                                : base(rationId, materialTypedId, currentConstraint, translatedEnumKey, changeCompositionResultName,
                                                                                     alternateChangeCompositionResultName, possibleConstraintTypesFilterValue, constraintTypes, originalConstraintSnapshot, isReadOnly)
    {
        UseVersions = useVersions;
    }

    /// <summary>
    /// Unlike the material-constraint overload, this one takes no isReadOnly argument and passes
    /// the consolidated type list to the base.
    /// </summary>
    public BatchProcessingRationChangeCompositionPerRationAndMaterialRow(int rationId, NorrorelTypedId materialTypedId, ConsolidatedMaterialConstraint currentConstraint, string translatedEnumKey,
                                                                         string changeCompositionResultName, string alternateChangeCompositionResultName, string possibleConstraintTypesFilterValue,
                                                                         List<BestmixFormulaConsolidatedMaterialConstraintType> consolidatedConstraintTypes, string originalConstraintSnapshot, bool useVersions)
                                                                         : base(rationId, materialTypedId, currentConstraint, translatedEnumKey, changeCompositionResultName,
                                                                               alternateChangeCompositionResultName, possibleConstraintTypesFilterValue, consolidatedConstraintTypes, originalConstraintSnapshot)
    {
        UseVersions = useVersions;
    }
}
