/*
 * Binds the control to a data source, keeps three per-row caches in step with list changes, and
 * schedules chart rebuilds and grid font updates. DataBind turns DataSource and DataMember into an
 * IList and gives the raw pair to the tasks grid. It then runs the full task, parent and
 * dependency passes and subscribes to the list's ListChanged. List notifications shift cache
 * entries by index, while grid notifications rerun the passes only around the affected row.
 * Rebuild either runs at once or restarts a timer whose tick runs RebuildCore on a background
 * worker, with duringRebuild blocking overlapping runs.
 */
namespace DalvoZa.ProjectDataControlLibrary
{
    using DalvoZa.Licensing;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Globalization;
    using System.Windows.Forms;

    public partial class GanttChartView : UserControl, INotifyPropertyChanged
    {
        #region Events

        [Category("Data")]
        [Description("Occurs when the barTexts Gantt Chart brush member of the control is changed")]
        public virtual event EventHandler BarTextsBrushMemberChanged;

        /// <summary>
        /// Every On... raiser in this region follows the same pattern: it invokes the event only
        /// when a handler is attached, passing this control as sender, and is virtual so a derived
        /// control can add behaviour around the raise.
        /// </summary>
        protected virtual void OnBarTextsBrushMemberChanged()
        {
            if (this.BarTextsBrushMemberChanged != null)
            {
                this.BarTextsBrushMemberChanged(this, EventArgs.Empty);
            }
        }

        [Category("Data")]
        [Description("Occurs when the barTexts Gantt Chart font member of the control is changed")]
        public virtual event EventHandler BarTextsFontMemberChanged;

        protected virtual void OnBarTextsFontMemberChanged()
        {
            if (this.BarTextsFontMemberChanged != null)
            {
                this.BarTextsFontMemberChanged(this, EventArgs.Empty);
            }
        }
        
        [Category("Data")]
        [Description("Occurs when the leftTexts Gantt Chart brush member of the control is changed")]
        public virtual event EventHandler LeftTextsBrushMemberChanged;

        protected virtual void OnLeftTextsBrushMemberChanged()
        {
            if (this.LeftTextsBrushMemberChanged != null)
            {
                this.LeftTextsBrushMemberChanged(this, EventArgs.Empty);
            }
        }

        [Category("Data")]
        [Description("Occurs when the leftTexts Gantt Chart font member of the control is changed")]
        public virtual event EventHandler LeftTextsFontMemberChanged;

        protected virtual void OnLeftTextsFontMemberChanged()
        {
            if (this.LeftTextsFontMemberChanged != null)
            {
                this.LeftTextsFontMemberChanged(this, EventArgs.Empty);
            }
        }
        
        [Category("Data")]
        [Description("Occurs when the topTexts Gantt Chart brush member of the control is changed")]
        public virtual event EventHandler TopTextsBrushMemberChanged;

        protected virtual void OnTopTextsBrushMemberChanged()
        {
            if (this.TopTextsBrushMemberChanged != null)
            {
                this.TopTextsBrushMemberChanged(this, EventArgs.Empty);
            }
        }

        [Category("Data")]
        [Description("Occurs when the topTexts Gantt Chart font member of the control is changed")]
        public virtual event EventHandler TopTextsFontMemberChanged;

        protected virtual void OnTopTextsFontMemberChanged()
        {
            if (this.TopTextsFontMemberChanged != null)
            {
                this.TopTextsFontMemberChanged(this, EventArgs.Empty);
            }
        }
        
        [Category("Data")]
        [Description("Occurs when the bottomTexts Gantt Chart brush member of the control is changed")]
        public virtual event EventHandler BottomTextsBrushMemberChanged;

        protected virtual void OnBottomTextsBrushMemberChanged()
        {
            if (this.BottomTextsBrushMemberChanged != null)
            {
                this.BottomTextsBrushMemberChanged(this, EventArgs.Empty);
            }
        }

        [Category("Data")]
        [Description("Occurs when the bottomTexts Gantt Chart font member of the control is changed")]
        public virtual event EventHandler BottomTextsFontMemberChanged;

        protected virtual void OnBottomTextsFontMemberChanged()
        {
            if (this.BottomTextsFontMemberChanged != null)
            {
                this.BottomTextsFontMemberChanged(this, EventArgs.Empty);
            }
        }
        
        [Category("Data")]
        [Description("Occurs when the remainings Gantt Chart brush member of the control is changed")]
        public virtual event EventHandler CriticalRemainingsTextBrushMemberChanged;
        
