/*
 * Bundles eight NorrorelTranslateToken values for entity-set actions: add, remove, remove a
 * selection along with its title, copy, copy from an animal type, and move up or down. The
 * constructor stores each argument in the matching get-only property, so the bundle cannot change
 * after it is built.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public class EntitySetWrapperData
    {
        /// <summary>
        /// All eight parameters have the same type and are matched by position, so swapping two of
        /// them still compiles but shows the wrong label.
        /// </summary>
        public EntitySetWrapperData(NorrorelTranslateToken addEntityToken, NorrorelTranslateToken removeEntitiesToken, NorrorelTranslateToken removeSelectedEntitiesToken, NorrorelTranslateToken removeSelectedEntitiesTitleToken, NorrorelTranslateToken copyEntitiesToken, NorrorelTranslateToken copyEntitiesFromAnimalTypeToken, NorrorelTranslateToken moveEntitiesUpToken, NorrorelTranslateToken moveEntitiesDownToken)
        {
            AddEntityToken = addEntityToken;
            RemoveEntitiesToken = removeEntitiesToken;
            RemoveSelectedEntitiesToken = removeSelectedEntitiesToken;
            RemoveSelectedEntitiesTitleToken = removeSelectedEntitiesTitleToken;
            CopyEntitiesToken = copyEntitiesToken;
            CopyEntitiesFromAnimalTypeToken = copyEntitiesFromAnimalTypeToken;
            MoveEntitiesUpToken = moveEntitiesUpToken;
            MoveEntitiesDownToken = moveEntitiesDownToken;
        }

		/// <summary>
		/// No argument is checked for null, so a null token is stored as null.
		/// </summary>
		public NorrorelTranslateToken AddEntityToken { get; }
        public NorrorelTranslateToken RemoveEntitiesToken { get; }
        public NorrorelTranslateToken RemoveSelectedEntitiesToken { get; }
        public NorrorelTranslateToken RemoveSelectedEntitiesTitleToken { get; }
        public NorrorelTranslateToken CopyEntitiesToken { get; }
        public NorrorelTranslateToken CopyEntitiesFromAnimalTypeToken { get; }
        public NorrorelTranslateToken MoveEntitiesUpToken { get; }
        public NorrorelTranslateToken MoveEntitiesDownToken { get; }
    }
}
