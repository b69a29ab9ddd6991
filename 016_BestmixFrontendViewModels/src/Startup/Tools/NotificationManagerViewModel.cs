/*
 * Shows a dialog for watching entity notifications live and sending them again. The constructor
 * registers the view model with the notification API client, which calls back through the
 * interface methods to report connection state and to add incoming notifications to a bounded
 * observable queue. On activation the view model builds a grid bound to that queue and a form that
 * reads CurrentNotification. Picking a grid row puts a retargeted clone into CurrentNotification,
 * which FormatJson and SendNotification then work on. SendNotification stamps a further clone and
 * sends it once or several times, one call at a time or as one batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications;

namespace Bestmix.Frontend.ViewModels.Startup.Tools
{
    public class NotificationManagerViewModel : DialogViewModelBase, INotificationManager
    {
        /// <summary>
        /// Holds the notification shown in the form; selecting a grid row sets it to a clone rather
        /// than to the queued row.
        /// </summary>
        private EntityNotification currentNotification;
        /// <summary>
        /// Starts at 1, so a send with no change posts one notification; only values above 1 reach
        /// the duplicate path in SendNotification.
        /// </summary>
        private int numberOfDuplicates = 1;
        private NorrorelGridContext<EntityNotification> notificationGridContext;
        private NorrorelFormContext<EntityNotification> notificationFormContext;
        /// <summary>
        /// Upper bound on Notifications. Lowering it trims nothing until the next notification
        /// arrives in NotificationReceived.
        /// </summary>
        private int queueSize = 50;
        /// <summary>
        /// Read only when NumberOfDuplicates is above 1.
        /// </summary>
        private bool sendInBatch;
        private bool isConnected = false;
        private bool isForceDisconnected;
        /// <summary>
        /// Remembers the clone FormatJson last produced, so a second call on that same object is
        /// skipped instead of unzipping text that is already formatted.
        /// </summary>
        private EntityNotification formattedNotification;

        public bool IsConnected
        {
            get => this.isConnected;
            set
            {
                if (this.isConnected == value)
                {
                    return;
                }
                // The status image, dialog image, title and send flag are all derived from this
                // value, so each gets its own change notice here.
                this.isConnected = value;
                OnPropertyChanged(nameof(this.CanSendNotification));
                OnPropertyChanged(nameof(this.StatusImage));
                OnPropertyChanged(nameof(this.Image));
                OnPropertyChanged(nameof(this.DisplayToken));
                OnPropertyChanged(nameof(this.IsConnected));
            }
        }

        /// <summary>
        /// Sending needs both a live connection and a chosen notification.
        /// </summary>
        public bool CanSendNotification => this.IsConnected && (this.CurrentNotification != null);

        public int NumberOfDuplicates
        {
            get => this.numberOfDuplicates;
            set
            {
                if (this.numberOfDuplicates == value)
                {
                    return;
                }
                this.numberOfDuplicates = value;
                OnPropertyChanged(nameof(this.NumberOfDuplicates));
            }
        }

        public bool SendInBatch
        {
            get => this.sendInBatch;
            set
            {
                if (this.sendInBatch == value)
                {
                    return;
                }
                this.sendInBatch = value;
                OnPropertyChanged(nameof(this.SendInBatch));
            }
        }

        /// <summary>
        /// The dialog image tracks the connection state through StatusImage.
        /// </summary>
        public override NorrorelImage Image => this.StatusImage;

        public NorrorelImage StatusImage
        {
            get
            {
                if (!this.isConnected)
                {
                    return NorrorelImage.Circle_Orange_md;
                }

                return NorrorelImage.Circle_Green;
            }
        }

        public override NorrorelTranslateToken DisplayToken
        {
            // Builds the title from the state, for example "Notification Manager : DISCONNECTED"
            // while not connected.
            get { return $"Notification Manager : {(this.isConnected ? "CONNECTED" : "DISCONNECTED")}".AsToken(); }
        }

        public int QueueSize
        {
            get => this.queueSize;
            set
            {
                if (this.queueSize == value)
                {
                    return;
                }
                this.queueSize = value;
                OnPropertyChanged(nameof(this.QueueSize));
            }
        }

        public bool IsForceDisconnected
        {
            get => this.isForceDisconnected;
            set
            {
                if (this.isForceDisconnected == value)
                {
                    return;
                }
                this.isForceDisconnected = value;
                OnPropertyChanged(nameof(this.IsForceDisconnected));
            }
        }

        public EntityNotification CurrentNotification
        {
            get => this.currentNotification;
            set
            {
                // Setting the same notification again raises no change notices.
                if (Equals(this.currentNotification, value))
                {
                    return;
                }
                this.currentNotification = value;
                // CanSendNotification depends on this value, so it is notified as well.
                OnPropertyChanged(nameof(this.CanSendNotification));
                OnPropertyChanged(nameof(this.CurrentNotification));
            }
        }

        public NorrorelGridContext<EntityNotification> NotificationGridContext
        {
            get => this.notificationGridContext;
            set
            {
                if (Equals(this.notificationGridContext, value))
                {
                    return;
                }
                this.notificationGridContext = value;
                OnPropertyChanged(nameof(this.NotificationGridContext));
            }
        }

        public NorrorelFormContext<EntityNotification> NotificationFormContext
        {
            get => this.notificationFormContext;
            set
            {
                if (Equals(this.notificationFormContext, value))
                {
                    return;
                }
                this.notificationFormContext = value;
                OnPropertyChanged(nameof(this.NotificationFormContext));
            }
        }
	    
		/// <summary>
		/// The grid uses this same instance as its Items, so adds, trims and clears show up in the
		/// grid directly.
		/// </summary>
		public ObservableCollection<EntityNotification> Notifications { get; } = new ObservableCollection<EntityNotification>();
   
        public NotificationManagerViewModel()
        {
            // Registration happens at construction, so notifications can fill the queue before the
            // grid exists.
            this.NotificationApiClient.SetNotificationManager(this);
        }

        public override System.Threading.Tasks.Task OnActivated()
        {
            // Both contexts are rebuilt on every activation; the new grid binds to the same
            // Notifications collection, so items received earlier stay visible.
            CreateGridContext();
            CreateFormContext();
            return base.OnActivated();
        }

        private void CreateGridContext()
        {
            NorrorelGridContext<EntityNotification> gridContext = new NorrorelGridContext<EntityNotification>();
            // Every column is unsortable, so rows stay in queue order, oldest first.
            gridContext.AddFieldCheckBox("Me".AsToken(), x => x.IsSelfOriginated).WithWidthInPixels(30).WithIsSortable(false);
            gridContext.AddFieldDate("Timestamp".AsToken(), x => x.CreatedOn).WithWidthInPixels(150).WithIsSortable(false);
            gridContext.AddFieldLabel("Seq".AsToken(), x => x.Sequence).WithWidthInPixels(50).WithIsSortable(false);
            gridContext.AddFieldLabel("DomainType".AsToken(), x => x.DomainObjectType).WithWidthInPixels(100).WithIsSortable(false);
            gridContext.AddFieldLabel("Id".AsToken(), x => x.EntityId).WithWidthInPixels(60).WithIsSortable(false);
            gridContext.AddFieldLabel("Action".AsToken(), x => x.Action).WithWidthInPixels(60).WithIsSortable(false);

            gridContext.Items = this.Notifications;
            // Each selection change goes through SetCurrentNotification rather than setting
            // CurrentNotification directly.
            gridContext.SelectedItemChanged = SetCurrentNotification;
            this.NotificationGridContext = gridContext;
        }

        private Task SetCurrentNotification(EntityNotification arg)
        {
            // Clearing the selection leaves the previous CurrentNotification in place.
            if (arg == null)
            {
                return Task.CompletedTask;
            }

            // Works on a clone so that retargeting and form edits change the copy, not the queued
            // row.
            EntityNotification notification = arg.Clone();
            
            // Points the copy back at the tenant it came from; a notification from tenant A is
            // prepared for tenant A.
            notification.TargetName = arg.SourceTenantName;
            notification.TargetType = NotificationTargetType.Tenant;
            this.CurrentNotification = notification;

            return Task.CompletedTask;
        }

        private void CreateFormContext()
        {
            NorrorelFormContext<EntityNotification> formContext = new NorrorelFormContext<EntityNotification>();
            
            formContext.AddFieldText("Sequence".AsToken(), x => x.Sequence, DisplayWidth.Half);
            formContext.AddFieldText("Domaintype".AsToken(), x => x.DomainObjectType, DisplayWidth.Half);
            formContext.AddFieldNumericInt("Id".AsToken(), x => x.EntityId, DisplayWidth.Quart);
            formContext.AddFieldEnumLookup("Action".AsToken(), x => x.Action, DisplayWidth.Quart);
            formContext.AddFieldText("Created by".AsToken(), x => x.CreatedBy, DisplayWidth.Half);
            formContext.AddFieldText("Source".AsToken(), x => x.SourceTenantName, DisplayWidth.Half);
            formContext.AddFieldText("Target".AsToken(), x => x.TargetName, DisplayWidth.Half);
            formContext.AddFieldText("Folder Id".AsToken(), x => x.FolderId, DisplayWidth.Half);
            // The payload field gets double width and a fixed height so the formatted JSON has
            // room.
            formContext.AddFieldText("Payload JSON".AsToken(), x => x.EntityJson, DisplayWidth.Double).WithDisplayHeightInPixels(260);
            // The form reads the entity through a delegate, so it follows later replacements of
            // CurrentNotification, such as the one FormatJson makes.
            formContext.DynamicEntity = () => this.CurrentNotification;

            this.NotificationFormContext = formContext;
        }

        /* ======================================================= */
        /* Format and send current notification                   */
        /* ======================================================= */
        public void FormatJson()
        {
            // Skips when nothing is selected, when this object was already formatted here, or when
            // there is no payload to unzip.
            if (this.CurrentNotification == null
                || ReferenceEquals(this.CurrentNotification, this.formattedNotification)
                || this.CurrentNotification.EntityJson == null)
            {
                return;
            }

            // Formats into a clone, so the previous CurrentNotification object keeps its original
            // payload.
            EntityNotification notification = this.CurrentNotification.Clone();
            
            // Assumes the stored payload is compressed. A payload that was already formatted here,
            // or a null EntityJson, is skipped above.
            notification.EntityJson = this.CurrentNotification.EntityJson.Unzip().FormatJson();

            this.CurrentNotification = notification;
            // Setting CurrentNotification first and then recording the clone makes the reference
            // check above match on the next call.
            this.formattedNotification = notification;
        }


        public void SendNotification()
        {
            if (CurrentNotification == null)
            {
                return;
            }

            // Goes on only when the box returns true; GetValueOrDefault turns a null result into
            // false.
            if (DialogProvider.ShowMessageBox(this,
                NorrorelTranslateToken.FromText($"Are you sure you want send the notification : \n{this.CurrentNotification.DisplayValue}"), 
                "CAUTION : send notification".AsToken(), 
                 MsgBoxButton.YesNoCancel, 
                 MsgBoxImage.Warning,
                 false,
                 false,
                 MsgBoxResult.Yes).GetValueOrDefault())
            {
                // One stamped clone is made, so every duplicate shares the same sender name and
                // local timestamp.
                EntityNotification notification = this.CurrentNotification.Clone();
                notification.CreatedBy = "NotificationManager";
                notification.CreatedOn = DateTime.Now;

                if (NumberOfDuplicates > 1)
                {
                    if (this.SendInBatch)
                    {
                        // The batch path puts a separate clone in each entry and sends them in a
                        // single call; NumberOfDuplicates 3 yields a list of three clones.
                        List<EntityNotification> notifications = new List<EntityNotification>();

                        for (int i = 0; i < NumberOfDuplicates; i++)
                        {
                            notifications.Add(notification.Clone());
                        }

                        this.NotificationApiClient.SendEntityNotificationBatch(notifications);
                    }
                    else
                    {
                        // Without batching, the same stamped object is passed to the client once
                        // per duplicate.
                        for (int i = 0; i < NumberOfDuplicates; i++)
                        {
                            this.NotificationApiClient.SendEntityNotification(notification);
                        }
                    }

                    // Returning here keeps the single send below from adding one more copy.
                    return;
                }

                // Any value of 1 or less, including 0 or a negative number, ends up here and sends
                // exactly one.
                this.NotificationApiClient.SendEntityNotification(notification);
            }
        }

        public void ForceDisconnect()
        {
            // The flag is set before the client disconnects.
            this.IsForceDisconnected = true;
            this.NotificationApiClient.Disconnect();
        }

        public void ForceConnect()
        {
            // The flag is cleared before asking the client to reconnect; the client decides
            // whether a reconnect is needed.
            this.IsForceDisconnected = false;
            this.NotificationApiClient.ReconnectIfNeeded();
        }

        public async void CloseButton()
        {
            // Closes the dialog with a null result.
            await base.TryCloseAsync(null);
        }

        /* ======================================================= */
        /* INotificationManager Implementation                     */
        /* ======================================================= */

        public void SetNotificationState(bool connectionState)
        {
            // Called by the API client; the IsConnected setter ignores repeated states.
            this.IsConnected = connectionState;
        }

        public void ClearQueue()
        {
            // Clearing the shared collection also empties the grid.
            this.Notifications.Clear();
        }

        public void NotificationReceived(EntityNotification notification)
        {
            // Appends, then drops the oldest items from the front until the count fits. With
            // QueueSize 50, a 51st item removes index 0 once; after QueueSize drops from 50 to 10,
            // the next arrival makes 51 items and 41 are removed.
            this.Notifications.Add(notification);
            while (this.Notifications.Count > this.QueueSize)
            {
                Notifications.RemoveAt(0);
            }
        }
    }
}