        protected virtual void OnCriticalRemainingsTextBrushMemberChanged()
        {
            if (this.CriticalRemainingsTextBrushMemberChanged != null)
            {
                this.CriticalRemainingsTextBrushMemberChanged(this, EventArgs.Empty);
            }
        }

        [Category("Data")]
        [Description("Occurs when the remainings Gantt Chart font member of the control is changed")]
        public virtual event EventHandler CriticalRemainingsTextFontMemberChanged;

        protected virtual void OnCriticalRemainingsTextFontMemberChanged()
        {
            if (this.CriticalRemainingsTextFontMemberChanged != null)
            {
                this.CriticalRemainingsTextFontMemberChanged(this, EventArgs.Empty);
            }
        }
        
        [Category("Data")]
        [Description("Occurs when the Gantt Chart image index member of the control is changed")]
        public virtual event EventHandler GanttImageIndexMemberChanged;

        protected virtual void OnGanttImageIndexMemberChanged()
        {
            if (this.GanttImageIndexMemberChanged != null)
            {
                this.GanttImageIndexMemberChanged(this, EventArgs.Empty);
            }
        }
        
        [Category("Data")]
        [Description("Occurs when the Gantt Chart markers member of the control is changed")]
        public virtual event EventHandler MarkersMemberChanged;

        protected virtual void OnMarkersMemberChanged()
        {
            if (this.MarkersMemberChanged != null)
            {
                this.MarkersMemberChanged(this, EventArgs.Empty);
            }
        }
        
        [Category("Data")]
        [Description("Occurs when a data bound operation complete")]
        public virtual event EventHandler DataBindingComplete;

        /// <summary>
        /// Raised as the last step of DataBind, after the caches are rebuilt and ListChanged is
        /// reattached, even when the source resolved to no list.
        /// </summary>
        protected virtual void OnDataBindingComplete()
        {
            if (this.DataBindingComplete != null)
            {
                this.DataBindingComplete(this, EventArgs.Empty);
            }
        }
        
        [Category("Appearance")]
        [Description("Occurs after the Gantt Chart header is painted")]
        public virtual event PaintEventHandler GanttChartHeaderPostPaint;

        /// <summary>
        /// Handlers get a new PaintEventArgs wrapping the caller's Graphics and clip rectangle, so
        /// they draw on the same surface the header was just painted on.
        /// </summary>
        protected virtual void OnGanttChartHeaderPostPaint(Graphics graphics, Rectangle clipRectangle)
        {
            if (this.GanttChartHeaderPostPaint != null)
            {
                this.GanttChartHeaderPostPaint(this, new PaintEventArgs(graphics, clipRectangle));
            }
        }
        
        [Category("Appearance")]
        [Description("Occurs after the Gantt Chart area is painted")]
        public virtual event PaintEventHandler GanttChartAreaPostPaint;
        
        protected virtual void OnGanttChartAreaPostPaint(Graphics graphics, Rectangle clipRectangle)
        {
            if (this.GanttChartAreaPostPaint != null)
            {
                this.GanttChartAreaPostPaint(this, new PaintEventArgs(graphics, clipRectangle));
            }
        }
        
        [Category("Behavior")]
        [Description("Occurs after the gantt chart inner controls have been loaded")]
        public virtual event EventHandler InnerControlsLoaded;

