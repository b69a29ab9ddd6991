/*
 * Keeps the overview data of a sync configuration as properties derived from OverviewObject that
 * notify only when a value actually changes. The data is the code, description, folder text,
 * subtype, audit names and timestamps, and a debug text. Each setter compares and returns early on
 * equality. Otherwise it updates its field before calling NotifyOfPropertyChanged with a lambda
 * for that property.
 */
using System;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewSyncConfiguration : OverviewObject
{
   #region

   private string code;

   public string? Code
   {
      get => code;
      set
      {
         // Ordinal check that handles null: null to null is no change, null to "" is a change, and
         // letter case matters.
         if (string.Equals(code, value, StringComparison.Ordinal))
         {
            return;
         }

         code = value;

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

   /// <summary>
   /// Null until set, so setting null on a new instance sends no notification.
   /// </summary>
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

         // Comes after the store, so the getter already returns the new subtype when this runs.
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

   private DateTime modifiedOnLocalTime;

   public DateTime ModifiedOnLocalTime
   {
      get => modifiedOnLocalTime;
      set
      {
         // Only ticks are compared, so a Kind-only difference is ignored and the earlier Kind
         // stays in the field.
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

   /// <summary>
   /// Starts at DateTime.MinValue, so assigning that value first returns early.
   /// </summary>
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

         // The lambda names CreatedOnLocalTime, keeping the notified name tied to the property
         // when it is renamed.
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
         // Identical debug text returns here, so repeated writes of the same text cause no
         // notification.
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
