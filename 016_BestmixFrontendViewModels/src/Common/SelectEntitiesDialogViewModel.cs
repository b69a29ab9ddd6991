/*
 * Runs a dialog where the user builds an ordered list of entities: each list object is wrapped in
 * a row that carries a Sequence, and the rows are shown in a grid with a code column and optional
 * description columns. Rows are added through a searchable flyout, removed through the context
 * menu or the Delete key, and reordered with the move buttons or by drag and drop. OnInitialized
 * must run before anything touches EntitiesCtx, since it builds the buttons, then the grid
 * context, then the sequencer. After each add or move, rows are renumbered from their position in
 * the collection and a new sequencer is given to the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Common
{
    public class SelectEntitiesDialogViewModel<TListObject, TEntityWithSequence> : DialogViewModelBase, ICanConfirm, ICanCancel
        where TListObject : class, IListObjectWithCodeDesc
        where TEntityWithSequence : EntityWithSequence, new()
    {
        private readonly bool _showDescriptions;
        /// <summary>
        /// Replaced on every ApplyNewSequencers call with a sequencer built from the current
        /// numbering.
        /// </summary>
        private INorrorelSequencer _contextSequencer;
        private NorrorelGridContext<TEntityWithSequence> _entitiesCtx;
        private NorrorelMenuItemCollection _buttons;

        /// <summary>
        /// Created once in the constructor, and the same instance becomes the grid's Items, so adds
        /// and removals here show up in the grid.
        /// </summary>
        public NorrorelObservableCollection<TEntityWithSequence> SequencedEntities { get; }

        public NorrorelGridContext<TEntityWithSequence> EntitiesCtx
        {
            get { return _entitiesCtx; }
            protected set
            {
                if (Equals(_entitiesCtx, value))
                {
                    return;
                }
                _entitiesCtx = value;
                OnPropertyChanged(nameof(EntitiesCtx));
            }
        }

        public NorrorelMenuItemCollection Buttons
        {
            get { return _buttons; }
            private set
            {
                if (Equals(_buttons, value))
                {
                    return;
                }
                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        public override NorrorelImage Image { get; }

        public override NorrorelTranslateToken DisplayToken { get; }

        public NorrorelUserSettingKey GridUserSettingKey { get; }

        public NorrorelTranslateToken RemoveEntitiesToken { get; }

        public SelectEntitiesDialogViewModel(
            NorrorelImage image,
            NorrorelTranslateToken displayToken,
            NorrorelUserSettingKey gridUserSettingKey,
            NorrorelTranslateToken removeEntitiesToken,
            IEnumerable<TListObject> entities,
            bool showDescriptions)
        {
            _showDescriptions = showDescriptions;
            UseModernStyle = false;
            Image = image;
            DisplayToken = displayToken;
            GridUserSettingKey = gridUserSettingKey;
            RemoveEntitiesToken = removeEntitiesToken;
            // The input is enumerated once here, and every row keeps the default Sequence of zero
            // until OnInitialized calls ApplyNewSequencers.
            SequencedEntities = new NorrorelObservableCollection<TEntityWithSequence>(entities.Select(entity => new TEntityWithSequence { Entity = entity }));
        }

        /// <summary>
        /// The order matters because ApplyNewSequencers dereferences EntitiesCtx, which is only set
        /// once CreateGridCtx reaches InitializeGridContext. An override of CreateGridCtx must
        /// therefore still call InitializeGridContext.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            CreateButtons();
            CreateGridCtx();
            ApplyNewSequencers();
        }

        private void CreateButtons()
        {
            NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();

            var addEntityButtonCtx = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<TListObject>();
            // Selections made in the flyout reach OnAddEntity through this event.
            addEntityButtonCtx.EntitiesSelected += OnAddEntity;
            // The plus button is labelled with the translate token of the domain type registered
            // for TListObject.
            NorrorelMenuFlyoutButton addOperandButton = NorrorelPlusButtonBuilder.Create(NorrorelDomainType.GetByType(typeof(TListObject)).TranslateToken, addEntityButtonCtx);

            NorrorelMenuButton moveUpButton = new NorrorelMenuButton(BestmixToken.Button_MoveUp, BestmixImage.Up, CommandBuilder.CreateAsync(MoveUp), () => true);
            NorrorelMenuButton moveDownButton = new NorrorelMenuButton(BestmixToken.Button_MoveDown, BestmixImage.Down, CommandBuilder.CreateAsync(MoveDown), () => true);

            buttons.Add(addOperandButton, moveUpButton, moveDownButton);
            Buttons = buttons;
        }

        protected virtual void CreateGridCtx()
        {
            NorrorelGridContext<TEntityWithSequence> ctx = new NorrorelGridContext<TEntityWithSequence>();
            // The code column is always shown, while the description columns appear only when
            // descriptions were requested, and the extended one starts hidden.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, (TEntityWithSequence e) => e.Entity.Code).WithWidthInPixels(100);
            if (_showDescriptions)
            {
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, (TEntityWithSequence e) => e.Entity.DescriptionText).WithWidthInPixels(200);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, (TEntityWithSequence e) => e.Entity.ExtendedDescriptionText).WithWidthInPixels(200)
                   .WithIsVisible(false);
            }

            InitializeGridContext(ctx);
        }

        protected void InitializeGridContext(NorrorelGridContext<TEntityWithSequence> ctx)
        {
            // This is an explicit cast, so a setting that does not implement IControlUserSetting
            // throws InvalidCastException here.
            ctx.UserSettings = (Norrorel.Framework.UserSettings.Controls.IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(GridUserSettingKey);
            ctx.Items = SequencedEntities;
            NorrorelMenuItemCollection contextMenuItems = new NorrorelMenuItemCollection();
            // The Delete key is bound to the same RemoveEntities action as this menu entry.
            contextMenuItems.Add(new NorrorelMenuButton(RemoveEntitiesToken, NorrorelImage.Delete, CommandBuilder.Create(RemoveEntities, null, Key.Delete), () => true));
            ctx.ContextMenuItems = contextMenuItems;
            ctx.DragDropMode = NorrorelGridDragDropMode.Demoting | NorrorelGridDragDropMode.Promoting | NorrorelGridDragDropMode.Sorting;
            // The grid control moves the dropped rows itself, so after a drop the collection order
            // is already the new order and AfterDropped only has to renumber.
            ctx.DragDropRelocationHandledByGridControl = true;
            ctx.ImmediateUpdateRowPosition = true;
            ctx.ItemsStartDrag = StartDrag;
            ctx.ItemsAfterDropped = AfterDropped;
            EntitiesCtx = ctx;
        }

        /// <summary>
        /// Null entries are skipped, as is any entity whose Id already appears in the list. This
        /// check also catches repeats within one selection: if Ids 1 and 2 are listed and the
        /// selection holds 2, 3 and 3, only one row for 3 is added. Renumbering then runs once,
        /// whether or not anything was added.
        /// </summary>
        protected virtual void OnAddEntity(object sender, EntitiesSelectedEventArgs e)
        {
            foreach (IListObjectWithCodeDesc entity in e.Entities)
            {
                if (entity != null && SequencedEntities.All(x => x.Entity.Id != entity.Id))
                {
                    SequencedEntities.Add(new TEntityWithSequence { Entity = entity });
                }
            }

            ApplyNewSequencers();
        }

        /// <summary>
        /// Nothing is renumbered here, so the remaining rows keep their previous Sequence values,
        /// and gaps can stay until the next add, move or drop.
        /// </summary>
        protected void RemoveEntities()
        {
            SequencedEntities.RemoveRange(EntitiesCtx.SelectedItems);
            EntitiesCtx.ResetSelectedItem();
        }

        protected Task AfterDropped(IList<object> items, EntityWithSequence row, DragDropTargetMode mode, INorrorelGridContext ctx)
        {
            // Renumbering follows the order the grid control left in the collection. The grid's
            // Sequencer, cleared in StartDrag, is not reassigned here and stays null until the
            // next add or move.
            ctx.ForceSequencerOnSortingCleared = true;
            SequencedEntities.ResequenceAllByOrder();
            return Task.CompletedTask;
        }

        protected Task StartDrag()
        {
            // Clearing the sequencer when a drag begins leaves row placement to the grid control
            // until AfterDropped renumbers the rows.
            EntitiesCtx.Sequencer = null;
            return Task.CompletedTask;
        }

        private async Task MoveUp()
        {
            // No further grid contexts are passed to the helper, and a fresh sequencer is applied
            // once the move finishes.
            await MoveItemsHelper.MoveItemsUp(EntitiesCtx, SequencedEntities, Array.Empty<NorrorelGridContext<TEntityWithSequence>>());
            ApplyNewSequencers();
        }

        private async Task MoveDown()
        {
            await MoveItemsHelper.MoveItemsDown(EntitiesCtx, SequencedEntities, Array.Empty<NorrorelGridContext<TEntityWithSequence>>());
            ApplyNewSequencers();
        }

        private void ApplyNewSequencers()
        {
            // Renumbering comes first so the new sequencer is built from the current collection
            // order.
            SequencedEntities.ResequenceAllByOrder();
            _contextSequencer = SequencedEntities.CreateSequencer();

            EntitiesCtx.ForceSequencerOnSortingCleared = true;
            EntitiesCtx.Sequencer = _contextSequencer;
        }
    }

    /// <summary>
    /// Pairs a list object with a Sequence for display and ordering in the dialog; the new()
    /// constraint lets the dialog create rows of a derived type through its parameterless
    /// constructor.
    /// </summary>
    public class EntityWithSequence : Norrorel.Framework.BlobInterfaces.IHasSequence
    {
        public IListObjectWithCodeDesc Entity { get; set; }

        public int Sequence { get; set; }

        public override string ToString()
        {
            // This throws NullReferenceException if Entity was never set.
            return Entity.DescriptionOrNoDescription;
        }
    }
}