        /// <summary>
        /// Scroll bars are sized before handlers run, so subscribers see the final layout; the
        /// SystemColorsChanged subscription is added on each call.
        /// </summary>
        protected virtual void OnInnerControlsLoaded()
        {
            this.ResetScrollBars();
            this.SystemColorsChanged += GanttChartView_SystemColorsChanged;
            
            if (this.InnerControlsLoaded != null)
            {
                this.InnerControlsLoaded(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// A system colour or theme change can alter the standard scroll bar thickness, so the bars
        /// are measured and placed again.
        /// </summary>
        void GanttChartView_SystemColorsChanged(object sender, EventArgs e)
        {
            this.ResetScrollBars();
        }
        /// <summary>
        /// Measures a freshly created VScrollBar and HScrollBar to get the current system scroll
        /// bar thickness, then fits the panels around them. Each block is skipped when any control
        /// it touches is still null. Example: panel width 500 with a visible 17-pixel bar gives bar
        /// Left, header width and area width of 483; Panel2 height 300 gives a chart panel height
        /// of 283 with the date bar placed at Top 283.
        /// </summary>
        private void ResetScrollBars()
        {
            if (this.GanttChartVerticalScrollBar != null && this.GanttChartHeader != null && this.GanttChartArea != null && this.GanttChartPanel != null)
            {
                this.GanttChartVerticalScrollBar.Width = (new VScrollBar()).Width;
                // The chained assignment is evaluated right to left, so the area width is computed
                // first and the same value flows into the header width and the bar's Left.
                this.GanttChartVerticalScrollBar.Left = this.GanttChartHeader.Width =
                    this.GanttChartArea.Width = this.GanttChartPanel.Width - (this.GanttChartVerticalScrollBar.Visible ? this.GanttChartVerticalScrollBar.Width : 0);
            }
            if (this.GanttChartCurrentDateScrollBar != null && this.GanttChartPanel != null && this.SplitContainer != null)
            {
                this.GanttChartCurrentDateScrollBar.Height = (new HScrollBar()).Height;
                this.GanttChartCurrentDateScrollBar.Top = this.GanttChartPanel.Height = this.SplitContainer.Panel2.Height - this.GanttChartCurrentDateScrollBar.Height;
            }
        }

        [Category("Behavior")]
        [Description("Occurs when the Gantt Chart context menu is opening")]
        public virtual event CancelEventHandler GanttContextMenuOpening;

        /// <summary>
        /// The caller's CancelEventArgs instance is passed through, so a handler setting Cancel
        /// changes the object the caller holds.
        /// </summary>
        protected virtual void OnGanttContextMenuOpening(CancelEventArgs e)
        {
            if (this.GanttContextMenuOpening != null)
            {
                this.GanttContextMenuOpening(this, e);
            }
        }
        
        #endregion

        #region Data Features
        
        /// <summary>
        /// Detaching from the previous list first stops it from calling back into this control
        /// after rebinding, and keeps the later += from adding a second subscription to the same
        /// list.
        /// </summary>
        protected virtual void DataBind()
        {
            // release previous event
            IBindingList bindingList = this.data as IBindingList;
            if (bindingList != null)
            {
                bindingList.ListChanged -= data_ListChanged;
            }

            // Sources that implement IListSource are unwrapped with GetList; when that list holds
            // other lists and DataMember is set, the member is looked up as a property of the
            // first item.
            object dataSource = this.DataSource;
            IListSource listSource = dataSource as IListSource;
            if (listSource != null)
            {
                IList list = listSource.GetList();
                if (listSource.ContainsListCollection && !String.IsNullOrEmpty(this.DataMember))
                {
                    ITypedList typedList = list as ITypedList;
                    if (typedList != null)
                    {
                        PropertyDescriptorCollection itemProperties = typedList.GetItemProperties(new PropertyDescriptor[] { });
                        if (itemProperties != null && itemProperties.Count > 0)
                        {
                            object item = list[0];
                            // Find is called with ignoreCase true, so DataMember matches the
                            // property name regardless of case; when nothing matches, dataSource
                            // stays the original object.
                            PropertyDescriptor itemProperty = itemProperties.Find(this.DataMember, true);
                            if (itemProperty != null)
                            {
                                dataSource = itemProperty.GetValue(item) as IList;
                            }
                        }
                    }
                }
                else
                {
                    // Without a DataMember, or when the source holds no list collection, the list
                    // from GetList is used directly.
                    dataSource = list;
                }
            }
            // A plain IList source passes through unchanged; any other object, including an
            // IListSource whose member was not found and which is not itself a list, leaves data
            // null.
            this.data = dataSource as IList;

            if (this.TasksTreeGrid != null)
            {
                // The grid is given the raw DataSource and DataMember rather than the resolved
                // list, so it resolves them itself; its member is cleared before a null source is
                // assigned.
                if (this.DataSource == null)
                {
                    this.TasksTreeGrid.DataMember = null; // reset the data member
                }
                this.TasksTreeGrid.DataSource = this.DataSource;
                this.TasksTreeGrid.DataMember = this.DataMember;
            }

            // rebind the Gantt chart
            this.Rebind();
            this.CheckTasks();
            // ResetParents runs before the dependency passes, so they see summarised parents, and
            // again after them, so parent start and work reflect any child values those passes
            // changed.
            this.ResetParents();
            this.CheckDependencies();
            this.CheckDependentTasks();
            this.ResetParents();
            ResetFonts();
            // The checks change cached tasks, whose milestone flags are fixed when they are read.
            this.Rebind();
            
            // Subscribing only after the passes and second Rebind means any ListChanged raised
            // while they ran reached no handler here.
            if (this.data != null)
            {
                bindingList = this.data as IBindingList;
                if (bindingList != null)
                {
                    // attach the event
                    bindingList.ListChanged += data_ListChanged;
                }
            }
            
            this.OnDataBindingComplete();
        }
                
        /// <summary>
        /// Maps each change to a cache shift: an added item at NewIndex moves cached rows up by
        /// one, a changed item drops only its own entry, and a deleted item moves rows down by one.
        /// Every other change type, such as a reset or a move, clears all caches.
        /// </summary>
        private void data_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    this.Rebind(e.NewIndex, 1);
                    break;

                case ListChangedType.ItemChanged:
                    this.Rebind(e.NewIndex, 0);
                    break;

                case ListChangedType.ItemDeleted:
                    this.Rebind(e.NewIndex, -1);
                    break;

                default:
                    this.Rebind();
                    break;
            }
        }
        
        /// <summary>
        /// With AllowUpdateParentTasks off, editing start, work or completed work on a row that has
        /// child rows is cancelled, because ResetParent overwrites those values from the children.
        /// Columns with no DataPropertyName are never blocked, and the member names are compared
        /// with ordinal, case-sensitive equality.
        /// </summary>
        void TasksTreeGrid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (this.TasksTreeGrid == null)
            {
                return;
            }
            string memberName = this.TasksTreeGrid.Columns[e.ColumnIndex].DataPropertyName;
            if (!this.AllowUpdateParentTasks && this.TasksTreeGrid.HasChildRows(e.RowIndex) && !String.IsNullOrEmpty(memberName))
            {
                if (memberName == StartMember || memberName == WorkMember || memberName == CompletedWorkMember)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Every grid notification first clears all caches, then reruns the task, parent,
        /// dependency and font passes only around the affected row instead of over the whole list.
        /// </summary>
        void TasksTreeGrid_DataSourceListChanged(object sender, ListChangedEventArgs e)
        {
            this.ClearCache();
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    this.CheckTask(e.NewIndex);
                    this.ResetParents(e.NewIndex);
                    // UpdatePredecessors receives the inserted row index with +1 here and the
                    // removed row index with -1 on deletion.
                    this.UpdatePredecessors(e.NewIndex, 1);
                    this.CheckDependencies(e.NewIndex);
                    this.CheckDependentTask(e.NewIndex);
                    this.CheckDependentTasks(e.NewIndex);
                    this.ResetParents(e.NewIndex);
                    ResetFonts(e.NewIndex);
                    break;

                case ListChangedType.ItemChanged:
                    // Because && binds tighter than ||, the passes run when the whole item changed
                    // (no descriptor) or when any property other than indent level or expanded
                    // state changed; those two only change the tree layout.
                    if (e.PropertyDescriptor == null
                        || e.PropertyDescriptor.Name != IndentLevelMember && e.PropertyDescriptor.Name != IsExpandedMember)
                    {
                        this.CheckTask(e.NewIndex);
                        this.ResetParents(e.NewIndex);
                        this.CheckDependencies(e.NewIndex);
                        this.CheckDependentTask(e.NewIndex);
                        this.CheckDependentTasks(e.NewIndex);
                        this.ResetParents(e.NewIndex);
                        ResetFonts(e.NewIndex);
                    }
                    break;

                case ListChangedType.ItemDeleted:
                    // NewIndex is the removed row's position, so these passes run only when
                    // another row now occupies it.
                    if (e.NewIndex < this.RowCount)
                    {
                        this.ResetParents(e.NewIndex);
                        this.UpdatePredecessors(e.NewIndex, -1);
                        this.CheckDependencies(e.NewIndex);
                        this.CheckDependentTasks(e.NewIndex);
                        this.ResetParents(e.NewIndex);
                        ResetFonts(e.NewIndex);
                    }
                    // The neighbour above the removed position is rechecked only when the index is
                    // above zero and not one of the last two positions. Example: NewIndex 5 with
                    // RowCount 9 rechecks row 4's parents and dependencies, row 5's dependent
                    // tasks, then row 4's parents and fonts again.
                    if (e.NewIndex > 0)
                    {
                        if (e.NewIndex < this.RowCount - 1)
                        {
                            this.ResetParents(e.NewIndex - 1);
                            this.CheckDependencies(e.NewIndex - 1);
                        }
                        if (e.NewIndex < this.RowCount)
                        {
                            this.CheckDependentTasks(e.NewIndex);
                        }
                        if (e.NewIndex < this.RowCount - 1)
                        {
                            this.ResetParents(e.NewIndex - 1);
                            ResetFonts(e.NewIndex - 1);
                        }
                    }
                    break;

                default:
                    // Resets, moves and descriptor changes get the same full passes as DataBind;
                    // the caches were already cleared above, so no rebind is triggered here.
                    this.CheckTasks();
                    this.ResetParents();
                    this.CheckDependencies();
                    this.CheckDependentTasks();
                    this.ResetParents();
                    ResetFonts();
                    break;
            }
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Clears all caches, then rebuilds; in asynchronous mode the rebuild runs later through
        /// the timer.
        /// </summary>
        public virtual void Rebind()
        {
            ClearCache();
            Rebuild();
        }
        
        /// <summary>
        /// Still returns without rebuilding when a rebuild is already running, though the caches
        /// have been cleared.
        /// </summary>
        public virtual void RebindSynchronously()
        {
            ClearCache();
            RebuildSynchronously();
        }

        /// <summary>
        /// Shifts cache entries for a change at index instead of dropping every row, then rebuilds.
        /// </summary>
        private void Rebind(int index, int count)
        {
            ClearCache(index, count);
            Rebuild();
        }
        private void RebindSynchronously(int index, int count)
        {
            ClearCache(index, count);
            RebuildSynchronously();
        }

        /// <summary>
        /// The caches are cleared under syncRoot because in asynchronous mode RebuildCore runs on a
        /// worker thread, and the font timer takes the same lock.
        /// </summary>
        private void ClearCache()
        {
            lock (syncRoot)
            {
                this.cache.Clear();
                this.dependencyCache.Clear();
                this.workCache.Clear();
            }
        }
        private void ClearCache(int rowIndex)
        {
            lock (syncRoot)
            {
                this.cache.Remove(rowIndex);
                this.dependencyCache.Remove(rowIndex);
                this.workCache.Remove(rowIndex);
            }
        }
        /// <summary>
        /// count 0 drops the one row's entries, a positive count shifts entries upward, and a
        /// negative count shifts them downward. Remove always precedes Add so Add never meets an
        /// existing key. A missing source entry leaves its destination empty, so that row is
        /// computed again later.
        /// </summary>
        private void ClearCache(int index, int count)
        {
            lock (syncRoot)
            {
                if (count == 0)
                {
                    this.cache.Remove(index);
                    this.dependencyCache.Remove(index);
                    this.workCache.Remove(index);
                }
                else if (count > 0)
                {
                    // Walks downward so each source is read before it is overwritten. Example:
                    // RowCount 10, index 3, count 1 starts at 11, pre-decrements to 10, and moves
                    // keys 9..4 into 10..5; the following loop then drops key 3.
                    int rowCount = this.RowCount;
                    int i = rowCount + count;
                    while (--i > index + count)
                    {
                        this.cache.Remove(i);
                        this.dependencyCache.Remove(i);
                        this.workCache.Remove(i);
                        if (this.cache.ContainsKey(i - count))
                        {
                            this.cache.Add(i, this.cache[i - count]);
                        }
                        if (this.dependencyCache.ContainsKey(i - count))
                        {
                            this.dependencyCache.Add(i, this.dependencyCache[i - count]);
                        }
                        if (this.workCache.ContainsKey(i - count))
                        {
                            this.workCache.Add(i, this.workCache[i - count]);
                        }
                    }
                    for (i = index; i < index + count; i++)
                    {
                        this.cache.Remove(i);
                        this.dependencyCache.Remove(i);
                        this.workCache.Remove(i);
                    }
                }
                else
                {
                    // Walks upward so each key i takes the entry at i + count before that key is
                    // itself reused. Example: RowCount 10, index 3, count -1 moves keys 4..9 into
                    // 3..8, then the final loop drops key 9.
                    count = -count;
                    int rowCount = this.RowCount;
                    for (int i = index; i < rowCount - count; i++)
                    {
                        this.cache.Remove(i);
                        this.dependencyCache.Remove(i);
                        this.workCache.Remove(i);
                        if (this.cache.ContainsKey(i + count))
                        {
                            this.cache.Add(i, this.cache[i + count]);
                        }
                        if (this.dependencyCache.ContainsKey(i + count))
                        {
                            this.dependencyCache.Add(i, this.dependencyCache[i + count]);
                        }
                        if (this.workCache.ContainsKey(i + count))
                        {
                            this.workCache.Add(i, this.workCache[i + count]);
                        }
                    }
                    for (int i = rowCount - count; i < rowCount; i++)
                    {
                        this.cache.Remove(i);
                        this.dependencyCache.Remove(i);
                        this.workCache.Remove(i);
                    }
                }
            }
        }

        
        /// <summary>
        /// In asynchronous mode, restarting the timer collapses a burst of calls into one rebuild
        /// that starts when the timer interval passes with no further calls.
        /// </summary>
        protected virtual void Rebuild()
        {
            if (this.UseAsynchronousOperations)
            {
                rebuildTimer.Stop();
                rebuildTimer.Start();
            }
            else
            {
                this.RebuildSynchronously();
            }
        }
        
        /// <summary>
        /// duringRebuild blocks reentry: a call made while a rebuild is running is dropped, not
        /// queued. The flag is cleared only after RebuildCompleted returns.
        /// </summary>
        protected virtual void RebuildSynchronously()
        {
            if (this.duringRebuild)
            {
                return;
            }

            this.duringRebuild = true;
            this.RebuildCore();
            this.RebuildCompleted();
            this.duringRebuild = false;
        }
        /// <summary>
        /// When a rebuild is still running, the tick returns without stopping the timer, so it
        /// fires again and retries once the worker has finished.
        /// </summary>
        void rebuildTimer_Tick(object sender, EventArgs e)
        {
            if (this.duringRebuild)
            {
                return;
            }

            this.duringRebuild = true;
            this.rebuildBackgroundWorker.RunWorkerAsync();
            rebuildTimer.Stop();
        }
        /// <summary>
        /// Only RebuildCore runs on the worker thread; layout and repaint follow in
        /// RunWorkerCompleted, which is raised through the synchronization context captured when
        /// RunWorkerAsync was called.
        /// </summary>
        void rebuildBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.RebuildCore();
        }
        void rebuildBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.RebuildCompleted();
            this.duringRebuild = false;
        }
        
