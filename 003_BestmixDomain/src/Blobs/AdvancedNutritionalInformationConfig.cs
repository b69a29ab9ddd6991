using System;
using Norrorel.Framework;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Blob object holding the chart settings for advanced nutritional information: a type, a chart
    /// type, a chart model and a collection of entity ids. Each property keeps a private backing
    /// field. Each setter returns without notifying when the new value equals the old one.
    /// Otherwise it stores the value and raises a change notification for that property alone. None
    /// of these properties depends on another, and the class sets no defaults, so all four start as
    /// null.
    /// </summary>
    public class AdvancedNutritionalInformationConfig : BlobObject
    {
        private string _type;
        public string Type
        {
            get => this._type;
            set
            {
                // Ordinal comparison is case-sensitive, so changing only the letter case still
                // counts as a change.
                if (string.Equals(_type, value, StringComparison.Ordinal)) return;
                _type = value;
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.Type));
            }
        }

        private string _chartType;
        public string ChartType
        {
            get => this._chartType;
            set
            {
                if (string.Equals(_chartType, value, StringComparison.Ordinal)) return;
                _chartType = value;
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.ChartType));
            }
        }

        private string _chartModel;
        public string ChartModel
        {
            get => this._chartModel;
            set
            {
                if (string.Equals(_chartModel, value, StringComparison.Ordinal)) return;
                _chartModel = value;
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.ChartModel));
            }
        }

        private EntityIdBlobCollection _entities;
        public EntityIdBlobCollection Entities
        {
            get => this._entities;
            set
            {
                // Static object.Equals returns true for the same reference or two nulls, so
                // assigning the same collection instance again raises no notification.
                if (Equals(this._entities, value)) return;
                this._entities = value;
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.Entities));
            }
        }
    }
}
