/*
 * Builds and wires a composite Gantt view: a split container whose first panel holds a task tree
 * grid and whose second panel holds a chart panel (header, chart area, vertical scroll bar) with a
 * current-date scroll bar beneath it. LoadControls first lets InitializeControls create any child
 * not already on the form, then pushes the settings stored in fields into each child, subscribes
 * its events, binds data and rebuilds. Each child is found lazily by type among its parent's
 * controls and cached in a field. Setters ignore unchanged values, check ranges, then call
 * Rebuild, Repaint or a narrower refresh before raising PropertyChanged, so values set before the
 * children exist are kept and applied on load.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// Implements a user control for managing project data.
	/// </summary>
	public partial class GanttChartView : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Each child that is present gets the values already held in fields plus a back reference
		/// to this view, and then has its events subscribed. The null checks keep the method
		/// working if an overridden lookup property returns null.
		/// </summary>
		protected virtual void LoadControls()
		{
			InitializeControls();
			if (SplitContainer != null)
			{
				// The collapse flags are the inverse of the Show settings, so a setter called
				// before loading still decides which side is visible.
				SplitContainer.Panel1Collapsed = !showTasksTreeGridView;
				SplitContainer.Panel2Collapsed = !showGanttChart;
				SplitContainer.SplitterMoved += SplitContainer_SplitterMoved;
				SplitContainer.Invalidate();
			}
			if (TasksTreeGrid != null)
			{
				TasksTreeGrid.DataSource = dataSource;
				TasksTreeGrid.DataMember = dataMember;
				TasksTreeGrid.IndentLevelMember = indentLevelMember;
				TasksTreeGrid.ImageIndexMember = treeImageIndexMember;
				TasksTreeGrid.IsExpandedMember = isExpandedMember;
				TasksTreeGrid.TreeImageList = treeImageList;
				TasksTreeGrid.TreeColumnIndex = treeColumnIndex;
				// The grid is editable only when allowTreeUpdate is true.
				TasksTreeGrid.ReadOnly = !allowTreeUpdate;
				TasksTreeGrid.InternalGanttChartView = this;
				TasksTreeGrid.DataSourceChanged += TasksTreeGrid_DataSourceChanged;
				TasksTreeGrid.DataMemberChanged += TasksTreeGrid_DataMemberChanged;
				TasksTreeGrid.PropertyChanged += TasksTreeGrid_PropertyChanged;
				TasksTreeGrid.RowsAdded += TasksTreeGrid_RowsAdded;
				TasksTreeGrid.RowsRemoved += TasksTreeGrid_RowsRemoved;
				TasksTreeGrid.CellValueChanged += TasksTreeGrid_CellValueChanged;
				TasksTreeGrid.ColumnHeadersHeightChanged += TasksTreeGrid_ColumnHeadersHeightChanged;
				TasksTreeGrid.RowHeightChanged += TasksTreeGrid_RowHeightChanged;
				TasksTreeGrid.Scroll += TasksTreeGrid_Scroll;
				TasksTreeGrid.RowIndentLevelChanged += TasksTreeGrid_RowIndentLevelChanged;
				TasksTreeGrid.RowIsExpandedChanged += TasksTreeGrid_RowIsExpandedChanged;
				TasksTreeGrid.DataSourceListChanged += TasksTreeGrid_DataSourceListChanged;
				TasksTreeGrid.CellBeginEdit += TasksTreeGrid_CellBeginEdit;
				TasksTreeGrid.Invalidate();
			}
			if (GanttChartPanel != null)
			{
				GanttChartPanel.InternalGanttChartView = this;
				GanttChartPanel.Invalidate();
			}
			if (GanttChartVerticalScrollBar != null)
			{
				GanttChartVerticalScrollBar.InternalGanttChartView = this;
				GanttChartVerticalScrollBar.ValueChanged += GanttChartVerticalScrollBar_ValueChanged;
				GanttChartVerticalScrollBar.Invalidate();
			}
			if (GanttChartCurrentDateScrollBar != null)
			{
				GanttChartCurrentDateScrollBar.InternalGanttChartView = this;
				GanttChartCurrentDateScrollBar.Scroll += GanttChartCurrentDateScrollBar_Scroll;
				// The panel is shortened by the bar's height so the bar stays visible below it.
				// For example, a Panel2 300 pixels high with a 17-pixel bar leaves a 283-pixel
				// panel.
				if (SplitContainer != null && GanttChartPanel != null)
					GanttChartPanel.Height = SplitContainer.Panel2.Height - GanttChartCurrentDateScrollBar.Height;
				GanttChartCurrentDateScrollBar.Invalidate();
			}
			if (GanttChartHeader != null)
			{
				GanttChartHeader.InternalGanttChartView = this;
				GanttChartHeader.Paint += GanttChartHeader_Paint;
				GanttChartHeader.Invalidate();
			}
			if (GanttChartArea != null)
			{
				try
				{
					// Setting AllowDrop can throw InvalidOperationException when drag-and-drop
					// registration fails. The exception is swallowed so the rest of the setup
					// still runs, and the area then does not accept drops.
					GanttChartArea.AllowDrop = true;
				}
				catch (InvalidOperationException)
				{ }
				GanttChartArea.InternalGanttChartView = this;
				GanttChartArea.Paint += GanttChartArea_Paint;
				GanttChartArea.MouseMove += GanttChartArea_MouseMove;
				GanttChartArea.MouseDown += GanttChartArea_MouseDown;
				GanttChartArea.DragOver += GanttChartArea_DragOver;
				GanttChartArea.GiveFeedback += GanttChartArea_GiveFeedback;
				GanttChartArea.MouseLeave += GanttChartArea_MouseLeave;
				GanttChartArea.Invalidate();
			}
			// The data checks that the DataSource setter skipped while the grid was missing run
			// now that the grid holds the rows.
			DataBind();
			// Rebuild runs last, after every child is wired and the data is bound, so the layout
			// sees the final rows and sizes.
			Rebuild();
		}

		/// <summary>
		/// Subscribed in LoadControls. A new splitter position changes the space on each side, and
		/// the chart layout depends on it.
		/// </summary>
		void SplitContainer_SplitterMoved(object sender, SplitterEventArgs e)
		{
			Rebuild(); // always rebuild on splitter move
		}

		/// <summary>
		/// Converts HourScale into a scroll step of at least 1. Weeks (3) gives 3/3 = 1. Months
		/// (0.75) gives 4, Quarters (0.25) gives 12 and Years (0.0625) gives 48. Days (20) gives
		/// 0.15, which rounds to 0 and is raised to 1. The HourScale setter rejects values of zero
		/// or less, so the division always has a positive divisor.
		/// </summary>
		int GetCurrentDateScrollBarSmallChange()
		{
			return Math.Max(1, (int)Math.Round(3 / HourScale));
		}

		/// <summary>
		/// Creates only the children that the lookup properties cannot find, for example ones that
		/// are not already on the form. The order matters: the split container must exist before
		/// the grid and chart panel go into its panels, and the chart panel must exist before the
		/// header, area and vertical bar are added to it.
		/// </summary>
		void InitializeControls()
		{
			if (SplitContainer == null)
			{
				BorderStyle = BorderStyle.FixedSingle;
				var splitContainer = new SplitContainer();
				// The distance is half the new container's width taken before it is docked, so it
				// reflects the default size rather than this view's size.
				splitContainer.SplitterDistance = splitContainer.Width / 2;
				Controls.Add(splitContainer);
				splitContainer.Dock = DockStyle.Fill;
				// When this view is sited, for example in a designer, the new child is also added
				// to the site's container under this view's name plus a suffix. A
				// SecurityException from that step is ignored, and the child stays in the control
				// tree either way.
				try
				{
					if (Site != null && Site.Container != null)
						Site.Container.Add(splitContainer, Site.Name + "SplitContainer");
				}
				catch (System.Security.SecurityException)
				{ }
			}

			if (TasksTreeGrid == null)
			{
				var tasksTreeGrid = new TasksTreeGrid();
				tasksTreeGrid.BackgroundColor = SystemColors.Window;
				tasksTreeGrid.BorderStyle = BorderStyle.None;
				tasksTreeGrid.ColumnHeadersHeight = 40; // two rows height
				tasksTreeGrid.EnableHeadersVisualStyles = false;
				SplitContainer.Panel1.Controls.Add(tasksTreeGrid);
				tasksTreeGrid.Dock = DockStyle.Fill;
				try
				{
					if (Site != null && Site.Container != null)
						Site.Container.Add(tasksTreeGrid, Site.Name + "TasksTreeGrid");
				}
				catch (System.Security.SecurityException)
				{ }
			}

			// The current-date bar is fetched or created here, ahead of the chart panel, because
			// the panel's height is computed from the bar's height. The bar itself is added only
			// at the end.
			var ganttChartCurrentDateScrollBar = GanttChartCurrentDateScrollBar ?? new GanttChartCurrentDateScrollBar();
			if (GanttChartPanel == null)
			{
				var ganttChartPanel = new GanttChartPanel();
				ganttChartPanel.BackColor = SystemColors.Window;
				SplitContainer.Panel2.Controls.Add(ganttChartPanel);
				ganttChartPanel.Location = Point.Empty;
				// The panel fills Panel2 except for a strip at the bottom whose height matches the
				// current-date bar, and the anchors keep that gap when the container resizes.
				ganttChartPanel.Size = new Size(SplitContainer.Panel2.Width, SplitContainer.Panel2.Height - ganttChartCurrentDateScrollBar.Height);
				ganttChartPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				try
				{
					if (Site != null && Site.Container != null)
						Site.Container.Add(ganttChartPanel, Site.Name + "GanttChartPanel");
				}
				catch (System.Security.SecurityException)
				{ }
			}
			if (GanttChartHeader == null)
			{
				var ganttChartHeader = new GanttChartHeader();
				ganttChartHeader.BackColor = SystemColors.Control;
				GanttChartPanel.Controls.Add(ganttChartHeader);
				ganttChartHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				try
				{
					if (Site != null && Site.Container != null)
						Site.Container.Add(ganttChartHeader, Site.Name + "GanttChartHeader");
				}
				catch (System.Security.SecurityException)
				{ }
			}
			if (GanttChartArea == null)
			{
				var ganttChartArea = new GanttChartArea();
				GanttChartPanel.Controls.Add(ganttChartArea);
				ganttChartArea.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				try
				{
					if (Site != null && Site.Container != null)
						Site.Container.Add(ganttChartArea, Site.Name + "GanttChartArea");
				}
				catch (System.Security.SecurityException)
				{ }
			}
			if (GanttChartVerticalScrollBar == null)
			{
				var ganttChartVerticalScrollBar = new GanttChartVerticalScrollBar();
				GanttChartPanel.Controls.Add(ganttChartVerticalScrollBar);
				// Pinned to the panel's right edge and given the full panel height, with anchors
				// that keep it there on resize.
				ganttChartVerticalScrollBar.Location = new Point(GanttChartPanel.Width - ganttChartVerticalScrollBar.Width, 0);
				ganttChartVerticalScrollBar.Size = new Size(ganttChartVerticalScrollBar.Width, GanttChartPanel.Height);
				ganttChartVerticalScrollBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
				try
				{
					if (Site != null && Site.Container != null)
						Site.Container.Add(ganttChartVerticalScrollBar, Site.Name + "GanttChartVerticalScrollBar");
				}
				catch (System.Security.SecurityException)
				{ }
			}
			if (GanttChartCurrentDateScrollBar == null)
			{
				// The range and step sizes are set only on a newly created bar. A bar found on the
				// form keeps its own Maximum, but its steps are still refreshed whenever HourScale
				// changes.
				ganttChartCurrentDateScrollBar.Maximum = 365 * 2;
				ganttChartCurrentDateScrollBar.SmallChange = GetCurrentDateScrollBarSmallChange();
				// One large step equals seven small steps. For example, Weeks gives 1 and 7, and
				// Years gives 48 and 336.
				ganttChartCurrentDateScrollBar.LargeChange = ganttChartCurrentDateScrollBar.SmallChange * 7;
				SplitContainer.Panel2.Controls.Add(ganttChartCurrentDateScrollBar);
				ganttChartCurrentDateScrollBar.Location = new Point(0, SplitContainer.Panel2.Height - ganttChartCurrentDateScrollBar.Height);
				ganttChartCurrentDateScrollBar.Size = new Size(SplitContainer.Panel2.Width, ganttChartCurrentDateScrollBar.Height);
				ganttChartCurrentDateScrollBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				try
				{
					if (Site != null && Site.Container != null)
						Site.Container.Add(ganttChartCurrentDateScrollBar, Site.Name + "GanttChartCurrentDateScrollBar");
				}
				catch (System.Security.SecurityException)
				{ }
			}
		}

		[DefaultValue(null)]
		[Browsable(false)]
		public virtual SplitContainer SplitContainer
		{
			get
			{
				// Takes the first SplitContainer among the direct children and caches it. The
				// search repeats on each call only while nothing has been found, and once a
				// control is cached it is not looked up again.
				if (splitContainer == null)
					foreach (Control control in Controls)
						if (control is SplitContainer)
						{
							splitContainer = control as SplitContainer;
							break;
						}
				return splitContainer;
			}
		}

		[DefaultValue(null)]
		[Browsable(false)]
		public virtual TasksTreeGrid TasksTreeGrid
		{
			get
			{
				// Searches only Panel1, so the result is null until a split container exists.
				if (tasksTreeGrid == null && SplitContainer != null)
					foreach (Control control in SplitContainer.Panel1.Controls)
						if (control is TasksTreeGrid)
						{
							tasksTreeGrid = control as TasksTreeGrid;
							break;
						}
				return tasksTreeGrid;
			}
		}

		[DefaultValue(null)]
		[Browsable(false)]
		public virtual GanttChartPanel GanttChartPanel
		{
			get
			{
				// The header, chart area and vertical scroll bar lookups depend on this panel and
				// return null while it is missing.
				if (ganttChartPanel == null && SplitContainer != null)
					foreach (Control control in SplitContainer.Panel2.Controls)
						if (control is GanttChartPanel)
						{
							ganttChartPanel = control as GanttChartPanel;
							break;
						}
				return ganttChartPanel;
			}
		}

		[DefaultValue(null)]
		[Browsable(false)]
		public virtual GanttChartHeader GanttChartHeader
		{
			get
			{
				if (ganttChartHeader == null && GanttChartPanel != null)
					foreach (Control control in GanttChartPanel.Controls)
						if (control is GanttChartHeader)
						{
							ganttChartHeader = control as GanttChartHeader;
							break;
						}
				return ganttChartHeader;
			}
		}

		[DefaultValue(null)]
		[Browsable(false)]
		public virtual GanttChartArea GanttChartArea
		{
			get
			{
				if (ganttChartArea == null && GanttChartPanel != null)
					foreach (Control control in GanttChartPanel.Controls)
						if (control is GanttChartArea)
						{
							ganttChartArea = control as GanttChartArea;
							break;
						}
				return ganttChartArea;
			}
		}

		[DefaultValue(null)]
		[Browsable(false)]
		public virtual GanttChartVerticalScrollBar GanttChartVerticalScrollBar
		{
			get
			{
				if (ganttChartVerticalScrollBar == null && GanttChartPanel != null)
					foreach (Control control in GanttChartPanel.Controls)
						if (control is GanttChartVerticalScrollBar)
						{
							ganttChartVerticalScrollBar = control as GanttChartVerticalScrollBar;
							break;
						}
				return ganttChartVerticalScrollBar;
			}
		}

		[DefaultValue(null)]
		[Browsable(false)]
		public virtual GanttChartCurrentDateScrollBar GanttChartCurrentDateScrollBar
		{
			get
			{
				// Searches Panel2 directly, not the chart panel, because InitializeControls places
				// this bar beside the chart panel.
				if (ganttChartCurrentDateScrollBar == null && SplitContainer != null)
					foreach (Control control in SplitContainer.Panel2.Controls)
						if (control is GanttChartCurrentDateScrollBar)
						{
							ganttChartCurrentDateScrollBar = control as GanttChartCurrentDateScrollBar;
							break;
						}
				return ganttChartCurrentDateScrollBar;
			}
		}

		[DefaultValue(null)]
		[Browsable(false)]
		public virtual ToolTip TootTip
		{
			// Returns the toolTip field as it is and never creates one.
			get { return toolTip; }
		}

		[Category("Behavior")]
		[Description("Specifies the index of the data grid column that should be displayed as a tree (should be set before loading columns and/or rows)")]
		[DefaultValue(0)]
		public virtual int TreeColumnIndex
		{
			get { return treeColumnIndex; }
			// If the grid is not found yet, the value stays in the field and LoadControls hands it
			// to the grid later.
			set
			{
				if (value == TreeColumnIndex)
					return;
				treeColumnIndex = value;
				if (TasksTreeGrid != null)
					TasksTreeGrid.TreeColumnIndex = TreeColumnIndex;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("TreeColumnIndex"));
			}
		}

		[Browsable(false)]
		public virtual Schedule Schedule
		{
			get { return schedule; }
			// Dependent tasks are checked against the new schedule and the cache is cleared before
			// the rebuild, so the layout is not computed from values cached under the old
			// schedule.
			set
			{
				if (value == Schedule)
					return;
				schedule = value;
				CheckDependentTasks();
				ClearCache();
				Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Schedule"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies the scale type that is used to display the Gantt Chart user interface")]
		[DefaultValue(ScaleType.Weeks)]
		public virtual ScaleType ScaleType
		{
			get { return scaleType; }
			set
			{
				if (value == ScaleType)
					return;
				scaleType = value;
				// Each scale maps to a fixed pixel width per hour. The HourScale setter then
				// updates the scroll steps and rebuilds. If the mapped width equals the current
				// one, nothing is rebuilt. An enum value not listed keeps the current HourScale.
				// Setting HourScale directly afterwards does not change ScaleType.
				switch (ScaleType)
				{
					case ScaleType.Days:
						HourScale = 20;
						break;
					case ScaleType.Weeks:
						HourScale = 3;
						break;
					case ScaleType.Months:
						HourScale = 0.75f;
						break;
					case ScaleType.Quarters:
						HourScale = 0.25f;
						break;
					case ScaleType.Years:
						HourScale = 0.0625f;
						break;
				}
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("ScaleType"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies the width (in pixels) of an hour time interval in the Gantt Chart user interface")]
		[DefaultValue(3f)]
		public virtual float HourScale
		{
			get { return hourScale; }
			// The equality check comes before validation, so passing the current value always
			// returns quietly. Any other value of zero or less throws.
			set
			{
				if (value == HourScale)
					return;
				if (value <= 0)
					throw new ArgumentOutOfRangeException("HourScale");
				hourScale = value;
				if (GanttChartCurrentDateScrollBar != null)
				{
					GanttChartCurrentDateScrollBar.SmallChange = GetCurrentDateScrollBarSmallChange();
					GanttChartCurrentDateScrollBar.LargeChange = GanttChartCurrentDateScrollBar.SmallChange * 7;
				}
				Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("HourScale"));
			}
		}

		[Browsable(false)]
		[DefaultValue(null)]
		public virtual DateTimeFormatDelegate MajorScaleDateFormatDelegate 
		{ 
			get { return majorScaleDateFormatDelegate; } 
			// A new formatter triggers a Repaint, not a Rebuild.
			set 
			{ 
				if (value == MajorScaleDateFormatDelegate)
					return;
				majorScaleDateFormatDelegate = value;
				Repaint();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("MajorScaleDateFormatDelegate"));
			} 
		}

		[Browsable(false)]
		[DefaultValue(null)]
		public virtual DateTimeFormatDelegate MinorScaleDateFormatDelegate
		{
			get { return minorScaleDateFormatDelegate; }
			set
			{
				if (value == MinorScaleDateFormatDelegate)
					return;
				minorScaleDateFormatDelegate = value;
				Repaint();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("MinorScaleDateFormatDelegate"));
			}
		}

		[Browsable(false)]
		[DefaultValue(null)]
		public virtual DoubleFormatDelegate CriticalRemainingsFormatDelegate 
		{ 
			get { return criticalRemainingsFormatDelegate; } 
			set 
			{
				if (value == CriticalRemainingsFormatDelegate)
					return;
				criticalRemainingsFormatDelegate = value;
				Repaint();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("CriticalRemainingsFormatDelegate"));
			}
		}

		[Browsable(false)]
		[DefaultValue(5f)]
		public virtual float ExtraWidth
		{
			get { return extraWidth; }
			// Zero is allowed and negative values throw. A change triggers a Rebuild.
			set
			{
				if (value == ExtraWidth)
					return;
				if (value < 0)
					throw new ArgumentOutOfRangeException("ExtraWidth");
				extraWidth = value;
				Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("ExtraWidth"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies whether the task rectangle height is fixed, based on the default row height, in the Gantt Chart user interface.")]
		[DefaultValue(true)]
		public virtual bool RectangleFixedHeight
		{
			get { return rectangleFixedHeight; }
			set
			{
				if (value == RectangleFixedHeight)
					return;
				rectangleFixedHeight = value;
				Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("RectangleFixedHeight"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies the percent of the rectangle height from the default row height, in the Gantt Chart user interface.")]
		[DefaultValue(0.5f)]
		public virtual float RectangleHeightPercent
		{
			get { return rectangleHeightPercent; }
			// Accepts 0 through 1 inclusive, and any value outside that range throws before the
			// field is changed.
			set
			{
				if (value == RectangleHeightPercent)
					return;
				if (value < 0 || value > 1)
					throw new ArgumentOutOfRangeException("RectangleHeightPercent");
				rectangleHeightPercent = value;
				Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("RectangleHeightPercent"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies the percent of the completed work height from the rectangle height, in the Gantt Chart user interface.")]
		[DefaultValue(0.3f)]
		public virtual float CompletedWorkHeightPercent
		{
			get { return completedWorkHeightPercent; }
			set
			{
				if (value == CompletedWorkHeightPercent)
					return;
				if (value < 0 || value > 1)
					throw new ArgumentOutOfRangeException("CompletedWorkHeightPercent");
				completedWorkHeightPercent = value;
				Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("CompletedWorkHeightPercent"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies the rectangle radius percent used to draw round corners in the Gantt Chart user interface.")]
		[DefaultValue(0.5f)]
		public virtual float RectangleRadiusPercent
		{
			get { return rectangleRadiusPercent; }
			// Same 0 to 1 range as the height percents, but a change only triggers a Repaint.
			set
			{
				if (value == RectangleRadiusPercent)
					return;
				if (value < 0 || value > 1)
					throw new ArgumentOutOfRangeException("RectangleRadiusPercent");
				rectangleRadiusPercent = value;
				Repaint();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("RectangleRadiusPercent"));
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual DateTime CurrentDate 
		{ 
			// The getter writes back to the field. When nonworking days are hidden and a Schedule
			// is set, the stored date is moved forward one day at a time until
			// Schedule.IsWorkingDay accepts it. For example, if Saturday and Sunday are
			// nonworking, a stored Saturday becomes the following Monday.
			get 
			{
				// adjust for display if value in a nonworking day
				if (!ShowNonworkingDays && Schedule != null)
					while (!Schedule.IsWorkingDay(currentDate))
						currentDate = currentDate.AddDays(1);
				return currentDate;
			}
			set
			{
				// The time of day is dropped before comparing. The comparison uses the adjusted
				// getter value, so setting a nonworking date that differs from the adjusted date
				// is still stored, and a later read moves it forward again.
				value = value.Date;
				if (value == CurrentDate)
					return;
				currentDate = value;
				ResetCurrentDateScroll();
				Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("CurrentDate"));
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DateTime InitialDate
		{
			get { return initialDate; }
			// Unlike CurrentDate, the time of day is kept and no working-day adjustment is made.
			// Both reset the date scroll before rebuilding.
			set
			{
				if (value == InitialDate)
					return;
				initialDate = value;
				ResetCurrentDateScroll();
				Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("InitialDate"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies whether to display the tree grid view of the split container")]
		[DefaultValue(true)]
		public virtual bool ShowTasksTreeGrid
		{
			get { return showTasksTreeGridView; }
			set
			{
				if (value == ShowTasksTreeGrid)
					return;
				showTasksTreeGridView = value;
				if (SplitContainer != null)
					SplitContainer.Panel1Collapsed = !value;
				// A rebuild runs only when the grid is hidden. Showing it again only expands the
				// panel.
				if (!ShowTasksTreeGrid)
					Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("ShowTasksTreeGrid"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies whether to automatically manage showing parent tasks using bold font, and child tasks using regular font")]
		[DefaultValue(true)]
		public virtual bool AutoManageParentTaskFont
		{
			get { return autoManageParentTaskFont; }
			set
			{
				if (value == AutoManageParentTaskFont)
					return;
				autoManageParentTaskFont = value;
				// A change re-evaluates fonts through ResetFonts and does not rebuild the chart.
				ResetFonts();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("AutoManageParentTaskFont"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies whether to display the Gantt Chart view panel of the split container")]
		[DefaultValue(true)]
		public virtual bool ShowGanttChart
		{
			get { return showGanttChart; }
			set
			{
				if (value == ShowGanttChart)
					return;
				showGanttChart = value;
				// Only collapses or expands Panel2, without a rebuild.
				if (SplitContainer != null)
					SplitContainer.Panel2Collapsed = !value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("ShowGanttChart"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies whether to display the baseline bars (planned values) in the Gantt Chart")]
		[DefaultValue(false)]
		public virtual bool ShowPlannedValues
		{
			get { return showPlannedValues; }
			set
			{
				if (value == ShowPlannedValues)
					return;
				showPlannedValues = value;
				Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("ShowPlannedValues"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies whether to display the baseline bars (planned values) for parent tasks in the Gantt Chart")]
		[DefaultValue(false)]
		public virtual bool ShowParentPlannedValues
		{
			get { return showParentPlannedValues; }
			set
			{
				if (value == ShowParentPlannedValues)
					return;
				showParentPlannedValues = value;
				Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("ShowParentPlannedValues"));
			}
		}

		[Browsable(false)]
		[DefaultValue(-2.5f)]
		public virtual float PlannedRectangleVerticalOffset
		{
			get { return plannedRectangleVerticalOffset; }
			// The offset is only applied when drawing, so a change triggers a Repaint.
			set
			{
				if (value == PlannedRectangleVerticalOffset)
					return;
				plannedRectangleVerticalOffset = value;
				Repaint();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("PlannedRectangleVerticalOffset"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies whether to display nonworking daytime in the Gantt Chart")]
		[DefaultValue(false)]
		public virtual bool ShowNonworkingDaytime
		{
			get { return showNonworkingDaytime; }
			set
			{
				if (value == ShowNonworkingDaytime)
					return;
				showNonworkingDaytime = value;
				// Resets the date scroll and then rebuilds. ShowNonworkingDays below runs the same
				// two steps in the opposite order.
				ResetCurrentDateScroll();
				Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("ShowNonworkingDaytime"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies whether to display non working days in the Gantt Chart")]
		[DefaultValue(true)]
		public virtual bool ShowNonworkingDays
		{
			get { return showNonworkingDays; }
			set
			{
				if (value == ShowNonworkingDays)
					return;
				// This flag also controls whether the CurrentDate getter skips forward to a
				// working day.
				showNonworkingDays = value;
				Rebuild();
				ResetCurrentDateScroll();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("ShowNonworkingDays"));
			}
		}

		[Category("Appearance")]
		[Description("Specifies whether to display completed work marked area in the Gantt Chart")]
		[DefaultValue(true)]
		public virtual bool ShowCompletedWork
		{
			get { return showCompletedWork; }
			set
			{
				if (value == ShowCompletedWork)
					return;
				showCompletedWork = value;
				// A change rebuilds the chart, like the other Show settings that affect the bars.
				Rebuild();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("ShowCompletedWork"));
			}
		}
	}
}