        protected virtual void RebuildCompleted()
        {
            this.Reset();
        }

        protected virtual void Reset()
        {
            this.ResetCore();
            this.Repaint();
        }

        /// <summary>
        /// The vertical bar is needed when TotalVisibleHeight + 2 exceeds the panel height.
        /// Example: 400 against a 380-pixel panel shows the bar, and 370 hides it. The header takes
        /// HeaderHeight and the area fills the rest of the panel below it.
        /// </summary>
        protected virtual void ResetCore()
        {
            if (this.GanttChartPanel != null && this.GanttChartArea != null)
            {
                bool isVerticalScrollBarVisible = this.TotalVisibleHeight + 2 > this.GanttChartPanel.Height;
                this.GanttChartHeader.Width = this.GanttChartArea.Width = this.GanttChartPanel.Width - (isVerticalScrollBarVisible && this.GanttChartVerticalScrollBar != null ? this.GanttChartVerticalScrollBar.Width : 0);
                this.GanttChartHeader.Height = this.HeaderHeight;
                this.GanttChartArea.Top = this.GanttChartHeader.Height;
                this.GanttChartArea.Height = this.GanttChartPanel.Height - this.GanttChartHeader.Height;

                if (this.GanttChartVerticalScrollBar != null)
                {
                    // LargeChange is the displayed rows' height plus the last displayed row's
                    // height. ScrollBar.Value throws when set outside Minimum to Maximum, so
                    // Maximum is set first.
                    this.GanttChartVerticalScrollBar.Maximum = this.TotalVisibleRowsHeight;
                    this.GanttChartVerticalScrollBar.SmallChange = this.CurrentScrollingRowHeight;

                    this.GanttChartVerticalScrollBar.LargeChange = this.DisplayedVisibleRowsHeight + this.LastDisplayedRowHeight;
                    // inProcessGanttChartVerticalScrollBar is raised around the assignment so code
                    // watching it can tell that this value change comes from the layout and not
                    // from the user.
                    this.inProcessGanttChartVerticalScrollBar = true;
                    this.GanttChartVerticalScrollBar.Value = this.CurrentScrollPosition;
                    this.inProcessGanttChartVerticalScrollBar = false;

                    this.GanttChartVerticalScrollBar.Visible = isVerticalScrollBarVisible;
                    // Widths are set again from the bar's actual Visible value; the earlier
                    // assignment also covers a null scroll bar.
                    this.GanttChartVerticalScrollBar.Left = this.GanttChartHeader.Width =
                        this.GanttChartArea.Width = this.GanttChartPanel.Width - (this.GanttChartVerticalScrollBar.Visible ? this.GanttChartVerticalScrollBar.Width : 0);
                }
                if (this.GanttChartCurrentDateScrollBar != null)
                {
                    this.GanttChartCurrentDateScrollBar.Width = this.GanttChartArea.Width;
                }
            }
        }

