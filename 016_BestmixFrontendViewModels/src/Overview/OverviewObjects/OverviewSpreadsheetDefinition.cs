/*
 * Holds the display fields of one spreadsheet definition row as change-notifying properties built
 * on OverviewObject. Every setter runs the same sequence: it compares the incoming value with the
 * backing field and returns at once when they match. Otherwise it stores the value and then calls
 * NotifyOfPropertyChanged for that property. Because the store comes before the call, anything
 * reacting to the notification reads the new value through the getter. Strings are compared
 * ordinally and the two timestamps through DateTime.Equals.
 */
using System;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewSpreadsheetDefinition : OverviewObject
{
   #region

   private string code;

   public string? Code
   {
      get => code;
      set
      {
         // Ordinal comparison is case-sensitive and handles null on either side. "a" replaced by
         // "A" counts as a change and notifies, null to null returns early, and null to "" counts
         // as a change.
         if (string.Equals(code, value, StringComparison.Ordinal))
         {
            return;
         }

         code = value;

         // The lambda refers to the property itself, so renaming Code without updating this call
         // fails to compile instead of notifying under a stale name.
         NotifyOfPropertyChanged(() => Code);
      }
   }

   #endregion

   #region

   private string description;

   public string? Description
   {
      get => description;
      set
      {
         if (string.Equals(description, value, StringComparison.Ordinal))
         {
            return;
         }

         description = value;

         NotifyOfPropertyChanged(() => Description);
      }
   }

   #endregion

   #region

   private string extendedDescription;

   public string? ExtendedDescription
   {
      get => extendedDescription;
      set
      {
         if (string.Equals(extendedDescription, value, StringComparison.Ordinal))
         {
            return;
         }

         extendedDescription = value;

         NotifyOfPropertyChanged(() => ExtendedDescription);
      }
   }

   #endregion

   #region

   private string folderDisplayValue;

   public string? FolderDisplayValue
   {
      get => folderDisplayValue;
      set
      {
         if (string.Equals(folderDisplayValue, value, StringComparison.Ordinal))
         {
            return;
         }

         folderDisplayValue = value;

         NotifyOfPropertyChanged(() => FolderDisplayValue);
      }
   }

   #endregion

   #region

   private string domainSubType;

   public string? DomainSubType
   {
      get => domainSubType;
      set
      {
         if (string.Equals(domainSubType, value, StringComparison.Ordinal))
         {
            return;
         }

         domainSubType = value;

         NotifyOfPropertyChanged(() => DomainSubType);
      }
   }

   #endregion

   #region

   private string modifiedByUserName;

   public string? ModifiedByUserName
   {
      get => modifiedByUserName;
      set
      {
         if (string.Equals(modifiedByUserName, value, StringComparison.Ordinal))
         {
            return;
         }

         modifiedByUserName = value;

         NotifyOfPropertyChanged(() => ModifiedByUserName);
      }
   }

   #endregion

   #region

   /// <summary>
   /// Starts at default(DateTime), so assigning DateTime.MinValue to a fresh instance returns early
   /// and raises no notification.
   /// </summary>
   private DateTime modifiedOnLocalTime;

   public DateTime ModifiedOnLocalTime
   {
      get => modifiedOnLocalTime;
      set
      {
         // DateTime.Equals compares ticks only, so a value that differs from the stored one only
         // in Kind is treated as unchanged and the stored Kind is kept.
         if (DateTime.Equals(modifiedOnLocalTime, value))
         {
            return;
         }

         modifiedOnLocalTime = value;

         NotifyOfPropertyChanged(() => ModifiedOnLocalTime);
      }
   }

   #endregion

   #region

   private string createdByUserName;

   public string? CreatedByUserName
   {
      get => createdByUserName;
      set
      {
         if (string.Equals(createdByUserName, value, StringComparison.Ordinal))
         {
            return;
         }

         createdByUserName = value;

         NotifyOfPropertyChanged(() => CreatedByUserName);
      }
   }

   #endregion

   #region

   private DateTime createdOnLocalTime;

   public DateTime CreatedOnLocalTime
   {
      get => createdOnLocalTime;
      set
      {
         if (DateTime.Equals(createdOnLocalTime, value))
         {
            return;
         }

         createdOnLocalTime = value;

         NotifyOfPropertyChanged(() => CreatedOnLocalTime);
      }
   }

   #endregion

   #region

   private string debugValue;

   public string? DebugValue
   {
      get => debugValue;
      set
      {
         // Same guard as the other string setters, so assigning identical debug text a second time
         // sends no notification.
         if (string.Equals(debugValue, value, StringComparison.Ordinal))
         {
            return;
         }

         debugValue = value;

         NotifyOfPropertyChanged(() => DebugValue);
      }
   }

   #endregion
}
