/*
 * Pairs an external constraint id with its SwingReference values; both are plain settable
 * properties without change notification.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Swing.References
{
    public class SwingExternalMaterialReference
    {
        public int ExternalConstraintId { get; set; }

        public SwingReference SwingReference { get; set;}
    }
}
