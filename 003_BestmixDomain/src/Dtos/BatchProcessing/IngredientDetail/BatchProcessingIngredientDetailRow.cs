/*
 * Holds one ingredient row of a batch-processing detail. The integer ids and the option names are
 * the stored, serialized state. The matching lookup objects, the analysis and price bases and the
 * validation label are computed from them on each read, and they are marked JsonIgnore. Every
 * setter returns early when the value is unchanged. Otherwise it stores the value and passes
 * NotifyOfPropertyChange the name of each property that reads that field, the derived one first.
 * NoUpdateRights alone decides both the validation label and its image.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.FunctionArguments.BatchProcessing.IngredientDetail;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing.IngredientDetail
{
    public class BatchProcessingIngredientDetailRow : OverwritableObjectWithListObjects
    {
        private int _ingredientId;
        private int _templateId;
        private string _analysisBaseName;
        private string _priceBaseName;
        private int? _equationId;
        private int? _statusId;
        private bool _noUpdateRights;
        private BatchProcessingIngredientDetailChanges _ingredientChanges;

        public int IngredientId
        {
            get { return _ingredientId; }
            set
            {
                // This is a plain int comparison, so setting the same id again, e.g. 42 to 42,
                // passes no names.
                if (_ingredientId == value)
                {
                    return;
                }
                _ingredientId = value;
                // Ingredient's getter reads IngredientId, so its name is passed along with the
                // id's own name.
                this.NotifyOfPropertyChange(nameof(Ingredient));
                this.NotifyOfPropertyChange(nameof(IngredientId));
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient
        {
            get
            {
                // The object is looked up on every read from the current IngredientId through the
                // base class's GetListObject, and this class caches nothing.
                return GetListObject<ListIngredient>(IngredientId, true);
            }
        }

        public int TemplateId
        {
            get { return _templateId; }
            set
            {
                if (_templateId == value)
                {
                    return;
                }
                _templateId = value;
                this.NotifyOfPropertyChange(nameof(IngredientTemplate));
                this.NotifyOfPropertyChange(nameof(TemplateId));
            }
        }

        [JsonIgnore]
        public ListIngredientTemplate IngredientTemplate
        {
            get
            {
                return GetListObject<ListIngredientTemplate>(TemplateId, true);
            }
        }

        public string AnalysisBaseName
        {
            get { return _analysisBaseName; }
            set
            {
                // The comparison is ordinal: null to null counts as unchanged, while "Base" and
                // "base" count as different and notify.
                if (string.Equals(_analysisBaseName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _analysisBaseName = value;
                this.NotifyOfPropertyChange(nameof(AnalysisBase));
                this.NotifyOfPropertyChange(nameof(AnalysisBaseName));
            }
        }

        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase
        {
            // The base is resolved by name on each read, so AnalysisBaseName is the only stored
            // and serialized state behind it.
            get { return BestmixAnalysisBase.GetByName(AnalysisBaseName); }
            set
            {
                // The value is compared with the currently resolved base. A different one is
                // written through AnalysisBaseName, whose setter already passes AnalysisBase, so
                // the call below passes that name a second time.
                if (Equals(AnalysisBase, value))
                {
                    return;
                }
                AnalysisBaseName = value.Name;
                this.NotifyOfPropertyChange(nameof(AnalysisBase));
            }
        }

        public string PriceBaseName
        {
            get { return _priceBaseName; }
            set
            {
                if (string.Equals(_priceBaseName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _priceBaseName = value;
                this.NotifyOfPropertyChange(nameof(PriceBase));
                this.NotifyOfPropertyChange(nameof(PriceBaseName));
            }
        }

        [JsonIgnore]
        public BestmixPriceBase PriceBase
        {
            get { return BestmixPriceBase.GetByName(PriceBaseName); }
            set
            {
                if (Equals(PriceBase, value))
                {
                    return;
                }
                PriceBaseName = value.Name;
                this.NotifyOfPropertyChange(nameof(PriceBase));
            }
        }

        public int? EquationId
        {
            get { return _equationId; }
            set
            {
                // Static object.Equals handles the nullable id: null to null is unchanged, and
                // null to 7 is a change.
                if (Equals(_equationId, value))
                {
                    return;
                }
                _equationId = value;
                this.NotifyOfPropertyChange(nameof(Equation));
                this.NotifyOfPropertyChange(nameof(EquationId));
            }
        }

        [JsonIgnore]
        public ListEquation Equation
        {
            get
            {
                return GetListObject<ListEquation>(EquationId, true);
            }
        }

        public int? StatusId
        {
            get { return _statusId; }
            set
            {
                if (Equals(_statusId, value))
                {
                    return;
                }
                _statusId = value;
                this.NotifyOfPropertyChange(nameof(Status));
                this.NotifyOfPropertyChange(nameof(StatusId));
            }
        }

        [JsonIgnore]
        public ListStatus Status
        {
            get
            {
                return GetListObject<ListStatus>(StatusId, true);
            }
        }

        [JsonIgnore]
        public NorrorelImage ValidationStateImage
        {
            // Gives Ok only when the token's Name equals that of UILabel_CanBeUpdated, which is
            // the NoUpdateRights == false branch of ValidationState. Any other token gives Cancel.
            get { return ValidationState?.Name == BestmixToken.UILabel_CanBeUpdated.Name ? NorrorelImage.Ok : NorrorelImage.Cancel; }
        }

        [JsonIgnore]
        public NorrorelTranslateToken ValidationState
        {
            get { return NoUpdateRights ? BestmixToken.UILabel_NoUpdateRights : BestmixToken.UILabel_CanBeUpdated; }
        }

        public bool NoUpdateRights
        {
            get { return _noUpdateRights; }
            set
            {
                if (_noUpdateRights == value)
                {
                    return;
                }
                _noUpdateRights = value;
                // ValidationState and ValidationStateImage have no setters and read only this
                // flag, so this is where their names are passed.
                this.NotifyOfPropertyChange(nameof(ValidationState));
                this.NotifyOfPropertyChange(nameof(ValidationStateImage));
                this.NotifyOfPropertyChange(nameof(NoUpdateRights));
            }
        }

        public BatchProcessingIngredientDetailChanges IngredientChanges
        {
            get { return _ingredientChanges; }
            set
            {
                // Compared with ==. A different changes object, or null, is stored and notified,
                // and no derived property reads it.
                if (_ingredientChanges == value)
                {
                    return;
                }
                _ingredientChanges = value;
                this.NotifyOfPropertyChange(nameof(IngredientChanges));
            }
        }

        public BatchProcessingIngredientDetailRow()
        {
        }
    }
}
