using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainInterfaces;

namespace Bestmix.Domain.NorrorelEnums.TabKeys
{
    /// <summary>
    /// Base for tab keys. Each static field of a subclass is one tab, and its attributes give it a
    /// label, an order, a parent tab and the domain types it is shown for.
    /// </summary>
    public abstract class BestmixTabKey : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence, IHasReadonly
    {
        /// <summary>
        /// Marks a tab that has no TabSetting attribute, so it is shown for every domain type.
        /// </summary>
        private const string GeneralKey = "General";
        private HashSet<string> EnumTypes;

        public abstract bool IsReadOnly { get;  }
        

        #region properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        public double? DisplaySequence { get; set; }

        public string ParentTabKeyName { get; private set; }

        public virtual bool IsDefaultReadOnly => false;

        #endregion

        #region methods

        /// <summary>
        /// The base initializes first. Then the tab's domain types and parent are read from the
        /// field's attributes. Both helpers need this field, so they run once per key.
        /// </summary>
        public override void Initialize(FieldInfo field)
        {
            base.Initialize(field);
            ReadTabSettingsAttribute(field);
            ReadParentTabAttribute(field);
        }

        protected static List<TKeyEnum> GetAllForDomainType<TKeyEnum>(NorrorelDomainType domainType)
            where TKeyEnum : BestmixTabKey
        {
            return GetAllForEnumType<TKeyEnum>(domainType);
        }

        protected static List<TKeyEnum> GetAllForDomainSubType<TKeyEnum>(NorrorelDomainSubType domainSubType)
        where TKeyEnum : BestmixTabKey
        {
            return GetAllForEnumType<TKeyEnum>(domainSubType);
        }

        /// <summary>
        /// Get all the keys for an enum type (DomainType or DomainSubType only, not BusinessActionType).
        /// </summary>
        private static List<TKeyEnum> GetAllForEnumType<TKeyEnum>(NorrorelEnum enumType)
            where TKeyEnum: BestmixTabKey
        {
            var allKeys = new List<TKeyEnum>();
            //Loop through all the options
            foreach (var key in NorrorelEnum.GetAll<TKeyEnum>())
            {
                //Check if they are for the parameter enumType.
                if (key.IsForEnumType(enumType))
                {
                    allKeys.Add(key);
                }
            }
            return allKeys;
        }

        private void ReadParentTabAttribute(FieldInfo field)
        {
            // SingleOrDefault throws if a field has more than one ParentTab attribute.
            // ParentTabKeyName stays null when there is none.
            var parentTab = field.GetCustomAttributes<ParentTabAttribute>().SingleOrDefault();
            if (parentTab != null)
            {
                ParentTabKeyName = parentTab.TabKeyName;
            }
        }

        /// <summary>
        /// Reads the tab setting attributes on the tab definition and stores the enum types the tab is visible for.
        /// </summary>
        /// <param name="field"></param>
        private void ReadTabSettingsAttribute(FieldInfo field)
        {
            IList<TabSettingAttribute> attributes = field.GetCustomAttributes<TabSettingAttribute>().ToList();
            EnumTypes = new HashSet<string>();
            foreach (var attribute in attributes)
            {
                EnumTypes.Add(attribute.DomainTypeName);
            }
            if (!EnumTypes.Any())
            {
                EnumTypes.Add(GeneralKey);
            }

        }

        /// <summary>
        /// Get whether the tab is for the parameter enum type.
        /// </summary>
        /// <param name="enumType"></param>
        private bool IsForEnumType(NorrorelEnum enumType)
        {
            return EnumTypes.Contains(enumType.Name) || EnumTypes.Contains(GeneralKey);
        }

        #endregion

    }
}
