/*
 * Lists ten selectable optimization targets as static fields of a NorrorelEnum-derived class, each
 * with a default display text and a DisplaySequence value that the class exposes through
 * IHasDisplaySequence. Typed GetByName and GetAll forward to the generic NorrorelEnum lookups.
 * GetApiName turns an instance into a fixed text string by matching its Name, independent of any
 * translation.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public sealed class JaldatiaCalveTixOptimizeOn: NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        /// <summary>
        /// The DisplaySequence values run 1 to 10 in declaration order, so a new field needs its
        /// own number and a matching case in GetApiName.
        /// </summary>
        [DefaultTranslation("Climate change")]
        [DisplaySequence(1)]
        public static JaldatiaCalveTixOptimizeOn ClimateChange;

        [DefaultTranslation("Ozone depletion")]
        [DisplaySequence(2)]
        public static JaldatiaCalveTixOptimizeOn OzoneDepletion;

        [DefaultTranslation("Acidification")]
        [DisplaySequence(3)]
        public static JaldatiaCalveTixOptimizeOn Acidification;

        [DefaultTranslation("Eutrophication, terrestrial")]
        [DisplaySequence(4)]
        public static JaldatiaCalveTixOptimizeOn EutrophicationTerrestrial;

        [DefaultTranslation("Eutrophication, marine")]
        [DisplaySequence(5)]
        public static JaldatiaCalveTixOptimizeOn EutrophicationMarine;

        [DefaultTranslation("Eutrophication, freshwater")]
        [DisplaySequence(6)]
        public static JaldatiaCalveTixOptimizeOn EutrophicationFreshwater;

        [DefaultTranslation("Particulate matter")]
        [DisplaySequence(7)]
        public static JaldatiaCalveTixOptimizeOn ParticulateMatter;

        [DefaultTranslation("Water use")]
        [DisplaySequence(8)]
        public static JaldatiaCalveTixOptimizeOn WaterUse;

        [DefaultTranslation("Resource use, fossils")]
        [DisplaySequence(9)]
        public static JaldatiaCalveTixOptimizeOn ResourceUseFossils;

        [DefaultTranslation("Land use")]
        [DisplaySequence(10)]
        public static JaldatiaCalveTixOptimizeOn LandUse;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Nullable double, so an item may have no position at all or a fractional one.
        /// </summary>
        public double? DisplaySequence { get; set; }

        public new static JaldatiaCalveTixOptimizeOn GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaCalveTixOptimizeOn>(name);
        }

        public new static List<JaldatiaCalveTixOptimizeOn> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaCalveTixOptimizeOn>();
        }

        /// <summary>
        /// Maps by the Name string rather than by reference and returns hard-coded literals that do
        /// not change with the translate token; for ClimateChange, the Name "ClimateChange" hits
        /// the first case and yields "Climate change". The case labels spell the field names, so
        /// any value whose Name is not listed falls through to default.
        /// </summary>
        public static string GetApiName(JaldatiaCalveTixOptimizeOn jaldatiaCalveTixOptimizeOn)
        {
            switch (jaldatiaCalveTixOptimizeOn?.Name)
            {
                case "ClimateChange":
                    return "Climate change";
                case "OzoneDepletion":
                    return "Ozone depletion";
                case "Acidification":
                    return "Acidification";
                case "EutrophicationTerrestrial":
                    return "Eutrophication, terrestrial";
                case "EutrophicationMarine": 
                    return "Eutrophication, marine";
                case "EutrophicationFreshwater":
                    return "Eutrophication, freshwater";
                case "ParticulateMatter":
                    return "Particulate matter";
                case "WaterUse":
                    return "Water use";
                case "ResourceUseFossils":
                    return "Resource use, fossils";
                case "LandUse":
                    return "Land use";
                // A null argument also lands here, because ?.Name yields null; the exception
                // message then shows empty parentheses.
                default:
                    throw new Exception($"Unknown {nameof(JaldatiaCalveTixOptimizeOn)} enum value ({jaldatiaCalveTixOptimizeOn?.Name})");
            }
        }


    }
}
