/*
 * Turns one layout component's allergen data into an AllergenInformation XML element for a label.
 * BuildXmlNode writes the allergen set code and translated description. Then, when the layout is
 * continuous or shows at least one column, it writes one Allergen element per allergen in Sequence
 * order. BuildAllergenNode builds each of those elements from the LayoutSettingsAllergens the base
 * class holds in Component. BuildLabelString serializes the result without a sequence number.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Bestmix.Reporting.Labeling.Builders.Xml
{
    public class LabelXmlBuilderAllergens : LabelXmlBuilderBase, ILabelBuilder
    {
        private readonly LayoutComponentAllergensData _layoutComponentAllergensData;

        /// <summary>
        /// The print settings come from the data object, so the base builds its language list and
        /// number formatter from them.
        /// </summary>
        public LabelXmlBuilderAllergens(LayoutComponentAllergensData layoutComponentAllergensData,
            LayoutComponent allergensComponent)
            : base(layoutComponentAllergensData.PrintSettings, allergensComponent)
        {
            _layoutComponentAllergensData = layoutComponentAllergensData;
        }

        public string BuildLabelString(bool soloComponent = true)
        {
            return BuildXmlNode().ToSafeXmlString();
        }

        /// <summary>
        /// The Allergens wrapper is always added. When the layout is neither continuous nor shows
        /// any column, the wrapper stays empty and carries no Sequence node.
        /// </summary>
        public override XElement BuildXmlNode(int? sequence = null)
        {
            // Sorting by Sequence fixes the printed order. The Order values written below are
            // 1-based positions in this sorted list, so sequences 10, 20 and 40 become orders 1, 2
            // and 3.
            List<LayoutComponentAllergensData.Allergen> allergens =
                _layoutComponentAllergensData.Allergens.OrderBy(x => x.Sequence).ToList();

            XElement xmlNodeWithTags = new XElement(AllergensNodeName);

            LayoutSettingsAllergens labelLayout = Component.LayoutSettingsAllergens;

            XElement allergenSetNode = new XElement(BestmixDomainType.AllergenSet.Name);
            allergenSetNode.AddNodeWithValue(Code, _layoutComponentAllergensData.AllergenSetCode);
            allergenSetNode.Add(BuildLanguageTags("Description", _layoutComponentAllergensData.AllergenSetDescription));
            xmlNodeWithTags.Add(allergenSetNode);

            XElement allergensNode = new XElement(Allergens);
            int order;
            if (labelLayout.Format == LayoutComponentFormat.Continuous.Name || labelLayout.IsAnyColumnShown)
            {
                order = 1;
                foreach (LayoutComponentAllergensData.Allergen allergen in allergens)
                {
                    allergensNode.Add(BuildAllergenNode(allergen, order));
                    order++;
                }

                // The Sequence goes on the Allergens wrapper, not on the AllergenInformation root,
                // and only when the caller passes one.
                AddSequenceToNode(allergensNode, sequence);
            }

            xmlNodeWithTags.Add(allergensNode);
            return xmlNodeWithTags;
        }

        private XElement BuildAllergenNode(LayoutComponentAllergensData.Allergen allergen, int order)
        {
            LayoutSettingsAllergens labelLayout = Component.LayoutSettingsAllergens;

            XElement allergenNode = new XElement(Allergen);
            allergenNode.Add(new XElement(OrderNodeName) {Value = order.ToString()});
            allergenNode.Add(new XElement(Code) {Value = allergen.Code});
            // Continuous layout always writes the description. Values are written only for
            // allergens flagged PrintValue, and which kind is written depends on
            // PrintAllergensName matching the declaration or the calculated status name.
            if (labelLayout.Format == LayoutComponentFormat.Continuous.Name)
            {
                allergenNode.Add(BuildLanguageTags("Description", allergen.Descriptions));
                if (allergen.PrintValue)
                {
                    if (labelLayout.PrintAllergensName == LayoutComponentPrintAllergens.DeclarationStatus.Name && allergen.DeclarationValues != null)
                    {
                        allergenNode.Add(BuildLanguageTags(DeclarationValue, allergen.DeclarationValues));
                    }

                    if (labelLayout.PrintAllergensName == LayoutComponentPrintAllergens.CalculatedStatus.Name && allergen.Values != null)
                    {
                        allergenNode.Add(BuildLanguageTags(CalculatedValue, allergen.Values));
                    }
                }
            }
            else
            {
                // Column layout writes each part only when its column is shown, so calculated and
                // declared values can appear together in one allergen.
                if (labelLayout.DescriptionColumnOrder.Show)
                {
                    allergenNode.Add(BuildLanguageTags("Description", allergen.Descriptions));
                }

                // In column layout the null checks keep BuildLanguageTags from indexing a missing
                // array; the continuous branch checks the same way.
                if (labelLayout.ValueColumnOrder.Show && allergen.PrintValue && allergen.Values != null)
                {
                    allergenNode.Add(BuildLanguageTags(CalculatedValue, allergen.Values));
                }

                if (labelLayout.DeclarationValueColumnOrder.Show && allergen.PrintValue && allergen.DeclarationValues != null)
                {
                    allergenNode.Add(BuildLanguageTags(DeclarationValue, allergen.DeclarationValues));
                }
            }

            return allergenNode;
        }
    }
}
