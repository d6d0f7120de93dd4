/*
 * Holds the Gantt chart control's state, its change events and its drawing helpers. The state
 * covers option defaults, data member names, default pens and brushes, cached child controls and
 * components, the layout a rebuild fills, and drag state. Drawing and hit tests read that layout
 * under syncRoot. The constructor creates the components. The Load event then starts a one-tick
 * timer that loads the inner controls, and printing emits pages one by one from
 * currentPrintingPage. The helpers round dates to hours, days, weeks, months, quarters or years,
 * pick per-day brushes and build the rounded paths for bars and dependency lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Threading;
using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary
{
	public partial class GanttChartView : UserControl, INotifyPropertyChanged
	{
		#region Fields

		// Each field starts at the value of its property's DefaultValue attribute.
		private bool showAssignments = true;
		private bool showBarTexts = true;
		private bool showLeftTexts = true;
		private bool showTopTexts = true;
		private bool showBottomTexts = true;
		private bool showTaskRowIndexes = true;
		private bool showDependencies = true;
		private bool showRowStyleBackground = true;
		private bool highlightCriticalTasks = false;
		private bool showCriticalRemainings = false;
		private bool showToolTips = true;
		private bool showGanttIconImages = true;
		private bool showMarkers = true;
		private bool selectTaskOnGanttChartClick = true;
		private bool allowTreeUpdate = true;
		private bool allowGanttUpdateStart = true;
		private bool allowGanttUpdateWork = true;
		private bool allowGanttUpdateCompletedWork = true;
		private bool allowGanttManageMarkers = true;
		private bool allowGanttUpdateMarkerPositions = true;
		private bool allowGanttUpdateMarkerPositionBefore = false;
		private bool allowGanttUpdateMarkerPositionAfter = false;
		private bool allowUpdateParentTasks = false;
		private bool autoManageParentTasks = true;
		private bool autoManagePredecessors = true;
		private bool autoManageTasks = true;
		private bool autoManageDependentTasks = true;
		private bool showParentTaskAssignments = false;
		private bool allowGanttUpdateDependencies = true;
		private bool allowGanttManageInterruptions = true;
		private bool allowGanttManageAssignments = true;
		private bool autoManageParentTaskFont = true;
		private bool showTasksTreeGridView = true;
		private bool showGanttChart = true;
		private bool showPlannedValues = false;
		private bool showParentPlannedValues = false;
		private bool showNonworkingDaytime = false;
		private bool showNonworkingDays = true;
		private bool showCompletedWork = true;
		private bool rectangleFixedHeight = true;
		private bool useAsynchronousOperations = true;
		private UpdateScaleType updateScaleType = UpdateScaleType.VisibleScale;
		private ScaleType scaleType = ScaleType.Weeks;
		private float hourScale = 3f;
		private float extraWidth = 5f;
		private float rectangleHeightPercent = 0.5f;
		private float completedWorkHeightPercent = 0.3f;
		private float rectangleRadiusPercent = 0.5f;
		private float plannedRectangleVerticalOffset = -2.5f;
		private int treeColumnIndex = 0;
		private Schedule schedule = Schedule.Default;
		private DateTime currentDate;
		private DateTime initialDate;
		private object dataSource;
		/// <summary>
		/// The list that rows are read from; GetTaskBounds passes it with a row index to
		/// Task.GetDataItem to find the row's data item.
		/// </summary>
		private IList data;
		private string dataMember = string.Empty;
		private string indentLevelMember = string.Empty;
		private string treeImageIndexMember = string.Empty;
		private string isExpandedMember = string.Empty;
		private string toolTipMember = string.Empty;
		private string isVisibleMember = string.Empty;
		private string startMember = string.Empty;
		private string plannedStartMember = string.Empty;
		private string workMember = string.Empty;
		private string plannedWorkMember = string.Empty;
		private string completedWorkMember = string.Empty;
		private string plannedCompletedWorkMember = string.Empty;
		private string resourcesMember = string.Empty;
		private string barTextMember = string.Empty;
		private string leftTextMember = string.Empty;
		private string topTextMember = string.Empty;
		private string bottomTextMember = string.Empty;
		private string predecessorsMember = string.Empty;
		private string interruptionsMember = string.Empty;
		private string plannedInterruptionsMember = string.Empty;
		private string parentPenMember = string.Empty;
		private string penMember = string.Empty;
		private string plannedPenMember = string.Empty;
		private string interruptionPenMember = string.Empty;
		private string plannedInterruptionPenMember = string.Empty;
		private string parentWorkBrushMember = string.Empty;
		private string workBrushMember = string.Empty;
		private string plannedWorkBrushMember = string.Empty;
		private string interruptionBrushMember = string.Empty;
		private string plannedInterruptionBrushMember = string.Empty;
		private string completedWorkBrushMember = string.Empty;
		private string plannedCompletedWorkBrushMember = string.Empty;
		private string assignmentsBrushMember = string.Empty;
		private string assignmentsFontMember = string.Empty;
		private string barTextsBrushMember = string.Empty;
		private string barTextsFontMember = string.Empty;
		private string leftTextsBrushMember = string.Empty;
		private string leftTextsFontMember = string.Empty;
		private string topTextsBrushMember = string.Empty;
		private string topTextsFontMember = string.Empty;
		private string bottomTextsBrushMember = string.Empty;
		private string bottomTextsFontMember = string.Empty;
		private string criticalRemainingsTextBrushMember = string.Empty;
		private string criticalRemainingsTextFontMember = string.Empty;
		private string ganttImageIndexMember = string.Empty;
		private string markersMember = string.Empty;
		private DateTimeFormatDelegate majorScaleDateFormatDelegate;
		private DateTimeFormatDelegate minorScaleDateFormatDelegate;
		private DoubleFormatDelegate criticalRemainingsFormatDelegate;
		private ImageList treeImageList;
		private ImageList ganttImageList;
		private ImageList markersImageList;
		private List<double> availableInterruptionTypes = new List<double>();
		private List<string> availableResources = new List<string>();
		/// <summary>
		/// GetBrush reads per-day brushes through DateBrushes and DayOfWeekBrushes, looking them up
		/// by the date part and the weekday of a time.
		/// </summary>
		private Dictionary<DayOfWeek, Brush> dayOfWeekBrushes = new Dictionary<DayOfWeek, Brush>();
		private Dictionary<DateTime, Brush> dateBrushes = new Dictionary<DateTime, Brush>();

		// Drawing dereferences these, so none of them starts as null. The text fonts and brushes
		// may stay null: drawing then falls back to the area's font and colour.
		private Brush nonworkingTimeBrush = new HatchBrush(HatchStyle.Percent25, SystemColors.Control, Color.Transparent);
		private Pen periodLinePen = new Pen(new HatchBrush(HatchStyle.Percent50, SystemColors.ControlDark, Color.Transparent));
		private Pen nowLinePen = new Pen(new HatchBrush(HatchStyle.Percent50, SystemColors.ControlDarkDark, Color.Transparent));
		private Pen defaultParentPen = new Pen(Color.Black);
		private Pen defaultPen = new Pen(Color.Navy);
		private Pen defaultPlannedPen = new Pen(Color.DimGray);
		private Pen criticalPen = new Pen(Color.DarkRed);
		private Pen defaultInterruptionPen = new Pen(Color.Navy);
		private Pen defaultPlannedInterruptionPen = new Pen(Color.DimGray);
		private Brush defaultParentWorkBrush = new SolidBrush(Color.Black);
		private Brush defaultWorkBrush = new SolidBrush(Color.LightSteelBlue);
		private Brush defaultPlannedWorkBrush = new SolidBrush(Color.Gainsboro);
		private Brush criticalWorkBrush = new SolidBrush(Color.LightCoral);
		private Brush criticalRemainingBrush = new HatchBrush(HatchStyle.Percent50, Color.LightCoral, Color.Transparent);
		private Brush defaultInterruptionBrush = new HatchBrush(HatchStyle.Percent50, Color.LightSteelBlue, Color.Transparent);
		private Brush defaultPlannedInterruptionBrush = new HatchBrush(HatchStyle.Percent50, Color.Gainsboro, Color.Transparent);
		private Brush defaultCompletedWorkBrush = new SolidBrush(Color.Navy);
		private Brush defaultPlannedCompletedWorkBrush = new SolidBrush(Color.DimGray);
		private Brush defaultAssignmentsBrush;
		private Font defaultAssignmentsFont;
		private Brush defaultBarTextsBrush;
		private Font defaultBarTextsFont;
		private Brush defaultLeftTextsBrush;
		private Font defaultLeftTextsFont;
		private Brush defaultTopTextsBrush;
		private Font defaultTopTextsFont;
		private Brush defaultBottomTextsBrush;
		private Font defaultBottomTextsFont;
		private Brush defaultCriticalRemainingsTextBrush;
		private Font defaultCriticalRemainingsTextFont;

		// Child controls, cached once found.
		private SplitContainer splitContainer;
		private TasksTreeGrid tasksTreeGrid;
		private GanttChartPanel ganttChartPanel;
		private GanttChartHeader ganttChartHeader;
		private GanttChartArea ganttChartArea;
		private GanttChartVerticalScrollBar ganttChartVerticalScrollBar;
		private GanttChartCurrentDateScrollBar ganttChartCurrentDateScrollBar;

		// Components.
		private IContainer components;
		/// <summary>
		/// rebuildTimer, loadControlsTimer and resetFontsTimer are given a 1 ms interval in
		/// InitializeComponent. Their work therefore runs on a later turn of the UI message loop
		/// instead of inside the call that starts them.
		/// </summary>
		private System.Windows.Forms.Timer rebuildTimer;
		private System.Windows.Forms.Timer loadControlsTimer;
		private System.Windows.Forms.Timer resetFontsTimer;
		private System.Windows.Forms.Timer mouseLeaveTimer;
		/// <summary>
		/// DoWork runs on a thread-pool thread, while painting and hit tests run on the UI thread,
		/// so both sides meet only through the syncRoot lock.
		/// </summary>
		private BackgroundWorker rebuildBackgroundWorker;
		private ToolTip toolTip;
		/// <summary>
		/// printDialog, printPreviewDialog and pageSetupDialog share this one document, so page
		/// settings chosen in the setup dialog also apply to printing and preview.
		/// </summary>
		private PrintDocument printDocument;
		private PrintDialog printDialog;
		private PrintPreviewDialog printPreviewDialog;
		private PageSetupDialog pageSetupDialog;

		// Layout, built by RebuildCore and read by drawing and hit tests, all under syncRoot.
		private object syncRoot = new object();
		private SortedDictionary<DateTime, float> dateHourPositions = new SortedDictionary<DateTime, float>();
		private List<DateTime> showingHours = new List<DateTime>();
		private List<DateTime> nonworkingHours = new List<DateTime>();
		// Only cleared and added to, so the rectangle dictionaries enumerate in layout order.
		private Dictionary<Rectangle, Task> workRectangles = new Dictionary<Rectangle, Task>();
		private Dictionary<Rectangle, Task> plannedWorkRectangles = new Dictionary<Rectangle, Task>();
		private Dictionary<Rectangle, Task> interruptionRectangles = new Dictionary<Rectangle, Task>();
		private Dictionary<Rectangle, Task> plannedInterruptionRectangles = new Dictionary<Rectangle, Task>();
		private Dictionary<Rectangle, Task> completedWorkRectangles = new Dictionary<Rectangle, Task>();
		private Dictionary<Rectangle, Task> plannedCompletedWorkRectangles = new Dictionary<Rectangle, Task>();
		private Dictionary<Rectangle, Task> criticalRemainingRectangles = new Dictionary<Rectangle, Task>();
		// Task and predecessor task, highlight flag, row and predecessor row; dependency type and pen.
		private Dictionary<Rectangle, KeyValuePair<KeyValuePair<Task, KeyValuePair<bool, KeyValuePair<int, int>>>, KeyValuePair<DependencyType, Pen>>> dependencyLines = new Dictionary<Rectangle, KeyValuePair<KeyValuePair<Task, KeyValuePair<bool, KeyValuePair<int, int>>>, KeyValuePair<DependencyType, Pen>>>();
		/// <summary>
		/// Maps the point where an image is drawn to the image's index.
		/// </summary>
		private Dictionary<Point, int> ganttImages = new Dictionary<Point, int>();
		// Task, marker position and marker image index.
		private Dictionary<Point, KeyValuePair<Task, KeyValuePair<double, int>>> markerImages = new Dictionary<Point, KeyValuePair<Task, KeyValuePair<double, int>>>();
		// Font and brush; string format and text.
		private Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>> criticalRemainingStrings = new Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>>();
		private Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>> resourcesStrings = new Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>>();
		private Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>> barTextStrings = new Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>>();
		private Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>> leftTextStrings = new Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>>();
		private Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>> topTextStrings = new Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>>();
		private Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>> bottomTextStrings = new Dictionary<Point, KeyValuePair<KeyValuePair<Font, Brush>, KeyValuePair<StringFormat, string>>>();
		// Tasks read from the data, by row index.
		private SortedDictionary<int, Task> cache = new SortedDictionary<int, Task>();
		private SortedDictionary<int, Task> dependencyCache = new SortedDictionary<int, Task>();
		private SortedDictionary<int, Task> workCache = new SortedDictionary<int, Task>();

		// State.
		private bool duringRebuild;
		private bool inProcessGanttChartVerticalScrollBar;
		private int scrollPos;
		private int scrollPosInc;
		private int scrollPosDec;
		private List<int> resetFontsRowIndexes = new List<int>();
		private string lastToolTip;
		/// <summary>
		/// int.MinValue marks that no tool tip position has been recorded yet, since no mouse
		/// coordinate takes that value.
		/// </summary>
		private int lastToolTipX = int.MinValue;
		private int lastToolTipY = int.MinValue;
		/// <summary>
		/// printDocument_PrintPage prints the page with this index and then advances it by one.
		/// </summary>
		private int currentPrintingPage;
		/// <summary>
		/// -1 and NaN mark that no right click on a task has been recorded.
		/// </summary>
		private int lastRightClickTaskIndex = -1;
		private double lastRightClickDesiredPosition = double.NaN;

		// Drag state, at its idle values between drags.
		private DragType dragType = DragType.None;
		private int dragTaskIndex = -1;
		private int dragX = int.MinValue;
		private DateTime initialDragStart = DateTime.MinValue;
		private DateTime dragStart = DateTime.MinValue;
		private int dragLastPredecessorSet = -1;
		private DateTime startLastPredecessorSet = DateTime.MinValue;
		private Dictionary<int, DateTime> startLastPredecessorSets = new Dictionary<int, DateTime>();
		private int dragLastPX = -1;
		private int dragLastPY = -1;
		private double dragPosition = double.NaN;
		private int dragMarkerIndex = -1;
		/// <summary>
		/// Compared with dragDropVerticalScrollMilliseconds so that a drag scrolls vertically at
		/// most one step per interval.
		/// </summary>
		private DateTime lastDragOverTime = DateTime.MinValue;

		/// <summary>
		/// The width in pixels after a bar's end where a right click offers the resources menu.
		/// </summary>
		private const int resourcesSpace = 80;
		/// <summary>
		/// The share of the area's width or height near each edge where dragging scrolls.
		/// </summary>
		private const float dragDropScrollDistancePercent = 0.05f;
		/// <summary>
		/// The least time between two vertical scroll steps while dragging.
		/// </summary>
		private const int dragDropVerticalScrollMilliseconds = 100;

		/// <summary>
		/// What a drag on the chart area changes.
		/// </summary>
		private enum DragType
		{
			None,
			Task,
			Work,
			CompletedWork,
			Marker
		}

		#endregion

		/// <summary>
		/// InitializeComponent must run first, because it creates the timers, the worker and the
		/// print objects that the rest of the control uses. ResetCurrentDate runs only after they
		/// exist.
		/// </summary>
		public GanttChartView()
		{
			InitializeComponent();
			ResetCurrentDate();
		}

		/// <summary>
		/// Load only starts a 1 ms timer, so the inner controls are loaded after Load has returned,
		/// on a later message.
		/// </summary>
		private void GanttChartView_Load(object sender, EventArgs e)
		{
			loadControlsTimer.Start();
		}

		private void loadControlsTimer_Tick(object sender, EventArgs e)
		{
			// Stopped first so that loading runs once.
			loadControlsTimer.Stop();
			// OnInnerControlsLoaded is raised only after LoadControls has returned, so its
			// handlers see the loaded controls.
			LoadControls();
			OnInnerControlsLoaded();
		}

		private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
		{
			// Prints the pages one by one, tree grid pages first, within the page margins.
			PrintPage(currentPrintingPage, e.Graphics, e.MarginBounds);
			currentPrintingPage++;
			// The page count is recomputed from the margin size on every page. With three pages
			// the calls print pages 0, 1 and 2, and the third call sets HasMorePages to false
			// because 3 < 3 fails.
			e.HasMorePages = currentPrintingPage < GetPrintablePagesCount(e.MarginBounds.Size);
		}

		#region Events

		/// <summary>
		/// The INotifyPropertyChanged event, through which data binding can observe the control's
		/// properties.
		/// </summary>
		[Category("Behavior")]
		[Description("Occurs when a property of the control is changed")]
		public event PropertyChangedEventHandler PropertyChanged;

		[Category("Data")]
		[Description("Occurs when the data source of the control is changed")]
		public virtual event EventHandler DataSourceChanged;

		/// <summary>
		/// Raises the event with EventArgs.Empty when at least one handler is attached, and does
		/// nothing when none is. The change raisers below follow the same pattern. They are
		/// virtual, so a derived class can override one and call the base to keep raising the
		/// event.
		/// </summary>
		protected virtual void OnDataSourceChanged()
		{
			if (this.DataSourceChanged != null)
			{
				this.DataSourceChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the data member of the control is changed")]
		public virtual event EventHandler DataMemberChanged;

		protected virtual void OnDataMemberChanged()
		{
			if (this.DataMemberChanged != null)
			{
				this.DataMemberChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Each member event below pairs with the string field of the same name above. The events
		/// carry no data, so handlers read the new value back from the control.
		/// </summary>
		[Category("Data")]
		[Description("Occurs when the indent level member of the control is changed")]
		public virtual event EventHandler IndentLevelMemberChanged;

		protected virtual void OnIndentLevelMemberChanged()
		{
			if (this.IndentLevelMemberChanged != null)
			{
				this.IndentLevelMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the tree image index member of the control is changed")]
		public virtual event EventHandler TreeImageIndexMemberChanged;

		protected virtual void OnTreeImageIndexMemberChanged()
		{
			if (this.TreeImageIndexMemberChanged != null)
			{
				this.TreeImageIndexMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the is expanded member of the control is changed")]
		public virtual event EventHandler IsExpandedMemberChanged;

		protected virtual void OnIsExpandedMemberChanged()
		{
			if (this.IsExpandedMemberChanged != null)
			{
				this.IsExpandedMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the tool tip member of the control is changed")]
		public virtual event EventHandler ToolTipMemberChanged;

		protected virtual void OnToolTipMemberChanged()
		{
			if (this.ToolTipMemberChanged != null)
			{
				this.ToolTipMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the is visible member of the control is changed")]
		public virtual event EventHandler IsVisibleMemberChanged;

		protected virtual void OnIsVisibleMemberChanged()
		{
			if (this.IsVisibleMemberChanged != null)
			{
				this.IsVisibleMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the start member of the control is changed")]
		public virtual event EventHandler StartMemberChanged;

		protected virtual void OnStartMemberChanged()
		{
			if (this.StartMemberChanged != null)
			{
				this.StartMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the planned start member of the control is changed")]
		public virtual event EventHandler PlannedStartMemberChanged;

		protected virtual void OnPlannedStartMemberChanged()
		{
			if (this.PlannedStartMemberChanged != null)
			{
				this.PlannedStartMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the work member of the control is changed")]
		public virtual event EventHandler WorkMemberChanged;

		protected virtual void OnWorkMemberChanged()
		{
			if (this.WorkMemberChanged != null)
			{
				this.WorkMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the planned work member of the control is changed")]
		public virtual event EventHandler PlannedWorkMemberChanged;

		protected virtual void OnPlannedWorkMemberChanged()
		{
			if (this.PlannedWorkMemberChanged != null)
			{
				this.PlannedWorkMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the completed work member of the control is changed")]
		public virtual event EventHandler CompletedWorkMemberChanged;

		protected virtual void OnCompletedWorkMemberChanged()
		{
			if (this.CompletedWorkMemberChanged != null)
			{
				this.CompletedWorkMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the planned completed work member of the control is changed")]
		public virtual event EventHandler PlannedCompletedWorkMemberChanged;

		protected virtual void OnPlannedCompletedWorkMemberChanged()
		{
			if (this.PlannedCompletedWorkMemberChanged != null)
			{
				this.PlannedCompletedWorkMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the resources member of the control is changed")]
		public virtual event EventHandler ResourcesMemberChanged;

		protected virtual void OnResourcesMemberChanged()
		{
			if (this.ResourcesMemberChanged != null)
			{
				this.ResourcesMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the bar text member of the control is changed")]
		public virtual event EventHandler BarTextMemberChanged;

		protected virtual void OnBarTextMemberChanged()
		{
			if (this.BarTextMemberChanged != null)
			{
				this.BarTextMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the left text member of the control is changed")]
		public virtual event EventHandler LeftTextMemberChanged;

		protected virtual void OnLeftTextMemberChanged()
		{
			if (this.LeftTextMemberChanged != null)
			{
				this.LeftTextMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the top text member of the control is changed")]
		public virtual event EventHandler TopTextMemberChanged;

		protected virtual void OnTopTextMemberChanged()
		{
			if (this.TopTextMemberChanged != null)
			{
				this.TopTextMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the bottom text member of the control is changed")]
		public virtual event EventHandler BottomTextMemberChanged;

		protected virtual void OnBottomTextMemberChanged()
		{
			if (this.BottomTextMemberChanged != null)
			{
				this.BottomTextMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the predecessors member of the control is changed")]
		public virtual event EventHandler PredecessorsMemberChanged;

		protected virtual void OnPredecessorsMemberChanged()
		{
			if (this.PredecessorsMemberChanged != null)
			{
				this.PredecessorsMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the interruptions member of the control is changed")]
		public virtual event EventHandler InterruptionsMemberChanged;

		protected virtual void OnInterruptionsMemberChanged()
		{
			if (this.InterruptionsMemberChanged != null)
			{
				this.InterruptionsMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the planned interruptions member of the control is changed")]
		public virtual event EventHandler PlannedInterruptionsMemberChanged;

		protected virtual void OnPlannedInterruptionsMemberChanged()
		{
			if (this.PlannedInterruptionsMemberChanged != null)
			{
				this.PlannedInterruptionsMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the parent pen member of the control is changed")]
		public virtual event EventHandler ParentPenMemberChanged;

		protected virtual void OnParentPenMemberChanged()
		{
			if (this.ParentPenMemberChanged != null)
			{
				this.ParentPenMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the pen member of the control is changed")]
		public virtual event EventHandler PenMemberChanged;

		protected virtual void OnPenMemberChanged()
		{
			if (this.PenMemberChanged != null)
			{
				this.PenMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the planned pen member of the control is changed")]
		public virtual event EventHandler PlannedPenMemberChanged;

		protected virtual void OnPlannedPenMemberChanged()
		{
			if (this.PlannedPenMemberChanged != null)
			{
				this.PlannedPenMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the interruption pen member of the control is changed")]
		public virtual event EventHandler InterruptionPenMemberChanged;

		protected virtual void OnInterruptionPenMemberChanged()
		{
			if (this.InterruptionPenMemberChanged != null)
			{
				this.InterruptionPenMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the planned interruption pen member of the control is changed")]
		public virtual event EventHandler PlannedInterruptionPenMemberChanged;

		protected virtual void OnPlannedInterruptionPenMemberChanged()
		{
			if (this.PlannedInterruptionPenMemberChanged != null)
			{
				this.PlannedInterruptionPenMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the parent work brush member of the control is changed")]
		public virtual event EventHandler ParentWorkBrushMemberChanged;

		protected virtual void OnParentWorkBrushMemberChanged()
		{
			if (this.ParentWorkBrushMemberChanged != null)
			{
				this.ParentWorkBrushMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the work brush member of the control is changed")]
		public virtual event EventHandler WorkBrushMemberChanged;

		protected virtual void OnWorkBrushMemberChanged()
		{
			if (this.WorkBrushMemberChanged != null)
			{
				this.WorkBrushMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the planned work brush member of the control is changed")]
		public virtual event EventHandler PlannedWorkBrushMemberChanged;

		protected virtual void OnPlannedWorkBrushMemberChanged()
		{
			if (this.PlannedWorkBrushMemberChanged != null)
			{
				this.PlannedWorkBrushMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the interruption brush member of the control is changed")]
		public virtual event EventHandler InterruptionBrushMemberChanged;

		protected virtual void OnInterruptionBrushMemberChanged()
		{
			if (this.InterruptionBrushMemberChanged != null)
			{
				this.InterruptionBrushMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the planned interruption brush member of the control is changed")]
		public virtual event EventHandler PlannedInterruptionBrushMemberChanged;

		protected virtual void OnPlannedInterruptionBrushMemberChanged()
		{
			if (this.PlannedInterruptionBrushMemberChanged != null)
			{
				this.PlannedInterruptionBrushMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the completed work brush member of the control is changed")]
		public virtual event EventHandler CompletedWorkBrushMemberChanged;

		protected virtual void OnCompletedWorkBrushMemberChanged()
		{
			if (this.CompletedWorkBrushMemberChanged != null)
			{
				this.CompletedWorkBrushMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the planned completed work brush member of the control is changed")]
		public virtual event EventHandler PlannedCompletedWorkBrushMemberChanged;

		protected virtual void OnPlannedCompletedWorkBrushMemberChanged()
		{
			if (this.PlannedCompletedWorkBrushMemberChanged != null)
			{
				this.PlannedCompletedWorkBrushMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the assignments brush member of the control is changed")]
		public virtual event EventHandler AssignmentsBrushMemberChanged;

		protected virtual void OnAssignmentsBrushMemberChanged()
		{
			if (this.AssignmentsBrushMemberChanged != null)
			{
				this.AssignmentsBrushMemberChanged(this, EventArgs.Empty);
			}
		}

		[Category("Data")]
		[Description("Occurs when the assignments font member of the control is changed")]
		public virtual event EventHandler AssignmentsFontMemberChanged;

		protected virtual void OnAssignmentsFontMemberChanged()
		{
			if (this.AssignmentsFontMemberChanged != null)
			{
				this.AssignmentsFontMemberChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Helpers

		/// <summary>
		/// Truncates to the whole hour and drops the minutes, seconds and ticks: 14:35:20 becomes
		/// 14:00 of the same day. Date and AddHours keep the input's Kind.
		/// </summary>
		private DateTime GetDateHour(DateTime dateTime)
		{
			return dateTime.Date.AddHours(dateTime.Hour);
		}

		/// <summary>
		/// Returns midnight of the same day; a value already at midnight comes back unchanged.
		/// </summary>
		private DateTime GetDay(DateTime dateHour)
		{
			return dateHour.Date;
		}

		/// <summary>
		/// Walks back to the culture's first day of week.
		/// </summary>
		private DateTime GetWeek(DateTime dateHour)
		{
			// The first day of the week comes from the calling thread's culture, so threads with
			// different cultures can give different weeks for one date. With Monday first, a
			// Sunday steps back six days and a Monday not at all. Near DateTime.MinValue a step
			// back can leave the range and throw ArgumentOutOfRangeException.
			DayOfWeek firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			DateTime week = dateHour.Date;
			while (week.DayOfWeek != firstDayOfWeek)
				week = week.AddDays(-1d);
			return week;
		}

		/// <summary>
		/// Built from the year and month only, so the result's Kind is Unspecified whatever the
		/// input's Kind was; GetYear does the same.
		/// </summary>
		private DateTime GetMonth(DateTime dateHour)
		{
			return new DateTime(dateHour.Year, dateHour.Month, 1);
		}

		/// <summary>
		/// Walks back to month 1, 4, 7 or 10.
		/// </summary>
		private DateTime GetQuarter(DateTime dateHour)
		{
			DateTime quarter = GetMonth(dateHour);
			// At most two steps back: May gives 5 % 3 = 2, steps to April where 4 % 3 = 1 and
			// stops, and March steps twice to January.
			while (quarter.Month % 3 != 1)
				quarter = quarter.AddMonths(-1);
			return quarter;
		}

		private DateTime GetYear(DateTime dateHour)
		{
			return new DateTime(dateHour.Year, 1, 1);
		}

		/// <summary>
		/// A brush registered for the exact day wins over one for its weekday, and defaultBrush is
		/// returned when neither exists. Both lookups ignore the time of day. The brush returned
		/// belongs to the dictionary or the caller and is not disposed here.
		/// </summary>
		private Brush GetBrush(DateTime dateTime, Brush defaultBrush)
		{
			if (DateBrushes.ContainsKey(dateTime.Date))
				return DateBrushes[dateTime.Date];
			if (DayOfWeekBrushes.ContainsKey(dateTime.DayOfWeek))
				return DayOfWeekBrushes[dateTime.DayOfWeek];
			return defaultBrush;
		}

		/// <summary>
		/// A rectangle with corners rounded by radius. Throws ArgumentException when the rectangle
		/// is too small for the corners.
		/// </summary>
		private GraphicsPath GetRoundedRectanglePath(float x, float y, float width, float height, float radius)
		{
			// With width 40, height 10 and radius 5 the diameter is 10 and the check passes,
			// giving full half-circle ends. Radius 6 throws, because 10 < 12.
			float diameter = radius * 2;
			if (radius <= 0 || width < diameter || height < diameter)
				throw new ArgumentException("The rectangle is too small for its rounded corners.");
			var path = new GraphicsPath();
			// The arcs run clockwise: top-left from 180 degrees, top-right from 270, bottom-right
			// from 0 and bottom-left from 90, each sweeping 90. AddArc joins consecutive arcs with
			// straight edges, and CloseFigure adds the last edge. The caller owns and disposes the
			// returned path.
			path.AddArc(x, y, diameter, diameter, 180, 90);
			path.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);
			path.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
			path.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// A rounded rectangle that reaches radius further on each side, under the rounded ends of
		/// the bars beside it, so that no gap shows between them.
		/// </summary>
		private GraphicsPath GetExtraRoundedRectanglePath(float x, float y, float width, float height, float radius)
		{
			// With x 100, width 50 and radius 5, the path spans x 95 to 155, 60 wide. The widened
			// width and the unchanged height must still hold two radii, or the inner call throws.
			return GetRoundedRectanglePath(x - radius, y, width + radius * 2, height, radius);
		}

		/// <summary>
		/// A line through the points whose inner corners are rounded by radius. Throws
		/// ArgumentException when a segment is too short for its corners.
		/// </summary>
		private GraphicsPath GetRoundedPath(Point[] points, float radius)
		{
			// Only inner points become rounded corners. With two points the loop does not run and
			// the path is a single straight line.
			if (points.Length < 2 || radius <= 0)
				throw new ArgumentException("A rounded path needs two points and a positive radius.");
			var path = new GraphicsPath();
			PointF last = points[0];
			// For points (0,0), (10,0), (10,10) and radius 3, the first line stops at (7,0). A
			// Bezier whose two control points both sit on the corner bends to (10,3), and the last
			// line runs on to (10,10).
			for (int i = 1; i < points.Length - 1; i++)
			{
				PointF corner = points[i];
				// A segment that touches an end point is cut only at its inner corner and needs
				// room for one radius. A segment between two inner corners is cut at both ends and
				// needs room for two.
				PointF before = GetPointTowards(corner, points[i - 1], radius, i - 1 == 0 ? 1 : 2);
				PointF after = GetPointTowards(corner, points[i + 1], radius, i + 1 == points.Length - 1 ? 1 : 2);
				path.AddLine(last, before);
				path.AddBezier(before, corner, corner, after);
				last = after;
			}
			path.AddLine(last, points[points.Length - 1]);
			return path;
		}

		/// <summary>
		/// The point at distance radius from corner towards target; the segment must hold the
		/// given number of such corner cuts.
		/// </summary>
		private static PointF GetPointTowards(PointF corner, PointF target, float radius, int cuts)
		{
			// Dividing the offset by the length moves exactly radius along the segment: corner
			// (10,0), target (0,0) and radius 3 give (7,0). With a positive radius, a zero-length
			// segment fails the check, so the division never sees a zero length.
			float dx = target.X - corner.X, dy = target.Y - corner.Y;
			float length = (float)Math.Sqrt(dx * dx + dy * dy);
			if (length < radius * cuts)
				throw new ArgumentException("A segment is too short for its rounded corners.");
			return new PointF(corner.X + dx * radius / length, corner.Y + dy * radius / length);
		}

		/// <summary>
		/// Fills the background of each displayed row of the chart with the back colour of the
		/// grid row's own style, where it has one.
		/// </summary>
		private void DrawGanttRows(Graphics graphics, Rectangle clipRectangle, int firstRowIndex, int lastRowIndex)
		{
			// lastRowIndex is inclusive, and the limit keeps the loop within existing rows. First
			// 0, last 10 and RowCount 5 visit rows 0 to 4.
			int lastVisibleRowIndex = Math.Min(lastRowIndex + 1, RowCount);
			for (int i = firstRowIndex; i < lastVisibleRowIndex; i++)
			{
				if (!IsRowVisible(i))
					continue;
				// Uses the tree grid row's own back colour, so a chart row matches the colour set
				// on its grid row. Rows with an odd index and no colour of their own take the
				// grid's alternating colour, and a row with neither stays unpainted.
				Color color = TasksTreeGrid.Rows[i].DefaultCellStyle.BackColor;
				if (color.IsEmpty && i % 2 == 1)
					color = TasksTreeGrid.AlternatingRowsDefaultCellStyle.BackColor;
				if (color.IsEmpty)
					continue;
				// The brush is disposed right after its single fill.
				using (var brush = new SolidBrush(color))
					graphics.FillRectangle(brush, clipRectangle.X, GetPreviousDisplayedRowsHeight(i, firstRowIndex), clipRectangle.Width, GetRowHeight(i));
			}
		}

		/// <summary>
		/// Gets a part of the row's task bar in chart area coordinates: -2 for the whole bar and 0, 1,
		/// ... for its work segments. A part that the row does not show, and part -1, which no
		/// caller reads, have zero width.
		/// </summary>
		protected virtual Rectangle GetTaskBounds(int rowIndex, int partIndex)
		{
			lock (syncRoot)
			{
				// Collects the work rectangles whose task Data is the same object as the row's
				// data item, by reference. They come in the order the rebuild added them, which
				// keeps part indexes stable between calls. A null item matches nothing, so every
				// part is then empty.
				object item = Task.GetDataItem(this, data, rowIndex);
				var parts = new List<Rectangle>();
				foreach (Rectangle rectangle in workRectangles.Keys)
					if (item != null && workRectangles[rectangle].Data == item)
						parts.Add(rectangle);
				if (partIndex >= 0)
					return partIndex < parts.Count ? parts[partIndex] : Rectangle.Empty;
				Rectangle bounds = Rectangle.Empty;
				// For -2 the union spans from the leftmost part to the rightmost, gaps included:
				// parts at x 10 to 30 and 50 to 70 give 10 to 70.
				if (partIndex == -2)
					foreach (Rectangle part in parts)
						bounds = bounds.IsEmpty ? part : Rectangle.Union(bounds, part);
				return bounds;
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			// components holds the timers and the tool tip that were created with it.
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the components and wires their handlers: the worker's DoWork and
		/// RunWorkerCompleted, three 1 ms timer ticks, the print document's BeginPrint and
		/// PrintPage, and the control's Load and Resize. Layout is suspended while the properties
		/// are set and resumed without forcing an immediate layout pass.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.rebuildBackgroundWorker = new System.ComponentModel.BackgroundWorker();
			this.rebuildTimer = new System.Windows.Forms.Timer(this.components);
			this.loadControlsTimer = new System.Windows.Forms.Timer(this.components);
			this.resetFontsTimer = new System.Windows.Forms.Timer(this.components);
			this.mouseLeaveTimer = new System.Windows.Forms.Timer(this.components);
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.printDocument = new System.Drawing.Printing.PrintDocument();
			this.printDialog = new System.Windows.Forms.PrintDialog();
			this.printPreviewDialog = new System.Windows.Forms.PrintPreviewDialog();
			this.pageSetupDialog = new System.Windows.Forms.PageSetupDialog();
			this.SuspendLayout();
			// 
			// rebuildBackgroundWorker
			// 
			this.rebuildBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.rebuildBackgroundWorker_DoWork);
			this.rebuildBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.rebuildBackgroundWorker_RunWorkerCompleted);
			// 
			// rebuildTimer
			// 
			this.rebuildTimer.Interval = 1;
			this.rebuildTimer.Tick += new System.EventHandler(this.rebuildTimer_Tick);
			// 
			// loadControlsTimer
			// 
			this.loadControlsTimer.Interval = 1;
			this.loadControlsTimer.Tick += new System.EventHandler(this.loadControlsTimer_Tick);
			// 
			// resetFontsTimer
			// 
			this.resetFontsTimer.Interval = 1;
			this.resetFontsTimer.Tick += new System.EventHandler(this.resetFontsTimer_Tick);
			// 
			// printDocument
			// 
			this.printDocument.BeginPrint += new System.Drawing.Printing.PrintEventHandler(this.printDocument_BeginPrint);
			this.printDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument_PrintPage);
			// 
			// printDialog
			// 
			this.printDialog.Document = this.printDocument;
			this.printDialog.UseEXDialog = true;
			// 
			// printPreviewDialog
			// 
			this.printPreviewDialog.Document = this.printDocument;
			// 
			// pageSetupDialog
			// 
			this.pageSetupDialog.Document = this.printDocument;
			// 
			// GanttChartView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Name = "GanttChartView";
			this.Size = new System.Drawing.Size(640, 320);
			this.Load += new System.EventHandler(this.GanttChartView_Load);
			this.Resize += new System.EventHandler(this.GanttChartView_Resize);
			this.ResumeLayout(false);
		}
	}
}