        /// <summary>
        /// Invalidate only queues a repaint, so several resets before the next paint produce one
        /// paint of each surface.
        /// </summary>
        protected virtual void Repaint()
        {
            if (this.GanttChartHeader != null)
            {
                this.GanttChartHeader.Invalidate();
            }
            if (this.GanttChartArea != null)
            {
                this.GanttChartArea.Invalidate();
            }
        }

        /// <summary>
        /// Adds up the heights of visible rows until the sum passes the vertical scroll value, then
        /// makes that row the grid's first displayed row, keeping the grid aligned with the chart.
        /// Example: heights 20, 20, 20 and Value 30 select row 1, whose running sum 40 is the first
        /// above 30. A Value at or beyond the total sets no row.
        /// </summary>
        protected virtual void ResetScroll()
        {
            int scrollPosition = 0;
            for (int rowIndex = 0; rowIndex < this.RowCount; rowIndex++)
            {
                if (this.IsRowVisible(rowIndex))
                {
                    scrollPosition += this.GetRowHeight(rowIndex);
                    if (this.GanttChartVerticalScrollBar.Value < scrollPosition)
                    {
                        try
                        {
                            this.TasksTreeGrid.FirstDisplayedScrollingRowIndex = rowIndex;
                        }
                        catch (InvalidOperationException)
                        {
                            // handles visibility change where grid element is not yet visible (on invocation)
                        }
                        break;
                    }
                }
            }
            // no matching row exists
        }

