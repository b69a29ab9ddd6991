/*
 * Defines ReplaceMaterialRow, one old-to-new material swap, and the argument that carries a list
 * of these rows with an action name and optional recipe ids. There are two ways to build it. One
 * constructor turns plain id pairs into rows and picks the action name from a boolean. The other,
 * marked for Newtonsoft.Json, takes prepared rows and a name as they are.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

/// <summary>
/// Positional record, so two rows with equal members compare equal. Both the value and the
/// constraint are nullable references.
/// </summary>
public record ReplaceMaterialRow(NorrorelTypedId MaterialTypedId, NorrorelTypedId NewMaterialTypedId, BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue CompositionValue, BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint MaterialConstraint, bool NewMaterialAsActiveProduct);

public class CalculateBatchProcessingReplaceMaterialsRowArg : CustomFunctionArgument
{
   /// <summary>
   /// A public field rather than a property, holding the name of the action the rows apply.
   /// </summary>
   public string ActionName;
   public CalculateBatchProcessingReplaceMaterialsRowArg(List<(NorrorelTypedId, NorrorelTypedId)> materialWithReplaceWithTypedIds, bool takeOverAmount, List<(NorrorelTypedId, Guid)> replacementRecipeTypedIdsWithFormulaMasterGuid)
   {
      // Created before the null check, so a null input gives an empty list rather than null.
      MaterialWithReplaceWithTypedIds = [];
      if (materialWithReplaceWithTypedIds is not null)
      {
         foreach ((NorrorelTypedId oldMaterial, NorrorelTypedId newMaterial) in materialWithReplaceWithTypedIds)
         {
            // Pairs carry no amount or constraint, so each row gets nulls there and a true flag.
            // For example, two input pairs give two rows, each with its value and constraint null.
            MaterialWithReplaceWithTypedIds.Add(new ReplaceMaterialRow(oldMaterial, newMaterial, null, null, true));
         }
      }
      // True selects the TakeOverAmount name, and false selects ReplaceWithoutAmount.
      ActionName = takeOverAmount ? BestmixBatchProcessingReplaceMaterialsActions.TakeOverAmount.Name : BestmixBatchProcessingReplaceMaterialsActions.ReplaceWithoutAmount.Name;
      ReplacementRecipeTypedIdsWithFormulaMasterGuid = replacementRecipeTypedIdsWithFormulaMasterGuid;
   }
   
   /// <summary>
   /// Newtonsoft.Json uses this constructor when deserializing. It matches parameters to JSON
   /// members by name.
   /// </summary>
   [JsonConstructor]
   public CalculateBatchProcessingReplaceMaterialsRowArg(List<ReplaceMaterialRow> materialWithReplaceWithTypedIds, string compositionActionName, List<(NorrorelTypedId, Guid)> replacementRecipeTypedIdsWithFormulaMasterGuid)
   {
      // Stored as given, so a null list stays null here, unlike in the other constructor.
      MaterialWithReplaceWithTypedIds = materialWithReplaceWithTypedIds;
      ActionName = compositionActionName;
      ReplacementRecipeTypedIdsWithFormulaMasterGuid = replacementRecipeTypedIdsWithFormulaMasterGuid;
   }

   public List<ReplaceMaterialRow> MaterialWithReplaceWithTypedIds { get; set; }
   /// <summary>
   /// Get-only, so it can be set only through a constructor.
   /// </summary>
   public List<(NorrorelTypedId, Guid)> ReplacementRecipeTypedIdsWithFormulaMasterGuid { get; }
}
