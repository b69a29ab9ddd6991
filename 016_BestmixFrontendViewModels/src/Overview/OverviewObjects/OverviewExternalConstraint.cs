/*
 * Holds the display values of one external constraint row in an overview: code, descriptions,
 * folder text, domain subtype, the users and local times of creation and last change, and a debug
 * string. Every property follows one pattern: the setter compares the new value with its backing
 * field and returns early when they are equal, otherwise it stores the value and calls the
 * inherited OnPropertyChanged with the property's name taken from nameof. No setter reads or
 * writes another field, so callers can fill the properties in any order.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewExternalConstraint : OverviewObject
    {
    private string _code;
	public string Code
	{
	  get { return _code; }
	  set
	  {
	    // The static String.Equals compares ordinally and treats two nulls as equal, so assigning
	    // null to a Code that is still null raises nothing, while changing "abc" to "ABC" does
	    // raise, because case counts.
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
    /// This field backs FolderDisplayValue, not a property named Folder, so trace bindings by the
    /// property name.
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
	    // DateTime.Equals compares ticks only, so a value with the same ticks but a different Kind
	    // counts as unchanged and is not stored. The field starts at DateTime.MinValue, so
	    // assigning MinValue to a fresh object raises nothing.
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
