/*
 * Holds the values one forecast list shows in an overview: code, descriptions, customer text,
 * folder text, domain subtype, the users and local times of creation and last change, and a debug
 * string. Every setter first compares the new value with its backing field and returns when equal,
 * otherwise it stores the value and calls the inherited OnPropertyChanged with the property's
 * nameof string. The object only stores and reports values; it computes none itself, so text such
 * as the customer description must arrive already prepared.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewForecastList : OverviewObject
    {
    private string _code;
	public string Code
	{
	  get { return _code; }
	  set
	  {
	    // Null and null count as equal; comparison is ordinal and case-sensitive, so "a" to "A"
	    // notifies.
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
    /// <summary>
    /// Backed by _customer; the class picks no fallback text when there is no customer description,
    /// and stores whatever string the caller assigns, null included.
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
    /// _folder holds the value exposed as FolderDisplayValue.
    /// </summary>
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

    private string _domainsubtype;
	public string DomainSubType
	{
	  get { return _domainsubtype; }
	  set
	  {
	    if (String.Equals(_domainsubtype, value)) return;

	    _domainsubtype = value;
	    OnPropertyChanged(nameof(DomainSubType));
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
	    // Ticks decide equality, not DateTimeKind, so a local and a UTC value with equal ticks
	    // count as the same and the setter returns early.
	    if (DateTime.Equals(_modifiedonlocaltime, value)) return;

	    _modifiedonlocaltime = value;
	    OnPropertyChanged(nameof(ModifiedOnLocalTime));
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
	    // Until it is assigned, this reads DateTime.MinValue, and assigning MinValue then raises
	    // no notification.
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
