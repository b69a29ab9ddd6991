/*
 * Static lookups that turn Bestmix values and Exess list-item ids into the Exess identifier
 * strings ExessWebAdapter sends. GHS library types map to field identifiers and throw when
 * unknown, while the numeric lookups return null for ids they do not list. Language ids are
 * resolved through a cross-reference table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.ExessApiClient.Adapter.Helpers
{
    public static class ExessIdentifierHelper
    {
        /// <summary>
        /// Builds a map from each GHS library type to its field identifier; an unknown type throws,
        /// and Dictionary.Add throws if GetGhs yields the same type twice.
        /// </summary>
        public static Dictionary<BestmixLibraryType, string> GetJaldatiaIdentifier()
        {
            var jaldatiaIdentifier = new Dictionary<BestmixLibraryType, string>();
            var libTypes = BestmixLibraryType.GetGhs();

            foreach (var libType in libTypes)
            {
                jaldatiaIdentifier.Add(libType, MapGhsTextTypeToExessIdentifier(libType));
            }

            return jaldatiaIdentifier;
        }

        /// <summary>
        /// Switches on Name case-sensitively; these five names are the only ones accepted.
        /// </summary>
        public static string MapGhsTextTypeToExessIdentifier(BestmixLibraryType ghsLibraryType)
        {
            switch (ghsLibraryType.Name)
            {
                case "HStatement":
                    return ExessIdentifiers.HazardStatements;
                case "PStatement":
                    return ExessIdentifiers.PrecautionaryStatements;
                case "Pictogram":
                    return ExessIdentifiers.GhsPictogram;
                case "EuhStatement":
                    return ExessIdentifiers.GhsExtraPhrases;
                case "SignalWord":
                    return ExessIdentifiers.GhsSignalWord;
                default:
                    throw new ArgumentOutOfRangeException(nameof(ghsLibraryType), ghsLibraryType.Name, "Argument out of range");
            }
        }

        /// <summary>
        /// Takes the first mapping whose EntityId matches, upper-cases its RelationCode and adds a
        /// leading underscore unless one is already there: "en" becomes "_EN", "_de" becomes "_DE".
        /// A null table or no match gives null.
        /// </summary>
        public static string MapDataLanguageIdToExessLanguageIdentifier(int dataLanguageId, CrossReferenceTable crossReferenceTable)
        {
            var crossReferenceTableMappingValue = crossReferenceTable?.RelationMappings.FirstOrDefault(x => x.EntityId == dataLanguageId);

            if (crossReferenceTableMappingValue == null)
                return null;

            var relationCode = crossReferenceTableMappingValue.RelationCode;
            var exessIdentifier = relationCode.ToUpper();

            var identifierBuilder = new StringBuilder();
            identifierBuilder.Append(exessIdentifier.Substring(0, 1) == "_" ? "" : "_");
            identifierBuilder.Append(exessIdentifier);
            return identifierBuilder.ToString();
        }

        /// <summary>
        /// Accepts only the three ids SendProductToExess uses for physical state; any other id
        /// gives null.
        /// </summary>
        public static string GetPhysicalStateIdentifier(int id)
        {
            switch (id)
            {
                case 4565:
                    return ExessIdentifiers.Gas;
                case 4566:
                    return ExessIdentifiers.Liq;
                case 4567:
                    return ExessIdentifiers.Sol;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Lists 4136 and 4138 as well, though SendProductToExess only sends 4137; unknown ids give
        /// null.
        /// </summary>
        public static string GetProductFormIdentifier(int productFormId)
        {
            switch (productFormId)
            {
                case 4136:
                    return ExessIdentifiers.Article;
                case 4137:
                    return ExessIdentifiers.Preparation;
                case 4138:
                    return ExessIdentifiers.Substance;
                default:
                    return null;
            }
        }

        /// <summary>
        /// 4730 gives the same Gas identifier as physical state 4565; 3933 is not produced by
        /// SendProductToExess, and unknown ids give null.
        /// </summary>
        public static string GetMayGenerateIdentifier(int mayGenerateId)
        {
            switch (mayGenerateId)
            {
                case 4730:
                    return ExessIdentifiers.Gas;
                case 3932:
                    return ExessIdentifiers.DustMist;
                case 3933:
                    return ExessIdentifiers.Vapour;
            }

            return null;
        }

    }
}
