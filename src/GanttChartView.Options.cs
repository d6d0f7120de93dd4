/*
 * Exposes the chart's appearance and behavior options as designer-visible properties, each backed
 * by a field of the same name in camel case. Each setter returns early when the new value equals
 * the current one, so an unchanged assignment causes neither work nor notification. Otherwise it
 * stores the value, calls the refresh that fits what the option affects (Rebuild, Rebind, Repaint,
 * a tree-grid update, a task check, or none), and finally raises PropertyChanged with the
 * property's name. AllowUpdateParentTasks and AutoManageParentTasks call each other's setters, so
 * switching either one on turns the other off. Collection-valued options have no setter and hand
 * out the live instance for in-place editing.
 */
namespace DalvoZa.ProjectDataControlLibrary
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class GanttChartView : UserControl, INotifyPropertyChanged
	{
        /// <summary>
        /// DefaultValue tells the Windows Forms designer which value need not be serialized and
        /// what Reset restores. It does not assign the backing field.
        /// </summary>
        [DefaultValue(true)]
        [Category("Appearance")]
        [Description("Specifies whether to display assigned resources in the Gantt Chart")]
        public virtual bool ShowAssignments
		{
			get
			{
				return this.showAssignments;
			}
			set
			{
                // The comparison reads through the virtual getter, so a derived class that
                // overrides ShowAssignments also changes what counts as unchanged. Returning here
                // skips both Rebuild and the event, so a binding that writes back the value it
                // just received causes no further notification.
                if (value == this.ShowAssignments)
                    return;
				this.showAssignments = value;
                // Rebuild runs before the event is raised, so PropertyChanged handlers see the
                // control already rebuilt with the new setting.
                this.Rebuild();
                // The event is raised only when at least one handler is attached. With no
                // subscribers, the setter ends after Rebuild.
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowAssignments"));
			}
		}

		[Category("Appearance")]
		[DefaultValue(true)]
		[Description("Specifies whether to display bar texts in the Gantt Chart")]
		public virtual bool ShowBarTexts
		{
			get
			{
				return this.showBarTexts;
			}
			set
			{
				if (value == this.ShowBarTexts)
					return;
				this.showBarTexts = value;
				this.Rebuild();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowBarTexts"));
			}
		}

        [DefaultValue(true)]
        [Category("Appearance")]
        [Description("Specifies whether to display left texts in the Gantt Chart")]
        public virtual bool ShowLeftTexts
		{
			get
			{
				return this.showLeftTexts;
			}
			set
			{
				if (value == this.ShowLeftTexts)
					return;
				this.showLeftTexts = value;
				this.Rebuild();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowLeftTexts"));
			}
		}

		[DefaultValue(true)]
		[Description("Specifies whether to display top texts in the Gantt Chart")]
		[Category("Appearance")]
		public virtual bool ShowTopTexts
		{
			get
			{
				return this.showTopTexts;
			}
			set
			{
				if (value == this.ShowTopTexts)
					return;
				this.showTopTexts = value;
				this.Rebuild();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowTopTexts"));
			}
		}

		[DefaultValue(true)]
		[Description("Specifies whether to display bottom texts in the Gantt Chart")]
		[Category("Appearance")]
		public virtual bool ShowBottomTexts
		{
			get
			{
				return this.showBottomTexts;
			}
			set
			{
				if (value == this.ShowBottomTexts)
					return;
				this.showBottomTexts = value;
				this.Rebuild();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowBottomTexts"));
			}
		}

		/// <summary>
		/// Unlike the chart display toggles, this option touches only the tree grid. It invalidates
		/// TasksTreeGrid instead of calling Rebuild.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(true)]
		[Description("Specifies whether to display task row indexes in the tree-grid")]
		public virtual bool ShowTaskRowIndexes
		{
			get
			{
				return this.showTaskRowIndexes;
			}
			set
			{
				if (value == this.ShowTaskRowIndexes)
					return;
				this.showTaskRowIndexes = value;
                // When TasksTreeGrid is null, only the field changes and nothing is invalidated.
                // The event is still raised.
                if (this.TasksTreeGrid != null)
					this.TasksTreeGrid.Invalidate();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowTaskRowIndexes"));
			}
		}

		[Category("Appearance")]
		[DefaultValue(true)]
		[Description("Specifies whether to display dependencies (predecessor links) in the Gantt Chart")]
		public virtual bool ShowDependencies
		{
			get
			{
				return this.showDependencies;
			}
			set
			{
				if (value == this.ShowDependencies)
					return;
				this.showDependencies = value;
                this.Rebuild();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowDependencies"));
			}
		}

        /// <summary>
        /// This property uses Repaint rather than Rebuild, as do NonworkingTimeBrush, PeriodLinePen
        /// and NowLinePen. Most other chart options in this file call Rebuild or Rebind instead.
        /// </summary>
        [DefaultValue(true)]
        [Category("Appearance")]
        [Description("Specifies whether to draw row style background in the Gantt Chart")]
        public virtual bool ShowRowStyleBackground
        {
            get
            {
                return this.showRowStyleBackground;
            }
            set
            {
                if (value == this.ShowRowStyleBackground)
                    return;
                this.showRowStyleBackground = value;
                this.Repaint();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowRowStyleBackground"));
            }
        }

        /// <summary>
        /// A change here is followed by Rebind, not Rebuild. The same call is used by
        /// ShowCriticalRemainings, the Gantt and marker image lists, and every pen and brush
        /// property except NonworkingTimeBrush, PeriodLinePen and NowLinePen.
        /// </summary>
        [Description("Specifies whether to highlight critical tasks in the Gantt Chart; a task is critical if it would generate delays in the project in case that it wouldn't be finished on time")]
        [DefaultValue(false)]
        [Category("Appearance")]
        public virtual bool HighlightCriticalTasks
        {
            get
            {
                return this.highlightCriticalTasks;
            }
            set
            {
                if (value == this.HighlightCriticalTasks)
                    return;
                this.highlightCriticalTasks = value;
                this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HighlightCriticalTasks"));
            }
        }

		[Category("Appearance")]
		[DefaultValue(false)]
		[Description("Specifies whether to show critical task remainings in the Gantt Chart")]
		public virtual bool ShowCriticalRemainings
		{
			get
			{
				return this.showCriticalRemainings;
			}
			set
			{
				// This setter does not look at HighlightCriticalTasks, so either flag can be
				// switched on or off independently of the other.
				if (value == this.ShowCriticalRemainings)
					return;
				this.showCriticalRemainings = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowCriticalRemainings"));
			}
		}

        /// <summary>
        /// Only the field and the event change here. No rebuild, rebind or repaint is requested.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(true)]
        [Description("Specifies whether to display tool-tips in the Gantt Chart")]
        public virtual bool ShowToolTips
		{
			get
			{
				return this.showToolTips;
			}
			set
			{
				if (value == this.ShowToolTips)
					return;
				this.showToolTips = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowToolTips"));
			}
		}

		[Category("Appearance")]
		[DefaultValue(true)]
		[Description("Specifies whether to display icon images in the Gantt Chart")]
		public virtual bool ShowGanttIconImages
		{
			get
			{
				return this.showGanttIconImages;
			}
			set
			{
				if (value == this.ShowGanttIconImages)
					return;
				this.showGanttIconImages = value;
				this.Rebuild();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowGanttIconImages"));
			}
		}

		/// <summary>
		/// This setter does not change AllowGanttManageMarkers or the marker position flags, so
		/// markers can be hidden while those editing flags stay on.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(true)]
		[Description("Specifies whether to display markers in the Gantt Chart")]
		public virtual bool ShowMarkers
		{
			get
			{
				return this.showMarkers;
			}
			set
			{
				if (value == this.ShowMarkers)
					return;
				this.showMarkers = value;
                this.Rebuild();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowMarkers"));
			}
		}

		/// <summary>
		/// This option and every AllowGantt option in this file only store the flag and raise
		/// PropertyChanged. None of their setters requests a refresh.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Specifies whether to allow the user to select a task by clicking its Gantt Chart representation")]
		public virtual bool SelectTaskOnGanttChartClick
		{
			get
			{
				return this.selectTaskOnGanttChartClick;
			}
			set
			{
				if (value == this.SelectTaskOnGanttChartClick)
					return;
				this.selectTaskOnGanttChartClick = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SelectTaskOnGanttChartClick"));
			}
		}

		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Specifies whether to allow the user to update tasks using edit operations on the tree grid")]
		public virtual bool AllowTreeUpdate
		{
			get
			{
				return this.allowTreeUpdate;
			}
			set
			{
                if (value == this.AllowTreeUpdate)
                    return;
				this.allowTreeUpdate = value;
				// The grid's ReadOnly is the inverse of the option. Setting AllowTreeUpdate to
				// false makes TasksTreeGrid read-only, and setting it to true clears ReadOnly.
				// With no grid, only the field is updated.
				if (this.TasksTreeGrid != null)
					this.TasksTreeGrid.ReadOnly = !this.AllowTreeUpdate;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowTreeUpdate"));
			}
		}

		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Specifies whether to allow the user to move tasks (update start date/time) for tasks using drag and drop operations on the Gantt Chart")]
		public virtual bool AllowGanttUpdateStart
		{
			get
			{
				return this.allowGanttUpdateStart;
			}
			set
			{
                if (value == this.AllowGanttUpdateStart)
                    return;
				this.allowGanttUpdateStart = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowGanttUpdateStart"));
			}
		}

		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Specifies whether to allow the user to resize tasks (update work effort) for tasks using drag and drop operations on the Gantt Chart")]
		public virtual bool AllowGanttUpdateWork
		{
			get
			{
				return this.allowGanttUpdateWork;
			}
			set
			{
				if (value == this.AllowGanttUpdateWork)
					return;
				this.allowGanttUpdateWork = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowGanttUpdateWork"));
			}
		}

        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("Specifies whether to allow the user to update percent completion for tasks (update completed work effort) using drag and drop operations on the Gantt Chart")]
        public virtual bool AllowGanttUpdateCompletedWork
        {
            get
            {
                return this.allowGanttUpdateCompletedWork;
            }
            set
            {
                if (value == this.AllowGanttUpdateCompletedWork)
                    return;
                this.allowGanttUpdateCompletedWork = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowGanttUpdateCompletedWork"));
            }
        }

		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Specifies whether to allow the user to add, modify, or remove markers for tasks using drag and drop operations on the Gantt Chart")]
		public virtual bool AllowGanttManageMarkers
		{
			get
			{
				return this.allowGanttManageMarkers;
			}
			set
			{
				if (value == this.AllowGanttManageMarkers)
					return;
				this.allowGanttManageMarkers = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowGanttManageMarkers"));
			}
		}

        [DefaultValue(true)]
        [Category("Behavior")]
        [Description("Specifies whether to allow the user to update marker positions for tasks using drag and drop operations on the Gantt Chart")]
        public virtual bool AllowGanttUpdateMarkerPositions
        {
            get
            {
                return this.allowGanttUpdateMarkerPositions;
            }
            set
            {
                if (value == this.AllowGanttUpdateMarkerPositions)
                    return;
                this.allowGanttUpdateMarkerPositions = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowGanttUpdateMarkerPositions"));
            }
        }

        /// <summary>
        /// This flag defaults to false while AllowGanttUpdateMarkerPositions defaults to true. The
        /// setters do not link these three flags, so turning off the main one leaves Before and
        /// After unchanged.
        /// </summary>
        [DefaultValue(false)]
        [Description("Specifies whether to allow the user to update marker positions for tasks before the task start date using drag and drop operations on the Gantt Chart")]
        [Category("Behavior")]
        public virtual bool AllowGanttUpdateMarkerPositionBefore
        {
            get
            {
                return this.allowGanttUpdateMarkerPositionBefore;
            }
            set
            {
                if (value == this.AllowGanttUpdateMarkerPositionBefore)
                    return;
                this.allowGanttUpdateMarkerPositionBefore = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowGanttUpdateMarkerPositionBefore"));
            }
        }

        [DefaultValue(false)]
        [Description("Specifies whether to allow the user to update marker positions for tasks after the task finish date using drag and drop operations on the Gantt Chart")]
        [Category("Behavior")]
        public virtual bool AllowGanttUpdateMarkerPositionAfter
        {
            get
            {
                return this.allowGanttUpdateMarkerPositionAfter;
            }
            set
            {
                if (value == this.AllowGanttUpdateMarkerPositionAfter)
                    return;
                this.allowGanttUpdateMarkerPositionAfter = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowGanttUpdateMarkerPositionAfter"));
            }
        }

		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("Specifies whether to allow the user to update parent tasks using tree-grid rows or drag and drop operations on the Gantt Chart")]
		public virtual bool AllowUpdateParentTasks
		{
			get
			{
				return this.allowUpdateParentTasks;
			}
			set
			{
				if (value == this.AllowUpdateParentTasks)
					return;
				this.allowUpdateParentTasks = value;
				// Turning this on forces AutoManageParentTasks off through its setter, which runs
				// its own Rebuild and raises its own event before this setter's Rebuild and event.
				// For example, with AutoManageParentTasks true, assigning true here stores true,
				// and the nested setter stores false. Because its new value is false, the nested
				// setter does not call back, so the chain stops after one nested call. The result
				// is two Rebuilds and two events. Turning this option off leaves
				// AutoManageParentTasks untouched.
				if (this.AllowUpdateParentTasks)
					this.AutoManageParentTasks = false;
				this.Rebuild();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowUpdateParentTasks"));
			}
		}

		[DefaultValue(true)]
		[Category("Behavior")]
		[Description("Specifies whether to automatically control parent task start and work properties (based on the children tasks)")]
		public virtual bool AutoManageParentTasks
		{
			get
			{
				return this.autoManageParentTasks;
			}
			set
			{
				if (value == this.AutoManageParentTasks)
					return;
				this.autoManageParentTasks = value;
				// Turning this on first forces AllowUpdateParentTasks off, then calls
				// ResetParents, then Rebuild. ResetParents runs even when AllowUpdateParentTasks
				// was already false, because that nested setter returning early does not skip the
				// rest of this block. Turning the option off calls neither; only Rebuild and the
				// event follow.
				if (this.AutoManageParentTasks)
				{
					this.AllowUpdateParentTasks = false;
					this.ResetParents();
				}
				this.Rebuild();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AutoManageParentTasks"));
			}
		}

        /// <summary>
        /// Changing this flag runs no check of existing tasks. AutoManageTasks and
        /// AutoManageDependentTasks, by contrast, run a check when they are turned on.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("Specifies whether to automatically manage predecessors, when the tasks collection changes")]
        public virtual bool AutoManagePredecessors
        {
            get
            {
                return this.autoManagePredecessors;
            }
            set
            {
                if (value == this.AutoManagePredecessors)
                    return;
                this.autoManagePredecessors = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AutoManagePredecessors"));
            }
        }

		[DefaultValue(true)]
		[Category("Behavior")]
		[Description("Specifies whether to automatically validate and correct task properties, when the task changes")]
		public virtual bool AutoManageTasks
		{
			get
			{
				return this.autoManageTasks;
			}
			set
			{
				// This setter compares against the field rather than the getter, so an override of
				// the getter in a derived class does not affect the early return here.
				if (value == this.autoManageTasks)
					return;
				this.autoManageTasks = value;
				// CheckTasks runs only when the flag goes from off to on; turning it off leaves
				// tasks as they are. It runs before the event, so handlers see tasks that have
				// already been checked.
				if (this.AutoManageTasks)
					this.CheckTasks();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AutoManageTasks"));
			}
		}

		[DefaultValue(true)]
		[Category("Behavior")]
		[Description("Specifies whether to automatically manage dependent tasks, when the dependency task changes")]
		public virtual bool AutoManageDependentTasks
		{
			get
			{
				return this.autoManageDependentTasks;
			}
			set
			{
				if (value == this.autoManageDependentTasks)
					return;
				this.autoManageDependentTasks = value;
				// As with AutoManageTasks, the field is compared directly and CheckDependentTasks
				// runs only on the change from off to on, before the event is raised.
				if (this.AutoManageDependentTasks)
					this.CheckDependentTasks();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AutoManageDependentTasks"));
			}
		}

		/// <summary>
		/// This setter does not consult ShowAssignments, so the two flags change independently.
		/// Rebuild follows either direction of the change.
		/// </summary>
		[DefaultValue(false)]
		[Category("Appearance")]
		[Description("Specifies whether to show assignments for parent tasks")]
		public virtual bool ShowParentTaskAssignments
		{
			get
			{
				return this.showParentTaskAssignments;
			}
			set
			{
				if (value == this.ShowParentTaskAssignments)
					return;
				this.showParentTaskAssignments = value;
				this.Rebuild();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShowParentTaskAssignments"));
			}
		}

		[Description("Specifies whether to allow the user to update dependencies between tasks (update predecessors) using drag and drop operations on the Gantt Chart")]
		[Category("Behavior")]
		[DefaultValue(true)]
		public virtual bool AllowGanttUpdateDependencies
		{
			get
			{
				return this.allowGanttUpdateDependencies;
			}
			set
			{
				if (value == this.AllowGanttUpdateDependencies)
					return;
				this.allowGanttUpdateDependencies = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowGanttUpdateDependencies"));
			}
		}

		[DefaultValue(true)]
		[Category("Behavior")]
		[Description("Specifies whether to allow the user to manage task interruptions using the Gantt Chart")]
		public virtual bool AllowGanttManageInterruptions
		{
			get
			{
				return this.allowGanttManageInterruptions;
			}
			set
			{
				if (value == this.AllowGanttManageInterruptions)
					return;
				this.allowGanttManageInterruptions = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowGanttManageInterruptions"));
			}
		}

		/// <summary>
		/// Returns the backing list itself, not a copy, so callers add or remove entries in place.
		/// Such edits raise no PropertyChanged and request no refresh. Browsable(false) keeps the
		/// list out of the Properties window, and without a setter the list instance cannot be
		/// replaced.
		/// </summary>
		[Browsable(false)]
		public virtual List<double> AvailableInterruptionTypes
		{
			get
			{
				return this.availableInterruptionTypes;
			}
		}

		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Specifies whether to allow the user to manage task resource assignments using the Gantt Chart")]
		public virtual bool AllowGanttManageAssignments
		{
			get
			{
				return this.allowGanttManageAssignments;
			}
			set
			{
				if (value == this.AllowGanttManageAssignments)
					return;
				this.allowGanttManageAssignments = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AllowGanttManageAssignments"));
			}
		}

		/// <summary>
		/// Follows the same live-list contract as AvailableInterruptionTypes, holding strings:
		/// in-place edits, no event, no refresh.
		/// </summary>
		[Browsable(false)]
		public virtual List<string> AvailableResources
		{
			get
			{
				return this.availableResources;
			}
		}

		/// <summary>
		/// The designer default is the enum member UpdateScaleType.VisibleScale. The setter stores
		/// the choice and raises the event without any refresh.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(UpdateScaleType.VisibleScale)]
		[Description("Specifies the update scale type to use for drag and drop operations on the Gantt Chart")]
		public virtual UpdateScaleType UpdateScaleType
		{
			get
			{
				return this.updateScaleType;
			}
			set
			{
				if (value == this.UpdateScaleType)
					return;
				this.updateScaleType = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UpdateScaleType"));
			}
		}

		[Category("Appearance")]
		[DefaultValue(null)]
		[Description("Specifies the image list to use for displaying tree row images")]
		public virtual ImageList TreeImageList
		{
			get
			{
				return this.treeImageList;
			}
			set
			{
				if (value == this.TreeImageList)
					return;
				this.treeImageList = value;
				// Unlike the Gantt and marker image lists, this list is handed straight to
				// TasksTreeGrid instead of triggering Rebind. Assigning null when a list is set
				// stores null and passes null to the grid, while assigning null when the value is
				// already null returns early.
				if (this.TasksTreeGrid != null)
					this.TasksTreeGrid.TreeImageList = this.TreeImageList;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("TreeImageList"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies the image list to use for displaying Gantt Chart row images")]
		[DefaultValue(null)]
		public virtual ImageList GanttImageList
		{
			get
			{
				return this.ganttImageList;
			}
			set
			{
				// ImageList does not overload ==, so this compares references. Only a different
				// instance, or null, gets past the check and reaches Rebind.
				if (value == this.GanttImageList)
					return;
				this.ganttImageList = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("GanttImageList"));
			}
		}

		[Category("Appearance")]
		[DefaultValue(null)]
		[Description("Specifies the image list to use for displaying Gantt Chart marker images")]
		public virtual ImageList MarkersImageList
		{
			get
			{
				return this.markersImageList;
			}
			set
			{
				if (value == this.MarkersImageList)
					return;
				this.markersImageList = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("MarkersImageList"));
			}
		}

		/// <summary>
		/// Unlike the option flags above, this property is not virtual, and it is hidden from the
		/// designer. The == check compares Brush references, so replacing the brush with another
		/// instance of the same color still triggers Repaint. Changing a property of the current
		/// brush object and assigning it again returns early.
		/// </summary>
		[Browsable(false)]
		public Brush NonworkingTimeBrush
		{
			get
			{
				return this.nonworkingTimeBrush;
			}
			set
			{
				if (value == this.NonworkingTimeBrush)
					return;
				this.nonworkingTimeBrush = value;
				this.Repaint();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("NonworkingTimeBrush"));
			}
		}

		/// <summary>
		/// Returns the live dictionary keyed by DayOfWeek. Entries are added or replaced in place,
		/// and such edits raise no event and request no repaint through this property.
		/// </summary>
		[Browsable(false)]
		public Dictionary<DayOfWeek, Brush> DayOfWeekBrushes
		{
			get
			{
				return this.dayOfWeekBrushes;
			}
		}

		/// <summary>
		/// Follows the same in-place contract, keyed by DateTime. DateTime keys compare by ticks,
		/// so a key carrying a time of day is a different entry from the same date at midnight.
		/// </summary>
		[Browsable(false)]
		public Dictionary<DateTime, Brush> DateBrushes
		{
			get
			{
				return this.dateBrushes;
			}
		}

		/// <summary>
		/// PeriodLinePen and NowLinePen call Repaint; every other pen property in this file calls
		/// Rebind.
		/// </summary>
		[Browsable(false)]
		public Pen PeriodLinePen
		{
			get
			{
				return this.periodLinePen;
			}
			set
			{
				if (value == this.PeriodLinePen)
					return;
				this.periodLinePen = value;
				this.Repaint();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("PeriodLinePen"));
			}
		}

		[Browsable(false)]
		public Pen NowLinePen
		{
			get
			{
				return this.nowLinePen;
			}
			set
			{
				if (value == this.NowLinePen)
					return;
				this.nowLinePen = value;
				this.Repaint();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("NowLinePen"));
			}
		}

		/// <summary>
		/// Pens are compared by reference. Assigning a new Pen instance passes the check even if it
		/// draws identically. Editing Color or Width on the pen already set and then reassigning it
		/// returns early, so that edit is not followed by Rebind through this setter.
		/// </summary>
		[Browsable(false)]
		public Pen DefaultParentPen
		{
			get
			{
				return this.defaultParentPen;
			}
			set
			{
				if (value == this.DefaultParentPen)
					return;
				this.defaultParentPen = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DefaultParentPen"));
			}
		}

		[Browsable(false)]
		public Pen DefaultPen
		{
			get
			{
				return this.defaultPen;
			}
			set
			{
				if (value == this.DefaultPen)
					return;
				this.defaultPen = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DefaultPen"));
			}
		}

		[Browsable(false)]
		public Pen DefaultPlannedPen
		{
			get
			{
				return this.defaultPlannedPen;
			}
			set
			{
				if (value == this.DefaultPlannedPen)
					return;
				this.defaultPlannedPen = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DefaultPlannedPen"));
			}
		}

		/// <summary>
		/// CriticalPen is stored whatever HighlightCriticalTasks is set to, and this setter calls
		/// Rebind even when highlighting is off.
		/// </summary>
		[Browsable(false)]
		public Pen CriticalPen
		{
			get
			{
				return this.criticalPen;
			}
			set
			{
				if (value == this.CriticalPen)
					return;
				this.criticalPen = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CriticalPen"));
			}
		}

		[Browsable(false)]
		public Pen DefaultInterruptionPen
		{
			get
			{
				return this.defaultInterruptionPen;
			}
			set
			{
				if (value == this.DefaultInterruptionPen)
					return;
				this.defaultInterruptionPen = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DefaultInterruptionPen"));
			}
		}

		[Browsable(false)]
		public Pen DefaultPlannedInterruptionPen
		{
			get
			{
				return this.defaultPlannedInterruptionPen;
			}
			set
			{
				if (value == this.DefaultPlannedInterruptionPen)
					return;
				this.defaultPlannedInterruptionPen = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DefaultPlannedInterruptionPen"));
			}
		}

		/// <summary>
		/// The brush properties from here to the end follow the pen pattern: a reference
		/// comparison, then Rebind, then the event.
		/// </summary>
		[Browsable(false)]
		public Brush DefaultParentWorkBrush
		{
			get
			{
				return this.defaultParentWorkBrush;
			}
			set
			{
				if (value == this.DefaultParentWorkBrush)
					return;
				this.defaultParentWorkBrush = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DefaultParentWorkBrush"));
			}
		}

		[Browsable(false)]
		public Brush DefaultWorkBrush
		{
			get
			{
				return this.defaultWorkBrush;
			}
			set
			{
				if (value == this.DefaultWorkBrush)
					return;
				this.defaultWorkBrush = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DefaultWorkBrush"));
			}
		}

		[Browsable(false)]
		public Brush DefaultPlannedWorkBrush
		{
			get
			{
				return this.defaultPlannedWorkBrush;
			}
			set
			{
				if (value == this.DefaultPlannedWorkBrush)
					return;
				this.defaultPlannedWorkBrush = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DefaultPlannedWorkBrush"));
			}
		}

		[Browsable(false)]
		public Brush CriticalWorkBrush
		{
			get
			{
				return this.criticalWorkBrush;
			}
			set
			{
				if (value == this.CriticalWorkBrush)
					return;
				this.criticalWorkBrush = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CriticalWorkBrush"));
			}
		}

		/// <summary>
		/// This brush is set independently of ShowCriticalRemainings, and the setter calls Rebind
		/// whether or not that option is on.
		/// </summary>
		[Browsable(false)]
		public Brush CriticalRemainingBrush
		{
			get
			{
				return this.criticalRemainingBrush;
			}
			set
			{
				if (value == this.CriticalRemainingBrush)
					return;
				this.criticalRemainingBrush = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CriticalRemainingBrush"));
			}
		}

		[Browsable(false)]
		public Brush DefaultInterruptionBrush
		{
			get
			{
				return this.defaultInterruptionBrush;
			}
			set
			{
				if (value == this.DefaultInterruptionBrush)
					return;
				this.defaultInterruptionBrush = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DefaultInterruptionBrush"));
			}
		}

		[Browsable(false)]
		public Brush DefaultPlannedInterruptionBrush
		{
			get
			{
				return this.defaultPlannedInterruptionBrush;
			}
			set
			{
				if (value == this.DefaultPlannedInterruptionBrush)
					return;
				this.defaultPlannedInterruptionBrush = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DefaultPlannedInterruptionBrush"));
			}
		}

		[Browsable(false)]
		public Brush DefaultCompletedWorkBrush
		{
			get
			{
				return this.defaultCompletedWorkBrush;
			}
			set
			{
				if (value == this.DefaultCompletedWorkBrush)
					return;
				this.defaultCompletedWorkBrush = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DefaultCompletedWorkBrush"));
			}
		}

		/// <summary>
		/// This setter is independent of DefaultCompletedWorkBrush, so changing one of the two
		/// brushes leaves the other as it was.
		/// </summary>
		[Browsable(false)]
		public Brush DefaultPlannedCompletedWorkBrush
		{
			get
			{
				return this.defaultPlannedCompletedWorkBrush;
			}
			set
			{
				if (value == this.DefaultPlannedCompletedWorkBrush)
					return;
				this.defaultPlannedCompletedWorkBrush = value;
				this.Rebind();
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DefaultPlannedCompletedWorkBrush"));
			}
		}
	}
}
