/*
 * Attribute holding one settable string key. With no AttributeUsage, it may go on any target, once
 * per member.
 */
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    public class ReportPropertyApplicationSettingKeyAttribute : Attribute
    {
        public string ApplicationSettingsKey { get; set; }

        public ReportPropertyApplicationSettingKeyAttribute(string applicationSettingsKey)
        {
            ApplicationSettingsKey = applicationSettingsKey;
        }
    }
}
