using Norrorel.Framework.Attributes.DomainPropertyAttributes;

using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.ProductionRules
{
    /// <summary>
    /// Domain blob value
    /// </summary>
    public class IntervalDetailValue : Norrorel.Framework.Blobs.BlobValue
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
            // The key is built from Priority alone, so values in one collection are told apart by
            // their priority.
            get { return Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(Priority); }
        }

		#region Properties
		private int priority;
		/// <summary>
		/// Gets or sets the priority.
		/// </summary>
		/// <value>
		/// The priority.
		/// </value>
		[DomainKeyField(1)]
		[Norrorel.Framework.Attributes.DatabaseField]
		[JsonProperty("P")]
    	public int Priority
    	{
    		get { return priority; }
    		set
    		{
    			if (priority == value)
    			{
    				return;
    			}
    			
    			priority = value;
    			
    			// Changing the priority changes the domain key, so DomainKey is notified first.
    			NotifyOfPropertyChange(nameof(DomainKey));
    			NotifyOfPropertyChange(nameof(Priority));
    		}
    	}

		private int? days;
		/// <summary>
		/// Gets or sets the days.
		/// </summary>
		/// <value>
		/// The days.
		/// </value>
		[JsonProperty("D")]
		[Norrorel.Framework.Attributes.DatabaseField]
    	public int? Days
    	{
    		get { return days; }
    		set
    		{
    			// A null Days compares equal only to null, so clearing an already empty value
    			// raises no notification.
    			if (days == value)
    			{
    				return;
    			}
    			
    			days = value;
    			
    			NotifyOfPropertyChange();
    		}
    	}
		#endregion
	}
}
