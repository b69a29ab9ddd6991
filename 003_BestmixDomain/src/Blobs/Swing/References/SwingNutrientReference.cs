/*
 * Holds the SwingReference values for one nutrient, identified by NutrientId; both properties are
 * plain settable ones without change notification.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Swing.References
{
    public class SwingNutrientReference
    {
        public int NutrientId { get; set; }

        public SwingReference SwingReference { get; set; }
    }
}
