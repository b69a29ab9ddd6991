/*
 * Turns the library id lists of a formula classification result into Library-typed entity id
 * collections. It writes them onto a product together with the UFI code.
 * MapClassifyFormulaResultToProduct drives both mapping methods.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Exess.Dto;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using System.Collections.Generic;
using System.Linq;



namespace Bestmix.Business.Helpers.Exess{
    public static class ClassificationHelper
    {
        /// <summary>
        /// Builds an empty Library-typed collection, then sets its EntityIds to the given ids. The
        /// result holds exactly formulaTextIds, in their given order.
        /// </summary>
        public static EntityIdBlobCollection MapToGhsClassifications(int[] formulaTextIds)
        {
            return new EntityIdBlobCollection(BestmixDomainType.Library, new int[0])
            {
                EntityIds = new NorrorelObservableCollection<int>(formulaTextIds)
            };
           
        }


        /// <summary>
        /// Produces one GhsClassification per tuple, in input order. Each pairs the recipe member
        /// id with its library ids, wrapped the same way as in MapToGhsClassifications.
        /// </summary>
        public static GhsClassificationCollection MapToGhsClassificationsPerIngredient((int recipeMemberIntegerId, int[] libraryIds)[] ingredientTextIds)
        {
            var coll = new GhsClassificationCollection();

            coll.AddRange(ingredientTextIds.Select(x =>
            {
                return new GhsClassification()
                {
                    IngredientId = x.recipeMemberIntegerId,
                    Texts = new EntityIdBlobCollection(BestmixDomainType.Library, new int[0])
                    {
                        EntityIds = new NorrorelObservableCollection<int>(x.libraryIds)
                    }
                };

            }));

            return coll;
        }


        public static void MapClassifyFormulaResultToProduct(ClassifyFormulaResult result, Product product)
        {
            var formulaClassificationTexts = MapToGhsClassifications(result.FormulaLibraryIds);
            var ingredientClassificationTexts = MapToGhsClassificationsPerIngredient(result.IngredientLibraryIds);

            // Both assignments replace the product's previous collections rather than merging with
            // them.
            product.GhsClassifications = formulaClassificationTexts;
            product.GhsClassificationsPerIngredient = ingredientClassificationTexts;
          
            product.GhsUfiCode = result.UfiCode;

        }



    }
}
