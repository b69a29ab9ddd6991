/*
 * Holds the fixed set of library kinds as static fields of a NorrorelDomainSubType and groups them
 * for callers: the GHS kinds, the kinds with plain or formatted text, the field-list kinds, and
 * the kinds a permission set may see. Every helper reads the static fields directly, and the
 * fields have no initializers here, so they must be assigned before any helper runs. The text
 * checks take a subtype name, not an instance, and compare it to each field's Name with ordinal,
 * case-sensitive string equality. GetAlternateToken swaps in a BestmixToken for nine kinds and
 * falls back to the kind's own TranslateToken for the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Security;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixLibraryType : NorrorelDomainSubType
    {
        #region properties
        [DefaultTranslation("GHS - P-Statement")]
        public static BestmixLibraryType PStatement;

        [DefaultTranslation("GHS - H-Statement")]
        public static BestmixLibraryType HStatement;

        [DefaultTranslation("GHS - EUH-Statement")]
        public static BestmixLibraryType EuhStatement;

        [DefaultTranslation("GHS - Signal word")]
        public static BestmixLibraryType SignalWord;

        [DefaultTranslation("GHS - Pictogram")]
        public static BestmixLibraryType Pictogram;

        [DefaultTranslation("Report label multilingual")]
        public static BestmixLibraryType ReportLabelMultiLingual;

        [DefaultTranslation("Image")]
        public static BestmixLibraryType ImageType;

        [DefaultTranslation("Image type field list")]
        public static BestmixLibraryType ImageTypeFieldList;

        [DefaultTranslation("Text formatted multilingual")]
        public static BestmixLibraryType TextFormatted;

        [DefaultTranslation("Text formatted multilingual type field list")]
        public static BestmixLibraryType TextFormattedTypeFieldList;

        [DefaultTranslation("Text multilingual")]
        public static BestmixLibraryType Text;

        [DefaultTranslation("Text multilingual type field list")]
        public static BestmixLibraryType TextTypeFieldList;

        [DefaultTranslation("Compendium")]
        public static BestmixLibraryType Compendium;

        // The kind of the research libraries the UpH prediction connector's library lookup offers
        // (016 EditApplicationSettingsViewModel.UpHPredictionForm).
        [DefaultTranslation("Research")]
        public static BestmixLibraryType Research;
        #endregion

        public static BestmixLibraryType GetByName(string name) => GetByName<BestmixLibraryType>(name);
        public static List<BestmixLibraryType> GetAll() => GetAll<BestmixLibraryType>();

        /// <summary>
        /// A new list is built on each call, so a caller can change it without affecting later
        /// calls; Pictogram is included here even though HasTextContent leaves it out.
        /// </summary>
        public static List<BestmixLibraryType> GetGhs()
        {
            return new List<BestmixLibraryType>()
            {
                PStatement,
                HStatement,
                EuhStatement,
                SignalWord,
                Pictogram
            };
        }
        /// <summary>
        /// For example HasTextContent(Text.Name) is true and HasTextContent(Pictogram.Name) is
        /// false; the image kinds, ReportLabelMultiLingual, Compendium, Research and any name
        /// matching no field also give false.
        /// </summary>
        public static bool HasTextContent(string domainSubTypeName)
        {
            return domainSubTypeName == PStatement.Name
                || domainSubTypeName == HStatement.Name
                || domainSubTypeName == EuhStatement.Name
                || domainSubTypeName == SignalWord.Name
                || domainSubTypeName == TextFormatted.Name
                || domainSubTypeName == TextFormattedTypeFieldList.Name
                || domainSubTypeName == Text.Name
                || domainSubTypeName == TextTypeFieldList.Name;
        }

        /// <summary>
        /// Tests the same two names as IsFormattedType, and both also pass HasTextContent.
        /// </summary>
        public static bool HasFormattedTextContent(string domainSubTypeName)
        {
            return domainSubTypeName == TextFormatted.Name
                || domainSubTypeName == TextFormattedTypeFieldList.Name
                ;
        }
        
        /// <summary>
        /// The five GHS kinds are added only when the permission set has BestmixFeature.GHS, and
        /// they come first; the seven other kinds always follow. A set without GHS therefore yields
        /// 7 entries and one with GHS yields 12. Compendium and Research are never returned here.
        /// </summary>
        public static List<BestmixLibraryType> GetAllByPermissions(PermissionSet permissionSet)
        {
            var result = new List<BestmixLibraryType>();

            if(permissionSet.HasFeature(BestmixFeature.GHS))
            {
                result.Add(PStatement);
                result.Add(HStatement);
                result.Add(EuhStatement);
                result.Add(SignalWord);
                result.Add(Pictogram);
            }

            result.AddRange(new List<BestmixLibraryType>()
            {
                ReportLabelMultiLingual,
                ImageType,
                ImageTypeFieldList,
                TextFormatted,
                TextFormattedTypeFieldList,
                Text,
                TextTypeFieldList
            });

            return result;
        }

        /// <summary>
        /// Only the three field-list kinds match; their non-list counterparts such as Text or
        /// ImageType give false.
        /// </summary>
        public static bool IsFieldListType(string name)
        {
            return new[]
            {
                ImageTypeFieldList.Name,
                TextFormattedTypeFieldList.Name,
                TextTypeFieldList.Name
            }.Contains(name);
        }

        public static bool IsFormattedType(string name)
        {
            return new[]
            {
                TextFormatted.Name,
                TextFormattedTypeFieldList.Name
            }.Contains(name);
        }

        /// <summary>
        /// Built on the first read of Value rather than at type load, so the static fields used as
        /// keys must be set by then, since a null key makes the Dictionary initializer throw; the
        /// default Lazy constructor makes this first build thread-safe.
        /// </summary>
        private static readonly Lazy<Dictionary<BestmixLibraryType, NorrorelTranslateToken>> AlternateTokens = new Lazy<Dictionary<BestmixLibraryType, NorrorelTranslateToken>>(() =>
        {
            return new Dictionary<BestmixLibraryType, NorrorelTranslateToken>
            {
                { PStatement, BestmixToken.PStatement },
                { HStatement, BestmixToken.HStatement },
                { EuhStatement, BestmixToken.EuhStatement },
                { SignalWord, BestmixToken.SignalWord },
                { Pictogram, BestmixToken.Pictogram },
                { TextFormatted, BestmixToken.TextFormatted },
                { TextFormattedTypeFieldList, BestmixToken.TextFormattedTypeFieldList },
                { Text, BestmixToken.Text },
                { TextTypeFieldList, BestmixToken.TextTypeFieldList }
            };
        });

        /// <summary>
        /// Pictogram maps to BestmixToken.Pictogram, while ReportLabelMultiLingual, ImageType,
        /// ImageTypeFieldList, Compendium and Research are not in the map and return their own
        /// TranslateToken; a null type makes TryGetValue throw.
        /// </summary>
        public static NorrorelTranslateToken GetAlternateToken(BestmixLibraryType type)
        {
            return AlternateTokens.Value.TryGetValue(type, out var alternateToken) ? alternateToken : type.TranslateToken;
        }

    }
}
