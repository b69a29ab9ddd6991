/*
 * Records one audited change to a recipe's parameter settings, keeping the recipe id, optional
 * dimension, field name, and old and new values as strings. Each setter compares against the
 * stored value first and calls NotifyOfPropertyChange from the OverwritableObjectWithListObjects
 * base only when the value differs. Repeated assignment of an equal value therefore raises
 * nothing.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
    public class AuditRecipeParameterSettingsChange : OverwritableObjectWithListObjects
    {
        private int _RecipeId;
        private int? _DimensionId;
        private string _FieldName;
        private string _OldValue;
        private string _NewValue;

        public int RecipeId
        {
            get => _RecipeId;
            set
            {
                if (_RecipeId == value) return;
                _RecipeId = value;
                NotifyOfPropertyChange(nameof(RecipeId));
            }
        }
        public int? DimensionId
        {
            get => _DimensionId;
            set
            {
                if (_DimensionId == value) return;
                _DimensionId = value;
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }
        public string FieldName
        {
            get => _FieldName;
            set
            {
                // String == compares by value, so an equal but separately built string raises no
                // notification.
                if (_FieldName == value) return;
                _FieldName = value;
                NotifyOfPropertyChange(nameof(FieldName));
            }
        }
        public string OldValue
        {
            get => _OldValue;
            set
            {
                if (_OldValue == value) return;
                _OldValue = value;
                NotifyOfPropertyChange(nameof(OldValue));
            }
        }
        public string NewValue
        {
            get => _NewValue;
            set
            {
                if (_NewValue == value) return;
                _NewValue = value;
                NotifyOfPropertyChange(nameof(NewValue));
            }
        }
    }
}