        /// <summary>
        /// Row order does not matter here, because ResetParent sums only leaf rows and never reads
        /// another parent's summary.
        /// </summary>
        private void ResetParents()
        {
            if (!this.AutoManageParentTasks || this.TasksTreeGrid == null)
            {
                return;
            }
            int rowCount = this.RowCount;
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                if (this.TasksTreeGrid.HasChildRows(rowIndex))
                {
                    this.ResetParent(rowIndex);
                }
            }
        }
        /// <summary>
        /// Recomputes every ancestor of the row at each level, as returned by the grid, not only
        /// its direct parent.
        /// </summary>
        private void ResetParents(int rowIndex)
        {
            if (!this.AutoManageParentTasks || this.TasksTreeGrid == null)
            {
                return;
            }
            foreach (int parentIndex in this.TasksTreeGrid.GetAllLevelsParentRowsIndexes(rowIndex))
            {
                this.ResetParent(parentIndex);
            }
        }

        /// <summary>
        /// Start becomes the earliest leaf start, and work and completed work become the leaf sums.
        /// Rows with children are skipped, so nested summaries are not counted twice. Example:
        /// leaves with work 8 and 16 and completed work 4 and 0 give 24 and 4. With no leaf found,
        /// start stays DateTime.MaxValue. Values are written, and the row and chart invalidated,
        /// only when something differs.
        /// </summary>
        protected virtual void ResetParent(int rowIndex)
        {
            if (this.TasksTreeGrid == null || !this.TasksTreeGrid.HasChildRows(rowIndex))
            {
                return;
            }

            Task parentTask = this.GetWorkTask(rowIndex);

            DateTime start = DateTime.MaxValue;
            double work = 0;
            double completedWork = 0;

            foreach (int childIndex in this.TasksTreeGrid.GetAllLevelsChildRowsIndexes(rowIndex))
            {
                if (!this.TasksTreeGrid.HasChildRows(childIndex))
                {
                    Task childTask = this.GetWorkTask(childIndex);
                    if (childTask.Start < start)
                    {
                        start = childTask.Start;
                    }
                    work += childTask.Work;
                    completedWork += childTask.CompletedWork;
                }
            }
            if (start != parentTask.Start || work != parentTask.Work || completedWork != parentTask.CompletedWork)
            {
                parentTask.Start = start;

                parentTask.Work = work;
                parentTask.CompletedWork = completedWork;

                this.TasksTreeGrid.InvalidateRow(rowIndex);
                this.GanttChartArea.Invalidate();
            }
        }

