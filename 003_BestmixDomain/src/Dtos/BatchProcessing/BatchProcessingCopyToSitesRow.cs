using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingCopyToSitesRow<TListFormula> : OverwritableObjectWithListObjects
        where TListFormula : class, IListFormula, IHasAnimalType, IHasSite
    {
        public BatchProcessingCopyToSitesRow()
        {

        }

        /// <summary>
        /// Fills only the source id, copied entity and type name; the target id, result, flags,
        /// token and action keep their default values until set.
        /// </summary>
        public BatchProcessingCopyToSitesRow(int sourceEntityId, TListFormula copiedEntity, string domainTypeName)
        {
            SourceEntityId = sourceEntityId;
            CopiedEntity = copiedEntity;
            DomainTypeName = domainTypeName;
        }

        private string _domainTypeName;
        public string DomainTypeName
        {
            get => _domainTypeName;
            set
            {
                if (string.Equals(_domainTypeName, value))
                    return;
                _domainTypeName = value;
                NotifyOfPropertyChange(nameof(DomainTypeName));
            }
        }

        private int _sourceEntityId;
        public int SourceEntityId
        {
            get => _sourceEntityId;
            set
            {
                if (_sourceEntityId == value)
                    return;
                _sourceEntityId = value;
                NotifyOfPropertyChange(nameof(SourceEntityId));
            }
        }

        private TListFormula _copiedEntity;
        public TListFormula CopiedEntity
        {
            get => _copiedEntity;
            set
            {
                // object.Equals handles null on either side and otherwise uses the instance's own
                // Equals.
                if (Equals(_copiedEntity, value))
                    return;
                _copiedEntity = value;
                NotifyOfPropertyChange(nameof(CopiedEntity));
            }
        }

        private int? _targetEntityId;
        public int? TargetEntityId
        {
            get => _targetEntityId;
            set
            {
                if (Equals(_targetEntityId, value))
                    return;
                _targetEntityId = value;
                NotifyOfPropertyChange(nameof(TargetEntityId));
            }
        }

        /// <summary>
        /// When Result is true, GetToolTip returns the available tooltip and consults none of the
        /// flags, because every flag check also requires Result to be false.
        /// </summary>
        private bool _result;
        public bool Result
        {
            get => _result;
            set
            {
                if (_result == value)
                    return;
                _result = value;
                NotifyOfPropertyChange(nameof(Result));
            }
        }


        private bool _originalSubHasNoReadPermission;
        public bool OriginalSubHasNoReadPermission
        {
            get => _originalSubHasNoReadPermission;
            set
            {
                if (_originalSubHasNoReadPermission == value)
                    return;
                _originalSubHasNoReadPermission = value;
                NotifyOfPropertyChange(nameof(OriginalSubHasNoReadPermission));
            }
        }

        private NorrorelTranslateToken _productMasterCreationInvalidToken;
        public NorrorelTranslateToken ProductMasterCreationInvalidToken
        {
            get => _productMasterCreationInvalidToken;
            set
            {
                if (Equals(_productMasterCreationInvalidToken, value))
                    return;
                _productMasterCreationInvalidToken = value;
                NotifyOfPropertyChange(nameof(ProductMasterCreationInvalidToken));
            }
        }

        private bool _subHasNoUpdatePermission;
        public bool SubHasNoUpdatePermission
        {
            get => _subHasNoUpdatePermission;
            set
            {
                if (_subHasNoUpdatePermission == value)
                    return;
                _subHasNoUpdatePermission = value;
                NotifyOfPropertyChange(nameof(SubHasNoUpdatePermission));
            }
        }

        private bool _subHasNoCreatePermission;
        public bool SubHasNoCreatePermission
        {
            get => _subHasNoCreatePermission;
            set
            {
                if (_subHasNoCreatePermission == value)
                    return;
                _subHasNoCreatePermission = value;
                NotifyOfPropertyChange(nameof(SubHasNoCreatePermission));
            }
        }

        private bool _subHasNoStatusPermission;
        public bool SubHasNoStatusPermission
        {
            get => _subHasNoStatusPermission;
            set
            {
                if (_subHasNoStatusPermission == value)
                    return;
                _subHasNoStatusPermission = value;
                NotifyOfPropertyChange(nameof(SubHasNoStatusPermission));
            }
        }

        private bool _cannotCopyToNewVersion;
        public bool CannotCopyToNewVersion
        {
            get => _cannotCopyToNewVersion;
            set
            {
                if (_cannotCopyToNewVersion == value)
                    return;
                _cannotCopyToNewVersion = value;
                NotifyOfPropertyChange(nameof(CannotCopyToNewVersion));
            }
        }

        private bool _subRecipePartOfMainRecipe;
        public bool SubRecipePartOfMainRecipe
        {
            get => _subRecipePartOfMainRecipe;
            set
            {
                if (_subRecipePartOfMainRecipe == value)
                    return;
                _subRecipePartOfMainRecipe = value;
                NotifyOfPropertyChange(nameof(SubRecipePartOfMainRecipe));
            }
        }

        private BestmixCopyToSitesActionType _action;
        public BestmixCopyToSitesActionType Action
        {
            get => _action;
            set
            {
                if (Equals(_action, value))
                    return;
                _action = value;
                NotifyOfPropertyChange(nameof(Action));
            }
        }

        /// <summary>
        /// Recomputed on every read, so it always reflects the current flags and action.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken ToolTip => GetToolTip();

        /// <summary>
        /// Order matters. While Result is false, the create, status, update and original-read
        /// permission flags are checked first, then the product-master token, the new-version flag
        /// and the sub-recipe flag, and the first match wins. For example, with Result false and
        /// both SubHasNoStatusPermission and SubHasNoUpdatePermission true, the status-permission
        /// tooltip is returned because that check comes earlier. Three of the permission flags
        /// share one tooltip token.
        /// </summary>
        private NorrorelTranslateToken GetToolTip()
        {
            if (!Result && SubHasNoCreatePermission)
                return BestmixToken.Tooltip_InsufficientPermissionsOnSubRecipes;

            if (!Result && SubHasNoStatusPermission)
                return BestmixToken.Tooltip_InsufficientPermissionsOnStatusOfSubRecipes;

            if (!Result && SubHasNoUpdatePermission)
                return BestmixToken.Tooltip_InsufficientPermissionsOnSubRecipes;

            if (!Result && OriginalSubHasNoReadPermission)
                return BestmixToken.Tooltip_InsufficientPermissionsOnSubRecipes;
            
            // A non-null token is returned as it stands, so its text comes from whatever set it.
            if (!Result && ProductMasterCreationInvalidToken != null)
                return ProductMasterCreationInvalidToken;


            if (!Result && CannotCopyToNewVersion)
                return BestmixToken.ErrMsg_NoCreateVersionPermission;
            
            if (!Result && SubRecipePartOfMainRecipe)
                return BestmixToken.ErrMsg_SubRecipePartOfMainRecipe;

            // Past this check, Result is false and no flag matched, so the tooltip is chosen from
            // the action alone.
            if (Result)
                return BestmixToken.Tooltip_Available;

            // Actions are matched by Name rather than by instance.
            if (Action.Name == BestmixCopyToSitesActionType.NoAction.Name)
                return BestmixToken.Tooltip_NoNewSiteSelected;

            if (Action.Name == BestmixCopyToSitesActionType.Update.Name)
                return BestmixToken.Tooltip_NoUpdateRights;

            // Any other action falls here: a null or empty code gives the empty-code tooltip, and
            // otherwise the no-create-rights tooltip. Because the code starts as the translated
            // auto-generate label, a row whose code was never cleared gets the no-create-rights
            // tooltip.
            return AutoGeneratedCode.IsNullOrEmpty() ? BestmixToken.Tooltip_CodeCannotBeEmpty : BestmixToken.Tooltip_NoCreateRights;
        }


        /// <summary>
        /// The default is the translated auto-generate label, so the code stays non-empty until
        /// something clears it.
        /// </summary>
        private string _autoGeneratedCode = NorrorelTranslateToken.UILabel_CodeAutoGenerate.TokenTranslatedValue;

        [JsonIgnore]
        public string AutoGeneratedCode
        {
            get => _autoGeneratedCode;
            set
            {
                if (string.Equals(_autoGeneratedCode, value))
                    return;
                _autoGeneratedCode = value;
                NotifyOfPropertyChange(nameof(AutoGeneratedCode));
            }
        }

        private bool _isCodeGenerationFailed;

        [JsonIgnore]
        public bool IsCodeGenerationFailed
        {
            get => _isCodeGenerationFailed;
            set
            {
                if (_isCodeGenerationFailed == value)
                    return;
                _isCodeGenerationFailed = value;
                NotifyOfPropertyChange(nameof(IsCodeGenerationFailed));
            }
        }

        private string _initialCode;
        [JsonIgnore]
        public string InitialCode
        {
            get => _initialCode;
            set
            {
                if (string.Equals(_initialCode, value))
                    return;
                _initialCode = value;
                NotifyOfPropertyChange(nameof(InitialCode));
            }
        }
    }

}
