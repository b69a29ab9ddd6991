/*
 * Holds one editable row of batch-processed ingredient details: an ingredient, a template, an
 * optional equation and the names of an analysis base and a price base. Only ids, names and a
 * rights flag are stored in fields. The related list objects, the two bases and the status token
 * and image are computed on each read from those fields and are kept out of JSON. Each setter
 * returns early when the value is unchanged. Otherwise it raises change notifications for the
 * stored property and for each computed property that reads it, so bound views refresh derived
 * columns together.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingIngredientDetailRow : BatchProcessingRowBase
    {
        private int _ingredientId;
        private int _templateId;
        private bool _noUpdateRights;

        private string _ingredientDetailAnalysisBaseName;
        private string _ingredientDetailPriceBaseName;
        private int? _equationId;


        public int IngredientId
        {
            get => _ingredientId;
            set
            {
                if (_ingredientId == value)
                {
                    return;
                }

                _ingredientId = value;

                // Id and Ingredient are both derived from the ingredient id, so both are announced
                // along with the property itself.
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The row key is the ingredient id alone, as text: IngredientId 42 gives "42". The
        /// template and equation take no part in it.
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{IngredientId}";

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

        public int TemplateId
        {
            get => _templateId;
            set
            {
                if (_templateId == value)
                {
                    return;
                }

                _templateId = value;

                NotifyOfPropertyChange(nameof(IngredientTemplate));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListIngredientTemplate IngredientTemplate =>
            GetListObject<ListIngredientTemplate>(TemplateId);

        /// <summary>
        /// Only the missing-rights case has a token; with NoUpdateRights false the token is null.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken StatusToken =>
            NoUpdateRights ? BestmixToken.UILabel_NoUpdateRights : null;

        public bool NoUpdateRights
        {
            get => _noUpdateRights;
            set
            {
                if (_noUpdateRights == value)
                {
                    return;
                }

                _noUpdateRights = value;

                // StatusToken and StatusImage both derive from this flag, so both must be
                // re-announced or a bound status column keeps showing the old state.
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(StatusImage));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Chosen from the token. NoUpdateRights true gives the no-update-rights label and Cancel.
        /// False gives a null token and Ok.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage StatusImage => StatusToken == null ? NorrorelImage.Ok : NorrorelImage.Cancel;


        public string IngredientDetailAnalysisBaseName
        {
            get => _ingredientDetailAnalysisBaseName;
            set
            {
                // Ordinal comparison, so names that differ only in case count as a change.
                if (string.Equals(_ingredientDetailAnalysisBaseName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _ingredientDetailAnalysisBaseName = value;

                NotifyOfPropertyChange(nameof(IngredientDetailAnalysisBase));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Stored only as its name. Reading looks the base up by name each time, and setting writes
        /// the value's Name through IngredientDetailAnalysisBaseName, whose setter also announces
        /// this property.
        /// </summary>
        [JsonIgnore]
        public BestmixAnalysisBase IngredientDetailAnalysisBase
        {
            get => BestmixAnalysisBase.GetByName(IngredientDetailAnalysisBaseName);
            set
            {
                if (Equals(IngredientDetailAnalysisBase, value))
                {
                    return;
                }

                IngredientDetailAnalysisBaseName = value.Name;

                NotifyOfPropertyChange();
            }
        }


        public string IngredientDetailPriceBaseName
        {
            get => _ingredientDetailPriceBaseName;
            set
            {
                if (string.Equals(_ingredientDetailPriceBaseName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _ingredientDetailPriceBaseName = value;

                NotifyOfPropertyChange(nameof(IngredientDetailPriceBase));
                NotifyOfPropertyChange();
            }
        }


        /// <summary>
        /// Same name-backed pattern as the analysis base: the state that persists is
        /// IngredientDetailPriceBaseName.
        /// </summary>
        [JsonIgnore]
        public BestmixPriceBase IngredientDetailPriceBase
        {
            get => BestmixPriceBase.GetByName(IngredientDetailPriceBaseName);
            set
            {
                if (Equals(IngredientDetailPriceBase, value))
                {
                    return;
                }

                IngredientDetailPriceBaseName = value.Name;

                NotifyOfPropertyChange();
            }
        }


        public int? EquationId
        {
            get => _equationId;
            set
            {
                // Nullable comparison: null equals null, so clearing an equation that is already
                // empty raises nothing.
                if (_equationId == value)
                {
                    return;
                }

                _equationId = value;

                NotifyOfPropertyChange(nameof(Equation));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The nullable EquationId is passed straight to GetListObject.
        /// </summary>
        [JsonIgnore]
        public ListEquation Equation => GetListObject<ListEquation>(EquationId);
    }
}
