/*
 * Keeps a flat set of text, date and audit values for a sample as properties on an OverviewObject,
 * with one private backing field per property. Every setter follows the same path: it compares the
 * incoming value with the stored one and returns early when they match. Otherwise it stores the
 * value and then passes the matching PropertyKeys member to the inherited OnPropertyChanged. No
 * property reads or depends on another, so they can be set in any order.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
public class OverviewSample: OverviewObject
{
	private string code;
	private string description;
	private string extendedDescription;
	private string folderDisplayValue;
	/// <summary>
	/// Holds whatever text the caller assigns; the setter does not substitute a placeholder when
	/// the value is null or empty.
	/// </summary>
	private string ingredientDescriptionOrNoDescription;
	private string customerDescriptionOrNoDescription;
	private string advisorName;
	private string labDescription;
	private string labReference;
	/// <summary>
	/// Null means no sampling date is stored, and null is the starting value.
	/// </summary>
	private System.Nullable<System.DateTime> samplingDate;
	private string status;
	private string memoFirstLine;
	private string modifiedByUserName;
	/// <summary>
	/// A plain DateTime, so an unset value reads as DateTime.MinValue rather than null.
	/// </summary>
	private System.DateTime modifiedOnLocalTime;
	private string createdByUserName;
	private System.DateTime createdOnLocalTime;
	private string debugValue;
	public string Code 
	{
	 	get { return code; }
		set
		{
			// Ordinal comparison is case-sensitive and culture-free, so changing only the letter
			// case raises a notification. Two nulls count as equal, but null and "" do not, so
			// switching between them does notify.
			if(string.Equals(code, value, System.StringComparison.Ordinal)) return;

			code = value;
		
			// The field is assigned before the notification, so a listener that reads Code during
			// the event sees the new value.
			OnPropertyChanged(PropertyKeys.Code);
		}
	}
	public string Description 
	{
	 	get { return description; }
		set
		{
			if(string.Equals(description, value, System.StringComparison.Ordinal)) return;

			description = value;
		
			OnPropertyChanged(PropertyKeys.Description);
		}
	}
	public string ExtendedDescription 
	{
	 	get { return extendedDescription; }
		set
		{
			if(string.Equals(extendedDescription, value, System.StringComparison.Ordinal)) return;

			extendedDescription = value;
		
			OnPropertyChanged(PropertyKeys.ExtendedDescription);
		}
	}
	public string FolderDisplayValue 
	{
	 	get { return folderDisplayValue; }
		set
		{
			if(string.Equals(folderDisplayValue, value, System.StringComparison.Ordinal)) return;

			folderDisplayValue = value;
		
			OnPropertyChanged(PropertyKeys.FolderDisplayValue);
		}
	}
	public string IngredientDescriptionOrNoDescription 
	{
	 	get { return ingredientDescriptionOrNoDescription; }
		set
		{
			if(string.Equals(ingredientDescriptionOrNoDescription, value, System.StringComparison.Ordinal)) return;

			ingredientDescriptionOrNoDescription = value;
		
			OnPropertyChanged(PropertyKeys.IngredientDescriptionOrNoDescription);
		}
	}
	public string CustomerDescriptionOrNoDescription 
	{
	 	get { return customerDescriptionOrNoDescription; }
		set
		{
			if(string.Equals(customerDescriptionOrNoDescription, value, System.StringComparison.Ordinal)) return;

			customerDescriptionOrNoDescription = value;
		
			OnPropertyChanged(PropertyKeys.CustomerDescriptionOrNoDescription);
		}
	}
	public string AdvisorName 
	{
	 	get { return advisorName; }
		set
		{
			if(string.Equals(advisorName, value, System.StringComparison.Ordinal)) return;

			advisorName = value;
		
			OnPropertyChanged(PropertyKeys.AdvisorName);
		}
	}
	public string LabDescription 
	{
	 	get { return labDescription; }
		set
		{
			if(string.Equals(labDescription, value, System.StringComparison.Ordinal)) return;

			labDescription = value;
		
			OnPropertyChanged(PropertyKeys.LabDescription);
		}
	}
	public string LabReference 
	{
	 	get { return labReference; }
		set
		{
			if(string.Equals(labReference, value, System.StringComparison.Ordinal)) return;

			labReference = value;
		
			OnPropertyChanged(PropertyKeys.LabReference);
		}
	}
	public System.Nullable<System.DateTime> SamplingDate 
	{
	 	get { return samplingDate; }
		set
		{
			// Nullable.Equals treats two nulls as equal and treats null versus a date as
			// different, so clearing a set date raises the notification once.
			if(System.Nullable.Equals(samplingDate, value)) return;

			samplingDate = value;
		
			OnPropertyChanged(PropertyKeys.SamplingDate);
		}
	}
	public string Status 
	{
	 	get { return status; }
		set
		{
			if(string.Equals(status, value, System.StringComparison.Ordinal)) return;

			status = value;
		
			OnPropertyChanged(PropertyKeys.Status);
		}
	}
	public string MemoFirstLine 
	{
	 	get { return memoFirstLine; }
		set
		{
			if(string.Equals(memoFirstLine, value, System.StringComparison.Ordinal)) return;

			memoFirstLine = value;
		
			OnPropertyChanged(PropertyKeys.MemoFirstLine);
		}
	}
	public string ModifiedByUserName 
	{
	 	get { return modifiedByUserName; }
		set
		{
			if(string.Equals(modifiedByUserName, value, System.StringComparison.Ordinal)) return;

			modifiedByUserName = value;
		
			OnPropertyChanged(PropertyKeys.ModifiedByUserName);
		}
	}
	public System.DateTime ModifiedOnLocalTime 
	{
	 	get { return modifiedOnLocalTime; }
		set
		{
			// DateTime.Equals compares ticks only and ignores Kind, so a value with the same ticks
			// but a different Kind counts as unchanged and raises no notification.
			if(System.DateTime.Equals(modifiedOnLocalTime, value)) return;

			modifiedOnLocalTime = value;
		
			OnPropertyChanged(PropertyKeys.ModifiedOnLocalTime);
		}
	}
	public string CreatedByUserName 
	{
	 	get { return createdByUserName; }
		set
		{
			if(string.Equals(createdByUserName, value, System.StringComparison.Ordinal)) return;

			createdByUserName = value;
		
			OnPropertyChanged(PropertyKeys.CreatedByUserName);
		}
	}
	public System.DateTime CreatedOnLocalTime 
	{
	 	get { return createdOnLocalTime; }
		set
		{
			if(System.DateTime.Equals(createdOnLocalTime, value)) return;

			createdOnLocalTime = value;
		
			OnPropertyChanged(PropertyKeys.CreatedOnLocalTime);
		}
	}
	public string DebugValue 
	{
	 	get { return debugValue; }
		set
		{
			if(string.Equals(debugValue, value, System.StringComparison.Ordinal)) return;

			debugValue = value;
		
			OnPropertyChanged(PropertyKeys.DebugValue);
		}
	}
}
}
