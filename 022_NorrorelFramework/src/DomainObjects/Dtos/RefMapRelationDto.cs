/*
 * Describes, for display, one relation that affects deleting an entity: which source entity refers
 * to the target through which field, and whether delete action, cascade or security blocks the
 * deletion. It can be built from an IRefMap with a caller-supplied blocked flag, purely from an
 * IRefMap, from explicit values, or from an object whose delete relations are overruled, in which
 * case it describes the entity itself. Stored values are serialized under short JSON names.
 * Everything else is derived on read from the source list object, domain type lookups and the
 * application's scope, and each setter announces the derived properties that read it.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;

namespace Norrorel.Framework.DomainObjects.Dtos
{
    public class RefMapRelationDto : OverwritableObjectWithListObjects
    {
        public RefMapRelationDto()
        {

        }

        /// <summary>
        /// Takes the target from the arguments rather than from refMap, and uses isBlocked in place
        /// of the reference's own blocking flag. A DeleteAction of 6 sets IsCascadeDelete.
        /// FieldName is the foreign-key column name for database foreign keys; otherwise it is the
        /// meta-model field matching SourceBlob, or null when none matches.
        /// </summary>
        public RefMapRelationDto(int targetEntityId, string targetDomainTypeName, IRefMap refMap, bool isBlocked)
        {

            TargetEntityId = targetEntityId;
            TargetDomainTypeName = targetDomainTypeName;

            SourceEntityId = refMap.SourceId;
            var sDomType = NorrorelDomainType.GetByRefMapId(refMap.SourceDomainType);
            MetaModelFieldInfo field = NorrorelMetaModel.GetClassInfo(sDomType).GetByRefMapId(refMap.SourceBlob);


            SourceDomainTypeName = sDomType.Name;


            IsDatabaseForeignKey = refMap.IsDatabaseForeignKey;
            IsCascadeDelete = refMap.DeleteAction == 6;
            IsBlockedByDeleteAction = isBlocked;
            IsBlockedBySecurity = refMap.IsBlockedBySecurity;

            FieldName = refMap.IsDatabaseForeignKey ? refMap.FkFieldName : field?.FieldName;

        }

        /// <summary>
        /// Takes every value from refMap and resolves both ref-map type ids to domain type names;
        /// IsBlockedByCascadeDelete and IsCascadeBlockedByWorkingCopy stay false.
        /// </summary>
        public RefMapRelationDto(IRefMap refMap)
        {

            TargetEntityId = refMap.TargetId;
            SourceEntityId = refMap.SourceId;

            var sDomType = NorrorelDomainType.GetByRefMapId(refMap.SourceDomainType);
            MetaModelFieldInfo field = NorrorelMetaModel.GetClassInfo(sDomType).GetByRefMapId(refMap.SourceBlob);

            var tDomType = NorrorelDomainType.GetByRefMapId(refMap.TargetDomainType);

            SourceDomainTypeName = sDomType.Name;
            TargetDomainTypeName = tDomType.Name;
            IsDatabaseForeignKey = refMap.IsDatabaseForeignKey;
            IsCascadeDelete = refMap.DeleteAction == 6;
            IsBlockedByDeleteAction = refMap.IsBlockedByDeleteAction;
            IsBlockedBySecurity = refMap.IsBlockedBySecurity;
            FieldName = refMap.IsDatabaseForeignKey ? refMap.FkFieldName : field?.FieldName;

        }

        /// <summary>
        /// Sets each stored value directly without any lookups; IsCascadeBlockedByWorkingCopy stays
        /// false.
        /// </summary>
        public RefMapRelationDto(int sourceEntityId, string sourceDomainTypeName, string fieldName, int targetEntityId, string targetDomainTypeName, bool isDatabaseForeignKey, bool isCascadeDelete, bool isBlockedByDeleteAction, bool isBlockedByCascadeDelete, bool isBlockedBySecurity)
        {
            SourceEntityId = sourceEntityId;
            SourceDomainTypeName = sourceDomainTypeName;
            FieldName = fieldName;
            TargetEntityId = targetEntityId;
            TargetDomainTypeName = targetDomainTypeName;
            IsDatabaseForeignKey = isDatabaseForeignKey;
            IsCascadeDelete = isCascadeDelete;
            IsBlockedByDeleteAction = isBlockedByDeleteAction;
            IsBlockedByCascadeDelete = isBlockedByCascadeDelete;
            IsBlockedBySecurity = isBlockedBySecurity;
        }

        /// <summary>
        /// Describes an entity whose delete relations are overruled as a relation to itself,
        /// blocked by delete action and not by security. It throws InvalidOperationException when
        /// the relations are not overruled, and the object must also implement IHasId and
        /// IMapsToDomainType for the casts to succeed.
        /// </summary>
        public RefMapRelationDto(ICanOverruleDeleteRelation canOverruleDeleteRelation)
        {

            if (!canOverruleDeleteRelation.DeleteRelationsAreOverruled)
            {
                throw new InvalidOperationException("Invalid ctor, ctor for DeleteRelation should be used instead");
            }

            var entityId = ((IHasId)canOverruleDeleteRelation).Id;
            var domType = ((IMapsToDomainType)canOverruleDeleteRelation).GetMappedDomainType();
            // Source and target are the same entity, which makes GetReason pick the being-edited
            // message when no custom message is given.
            TargetEntityId = SourceEntityId = entityId;
            TargetDomainTypeName = SourceDomainTypeName = domType.Name;
            IsBlockedByDeleteAction = true;
            IsBlockedBySecurity = false;
            // When this yields null, Reason stays unset and its getter falls back to GetReason on
            // first read.
            Reason = (string)canOverruleDeleteRelation.CustomDeleteMessage;

        }





        /// <summary>
        /// Each setter below returns early on an unchanged value; otherwise it stores the value,
        /// notifies every derived property that reads it and then notifies itself. A new derived
        /// property must be added to the lists of the values it reads.
        /// </summary>
        [JsonProperty("Sid")]
        public int SourceEntityId
        {
            get { return _sourceEntityId; }
            set
            {
                if (_sourceEntityId == value) { return; }

                _sourceEntityId = value;
                // Everything read through the source list object is announced, but
                // SourceListObjectType is not, because it depends only on the type name.
                NotifyOfPropertyChange(nameof(SourceListObject));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(Version));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(DisplayValueAsRelation));
                NotifyOfPropertyChange(nameof(RelationDisplay));
                NotifyOfPropertyChange(nameof(IsPrivate));
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(Reason));
                NotifyOfPropertyChange(nameof(SourceEntityId));
            }
        }
        private int _sourceEntityId;

        [JsonProperty("Sdt")]
        public string SourceDomainTypeName
        {
            get { return _sourceDomainTypeName; }
            set
            {
                // The static string.Equals is ordinal, so a change of case alone counts as a new
                // value.
                if (string.Equals(_sourceDomainTypeName, value)) { return; }

                _sourceDomainTypeName = value;
                // The type name also drives SourceListObjectType, CanDeleteViaSubDialog and Image,
                // so this setter announces those on top of what SourceEntityId announces.
                NotifyOfPropertyChange(nameof(SourceListObjectType));
                NotifyOfPropertyChange(nameof(SourceListObject));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(Version));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(DisplayValueAsRelation));
                NotifyOfPropertyChange(nameof(RelationDisplay));
                NotifyOfPropertyChange(nameof(IsPrivate));
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(CanDeleteViaSubDialog));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Reason));
                NotifyOfPropertyChange(nameof(SourceDomainTypeName));
            }
        }
        private string _sourceDomainTypeName;

        [JsonProperty("Fn")]
        public string FieldName
        {
            get { return _fieldName; }
            set
            {
                if (string.Equals(_fieldName, value)) { return; }

                _fieldName = value;
                // The field name appears only in the internal-scope StatusToken text.
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(FieldName));
            }
        }
        private string _fieldName;

        [JsonProperty("Tid")]
        public int TargetEntityId
        {
            get { return _targetEntityId; }
            set
            {
                if (_targetEntityId == value) { return; }

                _targetEntityId = value;
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(Reason));
                NotifyOfPropertyChange(nameof(TargetEntityId));
            }
        }
        private int _targetEntityId;

        [JsonProperty("Tdt")]
        public string TargetDomainTypeName
        {
            get { return _targetDomainTypeName; }
            set
            {
                if (string.Equals(_targetDomainTypeName, value)) { return; }

                _targetDomainTypeName = value;
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(Reason));
                NotifyOfPropertyChange(nameof(TargetDomainTypeName));
            }
        }
        private string _targetDomainTypeName;

        [JsonProperty("Fk")]
        public bool IsDatabaseForeignKey
        {
            get { return _isDatabaseForeignKey; }
            set
            {
                if (_isDatabaseForeignKey == value) { return; }

                _isDatabaseForeignKey = value;
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(IsDatabaseForeignKey));
            }
        }
        private bool _isDatabaseForeignKey;

        [JsonProperty("Csc")]
        public bool IsCascadeDelete
        {
            get { return _isCascadeDelete; }
            set
            {
                if (_isCascadeDelete == value) { return; }

                _isCascadeDelete = value;
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(Reason));
                NotifyOfPropertyChange(nameof(IsCascadeDelete));
            }
        }
        private bool _isCascadeDelete;

        [JsonProperty("Bda")]
        public bool IsBlockedByDeleteAction
        {
            get { return _isBlockedByDeleteAction; }
            set
            {
                if (_isBlockedByDeleteAction == value) { return; }

                _isBlockedByDeleteAction = value;
                NotifyOfPropertyChange(nameof(IsBlocked));
                NotifyOfPropertyChange(nameof(StatusImage));
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(IsBlockedByDeleteAction));
            }
        }
        private bool _isBlockedByDeleteAction;

        [JsonProperty("Bcd")]
        public bool IsBlockedByCascadeDelete
        {
            get { return _isBlockedByCascadeDelete; }
            set
            {
                if (_isBlockedByCascadeDelete == value) { return; }

                _isBlockedByCascadeDelete = value;
                NotifyOfPropertyChange(nameof(IsBlocked));
                NotifyOfPropertyChange(nameof(StatusImage));
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(IsBlockedByCascadeDelete));
            }
        }
        private bool _isBlockedByCascadeDelete;

        /// <summary>
        /// This flag is not part of IsBlocked and no other member here reads it, so its setter
        /// announces only itself.
        /// </summary>
        [JsonProperty("Bwc")]
        public bool IsCascadeBlockedByWorkingCopy
        {
            get { return _isCascadeBlockedByWorkingCopy; }
            set
            {
                if (_isCascadeBlockedByWorkingCopy == value) { return; }

                _isCascadeBlockedByWorkingCopy = value;
                NotifyOfPropertyChange(nameof(IsCascadeBlockedByWorkingCopy));
            }
        }
        private bool _isCascadeBlockedByWorkingCopy;

        [JsonProperty("Bs")]
        public bool IsBlockedBySecurity
        {
            get { return _isBlockedBySecurity; }
            set
            {
                if (_isBlockedBySecurity == value) { return; }

                _isBlockedBySecurity = value;
                NotifyOfPropertyChange(nameof(IsBlocked));
                NotifyOfPropertyChange(nameof(StatusImage));
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsBlockedBySecurity));
            }
        }
        private bool _isBlockedBySecurity;


        /// <summary>
        /// Resolved again on every read from the current SourceDomainTypeName.
        /// </summary>
        [JsonIgnore]
        public Type SourceListObjectType
        {
            get
            {
                var dType = NorrorelDomainType.GetByName(SourceDomainTypeName);
                return dType.ListObjectType;
            }
        }

        [JsonIgnore]
        public IListObject SourceListObject
        {
            // Loaded on first read with the inherited GetListObject for the source type and id,
            // then kept in _sourceListObject and returned on later reads.
            get { return _sourceListObject ?? (_sourceListObject = GetListObject(SourceListObjectType, SourceEntityId)); }
        }
        private IListObject _sourceListObject;

        /// <summary>
        /// Code, Version and Description are null, and IsPrivate is false, when the source list
        /// object is null or lacks the matching interface.
        /// </summary>
        [JsonIgnore]
        public string Code => (SourceListObject as IHasCode)?.Code;

        [JsonIgnore]
        public int? Version => (SourceListObject as IHasVersion)?.Version;

        [JsonIgnore]
        public string Description => (SourceListObject as IHasDescription)?.DescriptionOrNoDescription;

        [JsonIgnore]
        public string DisplayValueAsRelation => SourceListObject?.DisplayValueAsRelation;

        [JsonIgnore]
        public bool IsPrivate => (SourceListObject as IHasIsPrivate)?.IsPrivate ?? false;

        /// <summary>
        /// Any one of the three blocking flags is enough; IsCascadeBlockedByWorkingCopy does not
        /// count.
        /// </summary>
        [JsonIgnore]
        public bool IsBlocked => IsBlockedByDeleteAction || IsBlockedBySecurity || IsBlockedByCascadeDelete;

        [JsonIgnore]
        public string RelationDisplay
        {
            get
            {
                // A private source gets the translated private word in parentheses as a prefix:
                // with translation "Private" and display "Pump 3", the result is "(Private) Pump
                // 3".
                return IsPrivate ? "(" + NorrorelTranslateToken.Field_Private.TokenTranslatedValue + ") " + DisplayValueAsRelation : DisplayValueAsRelation;
            }
        }

        /// <summary>
        /// Cancel for any blocked relation, Ok otherwise.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage StatusImage => IsBlocked ? NorrorelImage.Cancel : NorrorelImage.Ok;


        [JsonIgnore]
        public NorrorelTranslateToken StatusToken
        {
            get
            {
                // In internal scope, a multi-line diagnostic text listing every stored value and
                // the reason replaces the translated status. Reading Reason here may compute it
                // through GetReason.
                if (NorrorelApplication.CurrentApplication.IsInternalScope)
                {
                    var domDataReasons = $"Source: {SourceDomainTypeName}:{SourceEntityId} (RefMapId:{NorrorelDomainType.GetByName(SourceDomainTypeName).RefMapId})\n";
                    domDataReasons += $"Target: {TargetDomainTypeName}:{TargetEntityId} (RefMapId:{NorrorelDomainType.GetByName(TargetDomainTypeName).RefMapId})\n";
                    domDataReasons += "FieldName : " + FieldName + "\n";
                    domDataReasons += $"IsDatabaseForeignKey : {IsDatabaseForeignKey}\n";
                    domDataReasons += $"IsCascadeDelete : {IsCascadeDelete}\n";
                    domDataReasons += $"IsBlockedByDeleteAction : {IsBlockedByDeleteAction}\n";
                    domDataReasons += $"IsBlockedBySecurity : {IsBlockedBySecurity}\n";
                    domDataReasons += "Reason : " + Reason + "\n";
                    return domDataReasons.AsToken();
                }

                // Security is checked before the other flags, so a relation blocked both ways gets
                // the security message, with the source type name lower-cased, or null when the
                // name is null.
                if (IsBlockedBySecurity)
                {
                    return NorrorelTranslateToken.Errors_BlockedBySecurityRelation.WithParams(SourceDomainTypeName?.ToLower());
                }

                // Otherwise, a block by delete action or cascade gives the blocking message, and
                // anything else gives the non-blocking one.
                return IsBlocked ? NorrorelTranslateToken.Errors_IsABlockingRelation : NorrorelTranslateToken.Errors_NonBlockingRelation;
            }
        }


        /// <summary>
        /// Sources whose domain type shows in navigation can be deleted through the sub-dialog, and
        /// internal scope allows it for every type.
        /// </summary>
        [JsonIgnore]
        public bool CanDeleteViaSubDialog => NorrorelDomainType.GetByName(SourceDomainTypeName).ShowInNavigation || NorrorelApplication.CurrentApplication.IsInternalScope;

        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                // A security block shows a padlock instead of the source type's image, and a type
                // name that does not resolve gives null.
                if (IsBlockedBySecurity) { return NorrorelImage.Padlock; }

                return NorrorelDomainType.GetByName(SourceDomainTypeName)?.Image;
            }
        }

        /// <summary>
        /// Reason is not serialized, so a custom reason set by the overruling constructor does not
        /// travel through JSON; after deserialization the getter computes one through GetReason.
        /// </summary>
        [JsonIgnore]
        public string Reason
        {
            // Computed once on first read and then cached; setting null makes the next read
            // compute it again.
            get { return _reason ?? (_reason = GetReason()); }
            set
            {
                if (string.Equals(_reason, value)) { return; }

                _reason = value;
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(Reason));
            }
        }


        private string _reason;


        /// <summary>
        /// Builds the translated explanation from the two domain types' translated names and picks
        /// exactly one of three messages. The same type and id means the target is being edited, a
        /// cascade means the source is linked to the target, and anything else means the target is
        /// used in the source.
        /// </summary>
        public string GetReason()
        {

            var reason = "";

            var sourceDomain = NorrorelDomainType.GetByName(SourceDomainTypeName).TranslateToken.TokenTranslatedValue;
            var targetDomain = NorrorelDomainType.GetByName(TargetDomainTypeName).TranslateToken.TokenTranslatedValue;

            // Example: source and target both Order 12 give the being-edited message even when
            // IsCascadeDelete is true, because this check comes first.
            if (SourceDomainTypeName == TargetDomainTypeName && SourceEntityId == TargetEntityId)
            {
                reason = NorrorelTranslateToken.DeleteRelation_TargetBeingEdited.WithParams(sourceDomain).TokenTranslatedValue;
            }
            else if (IsCascadeDelete)
            {
                // The two remaining messages take their parameters in opposite order: the cascade
                // message puts the source first and lower-cases the target, while the other puts
                // the target first and lower-cases the source.
                reason = NorrorelTranslateToken.DeleteRelation_SourceLinkedToTarget.WithParams(sourceDomain, targetDomain.ToLower()).TokenTranslatedValue;
            }
            else
            {
                reason = NorrorelTranslateToken.DeleteRelation_TargetUsedInSource.WithParams(targetDomain, sourceDomain.ToLower()).TokenTranslatedValue;
            }

            return reason;
        }

    }
}
