/*
 * Defines named application setting keys, each declared with a data type name and default display
 * text in its attributes. DataType turns the stored type name into a NorrorelDataType each time it
 * is read. GetByName and GetAll pass lookups to the shared NorrorelEnum helpers typed to this
 * class.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums
{
    public class NorrorelApplicationSettingKey : NorrorelEnum, IHasDataType, IHasCustomBlobDataType, IHasTranslateToken
    {
        [DataType("Text")]
        [DefaultTranslation("Database version")]
        public static NorrorelApplicationSettingKey DatabaseVersion;
        /// <summary>
        /// Declared with the Bool data type; the other keys here are declared as Text.
        /// </summary>
        [DataType("Bool")]
        [DefaultTranslation("Enable ticket reporting")]
        public static NorrorelApplicationSettingKey EnableHelpdeskReporting;
        [DataType("Text")]
        [DefaultTranslation("Key user email address")]
        public static NorrorelApplicationSettingKey KeyUserEmailAddress;
        [DataType("Text")]
        [DefaultTranslation("Default ticket priority")]
        public static NorrorelApplicationSettingKey DefaultTicketPriority;


        public string DataTypeName { get; set; }
        /// <summary>
        /// Looks up DataTypeName on every read, so a new value in DataTypeName changes the result
        /// at once.
        /// </summary>
        public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);
        public Type BlobDataType { get; set; }
        public NorrorelTranslateToken TranslateToken { get; set; }


        public static NorrorelApplicationSettingKey GetByName(string name)
        {
            return GetByName<NorrorelApplicationSettingKey>(name);
        }

        public static List<NorrorelApplicationSettingKey> GetAll()
        {
            return GetAll<NorrorelApplicationSettingKey>();
        }
    }
}
