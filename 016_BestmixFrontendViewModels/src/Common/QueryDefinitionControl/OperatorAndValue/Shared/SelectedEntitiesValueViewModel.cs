/*
 * Builds the read-only value shown for a set of chosen list entries. The constructor copies the
 * entries into an array, keeps the logical operator, and works out the display text once. The text
 * is a select prompt when nothing is chosen, a count when several are chosen, and the entry's own
 * text when exactly one is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;

using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared
{
    public class SelectedEntitiesValueViewModel
    {
        public FilterLogicalOperator LogicalOperator { get; }
        public IListObject[] SelectedEntities { get; }
        public string DisplayText { get; }
        /// <summary>
        /// Projects lazily from SelectedEntities on each enumeration, and yields null rather than
        /// an empty sequence when the entries were null.
        /// </summary>
        public IEnumerable<int> SelectedIds => SelectedEntities?.Select(x => x.Id);

        public SelectedEntitiesValueViewModel(
            FilterLogicalOperator logicalOperator,
            IEnumerable<IListObject> listObjects,
            Type listObjectType,
            NorrorelTranslateToken overrideDisplayToken = null)
        {
            LogicalOperator = logicalOperator;
            // The array fixes both the count used for the display text and the ids exposed later;
            // a null input stays null.
            SelectedEntities = listObjects?.ToArray();
            DisplayText = GetDisplayText(SelectedEntities, listObjectType, overrideDisplayToken);
        }

        public override string ToString()
        {
            return DisplayText;
        }

        private string GetDisplayText(IListObject[] listObjects, Type listObjectType, NorrorelTranslateToken overrideDisplayToken = null)
        {
            // Null and empty both fall back to the select prompt, with the entity name put in
            // lower case; an override token takes the place of the name looked up from
            // listObjectType.
            if (listObjects.IsNullOrEmpty())
            {
                return NorrorelTranslateToken
                    .UILabel_EntitySelection
                    .WithParamsToLower(overrideDisplayToken ?? NorrorelDomainType.GetByType(listObjectType).TranslateToken)
                    .TokenTranslatedValue;
            }

            // For example, three entries give the number-selected label with the parameter 3.
            if (listObjects.Length > 1)
            {
                return NorrorelTranslateToken.UILabel_NumberOfItemsSelected
                    .WithParams(listObjects.Length)
                    .TokenTranslatedValue;
            }

            return GetDisplayTextForSingleEntity(listObjects.Single());
        }

        private string GetDisplayTextForSingleEntity(IListObject listObject)
        {
            // A folder shows its description, or its code when there is no description; any other
            // entry shows its DisplayValue.
            return listObject is ListFolder listFolder
                ? listFolder.DescriptionText ?? listFolder.Code
                : listObject.DisplayValue;
        }
    }
}
