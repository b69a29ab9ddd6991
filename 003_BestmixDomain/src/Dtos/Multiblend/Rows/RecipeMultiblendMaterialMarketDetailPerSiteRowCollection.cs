using System.Collections.Generic;
using Norrorel.Framework.Core;


namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
   /// <summary>
   /// <see cref="RecipeMultiblendMaterialMarketDetailPerSiteRow"/> A class for the <see cref="RecipeMultiblendMaterialDetailPerSiteRow"/> Material Site Row.
   /// </summary>
   public class RecipeMultiblendMaterialMarketDetailPerSiteRowCollection : NorrorelObservableCollection<RecipeMultiblendMaterialMarketDetailPerSiteRow>
   {
      #region Constructor(s)

      /// <summary>
      /// Default constructor.
      /// </summary>
      public RecipeMultiblendMaterialMarketDetailPerSiteRowCollection()
      {
      }

      /// <summary>
      /// <see cref="RecipeMultiblendMaterialMarketDetailPerSiteRow"/> A class for the <see cref="RecipeMultiblendMaterialDetailPerSiteRow"/> Material Site Row.
      /// </summary>
      public RecipeMultiblendMaterialMarketDetailPerSiteRowCollection(IEnumerable<RecipeMultiblendMaterialMarketDetailPerSiteRow> items)
      {
         // Fills the collection from items through the base AddRange.
         AddRange(items);
      }
      #endregion
   }
}