        /// <summary>
        /// -1 in resetFontsRowIndexes stands for every row; the set is reduced to just -1 because a
        /// full pass covers any single-row request. Restarting the timer delays the work until
        /// calls stop arriving.
        /// </summary>
        protected virtual void ResetFonts()
        {
            if (!this.AutoManageParentTaskFont)
            {
                return;
            }

            resetFontsTimer.Stop();

            if (!resetFontsRowIndexes.Contains(-1))
            {
                resetFontsRowIndexes.Clear();
                resetFontsRowIndexes.Add(-1);
            }

            resetFontsTimer.Start();
        }

        /// <summary>
        /// A row is queued only when no full pass is pending and it is not already present. Unlike
        /// the parameterless overload, this one returns when there is no grid.
        /// </summary>
        protected virtual void ResetFonts(int rowIndex)
        {
            if (!this.AutoManageParentTaskFont || this.TasksTreeGrid == null)
            {
                return;
            }

            resetFontsTimer.Stop();

            if (!resetFontsRowIndexes.Contains(-1) && !resetFontsRowIndexes.Contains(rowIndex))
            {
                resetFontsRowIndexes.Add(rowIndex);
            }

            resetFontsTimer.Start();
        }

        private void resetFontsTimer_Tick(object sender, EventArgs e)
        {
            resetFontsTimer.Stop();

            // the row indexes checked here must be distinct
            lock (syncRoot)
            {
                // A queued -1 resets every row. Otherwise each queued row is reset, then rows
                // above it until, and including, the first whose indent level is at or below its
                // own. Indexes at or beyond RowCount are skipped, since those rows are gone.
                // Example: levels 0, 1, 1, 2 and row 3 reset rows 3 and 2.
                if (resetFontsRowIndexes.Contains(-1))
                {
                    for (int i = 0; i < this.RowCount; i++)
                    {
                        this.ResetRowFonts(i);
                    }
                }
                else
                {
                    foreach (int rowIndex in resetFontsRowIndexes)
                    {
                        if (rowIndex >= this.RowCount)
                        {
                            continue;
                        }
                        int rowIndentLevel = this.TasksTreeGrid.GetIndentLevel(rowIndex);
                        this.ResetRowFonts(rowIndex);

                        for (int i = rowIndex - 1; i >= 0; i--)
                        {
                            this.ResetRowFonts(i);
                            if (this.TasksTreeGrid.GetIndentLevel(i) <= rowIndentLevel)
                            {
                                break;
                            }
                        }
                    }
                }

                resetFontsRowIndexes.Clear();
            }
        }

