using Bestmix.Domain.DomainTypes;

using Newtonsoft.Json;

using System;

namespace Bestmix.Domain.Blobs.RationTemplate
{
    /// <summary>
    /// Blob value
    /// </summary>
    public class ParameterSelectionFeedingSheetValue : Norrorel.Framework.Blobs.BlobValue
    {
        /// <summary>
        /// Gets the domain key.
        /// </summary>
        /// <value>
        /// The domain key.
        /// </value>
        [JsonIgnore]
        public override string DomainKey
        {
            // The domain key comes from ParameterId alone, so two values with the same parameter
            // share a key.
            get { return Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(ParameterId); }
        }

		private int parameterId;
		/// <summary>
		/// Gets or sets the parameter identifier.
		/// </summary>
		/// <value>
		/// The parameter identifier.
		/// </value>
		[Norrorel.Framework.Attributes.DomainPropertyAttributes.ProtectedField]
		[Norrorel.Framework.Attributes.DomainPropertyAttributes.DomainKeyField(1)]
		[JsonProperty("Id")]
		[Norrorel.Framework.Attributes.DomainPropertyAttributes.RequiredField]
		[Norrorel.Framework.Attributes.DatabaseField]
		[Norrorel.Framework.Attributes.FieldToken("Field_Parameter")]
    	public int ParameterId
    	{
    		get { return parameterId; }
    		set
    		{
    			// Setting the same id again raises no change notifications.
    			if (parameterId == value)
    			{
    				return;
    			}

    			parameterId = value;

    			// DomainKey and Parameter are computed from this id, so listeners are told they
    			// changed before the id itself is announced.
    			NotifyOfPropertyChange(nameof(DomainKey));
    			NotifyOfPropertyChange("Parameter");
                NotifyOfPropertyChange(nameof(ParameterId));
    		}
    	}

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        /// <value>
        /// The parameter.
        /// </value>
        [JsonIgnore]
        public Bestmix.Domain.ListObjects.ListParameter Parameter
        {
            get
            {
                // The parameter is looked up from ParameterId on every read and is never stored on
                // this value.
                return GetListObject<Bestmix.Domain.ListObjects.ListParameter>(ParameterId);
            }
        }

        private bool isDefault;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is default.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is default; otherwise, <c>false</c>.
        /// </value>
		[Norrorel.Framework.Attributes.DatabaseField]
		[Norrorel.Framework.Attributes.FieldToken("Field_Default")]
		[JsonProperty("DF")]
    	public bool IsDefault
    	{
    		get { return isDefault; }
    		set
    		{
    			if (isDefault == value)
    			{
    				return;
    			}

    			isDefault = value;

    			NotifyOfPropertyChange();
    		}
    	}

        private double? feedingSheetFrom;
        /// <summary>
        /// Gets or sets the feeding sheet from.
        /// </summary>
        /// <value>
        /// The feeding sheet from.
        /// </value>
		[Norrorel.Framework.Attributes.DomainPropertyAttributes.ProtectedField]
		[Norrorel.Framework.Attributes.DatabaseField]
		[Norrorel.Framework.Attributes.FieldToken("Field_From")]
		[JsonProperty("FSF")]
    	public double? FeedingSheetFrom
    	{
    		get { return feedingSheetFrom; }
    		set
    		{
    			// Nullable.Equals treats two nulls as equal, so going from null to null raises no
    			// notification.
    			if (Nullable.Equals(feedingSheetFrom, value))
    			{
    				return;
    			}

    			feedingSheetFrom = value;

    			NotifyOfPropertyChange();
    		}
    	}

        /// <summary>
        /// The visual values have no database, token or JSON attributes, unlike their stored
        /// counterparts.
        /// </summary>
        private double? visualFeedingSheetFrom;
        /// <summary>
        /// Gets or sets the visual feeding sheet from.
        /// </summary>
        /// <value>
        /// The visual feeding sheet from.
        /// </value>
    	public double? VisualFeedingSheetFrom
    	{
    		get { return visualFeedingSheetFrom; }
    		set
    		{
    			// Stays in step with the stored From value only if the caller copies it across.
    			// Nothing here links the two.
    			if (Nullable.Equals(visualFeedingSheetFrom, value))
    			{
    				return;
    			}

    			visualFeedingSheetFrom = value;

                NotifyOfPropertyChange();
    		}
    	}

        private double? feedingSheetTill;
        /// <summary>
        /// Gets or sets the feeding sheet till.
        /// </summary>
        /// <value>
        /// The feeding sheet till.
        /// </value>
		[Norrorel.Framework.Attributes.DomainPropertyAttributes.ProtectedField]
		[Norrorel.Framework.Attributes.DatabaseField]
		[Norrorel.Framework.Attributes.FieldToken("Field_Till")]
		[JsonProperty("FST")]
    	public double? FeedingSheetTill
    	{
    		get { return feedingSheetTill; }
    		set
    		{
    			// A null Till is a valid state and is compared the same way as From.
    			if (Nullable.Equals(feedingSheetTill, value))
    			{
    				return;
    			}

    			feedingSheetTill = value;

    			NotifyOfPropertyChange();
    		}
    	}

        private double? visualFeedingSheetTill;
        /// <summary>
        /// Gets or sets the visual feeding sheet till.
        /// </summary>
        /// <value>
        /// The visual feeding sheet till.
        /// </value>
    	public double? VisualFeedingSheetTill
    	{
    		get { return visualFeedingSheetTill; }
    		set
    		{
    			if (Nullable.Equals(visualFeedingSheetTill, value))
    			{
    				return;
    			}

    			visualFeedingSheetTill = value;

                NotifyOfPropertyChange();
    		}
    	}

        private double? feedingSheetStep;
        /// <summary>
        /// Gets or sets the feeding sheet step.
        /// </summary>
        /// <value>
        /// The feeding sheet step.
        /// </value>
		[Norrorel.Framework.Attributes.DomainPropertyAttributes.ProtectedField]
		[Norrorel.Framework.Attributes.DatabaseField]
		[Norrorel.Framework.Attributes.FieldToken("Field_Step")]
		[JsonProperty("FSS")]
    	public double? FeedingSheetStep
    	{
    		get { return feedingSheetStep; }
    		set
    		{
    			// A null step is kept as null. Nothing here checks that a step is positive or lies
    			// inside the From–Till range.
    			if (Nullable.Equals(feedingSheetStep, value))
    			{
    				return;
    			}

    			feedingSheetStep = value;

    			NotifyOfPropertyChange();
    		}
    	}

        private double? visualFeedingSheetStep;
        /// <summary>
        /// Gets or sets the visual feeding sheet step.
        /// </summary>
        /// <value>
        /// The visual feeding sheet step.
        /// </value>
    	public double? VisualFeedingSheetStep
    	{
    		get { return visualFeedingSheetStep; }
    		set
    		{
    			if (Nullable.Equals(visualFeedingSheetStep, value))
    			{
    				return;
    			}

    			visualFeedingSheetStep = value;

                NotifyOfPropertyChange();
    		}
    	}
    }
}
