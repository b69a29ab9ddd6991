/*
 * Holds the values one ingredient row of a formula list shows in an overview: code, descriptions,
 * folder, customer and status text, a sequence number, article code and description, availability,
 * the users and local times of creation and last change, and a debug string. Each setter returns
 * early when the new value equals its backing field, otherwise it stores the value and calls the
 * inherited OnPropertyChanged with the property's nameof string. Several backing fields carry
 * names that differ from their properties, so the public name, not the field, is what a binding or
 * a notification refers to. The properties are independent and may be set in any order.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewFormulaListIngredientWrapper : OverviewObject
    {
    private string _code;
	public string Code
	{
	  get { return _code; }
	  set
	  {
	    // String.Equals here is ordinal and null-safe: null to null is no change, "" to null is a
	    // change.
	    if (String.Equals(_code, value)) return;

	    _code = value;
	    OnPropertyChanged(nameof(Code));
	  }
	}

    private string _description;
	public string Description
	{
	  get { return _description; }
	  set
	  {
	    if (String.Equals(_description, value)) return;

	    _description = value;
	    OnPropertyChanged(nameof(Description));
	  }
	}

    private string _extendeddescription;
	public string ExtendedDescription
	{
	  get { return _extendeddescription; }
	  set
	  {
	    if (String.Equals(_extendeddescription, value)) return;

	    _extendeddescription = value;
	    OnPropertyChanged(nameof(ExtendedDescription));
	  }
	}

    private string _folder;
	public string FolderDisplayValue
	{
	  get { return _folder; }
	  set
	  {
	    if (String.Equals(_folder, value)) return;

	    _folder = value;
	    OnPropertyChanged(nameof(FolderDisplayValue));
	  }
	}
    /// <summary>
    /// _customer backs CustomerDescriptionOrNoDescription; no fallback text is chosen here, and the
    /// assigned string is stored as given.
    /// </summary>
    private string _customer;
	public string CustomerDescriptionOrNoDescription
	{
	  get { return _customer; }
	  set
	  {
	    if (String.Equals(_customer, value)) return;

	    _customer = value;
	    OnPropertyChanged(nameof(CustomerDescriptionOrNoDescription));
	  }
	}

    /// <summary>
    /// The field _lifecyclestatus backs StatusDescriptionOrNoDescription, and the notification uses
    /// the property name, not the field name.
    /// </summary>
    private string _lifecyclestatus;
	public string StatusDescriptionOrNoDescription
	{
	  get { return _lifecyclestatus; }
	  set
	  {
	    if (String.Equals(_lifecyclestatus, value)) return;

	    _lifecyclestatus = value;
	    OnPropertyChanged(nameof(StatusDescriptionOrNoDescription));
	  }
	}

    /// <summary>
    /// Nullable, so "no sequence" is null, not 0: null to 0 notifies, and null to null does not.
    /// </summary>
    private int? _sequence;
	public int? Sequence
	{
	  get { return _sequence; }
	  set
	  {
	    if (Nullable.Equals(_sequence, value)) return;

	    _sequence = value;
	    OnPropertyChanged(nameof(Sequence));
	  }
	}

    private string _articlecode;
	public string ArticleCode
	{
	  get { return _articlecode; }
	  set
	  {
	    if (String.Equals(_articlecode, value)) return;

	    _articlecode = value;
	    OnPropertyChanged(nameof(ArticleCode));
	  }
	}

    /// <summary>
    /// _article stores ArticleDescription, which sits beside ArticleCode; the two are set
    /// separately and nothing here keeps them in step.
    /// </summary>
    private string _article;
	public string ArticleDescription
	{
	  get { return _article; }
	  set
	  {
	    if (String.Equals(_article, value)) return;

	    _article = value;
	    OnPropertyChanged(nameof(ArticleDescription));
	  }
	}

    private string _modifiedbyusername;
	public string ModifiedByUserName
	{
	  get { return _modifiedbyusername; }
	  set
	  {
	    if (String.Equals(_modifiedbyusername, value)) return;

	    _modifiedbyusername = value;
	    OnPropertyChanged(nameof(ModifiedByUserName));
	  }
	}

    private DateTime _modifiedonlocaltime;
	public DateTime ModifiedOnLocalTime
	{
	  get { return _modifiedonlocaltime; }
	  set
	  {
	    // Only ticks are compared, so a change of DateTimeKind alone is ignored and the old value
	    // stays.
	    if (DateTime.Equals(_modifiedonlocaltime, value)) return;

	    _modifiedonlocaltime = value;
	    OnPropertyChanged(nameof(ModifiedOnLocalTime));
	  }
	}

    /// <summary>
    /// A plain string with the same ordinal, null-safe change check as the other text properties;
    /// the class gives it no set of allowed values.
    /// </summary>
    private string _availability;
	public string Availability
	{
	  get { return _availability; }
	  set
	  {
	    if (String.Equals(_availability, value)) return;

	    _availability = value;
	    OnPropertyChanged(nameof(Availability));
	  }
	}

    private string _createdbyusername;
	public string CreatedByUserName
	{
	  get { return _createdbyusername; }
	  set
	  {
	    if (String.Equals(_createdbyusername, value)) return;

	    _createdbyusername = value;
	    OnPropertyChanged(nameof(CreatedByUserName));
	  }
	}

    private DateTime _createdonlocaltime;
	public DateTime CreatedOnLocalTime
	{
	  get { return _createdonlocaltime; }
	  set
	  {
	    // Starts at DateTime.MinValue, so setting MinValue first raises no notification.
	    if (DateTime.Equals(_createdonlocaltime, value)) return;

	    _createdonlocaltime = value;
	    OnPropertyChanged(nameof(CreatedOnLocalTime));
	  }
	}

    private string _debugvalue;
	public string DebugValue
	{
	  get { return _debugvalue; }
	  set
	  {
	    if (String.Equals(_debugvalue, value)) return;

	    _debugvalue = value;
	    OnPropertyChanged(nameof(DebugValue));
	  }
	}

    }
}
