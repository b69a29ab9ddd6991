/*
 * Describes a task definition that either belongs to everyone or to one user, plus the collection
 * of actions it holds. UserId is part of both the domain key and the security key, so the same
 * Code can exist once publicly and once per user. For that reason the UserId setter notifies the
 * keys, the user lookup and both privacy flags. The action collection is created in the
 * constructor, and AreActionsValid summarises its state.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.Linq;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class TaskDefinition : DomainObjectWithCodeDescFolder, IHasIsPrivate
    {
        public TaskDefinition()
        {
            TaskDefinitionActions = new TaskDefinitionActionCollection();
        }

        #region Properties

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, UserId);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, UserId);

        private int? _userId;
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        public int? UserId
        {
            get { return _userId; }
            set
            {
                if (_userId == value)
                    return;
                _userId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(User));
                NotifyOfPropertyChange(nameof(IsPrivate));
                NotifyOfPropertyChange(nameof(IsPublic));
                NotifyOfPropertyChange(nameof(UserId));
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Navigation_User))]
        public ListUser User => GetListObject<ListUser>(UserId);

        /// <summary>
        /// A null UserId means public; any value, including 0, makes the definition private.
        /// </summary>
        [JsonIgnore]
        public bool IsPrivate => UserId.HasValue;

        [JsonIgnore]
        public bool IsPublic => !IsPrivate;

        TaskDefinitionActionCollection _actions;
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.TaskDefinitionActionList)]
        public TaskDefinitionActionCollection TaskDefinitionActions
        {
            get => _actions;
            set
            {
                // Uses object.Equals, so assigning the same collection instance again raises no
                // notification. Changes made inside the collection do not pass through this
                // setter.
                if (Equals(_actions, value))
                    return;
                _actions = value;
                NotifyOfPropertyChange(nameof(AreActionsValid));
                NotifyOfPropertyChange(nameof(TaskDefinitionActions));
            }
        }

        [JsonIgnore]
        public bool AreActionsValid => TaskDefinitionActions.Any() && TaskDefinitionActions.All(x => x.IsValid);

        #endregion

        #region Public Methods

		public static NorrorelImage GetTileImage() => BestmixImage.CombinedWidget;
        /// <summary>
        /// Parses the tile code as a whole int; for example, "42" gives 42. int.Parse throws on
        /// null, on non-numeric text, and on values beyond the Int32 range.
        /// </summary>
        public static int GetIdFromTileCode(string norrorelTileCode) => int.Parse(norrorelTileCode);

        #endregion
    }
}