        /// <summary>
        /// Works on a copy of each cell's style and assigns it back, so the grid records the
        /// change. Parent cells with no explicit font or no bold get bold added, and non-parent
        /// cells whose explicit font is bold get it removed. Other cells are left as they are.
        /// </summary>
        private void ResetRowFonts(int rowIndex)
        {
            DataGridViewRow row = this.TasksTreeGrid.Rows[rowIndex];
            bool isParentRow = this.TasksTreeGrid.HasChildRows(rowIndex);
            foreach (DataGridViewColumn column in this.TasksTreeGrid.Columns)
            {
                DataGridViewCell cell = row.Cells[column.Index];
                DataGridViewCellStyle cellStyle = new DataGridViewCellStyle(cell.Style);

                if (cellStyle.Font == null && isParentRow || (isParentRow || cellStyle.Font != null && (cellStyle.Font.Style & FontStyle.Bold) != 0) && (!isParentRow || cellStyle.Font == null || (cellStyle.Font.Style & FontStyle.Bold) == 0))
                {
                    if (isParentRow)
                    {
                        // The base font falls back from cell, to row default, to column default,
                        // to grid font. The style comes from the first non-null of the first
                        // three, else Regular. Example: only the column default is Arial Italic,
                        // so a parent cell gets Arial Italic Bold.
                        cellStyle.Font = new Font(cellStyle.Font ?? row.DefaultCellStyle.Font ?? column.DefaultCellStyle.Font ?? this.TasksTreeGrid.Font, (cellStyle.Font != null ? cellStyle.Font.Style : row.DefaultCellStyle.Font != null ? row.DefaultCellStyle.Font.Style : column.DefaultCellStyle.Font != null ? column.DefaultCellStyle.Font.Style : FontStyle.Regular) | FontStyle.Bold);
                    }
                    else
                    {
                        // OR-ing in Bold and then XOR-ing it clears the bold bit whether or not it
                        // was set; the condition above ensures the cell's own font is the base
                        // here.
                        cellStyle.Font = new Font(cellStyle.Font ?? row.DefaultCellStyle.Font ?? column.DefaultCellStyle.Font ?? this.TasksTreeGrid.Font, ((cellStyle.Font != null ? cellStyle.Font.Style : row.DefaultCellStyle.Font != null ? row.DefaultCellStyle.Font.Style : column.DefaultCellStyle.Font != null ? column.DefaultCellStyle.Font.Style : FontStyle.Regular) | FontStyle.Bold) ^ FontStyle.Bold);
                    }

                    try
                    {
                        cell.Style = cellStyle;
                    }
                    catch (InvalidOperationException)
                    {
                        // handles add/delete row events occurring while the row is not yet visible
                    }
                }
            }
        }

        private void ResetCurrentDate()
        {
            DateTime refDate = DateTime.Today;
            // Steps back one day at a time from today until the current culture's first day of the
            // week, so at most six steps. Example: in a culture whose weeks start on Monday, a
            // Thursday steps back three days.
            for (DayOfWeek firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek; refDate.DayOfWeek != firstDayOfWeek; refDate = refDate.AddDays(-1))
            {
            }

            // The week start becomes both the shown current date and initialDate.
            this.CurrentDate = this.initialDate = refDate;
        }

        #endregion
    }
}
