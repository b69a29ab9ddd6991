/*
 * A regex replacement rule tied to a domain type name. By default it applies to import but not to
 * sync.
 */
using System.Text.RegularExpressions;

namespace Bestmix.Domain.Dtos.DataMigration
{
    public class TranslationMappingRegex
    {
        public Regex ToMatch { get; set; }

        public string ReplaceWith { get; set; }

        public string DomainTypeName { get; set; }

        public bool UseInSync { get; set; } = false;

        public bool UseInImport { get; set; } = true;
    }
}
