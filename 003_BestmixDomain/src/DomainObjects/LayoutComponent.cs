/*
 * Stores a label layout component as a persisted domain object. It holds one layout-settings
 * object and one preview-settings object for each of eleven component kinds, plus a stored subtype
 * name. That name chooses which preview object the PreviewSettings property returns. Every setter
 * returns early when the new value equals the current one; otherwise it stores the value and
 * raises change notifications. Setters that can change what PreviewSettings returns also notify
 * PreviewSettings, so bound views re-read it. DomainSubType, TypeName and PreviewSettings are
 * computed on each read from the stored name and are excluded from JSON.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// Sealed domain object that pairs a domain subtype with preview settings. PreviewSettings, of
    /// type IPreviewSettings, is computed from the subtype name rather than stored.
    /// </summary>
    public sealed class LayoutComponent : DomainObjectWithCodeDescFolder, IHasDomainSubType<BestmixLayoutComponentType>, IHasPreviewSettings
    {
        #region CTor

        /// <summary>
        /// Leaves every settings object and the subtype name null. Until DomainSubTypeName is set,
        /// reading PreviewSettings throws, because a null name matches no switch case.
        /// </summary>
        public LayoutComponent()
        {
        }

        #endregion CTor
      
        #region overrides

        /// <summary>
        /// Derived from Code on every read, so it is excluded from JSON and changes as soon as Code
        /// changes.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {

                return CreateDomainKey(Code);
            }
        }

        /// <summary>
        /// Recomputed from FolderId on every read, so moving the component to another folder
        /// changes its security key without any extra step.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                return CreateSecurityKey(FolderId);
            }
        }

        #endregion overrides

        #region Properties

        /// <summary>
        /// Same pattern as every settings property below: a persisted field, skipped when equal,
        /// then notified. Layout settings never feed PreviewSettings, so only this property's own
        /// notification is raised.
        /// </summary>
        [DatabaseField]
        [RefMapId(93)]
        public LayoutSettingsComposition LayoutSettingsComposition
        {
            get => layoutSettingsComposition;
            set
            {
                // Static object.Equals accepts null on either side. Assigning null over null, or
                // an equal object, raises no notification.
                if (Equals(layoutSettingsComposition, value))
                {return;}

                layoutSettingsComposition = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Preview counterpart of the composition layout settings. PreviewSettings returns this
        /// object when the subtype name is LayoutComponentComposition.
        /// </summary>
        [DatabaseField]
        [RefMapId(94)]
        public PreviewSettingsComposition PreviewSettingsComposition
        {
            get => previewSettingsComposition;
            set
            {
                if (Equals(previewSettingsComposition, value))
                {return;}

                previewSettingsComposition = value;
                // PreviewSettings is notified whatever the current subtype is. A view bound to it
                // re-reads it even when it returns a different kind's object.
                NotifyOfPropertyChange(nameof(PreviewSettings));
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Layout settings for the analysis kind. Its preview counterpart is returned by
        /// PreviewSettings for LayoutComponentAnalysis.
        /// </summary>
        [DatabaseField]
        [RefMapId(95)]
        public LayoutSettingsAnalysis LayoutSettingsAnalysis
        {
            get => layoutSettingsAnalysis;
            set
            {
                if (Equals(layoutSettingsAnalysis, value))
                {return;}

                layoutSettingsAnalysis = value;
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(96)]
        public PreviewSettingsAnalysis PreviewSettingsAnalysis
        {
            get => previewSettingsAnalysis;
            set
            {
                if (Equals(previewSettingsAnalysis, value))
                {return;}

                previewSettingsAnalysis = value;
                // Raised before this property's own notification, the same order used by every
                // preview setter.
                NotifyOfPropertyChange(nameof(PreviewSettings));
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(97)]
        public LayoutSettingsText LayoutSettingsText
        {
            get => layoutSettingsText;
            set
            {
                if (Equals(layoutSettingsText, value))
                {return;}

                layoutSettingsText = value;
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(98)]
        public PreviewSettingsText PreviewSettingsText
        {
            get => previewSettingsText;
            set
            {
                if (Equals(previewSettingsText, value))
                {return;}

                previewSettingsText = value;
                NotifyOfPropertyChange(nameof(PreviewSettings));
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(99)]
        public LayoutSettingsConditionalText LayoutSettingsConditionalText
        {
            get => layoutSettingsConditionalText;
            set
            {
                if (Equals(layoutSettingsConditionalText, value))
                {return;}

                layoutSettingsConditionalText = value;
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(100)]
        public PreviewSettingsConditionalText PreviewSettingsConditionalText
        {
            get => previewSettingsConditionalText;
            set
            {
                if (Equals(previewSettingsConditionalText, value))
                {return;}

                previewSettingsConditionalText = value;
                NotifyOfPropertyChange(nameof(PreviewSettings));
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// One of the few settings properties marked AlwaysAvailableField; the GHS layout settings
        /// below also carry it. This one also has its own field token.
        /// </summary>
        [DatabaseField]
        [RefMapId(101)]
        [FieldToken( "Field_NutrientSet" )]
        [AlwaysAvailableField]
        public LayoutSettingsCombination LayoutSettingsCombination
        {
            get => layoutSettingsCombination;
            set
            {
                if (Equals(layoutSettingsCombination, value))
                {return;}

                layoutSettingsCombination = value;
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(102)]
        public PreviewSettingsCombination PreviewSettingsCombination
        {
            get => previewSettingsCombination;
            set
            {
                if (Equals(previewSettingsCombination, value))
                {return;}

                previewSettingsCombination = value;
                NotifyOfPropertyChange(nameof(PreviewSettings));
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Carries AlwaysAvailableField, like the combination layout settings, but has no field
        /// token.
        /// </summary>
        [DatabaseField]
        [RefMapId(146)]
        [AlwaysAvailableField]
        public LayoutSettingsGhs LayoutSettingsGhs
        {
            get => layoutSettingsGhs;
            set
            {
                if (Equals(layoutSettingsGhs, value))
                {return;}

                layoutSettingsGhs = value;
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(147)]
        public PreviewSettingsGhs PreviewSettingsGhs
        {
            get => previewSettingsGhs;
            set
            {
                if (Equals(previewSettingsGhs, value))
                {return;}

                previewSettingsGhs = value;
                NotifyOfPropertyChange(nameof(PreviewSettings));
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(160)]
        public LayoutSettingsCompendium LayoutSettingsCompendium
        {
            get => layoutSettingsCompendium;
            set
            {
                if (Equals(layoutSettingsCompendium, value))
                {return;}

                layoutSettingsCompendium = value;
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(161)]
        public PreviewSettingsCompendium PreviewSettingsCompendium
        {
            get => previewSettingsCompendium;
            set
            {
                if (Equals(previewSettingsCompendium, value))
                {return;}

                previewSettingsCompendium = value;
                NotifyOfPropertyChange(nameof(PreviewSettings));
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(178)]
        public LayoutSettingsAllergens LayoutSettingsAllergens
        {
            get => layoutSettingsAllergens;
            set
            {
                if (Equals(layoutSettingsAllergens, value))
                {return;}

                layoutSettingsAllergens = value;
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(179)]
        public PreviewSettingsAllergens PreviewSettingsAllergens
        {
            get => previewSettingsAllergens;
            set
            {
                if (Equals(previewSettingsAllergens, value))
                {return;}

                previewSettingsAllergens = value;
                NotifyOfPropertyChange(nameof(PreviewSettings));
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(191)]
        public LayoutSettingsServing LayoutSettingsServing
        {
            get => layoutSettingsServing;
            set
            {
                if (Equals(layoutSettingsServing, value))
                {return;}

                layoutSettingsServing = value;
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(192)]
        public PreviewSettingsServing PreviewSettingsServing
        {
            get => previewSettingsServing;
            set
            {
                if (Equals(previewSettingsServing, value))
                {return;}

                previewSettingsServing = value;
                NotifyOfPropertyChange(nameof(PreviewSettings));
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(202)]
        public LayoutSettingsClaim LayoutSettingsClaim
        {
            get => layoutSettingsClaim;
            set
            {
                if (Equals(layoutSettingsClaim, value))
                {return;}

                layoutSettingsClaim = value;
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(203)]
        public PreviewSettingsClaim PreviewSettingsClaim
        {
            get => previewSettingsClaim;
            set
            {
                if (Equals(previewSettingsClaim, value))
                {return;}

                previewSettingsClaim = value;
                NotifyOfPropertyChange(nameof(PreviewSettings));
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(233)]
        public LayoutSettingsPackaging LayoutSettingsPackaging
        {
            get => layoutSettingsPackaging;
            set
            {
                if (Equals(layoutSettingsPackaging, value))
                {return;}

                layoutSettingsPackaging = value;
                NotifyOfPropertyChange();
            }
        }
        [DatabaseField]
        [RefMapId(234)]
        public PreviewSettingsPackaging PreviewSettingsPackaging
        {
            get => previewSettingsPackaging;
            set
            {
                if (Equals(previewSettingsPackaging, value))
                {return;}

                previewSettingsPackaging = value;
                NotifyOfPropertyChange(nameof(PreviewSettings));
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Persisted subtype name, required and read-only once the entity exists. DomainSubType,
        /// TypeName and PreviewSettings are all computed from it.
        /// </summary>
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [ReadOnlyForExistingEntity]
        [FieldToken( "Field_Type" )]
        [EnumNameField(nameof(DomainSubType))]
        public string DomainSubTypeName
        {
            get => domainSubTypeName;
            set
            {
                // Ordinal comparison is case-sensitive. A name differing only in case is stored
                // and notified, and PreviewSettings would then throw, since its switch matches
                // names exactly.
                if (string.Equals(domainSubTypeName, value, StringComparison.Ordinal))
                {return;}

                domainSubTypeName = value;
                // Notifies every property derived from the name before this property itself: the
                // looked-up subtype, its translated name and the selected preview settings.
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(TypeName));
                NotifyOfPropertyChange(nameof(PreviewSettings));
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Looked up by name on each read rather than cached, so it always reflects the current
        /// DomainSubTypeName. It is not serialized.
        /// </summary>
        [FieldToken( "Field_Type" )]
        [OverviewField(10)]
        [LookupEditField(10)]
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);
        /// <summary>
        /// Falls back to an empty string when the translated token value is null, so bindings never
        /// receive null from this property.
        /// </summary>
        [AlwaysAvailableField]
        [JsonIgnore]
        public string TypeName => DomainSubType.TranslateToken.TokenTranslatedValue ?? "";
        /// <summary>
        /// Maps the stored subtype name to the matching preview-settings property with exact,
        /// case-sensitive string cases. For example, the name "LayoutComponentGhs" returns
        /// PreviewSettingsGhs. The returned object can still be null if that preview settings
        /// object was never assigned.
        /// </summary>
        [JsonIgnore]
        public IPreviewSettings PreviewSettings
        {
            get
            {
                // A null name falls through to the default case, as does any name not listed here.
                switch (DomainSubTypeName)
                {
                    case "LayoutComponentAnalysis":
                        return PreviewSettingsAnalysis;
                    case "LayoutComponentCombination":
                        return PreviewSettingsCombination;
                    case "LayoutComponentComposition":
                        return PreviewSettingsComposition;
                    case "LayoutComponentConditionalText":
                        return PreviewSettingsConditionalText;
                    case "LayoutComponentText":
                        return PreviewSettingsText;
                    case "LayoutComponentGhs":
                        return PreviewSettingsGhs;
                    case "LayoutComponentCompendium":
                        return PreviewSettingsCompendium;
                    case "LayoutComponentAllergens":
                        return PreviewSettingsAllergens;
                    case "LayoutComponentServing":
                        return PreviewSettingsServing;
                    case "LayoutComponentClaim":
                        return PreviewSettingsClaim;
                    case "LayoutComponentPackaging":
                        return PreviewSettingsPackaging;

                    // Throws instead of returning null, so a missing or unknown subtype shows up
                    // at the first read of PreviewSettings. The message appends the offending
                    // name; for null it appends nothing after the colon.
                    default:
                        throw new InvalidEnumArgumentException("Invalid BestmixLayoutComponentType : " + DomainSubTypeName );
                }
                
            }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Backing fields for the settings pairs, written only through their property setters so
        /// that notifications always accompany changes. They are null until assigned.
        /// </summary>
        private LayoutSettingsComposition                  layoutSettingsComposition;
        private PreviewSettingsComposition                 previewSettingsComposition;
        private LayoutSettingsAnalysis                     layoutSettingsAnalysis;
        private PreviewSettingsAnalysis                    previewSettingsAnalysis;
        private LayoutSettingsText                         layoutSettingsText;
        private PreviewSettingsText                        previewSettingsText;
        private LayoutSettingsConditionalText              layoutSettingsConditionalText;
        private PreviewSettingsConditionalText             previewSettingsConditionalText;
        private LayoutSettingsCombination                  layoutSettingsCombination;
        private PreviewSettingsCombination                 previewSettingsCombination;
        private LayoutSettingsGhs                          layoutSettingsGhs;
        private PreviewSettingsGhs                         previewSettingsGhs;
        private LayoutSettingsCompendium                   layoutSettingsCompendium;
        private PreviewSettingsCompendium                  previewSettingsCompendium;
        private LayoutSettingsAllergens                    layoutSettingsAllergens;
        private PreviewSettingsAllergens                   previewSettingsAllergens;
        private LayoutSettingsServing                      layoutSettingsServing;
        private PreviewSettingsServing                     previewSettingsServing;
        private LayoutSettingsClaim                        layoutSettingsClaim;
        private PreviewSettingsClaim                       previewSettingsClaim;
        private LayoutSettingsPackaging                    layoutSettingsPackaging;
        private PreviewSettingsPackaging                   previewSettingsPackaging;
        /// <summary>
        /// Holds the raw subtype name. Null until set, which leaves DomainSubType and
        /// PreviewSettings without a valid subtype.
        /// </summary>
        private string                                     domainSubTypeName;


        #endregion Fields
    }
    
}
