/*
 * Draws a resource load chart: the allocation of each bound task for the resource named by
 * ResourceName is summed per displayed hour and painted as bars against a percent scale beside a
 * time header. DataBind resolves DataSource and DataMember to an IList, Rebind drops cached Task
 * objects, and Rebuild runs RebuildCore either directly or on a BackgroundWorker started by a 1 ms
 * timer. RebuildCore fills shared hour maps, bar rectangles and resource names under syncRoot.
 * RebuildCompleted then lays out the panels, refreshes the resource picker and invalidates, and
 * the four child panels paint from that state. The panels are found or created on a timer tick
 * after Load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Security;
using System.Threading;
using System.Data;

namespace DalvoZa.ProjectDataControlLibrary.ResourceLoad
{
	/// <summary>
	/// Most property setters below return early on an equal value, apply the change, request the
	/// rebuild, rebind or repaint it needs, and only then raise PropertyChanged with the property's
	/// name.
	/// </summary>
	[Designer("System.Windows.Forms.Design.ParentControlDesigner, System.Design", typeof(IDesigner)),
	DalvoZa.Licensing.Version(2),
	LicenseProviderAttribute(typeof(DalvoZa.Licensing.KeyLicFileLicenseProvider)),
	DefaultProperty("DataSource"),
	ComplexBindingProperties("DataSource", "DataMember"),
	DefaultEvent("DataBindingComplete")]
	public class ResourceLoadChartView : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Optional formatters for the top (major) and bottom (minor) header rows; when null,
		/// DrawResourceLoadHeader uses built-in date formats chosen by ScaleType.
		/// </summary>
		private DateTimeFormatDelegate majorScaleDateFormatDelegate;
		private DateTimeFormatDelegate minorScaleDateFormatDelegate;
		/// <summary>
		/// Backing delegates for the custom events below; the add and remove accessors combine into
		/// these fields and remove from them.
		/// </summary>
		private PropertyChangedEventHandler propertyChanged;
		private EventHandler dataSourceChanged;
		private EventHandler dataMemberChanged;
		private EventHandler indentLevelMemberChanged;
		private EventHandler startMemberChanged;
		private EventHandler workMemberChanged;
		private EventHandler completedWorkMemberChanged;
		private EventHandler resourcesMemberChanged;
		private EventHandler interruptionsMemberChanged;
		private EventHandler dataBindingComplete;
		private PaintEventHandler resourceLoadScaleHeaderPostPaint;
		private PaintEventHandler resourceLoadScaleAreaPostPaint;
		private PaintEventHandler resourceLoadChartHeaderPostPaint;
		private PaintEventHandler resourceLoadChartAreaPostPaint;
		private EventHandler innerControlsLoaded;
		/// <summary>
		/// Cached child panels, each filled lazily by its property getter, which scans Controls for
		/// the first control of that type, so a panel added by the designer is picked up as well as
		/// one made by InitializeControls.
		/// </summary>
		private ResourceLoadScaleHeader resourceLoadScaleHeader;
		private ResourceLoadScaleArea resourceLoadScaleArea;
		private ResourceLoadChartHeader resourceLoadChartHeader;
		private ResourceLoadChartArea resourceLoadChartArea;
		private ResourceLoadChartCurrentDateScrollBar resourceLoadChartCurrentDateScrollBar;
		/// <summary>
		/// Resource picker and its caption inside the scale header; ResetResources creates them,
		/// and sets both fields back to null when the picker is hidden.
		/// </summary>
		private ComboBox availableResourcesComboBox;
		private Label availableResourcesLabel;
		/// <summary>
		/// First day shown at the left edge of the chart; the setter stores only its Date part.
		/// </summary>
		private DateTime currentDate;
		/// <summary>
		/// Day at scroll position zero; ResetCurrentDate sets both this and currentDate to the
		/// start of the current week.
		/// </summary>
		private DateTime initialDate;
		/// <summary>
		/// Logical scroll position in days, or in working days when nonworking days are hidden,
		/// which may lie outside the scroll bar's range; scrollPosInc and scrollPosDec hold how far
		/// it lies beyond Maximum or below Minimum.
		/// </summary>
		private int scrollPos;
		private int scrollPosInc;
		private int scrollPosDec;
		private bool showNonworkingDaytime;
		private object dataSource;
		/// <summary>
		/// List resolved by DataBind from DataSource and DataMember; when it is null, RebuildCore
		/// builds the timeline but no bars.
		/// </summary>
		private IList data;
		/// <summary>
		/// List assigned through AvailableResources; when null, the getter falls back to the
		/// currentResources gathered by RebuildCore.
		/// </summary>
		private IEnumerable<string> availableResources;
		private decimal minimumPercentValue;
		/// <summary>
		/// Set while a rebuild runs, synchronously or on the background worker, so that a second
		/// rebuild is not started on top of it.
		/// </summary>
		private bool duringRebuild;
		private IContainer components;
		/// <summary>
		/// RebuildCore runs on this worker when UseAsynchronousOperations is set; rebuildTimer
		/// starts it at a 1 ms interval, so several Rebuild calls made in one pass of the message
		/// loop end in a single run.
		/// </summary>
		private BackgroundWorker rebuildBackgroundWorker;
		private System.Windows.Forms.Timer rebuildTimer;
		/// <summary>
		/// Fires once after Load, so that the child panels are found or created outside the Load
		/// handler.
		/// </summary>
		private System.Windows.Forms.Timer loadControlsTimer;
		private Schedule schedule = Schedule.Default;
		private ScaleType scaleType = ScaleType.Weeks;
		/// <summary>
		/// Width in pixels of one displayed hour; ScaleType presets it, and the scroll step is
		/// derived from it.
		/// </summary>
		private float hourScale = 3f;
		private bool showNonworkingDays = true;
		private bool showCompletedWork = true;
		private bool showAvailableResources = true;
		private bool excludeParentTasks = true;
		/// <summary>
		/// Default paint objects. Nonworking hours use nonworkingTimeBrush unless a DateBrushes or
		/// DayOfWeekBrushes entry matches; working hours are shaded only through those two maps.
		/// </summary>
		private Brush nonworkingTimeBrush = new HatchBrush(HatchStyle.Percent25, SystemColors.Control, Color.Transparent);
		private Dictionary<DayOfWeek, Brush> dayOfWeekBrushes = new Dictionary<DayOfWeek, Brush>();
		private Dictionary<DateTime, Brush> dateBrushes = new Dictionary<DateTime, Brush>();
		private Pen periodLinePen = new Pen(new HatchBrush(HatchStyle.Percent50, SystemColors.ControlDark, Color.Transparent));
		private Pen nowLinePen = new Pen(new HatchBrush(HatchStyle.Percent50, SystemColors.ControlDarkDark, Color.Transparent));
		/// <summary>
		/// Bars: workLoadBrush for the whole load, workOverloadBrush over the part above 100
		/// percent, and completedWorkLoadBrush, drawn last, over the completed share.
		/// </summary>
		private Brush workLoadBrush = new HatchBrush(HatchStyle.Percent50, Color.Blue, Color.LightBlue);
		private Brush workOverloadBrush = new HatchBrush(HatchStyle.Percent50, Color.Red, Color.Pink);
		private Brush completedWorkLoadBrush = new HatchBrush(HatchStyle.Percent50, Color.Black, Color.Transparent);
		/// <summary>
		/// Percent grid lines; the special pen is kept for the 100 percent line.
		/// </summary>
		private Pen intervalLinePen = new Pen(new HatchBrush(HatchStyle.Percent50, SystemColors.ControlDark, Color.Transparent));
		private Pen specialIntervalLinePen = new Pen(new HatchBrush(HatchStyle.Percent50, SystemColors.ControlDarkDark, Color.Transparent));
		private bool useAsynchronousOperations = true;
		private string dataMember = string.Empty;
		private string indentLevelMember = string.Empty;
		private string startMember = string.Empty;
		private string workMember = string.Empty;
		private string completedWorkMember = string.Empty;
		private string resourcesMember = string.Empty;
		private string interruptionsMember = string.Empty;
		private string resourceName = string.Empty;
		/// <summary>
		/// Percent range mapped onto the full height of the scale and chart areas; the setters keep
		/// the minimum below the maximum.
		/// </summary>
		private decimal maximumPercentValue = 150;
		private decimal percentValueInterval = 25;
		/// <summary>
		/// Maps each hour visited by RebuildCore to its x in the chart area. Hidden hours are keys
		/// too but do not advance x, so they share the position of the next shown hour. Because the
		/// map is sorted, lookups walk the hours in time order.
		/// </summary>
		private SortedDictionary<DateTime, float> dateHourPositions = new SortedDictionary<DateTime, float>();
		/// <summary>
		/// Hours actually given a column, in time order; nonworkingHours is the subset drawn with
		/// the nonworking brush.
		/// </summary>
		private List<DateTime> showingHours = new List<DateTime>();
		private List<DateTime> nonworkingHours = new List<DateTime>();
		/// <summary>
		/// Bar rectangles in chart area coordinates, rebuilt by RebuildCore and read by
		/// DrawResourceLoad and the chart area hit test.
		/// </summary>
		private List<RectangleF> workLoadRectangles = new List<RectangleF>();
		private List<RectangleF> workOverloadRectangles = new List<RectangleF>();
		private List<RectangleF> completedWorkLoadRectangles = new List<RectangleF>();
		/// <summary>
		/// Distinct resource names from the bound tasks in first-seen order; they feed
		/// AvailableResources when no list was assigned.
		/// </summary>
		private List<string> currentResources = new List<string>();
		/// <summary>
		/// Task objects by row index, created on demand by GetTask; ClearCache drops all of them,
		/// or shifts entries when rows are added or removed.
		/// </summary>
		private SortedDictionary<int, Task> cache = new SortedDictionary<int, Task>();
		/// <summary>
		/// Guards all the rebuilt state above, because RebuildCore may fill it on the worker thread
		/// while the UI thread paints or hit-tests.
		/// </summary>
		private object syncRoot = new object();

		public ResourceLoadChartView()
		{
			{
				// Use counts as licensed when the caller is this assembly, when LicenseManager
				// validates the GanttChartView type, or outside runtime use, as in the designer; a
				// MethodAccessException leaves it unlicensed.
				bool valid = false;
				if (!valid)
				{
					try
					{
						valid = Assembly.GetCallingAssembly() == typeof(ResourceLoadChartView).Assembly || LicenseManager.IsValid(typeof(GanttChartView)) || LicenseManager.CurrentContext.UsageMode != LicenseUsageMode.Runtime;
					}
					catch (MethodAccessException)
					{
					}
				}
				// An unlicensed use only shows a warning box; construction goes on.
				if (!valid)
					MessageBox.Show(String.Format(Properties.Resources.NotLicensed, typeof(ResourceLoadChartView).FullName, ProductName, CompanyName, Properties.Resources.ContactInformation), String.Format(Properties.Resources.ProductName, CompanyName, ProductName), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			// At runtime the five child panel types are entered into the license provider's
			// licensedTypes table with a null value; the ContainsKey checks keep a second or later
			// view from adding a key that is already there.
			if (LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)
			{
				if (!DalvoZa.Licensing.KeyLicFileLicenseProvider.licensedTypes.ContainsKey(typeof(ResourceLoadScaleHeader)))
					DalvoZa.Licensing.KeyLicFileLicenseProvider.licensedTypes.Add(typeof(ResourceLoadScaleHeader), null);
				if (!DalvoZa.Licensing.KeyLicFileLicenseProvider.licensedTypes.ContainsKey(typeof(ResourceLoadScaleArea)))
					DalvoZa.Licensing.KeyLicFileLicenseProvider.licensedTypes.Add(typeof(ResourceLoadScaleArea), null);
				if (!DalvoZa.Licensing.KeyLicFileLicenseProvider.licensedTypes.ContainsKey(typeof(ResourceLoadChartHeader)))
					DalvoZa.Licensing.KeyLicFileLicenseProvider.licensedTypes.Add(typeof(ResourceLoadChartHeader), null);
				if (!DalvoZa.Licensing.KeyLicFileLicenseProvider.licensedTypes.ContainsKey(typeof(ResourceLoadChartArea)))
					DalvoZa.Licensing.KeyLicFileLicenseProvider.licensedTypes.Add(typeof(ResourceLoadChartArea), null);
				if (!DalvoZa.Licensing.KeyLicFileLicenseProvider.licensedTypes.ContainsKey(typeof(ResourceLoadChartCurrentDateScrollBar)))
					DalvoZa.Licensing.KeyLicFileLicenseProvider.licensedTypes.Add(typeof(ResourceLoadChartCurrentDateScrollBar), null);
			}
			// InitializeComponent must come first: ResetCurrentDate goes through the CurrentDate
			// setter, which calls Rebuild, and with asynchronous operations that restarts
			// rebuildTimer, which exists only after InitializeComponent.
			InitializeComponent();
			ResetCurrentDate();
		}

		/// <summary>
		/// Child setup is left to loadControlsTimer, so it runs on a later message loop tick rather
		/// than inside Load.
		/// </summary>
		private void ResourceLoadChartView_Load(object sender, EventArgs e)
		{
			loadControlsTimer.Start();
		}

		/// <summary>
		/// Stopping the timer first makes the setup run once per start. LoadControls must precede
		/// ResetResources, which needs the scale header, and OnInnerControlsLoaded then fits the
		/// scroll bar and notifies listeners.
		/// </summary>
		private void loadControlsTimer_Tick(object sender, EventArgs e)
		{
			loadControlsTimer.Stop();
			LoadControls();
			ResetResources();
			OnInnerControlsLoaded();
		}

		/// <summary>
		/// Gives each child panel a back reference to this view, hooks its Paint event to the
		/// matching draw method and invalidates it, then requests a rebuild for the new sizes.
		/// </summary>
		protected virtual void LoadControls()
		{
			InitializeControls();

			// current date scroll bar:
			if (ResourceLoadChartCurrentDateScrollBar != null)
			{
				// initialize current date scroll bar
				ResourceLoadChartCurrentDateScrollBar.InternalResourceLoadChartView = this;
				// Scrolling is turned into a new CurrentDate by
				// ResourceLoadChartCurrentDateScrollBar_Scroll.
				ResourceLoadChartCurrentDateScrollBar.Scroll += new ScrollEventHandler(ResourceLoadChartCurrentDateScrollBar_Scroll);

				// set proper heights
				if (ResourceLoadScaleArea != null)
					ResourceLoadScaleArea.Height = ClientSize.Height - ResourceLoadChartCurrentDateScrollBar.Height;
				if (ResourceLoadChartArea != null)
					ResourceLoadChartArea.Height = ClientSize.Height - ResourceLoadChartCurrentDateScrollBar.Height;

				ResourceLoadChartCurrentDateScrollBar.Invalidate();
			}

			if (ResourceLoadScaleHeader != null)
			{
				ResourceLoadScaleHeader.InternalResourceLoadChartView = this;
				ResourceLoadScaleHeader.Paint += new PaintEventHandler(ResourceLoadScaleHeader_Paint);
				ResourceLoadScaleHeader.Invalidate();
			}
			if (ResourceLoadScaleArea != null)
			{
				ResourceLoadScaleArea.InternalResourceLoadChartView = this;
				ResourceLoadScaleArea.Paint += new PaintEventHandler(ResourceLoadScaleArea_Paint);
				ResourceLoadScaleArea.Invalidate();
			}
			if (ResourceLoadChartHeader != null)
			{
				ResourceLoadChartHeader.InternalResourceLoadChartView = this;
				ResourceLoadChartHeader.Paint += new PaintEventHandler(ResourceLoadChartHeader_Paint);
				ResourceLoadChartHeader.Invalidate();
			}
			if (ResourceLoadChartArea != null)
			{
				ResourceLoadChartArea.InternalResourceLoadChartView = this;
				ResourceLoadChartArea.Paint += new PaintEventHandler(ResourceLoadChartArea_Paint);
				ResourceLoadChartArea.Invalidate();
			}

			Rebuild();
		}

		/// <summary>
		/// Scroll units are days, so the small step grows as an hour gets narrower, and it is never
		/// below 1. Examples: HourScale 20 gives round(0.15) = 0, raised to 1; 3 gives 1; 0.75
		/// gives 4; 0.25 gives 12; 0.0625 gives 48.
		/// </summary>
		private int GetCurrentDateScrollBarSmallChange()
		{
			return Math.Max(1, (int)Math.Round(3 / HourScale));
		}

		/// <summary>
		/// Creates only the missing children and places them in a grid: scale header at the top
		/// left, scale area below it, chart header to its right, chart area under the chart header,
		/// and the scroll bar across the bottom. The order matters, because each new panel is sized
		/// from the getters of panels added before it. The scroll bar is made first but added last,
		/// and its default height is reserved in the area heights.
		/// </summary>
		private void InitializeControls()
		{
			ResourceLoadChartCurrentDateScrollBar bottomBar =
				ResourceLoadChartCurrentDateScrollBar != null ? ResourceLoadChartCurrentDateScrollBar : new ResourceLoadChartCurrentDateScrollBar();

			ResourceLoadScaleHeader scaleHeader;
			if (ResourceLoadScaleHeader == null)
			{
				Controls.Add(scaleHeader = new ResourceLoadScaleHeader());
				scaleHeader.Location = new Point(0, 0);
				scaleHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left;
				// In the designer each new child is also added to the site container under a name
				// built from the site's name; a SecurityException leaves the child in Controls but
				// unregistered.
				try
				{
					if (Site != null && Site.Container != null)
						Site.Container.Add(scaleHeader, Site.Name + "ResourceLoadScaleHeader");
				}
				catch (SecurityException) { }
			}
			ResourceLoadScaleArea scaleArea;
			if (ResourceLoadScaleArea == null)
			{
				Controls.Add(scaleArea = new ResourceLoadScaleArea());
				scaleArea.Location = new Point(0, ResourceLoadScaleHeader.Height);
				scaleArea.Height = ClientSize.Height - ResourceLoadScaleHeader.Height - bottomBar.Height;
				scaleArea.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
				try
				{
					if (Site != null && Site.Container != null)
						Site.Container.Add(scaleArea, Site.Name + "ResourceLoadScaleArea");
				}
				catch (SecurityException) { }
			}
			ResourceLoadChartHeader chartHeader;
			if (ResourceLoadChartHeader == null)
			{
				Controls.Add(chartHeader = new ResourceLoadChartHeader());
				chartHeader.Location = new Point(ResourceLoadScaleArea.Width, 0);
				chartHeader.Width = ClientSize.Width - ResourceLoadScaleArea.Width;
				chartHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				try
				{
					if (Site != null && Site.Container != null)
						Site.Container.Add(chartHeader, Site.Name + "ResourceLoadChartHeader");
				}
				catch (SecurityException) { }
			}
			ResourceLoadChartArea chartArea;
			if (ResourceLoadChartArea == null)
			{
				// The control gets a single border only when the chart area is created here.
				this.BorderStyle = BorderStyle.FixedSingle;
				Controls.Add(chartArea = new ResourceLoadChartArea());
				chartArea.Location = new Point(ResourceLoadScaleArea.Width, ResourceLoadChartHeader.Height);
				chartArea.Size = new Size(ClientSize.Width - ResourceLoadScaleArea.Width, ClientSize.Height - ResourceLoadChartHeader.Height - bottomBar.Height);
				chartArea.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				try
				{
					if (Site != null && Site.Container != null)
						Site.Container.Add(chartArea, Site.Name + "ResourceLoadChartArea");
				}
				catch (SecurityException) { }
			}

			// current date scroll bar:
			if (ResourceLoadChartCurrentDateScrollBar == null)
			{
				// The bar spans 730 days from its Minimum; positions beyond that are tracked in
				// scrollPosInc and scrollPosDec. A large step is seven small steps, which is one
				// week at the Weeks scale.
				bottomBar.Maximum = 365 * 2;
				bottomBar.SmallChange = GetCurrentDateScrollBarSmallChange();
				bottomBar.LargeChange = 7 * bottomBar.SmallChange;
				Controls.Add(bottomBar);
				bottomBar.Location = new Point(0, ClientSize.Height - bottomBar.Height);
				bottomBar.Size = new Size(ClientSize.Width, bottomBar.Height);
				bottomBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				try
				{
					if (Site != null && Site.Container != null)
						Site.Container.Add(bottomBar, Site.Name + "ResourceLoadChartCurrentDateScrollBar");
				}
				catch (SecurityException) { }
			}
		}

		/// <summary>
		/// Returns null until a ResourceLoadScaleHeader is among Controls; once found, it stays
		/// cached in the field. The other panel getters below work the same way.
		/// </summary>
		[DefaultValue(null), Browsable(false)]
		public virtual ResourceLoadScaleHeader ResourceLoadScaleHeader
		{
			get
			{
				if (resourceLoadScaleHeader == null)
					foreach (Control control in Controls)
					{
						ResourceLoadScaleHeader header = control as ResourceLoadScaleHeader;
						if (header != null)
						{
							resourceLoadScaleHeader = header;
							break;
						}
					}
				return resourceLoadScaleHeader;
			}
		}

		[DefaultValue(null), Browsable(false)]
		public virtual ComboBox AvailableResourcesComboBox
		{
			// Looks only among the scale header's children; returns null when there is no header
			// or no combo box yet.
			get
			{
				if (ResourceLoadScaleHeader == null)
					return null;
				if (availableResourcesComboBox == null)
					foreach (Control control in ResourceLoadScaleHeader.Controls)
					{
						ComboBox comboBox = control as ComboBox;
						if (comboBox != null)
						{
							availableResourcesComboBox = comboBox;
							break;
						}
					}
				return availableResourcesComboBox;
			}
		}

		[DefaultValue(null), Browsable(false)]
		public virtual Label AvailableResourcesLabel
		{
			// Same lookup as the combo box, for the first Label in the scale header.
			get
			{
				if (ResourceLoadScaleHeader == null)
					return null;
				if (availableResourcesLabel == null)
					foreach (Control control in ResourceLoadScaleHeader.Controls)
					{
						Label label = control as Label;
						if (label != null)
						{
							availableResourcesLabel = label;
							break;
						}
					}
				return availableResourcesLabel;
			}
		}

		[DefaultValue(null), Browsable(false)]
		public virtual ResourceLoadScaleArea ResourceLoadScaleArea
		{
			get
			{
				if (resourceLoadScaleArea == null)
					foreach (Control control in Controls)
					{
						ResourceLoadScaleArea area = control as ResourceLoadScaleArea;
						if (area != null)
						{
							resourceLoadScaleArea = area;
							break;
						}
					}
				return resourceLoadScaleArea;
			}
		}

		[DefaultValue(null), Browsable(false)]
		public virtual ResourceLoadChartHeader ResourceLoadChartHeader
		{
			get
			{
				if (resourceLoadChartHeader == null)
					foreach (Control control in Controls)
					{
						ResourceLoadChartHeader header = control as ResourceLoadChartHeader;
						if (header != null)
						{
							resourceLoadChartHeader = header;
							break;
						}
					}
				return resourceLoadChartHeader;
			}
		}

		[Browsable(false), DefaultValue(null)]
		public virtual ResourceLoadChartArea ResourceLoadChartArea
		{
			get
			{
				if (resourceLoadChartArea == null)
					foreach (Control control in Controls)
					{
						ResourceLoadChartArea area = control as ResourceLoadChartArea;
						if (area != null)
						{
							resourceLoadChartArea = area;
							break;
						}
					}
				return resourceLoadChartArea;
			}
		}

		[DefaultValue(null), Browsable(false)]
		public virtual ResourceLoadChartCurrentDateScrollBar ResourceLoadChartCurrentDateScrollBar
		{
			get
			{
				if (resourceLoadChartCurrentDateScrollBar == null)
					foreach (Control control in Controls)
					{
						ResourceLoadChartCurrentDateScrollBar bar = control as ResourceLoadChartCurrentDateScrollBar;
						if (bar != null)
						{
							resourceLoadChartCurrentDateScrollBar = bar;
							break;
						}
					}
				return resourceLoadChartCurrentDateScrollBar;
			}
		}

		/// <summary>
		/// A new schedule changes which hours are working, so cached tasks are dropped before the
		/// rebuild.
		/// </summary>
		[Browsable(false)]
		public virtual Schedule Schedule
		{
			get
			{
				return schedule;
			}
			set
			{
				if (value == Schedule)
					return;

				schedule = value;
				ClearCache();
				Rebuild();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("Schedule"));
			}
		}

		/// <summary>
		/// Each scale type presets HourScale, whose setter rebuilds. Pixels per day: Days 20 × 24 =
		/// 480, Weeks 72, Months 18, Quarters 6, Years 1.5. If HourScale already holds the preset,
		/// its setter returns early and no rebuild is requested.
		/// </summary>
		[DefaultValue(ScaleType.Weeks), Description("Specifies the scale type that is used to display the Resource Load Chart user interface"), Category("Appearance")]
		public virtual ScaleType ScaleType
		{
			get
			{
				return scaleType;
			}
			set
			{
				if (value == ScaleType)
					return;

				scaleType = value;
				switch (ScaleType)
				{
					case ScaleType.Days:
						HourScale = 20;
						break;
					case ScaleType.Weeks:
						HourScale = 3;
						break;
					case ScaleType.Months:
						HourScale = 3.0f / 4;
						break;
					case ScaleType.Quarters:
						HourScale = 3.0f / 12;
						break;
					case ScaleType.Years:
						HourScale = 3.0f / 48;
						break;
				}
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("ScaleType"));
			}
		}

		[DefaultValue(3.0f), Description("Specifies the width (in pixels) of an hour time interval in the Resource Load Chart user interface"), Category("Appearance")]
		public virtual float HourScale
		{
			get
			{
				return hourScale;
			}
			set
			{
				if (value == HourScale)
					return;
				// Zero or negative widths are rejected, since GetShowingDateTime divides by
				// HourScale and columns are drawn HourScale wide.
				if (value <= 0)
					throw new ArgumentOutOfRangeException("HourScale");

				hourScale = value;
				// Keeps the scroll steps matched to the new hour width.
				if (ResourceLoadChartCurrentDateScrollBar != null)
				{
					ResourceLoadChartCurrentDateScrollBar.SmallChange = GetCurrentDateScrollBarSmallChange();
					ResourceLoadChartCurrentDateScrollBar.LargeChange = 7 * ResourceLoadChartCurrentDateScrollBar.SmallChange;
				}
				Rebuild();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("HourScale"));
			}
		}

		[DefaultValue(null), Browsable(false)]
		public virtual DateTimeFormatDelegate MajorScaleDateFormatDelegate
		{
			get
			{
				return majorScaleDateFormatDelegate;
			}
			set
			{
				if (value == MajorScaleDateFormatDelegate)
					return;

				majorScaleDateFormatDelegate = value;
				// Only the header text depends on the formatter, so a repaint without a rebuild is
				// enough.
				Repaint();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("MajorScaleDateFormatDelegate"));
			}
		}

		[DefaultValue(null), Browsable(false)]
		public virtual DateTimeFormatDelegate MinorScaleDateFormatDelegate
		{
			get
			{
				return minorScaleDateFormatDelegate;
			}
			set
			{
				if (value == MinorScaleDateFormatDelegate)
					return;

				minorScaleDateFormatDelegate = value;
				Repaint();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("MinorScaleDateFormatDelegate"));
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual DateTime CurrentDate
		{
			get
			{
				// With nonworking days hidden, the getter moves the stored date forward to the
				// next working day, changing currentDate itself, so the first shown day is a
				// working day.
				if (!ShowNonworkingDays && Schedule != null)
					while (!Schedule.IsWorkingDay(currentDate))
						currentDate = currentDate.AddDays(1);
				return currentDate;
			}
			set
			{
				// Only the date part is kept. The comparison uses the getter, which may already
				// have moved the stored date past a nonworking day.
				value = value.Date;
				if (value == CurrentDate)
					return;

				currentDate = value;
				// The scroll bar is resynced before the rebuild so that its position matches the
				// new first day.
				ResetCurrentDateScroll();
				Rebuild();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("CurrentDate"));
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DateTime InitialDate
		{
			get
			{
				return initialDate;
			}
			// Changing the origin changes the scroll position of the current date, not the date
			// itself.
			set
			{
				if (value == InitialDate)
					return;

				initialDate = value;
				ResetCurrentDateScroll();
				Rebuild();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("InitialDate"));
			}
		}

		[DefaultValue(false), Description("Specifies whether to display nonworking daytime in the Resource Load Chart"), Category("Appearance")]
		public virtual bool ShowNonworkingDaytime
		{
			get
			{
				return showNonworkingDaytime;
			}
			set
			{
				if (value == ShowNonworkingDaytime)
					return;

				showNonworkingDaytime = value;
				ResetCurrentDateScroll();
				Rebuild();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("ShowNonworkingDaytime"));
			}
		}

		[DefaultValue(true), Description("Specifies whether to display non working days in the Resource Load Chart"), Category("Appearance")]
		public virtual bool ShowNonworkingDays
		{
			get
			{
				return showNonworkingDays;
			}
			set
			{
				if (value == ShowNonworkingDays)
					return;

				// With nonworking days hidden, scroll positions count working days only, so the
				// position is recomputed after the mode changes.
				showNonworkingDays = value;
				Rebuild();
				ResetCurrentDateScroll();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("ShowNonworkingDays"));
			}
		}

		[DefaultValue(true), Description("Specifies whether to display completed work marked area in the Resource Load Chart"), Category("Appearance")]
		public virtual bool ShowCompletedWork
		{
			get
			{
				return showCompletedWork;
			}
			set
			{
				if (value == ShowCompletedWork)
					return;

                showCompletedWork = value;
                Rebuild();
                if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("ShowCompletedWork"));
			}
		}

		[DefaultValue(true), Description("Specifies whether to display available resources in a combo-box in the Resource Scale Header"), Category("Appearance")]
		public virtual bool ShowAvailableResources
		{
			get
			{
				return showAvailableResources;
			}
			set
			{
				if (value == ShowAvailableResources)
					return;

				// Only the resource picker is affected, so no rebuild is requested here.
				showAvailableResources = value;
                ResetResources();
                if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("ShowAvailableResources"));
			}
		}

		[DefaultValue(true), Description("Specifies whether to exclude parent tasks"), Category("Behavior")]
		public virtual bool ExcludeParentTasks
		{
			get
			{
				return excludeParentTasks;
			}
			set
			{
				if (value == ExcludeParentTasks)
					return;

				// Parent rows are skipped both when loads are summed and when resource names are
				// collected.
				excludeParentTasks = value;
				Rebuild();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("ExcludeParentTasks"));
			}
		}

		[DefaultValue(100), Description("Specifies the width of the Resource Scale (left side)"), Category("Appearance")]
		public virtual int ResourceLoadScaleWidth
		{
			get
			{
				// Falls back to 100 until the scale header exists. The setter needs the header and
				// relies on Reset to size the other panels from it.
				return ResourceLoadScaleHeader != null ? ResourceLoadScaleHeader.Width : 100;
			}
			set
			{
				if (value == ResourceLoadScaleWidth)
					return;

				ResourceLoadScaleHeader.Width = value;
				Reset();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("ResourceLoadScaleWidth"));
			}
		}

		[DefaultValue(40), Description("Specifies the height of the Resource Chart Header (top side)"), Category("Appearance")]
		public virtual int ResourceLoadChartHeaderHeight
		{
			get
			{
				// The value lives in the scale header's height; ResetCore copies it to the chart
				// header, so both headers share one height.
				return ResourceLoadScaleHeader != null ? ResourceLoadScaleHeader.Height : 40;
			}
			set
			{
				if (value == ResourceLoadChartHeaderHeight)
					return;

				ResourceLoadScaleHeader.Height = value;
				Reset();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("ResourceLoadChartHeaderHeight"));
			}
		}

		[Browsable(false)]
		public Brush NonworkingTimeBrush
		{
			get
			{
				return nonworkingTimeBrush;
			}
			set
			{
				if (value == NonworkingTimeBrush)
					return;

				nonworkingTimeBrush = value;
				Repaint();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("NonworkingTimeBrush"));
			}
		}

		[Browsable(false)]
		public Dictionary<DayOfWeek, Brush> DayOfWeekBrushes
		{
			// Editable map: GetBrush prefers a DateBrushes entry for the date over a
			// DayOfWeekBrushes entry, and edits show at the next paint.
			get
			{
				return dayOfWeekBrushes;
			}
		}

		[Browsable(false)]
		public Dictionary<DateTime, Brush> DateBrushes
		{
			get
			{
				return dateBrushes;
			}
		}

		[Browsable(false)]
		public Pen PeriodLinePen
		{
			get
			{
				return periodLinePen;
			}
			set
			{
				if (value == PeriodLinePen)
					return;

				periodLinePen = value;
				Repaint();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("PeriodLinePen"));
			}
		}

		[Browsable(false)]
		public Pen NowLinePen
		{
			get
			{
				return nowLinePen;
			}
			set
			{
				if (value == NowLinePen)
					return;

				nowLinePen = value;
				Repaint();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("NowLinePen"));
			}
		}

		[Browsable(false)]
		public Brush WorkLoadBrush
		{
			get
			{
				return workLoadBrush;
			}
			set
			{
				if (value == WorkLoadBrush)
					return;

				workLoadBrush = value;
				Repaint();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("WorkLoadBrush"));
			}
		}

		[Browsable(false)]
		public Brush WorkOverloadBrush
		{
			get
			{
				return workOverloadBrush;
			}
			set
			{
				if (value == WorkOverloadBrush)
					return;

				workOverloadBrush = value;
				Repaint();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("WorkOverloadBrush"));
			}
		}

		[Browsable(false)]
		public Brush CompletedWorkLoadBrush
		{
			get
			{
				return completedWorkLoadBrush;
			}
			set
			{
				if (value == CompletedWorkLoadBrush)
					return;

				completedWorkLoadBrush = value;
				Repaint();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("CompletedWorkLoadBrush"));
			}
		}

		[Browsable(false)]
		public Pen IntervalLinePen
		{
			get
			{
				return intervalLinePen;
			}
			set
			{
				if (value == IntervalLinePen)
					return;

				intervalLinePen = value;
				Repaint();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("IntervalLinePen"));
			}
		}

		[Browsable(false)]
		public Pen SpecialIntervalLinePen
		{
			get
			{
				return specialIntervalLinePen;
			}
			set
			{
				if (value == SpecialIntervalLinePen)
					return;

				specialIntervalLinePen = value;
				Repaint();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("SpecialIntervalLinePen"));
			}
		}

	    [Description("Indicates the source of data for the Resource Load Chart view control"), Category("Data"), RefreshProperties(RefreshProperties.Repaint), DefaultValue(null), AttributeProvider(typeof(IListSource))]
		public virtual object DataSource
		{
			get
			{
				return dataSource;
			}
			set
			{
				if (value == DataSource)
					return;

				// DataBind replaces the bound list and requests a rebuild before DataSourceChanged
				// and PropertyChanged are raised.
				dataSource = value;
				DataBind();
				OnDataSourceChanged();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("DataSource"));
			}
		}

		[Description("Indicates a sub-list of the DataSource to show in the Resource Load Chart view control"), Category("Data"), RefreshProperties(RefreshProperties.Repaint), DefaultValue(""), Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public virtual string DataMember
		{
			get
			{
				return dataMember;
			}
			set
			{
				if (value == DataMember)
					return;

				dataMember = value;
				DataBind();
				OnDataMemberChanged();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("DataMember"));
			}
		}

		[Description("Specifies the indent level property name of the databound items (the property type should be integer)"), Category("Data"), DefaultValue(""), Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public virtual string IndentLevelMember
		{
			get
			{
				return indentLevelMember;
			}
			set
			{
				if (value == IndentLevelMember)
					return;

				indentLevelMember = value;
				// Rebind drops cached Task objects so that rows are read again with the new
				// member, then rebuilds; the other member setters below do the same.
				Rebind();
				OnIndentLevelMemberChanged();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("IndentLevelMember"));
			}
		}

		[Description("Specifies the start property name of the databound items (the property type should be DateTime or string)"), Category("Data"), DefaultValue(""), Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public virtual string StartMember
		{
			get
			{
				return startMember;
			}
			set
			{
				if (value == StartMember)
					return;

				startMember = value;
				Rebind();
				OnStartMemberChanged();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("StartMember"));
			}
		}

		[Description("Specifies the work property name of the databound items (the property type should be double or string)"), Category("Data"), DefaultValue(""), Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public virtual string WorkMember
		{
			get
			{
				return workMember;
			}
			set
			{
				if (value == WorkMember)
					return;

				workMember = value;
				Rebind();
				OnWorkMemberChanged();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("WorkMember"));
			}
		}

		[Description("Specifies the completed work property name of the databound items (the property type should be double or string)"), Category("Data"), DefaultValue(""), Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public virtual string CompletedWorkMember
		{
			get
			{
				return completedWorkMember;
			}
			set
			{
				if (value == CompletedWorkMember)
					return;

				completedWorkMember = value;
				Rebind();
				OnCompletedWorkMemberChanged();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("CompletedWorkMember"));
			}
		}

		[Description("Specifies the resources property name of the databound items (the property type should be string or collection of strings)"), Category("Data"), DefaultValue(""), Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public virtual string ResourcesMember
		{
			get
			{
				return resourcesMember;
			}
			set
			{
				if (value == ResourcesMember)
					return;

				resourcesMember = value;
				Rebind();
				OnResourcesMemberChanged();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("ResourcesMember"));
			}
		}

		[Description("Specifies the interruptions property name of the databound items (the property type should be dictionary of double work relative start points in hours-duration and double intervals in hours or InterruptionCollection)"), Category("Data"), DefaultValue(""), Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public virtual string InterruptionsMember
		{
			get
			{
				return interruptionsMember;
			}
			set
			{
				if (value == InterruptionsMember)
					return;

				interruptionsMember = value;
				Rebind();
				OnInterruptionsMemberChanged();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("InterruptionsMember"));
			}
		}

		[Description("Specifies the resource name from the DataSource to show in the Resource Load Chart view control"), Category("Data"), DefaultValue("")]
		public virtual string ResourceName
		{
			get
			{
				return resourceName;
			}
			set
			{
				if (value == ResourceName)
					return;

				// Only tasks that carry a resource of this name are summed in RebuildCore; the
				// whole source is bound again.
				resourceName = value;
				DataBind();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("ResourceName"));
			}
		}

		[Description("Specifies the minimum percent value to show in the Resource Load Chart view control"), Category("Data"), DefaultValue(typeof(decimal), "0")]
		public virtual decimal MinimumPercentValue
		{
			get
			{
				return minimumPercentValue;
			}
			set
			{
				if (value == MinimumPercentValue)
					return;
				// The minimum is checked against the current maximum, and the maximum against the
				// current minimum, so moving the range up past the present maximum needs
				// MaximumPercentValue set first. Example: with a range of 0 to 150, setting the
				// minimum to 150 throws.
				if (value >= MaximumPercentValue)
					throw new ArgumentOutOfRangeException("MinimumPercentValue");

				minimumPercentValue = value;
				Rebuild();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("MinimumPercentValue"));
			}
		}

		[Description("Specifies the maximum percent value to show in the Resource Load Chart view control"), Category("Data"), DefaultValue(typeof(decimal), "150")]
		public virtual decimal MaximumPercentValue
		{
			get
			{
				return maximumPercentValue;
			}
			set
			{
				if (value == MaximumPercentValue)
					return;
				if (value <= MinimumPercentValue)
					throw new ArgumentOutOfRangeException("MaximumPercentValue");

				maximumPercentValue = value;
				Rebuild();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("MaximumPercentValue"));
			}
		}

		/// <summary>
		/// Step between grid lines and labels, counted from the minimum. Example with 0 to 150 and
		/// 25: interval lines at 25, 50, 75 and 125, with 100 drawn by the special pen instead.
		/// </summary>
		[Description("Specifies the percent value interval to use for showing the Resource Load Chart view control"), Category("Data"), DefaultValue(typeof(decimal), "25")]
		public virtual decimal PercentValueInterval
		{
			get
			{
				return percentValueInterval;
			}
			set
			{
				if (value == PercentValueInterval)
					return;

				percentValueInterval = value;
				Rebuild();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("PercentValueInterval"));
			}
		}

		/// <summary>
		/// An iterator, so nothing runs until enumeration. In the fallback case syncRoot is held
		/// from the first item until enumeration ends, and a rebuild on the worker waits meanwhile.
		/// </summary>
		public IEnumerable<string> AvailableResources
		{
			get
			{
				// return explicitly assigned list
				if (this.availableResources != null)
					foreach (var resource in this.availableResources)
						yield return resource;
				// otherwise return the resources available in the current tasks
				else
				{
					lock (syncRoot)
					{
						// the cache is updated when the task infos are built in the Rebuild method
						if (currentResources != null)
							foreach (var resource in currentResources)
								yield return resource;
					}
				}
			}
			// Any assignment, null included, resyncs the picker, and no equality check is made;
			// null switches back to the names gathered from the tasks.
			set
			{
				availableResources = value;
				ResetResources();
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("AvailableResources"));
			}
		}

		/// <summary>
		/// When false, Rebuild runs RebuildCore on the calling thread instead of going through the
		/// timer and worker.
		/// </summary>
		[Browsable(false), DefaultValue(true)]
		public virtual bool UseAsynchronousOperations
		{
			get
			{
				return useAsynchronousOperations;
			}
			set
			{
				if (value == UseAsynchronousOperations)
					return;

				useAsynchronousOperations = value;
				if (propertyChanged != null)
					propertyChanged.Invoke(this, new PropertyChangedEventArgs("UseAsynchronousOperations"));
			}
		}

		/// <summary>
		/// Only checks that the header exists; the position is not used, and percentValue is set to
		/// -1.
		/// </summary>
		public ScaleHitTestInfo ResourceLoadScaleHeaderHitTest(int x, int y)
		{
			if (ResourceLoadScaleHeader == null)
				return null;

			ScaleHitTestInfo info = new ScaleHitTestInfo();
			info.percentValue = -1;
			return info;
		}

		/// <summary>
		/// Maps y linearly: the top edge gives the maximum and the bottom edge the minimum.
		/// Example: height 100, range 0 to 150, y 40 gives 0 + 60 / 100 × 150 = 90. y is not
		/// bounded, so points outside the area give values beyond the range.
		/// </summary>
		public ScaleHitTestInfo ResourceLoadScaleAreaHitTest(int x, int y)
		{
			if (ResourceLoadScaleArea == null)
				return null;

			float height = ResourceLoadScaleArea.Height;
			decimal percentValueDifference = MaximumPercentValue - MinimumPercentValue;
			ScaleHitTestInfo info = new ScaleHitTestInfo();
			info.percentValue = MinimumPercentValue + (decimal)((height - y) / height * (float)percentValueDifference);
			return info;
		}

		public HitTestInfo ResourceLoadChartHeaderHitTest(int x, int y)
		{
			if (ResourceLoadChartHeader == null)
				return null;

			HitTestInfo info = new HitTestInfo();
			lock (syncRoot)
			{
				// Outside the header, or before a rebuild has filled the map, the default info is
				// returned. The top half of the header is the primary row and the bottom half the
				// secondary one.
				if (x < 0 || x >= ResourceLoadChartHeader.Width || y < 0 || y >= ResourceLoadChartHeader.Height || dateHourPositions.Count == 0)
					return info;
				info.type = y < ResourceLoadChartHeader.Height / 2 ? ResourceLoadChartHitTestType.PrimaryTimeScaleArea : ResourceLoadChartHitTestType.SecondaryTimeScaleArea;
				info.dateTime = GetShowingDateTime(x);
				info.dateHour = GetShowingDateHour(info.DateTime);
			}
			return info;
		}

		public HitTestInfo ResourceLoadChartAreaHitTest(int x, int y)
		{
			if (ResourceLoadChartArea == null)
				return null;	

			HitTestInfo info = new HitTestInfo();
			lock (syncRoot)
			{
				if (x < 0 || x >= ResourceLoadChartArea.Width || y < 0 || y >= ResourceLoadChartArea.Height || dateHourPositions.Count == 0)
				    return info;
				info.dateTime = GetShowingDateTime(x);
				info.dateHour = GetShowingDateHour(info.DateTime);
				info.type = ResourceLoadChartHitTestType.None;

				// Same linear y-to-percent mapping as the scale area hit test.
				float height = ResourceLoadChartArea.Height;
				decimal percentValueDifference = MaximumPercentValue - MinimumPercentValue;
				info.percentValue = MinimumPercentValue + (decimal)((height - y) / height * (float)percentValueDifference);

				// Bars are tested in reverse drawing order, completed work first, so the topmost
				// painted bar at the point wins.
				if (info.Type == ResourceLoadChartHitTestType.None && ShowCompletedWork)
					foreach (var rectangle in completedWorkLoadRectangles)
						if (rectangle.Contains(x, y))
						{
							info.type = ResourceLoadChartHitTestType.CompletedWorkArea;
							break;
						}
				if (info.Type == ResourceLoadChartHitTestType.None)
					foreach (var rectangle in workOverloadRectangles)
						if (rectangle.Contains(x, y))
						{
							info.type = ResourceLoadChartHitTestType.WorkOverloadArea;
							break;
						}
				if (info.Type == ResourceLoadChartHitTestType.None)
					foreach (var rectangle in workLoadRectangles)
						if (rectangle.Contains(x, y))
						{
							info.type = ResourceLoadChartHitTestType.WorkLoadArea;
							break;
						}
			}
			return info;
		}

		public virtual float GetXCoordinate(DateTime dateTime)
		{
			return GetShowingDateHourPosition(dateTime);
		}

		/// <summary>
		/// Walks the hours in time order. An exact x returns the earliest hour at that x, which may
		/// be a hidden hour sharing the position. Between positions, the time is interpolated from
		/// the latest hour placed before x. Example: 8:00 at 0 and 9:00 at 3 with HourScale 3, so x
		/// 1.5 gives 8:30. Past the last key, the time is extrapolated from it.
		/// </summary>
		private DateTime GetShowingDateTime(float x)
		{
			lock (syncRoot)
			{
				float currentX = 0;
				DateTime currentDateHour = DateTime.MinValue;
				foreach (DateTime dateHour in dateHourPositions.Keys)
				{
					float showingX = dateHourPositions[dateHour];
					if (showingX == x)
						return dateHour;
					if (showingX > x)
						return currentDateHour.AddHours((x - currentX) / HourScale);
					currentX = showingX;
					currentDateHour = dateHour;
				}
				return currentDateHour.AddHours((x - currentX) / HourScale);
			}
		}

		private void DrawResourceLoadScaleHeader(Graphics graphics, RectangleF clipRectangle, Pen lightPen, Pen darkPen)
		{
			// The title is drawn only when the picker is hidden or in design mode; otherwise the
			// docked label and combo box cover the header. The light rectangle one pixel inside
			// the dark one gives a raised edge.
			if (!ShowAvailableResources || DesignMode)
			{
				StringFormat stringFormat = new StringFormat();
				stringFormat.Alignment = StringAlignment.Center;
				stringFormat.LineAlignment = StringAlignment.Center;
				Brush brush = new SolidBrush(ResourceLoadScaleHeader.ForeColor);
				graphics.DrawString(!string.IsNullOrEmpty(ResourceName) ? ResourceName : "Resource Load Chart", ResourceLoadScaleHeader.Font, brush, clipRectangle, stringFormat);
				brush.Dispose();
				stringFormat.Dispose();
				graphics.DrawRectangle(lightPen, 1, 1, clipRectangle.Width - 1, clipRectangle.Height - 1 - 1);
				graphics.DrawRectangle(darkPen, 0, 0, clipRectangle.Width, clipRectangle.Height - 1);
			}
		}

		/// <summary>
		/// Lines are drawn first, then labels in priority order: 100 percent, maximum, minimum,
		/// then the steps. DrawScalePercent skips a label too near one already drawn, so this order
		/// decides which labels survive on a short scale.
		/// </summary>
		private void DrawResourceLoadScaleArea(Graphics graphics, RectangleF clipRectangle)
		{
			float width = clipRectangle.Width;
			float height = clipRectangle.Height;

			decimal percentValueDifference = MaximumPercentValue - MinimumPercentValue;

			StringFormat stringFormat = new StringFormat();
			stringFormat.Alignment = StringAlignment.Center;

			List<float> usedYs = new List<float>();

			DrawScaleLine(graphics, width, height, percentValueDifference, SpecialIntervalLinePen, 100);
			for (decimal i = MinimumPercentValue + PercentValueInterval; i <= MaximumPercentValue - PercentValueInterval; i += PercentValueInterval)
				if (i != 100)
					DrawScaleLine(graphics, width, height, percentValueDifference, IntervalLinePen, i);

			stringFormat.LineAlignment = StringAlignment.Center;
			DrawScalePercent(graphics, width, height, percentValueDifference, stringFormat, usedYs, 100);

			stringFormat.LineAlignment = StringAlignment.Near;
			DrawScalePercent(graphics, width, height, percentValueDifference, stringFormat, usedYs, MaximumPercentValue);

			stringFormat.LineAlignment = StringAlignment.Far;
			DrawScalePercent(graphics, width, height, percentValueDifference, stringFormat, usedYs, MinimumPercentValue);

			stringFormat.LineAlignment = StringAlignment.Center;
			for (decimal i = MinimumPercentValue + PercentValueInterval; i <= MaximumPercentValue - PercentValueInterval; i += PercentValueInterval)
				if (i != 100)
					DrawScalePercent(graphics, width, height, percentValueDifference, stringFormat, usedYs, i);
			stringFormat.Dispose();
		}

		private void DrawScaleLine(Graphics graphics, float width, float height, decimal percentValueDifference, Pen pen, decimal percent)
		{
			if (percent > MinimumPercentValue && percent < MaximumPercentValue)
			{
				// y = height × (1 − (percent − min) / (max − min)). Example: height 150 and range
				// 0 to 150 put 100 percent at y 50. Only values strictly inside the range draw a
				// line.
				float y = height - (float)percent * height / (float)percentValueDifference + (float)MinimumPercentValue * height / (float)percentValueDifference;
				graphics.DrawLine(pen, 0, y, width, y);
			}
		}

		private void DrawScalePercent(Graphics graphics, float width, float height, decimal percentValueDifference, StringFormat stringFormat, List<float> usedYs, decimal percent)
		{
			if (percent >= MinimumPercentValue && percent <= MaximumPercentValue)
			{
				float y = height - (float)percent * height / (float)percentValueDifference + (float)MinimumPercentValue * height / (float)percentValueDifference;
				foreach (var usedY in usedYs)
				{
					// A label is skipped if its y lies within one font height of an earlier label,
					// or within about one and a half for edge labels. The stored ys already
					// include the edge shift below.
					if (Math.Abs((int)usedY - y) < ResourceLoadScaleArea.Font.Height + (stringFormat.LineAlignment == StringAlignment.Center ? 0 : ResourceLoadScaleArea.Font.Height / 2 - 1))
						return;
				}
				// Maximum (Near) and minimum (Far) labels are moved inward by half a font height
				// plus one, so they stay inside the area. Example: font height 13 puts the top
				// label at y 7.
				y += stringFormat.LineAlignment == StringAlignment.Center ? 0 : stringFormat.LineAlignment == StringAlignment.Near ? ResourceLoadScaleArea.Font.Height / 2 + 1 : -(ResourceLoadScaleArea.Font.Height / 2 + 1);
				usedYs.Add(y);
				string percentText = string.Format("{0}%", percent);
				float percentTextWidth = graphics.MeasureString(percentText, ResourceLoadScaleArea.Font).Width;
				Brush backBrush = new SolidBrush(ResourceLoadScaleArea.BackColor);
				graphics.FillRectangle(backBrush, width / 2 - percentTextWidth / 2, y - ResourceLoadScaleArea.Font.Height / 2, percentTextWidth, ResourceLoadScaleArea.Font.Height);
				backBrush.Dispose();
				// Copied so that the caller's format keeps its LineAlignment; the copy centres the
				// text on the adjusted y.
				stringFormat = new StringFormat(stringFormat);
				stringFormat.LineAlignment = StringAlignment.Center;
				Brush foreBrush = new SolidBrush(ResourceLoadScaleArea.ForeColor);
				graphics.DrawString(percentText, ResourceLoadScaleArea.Font, foreBrush, width / 2, y, stringFormat);
				foreBrush.Dispose();
				stringFormat.Dispose();
			}
		}

		/// <summary>
		/// One pass over the hours tracks the current period of the top and bottom rows. When an
		/// hour starts a new period, the finished one is drawn from the position of its first hour
		/// to the current x, in zone 0 for the top row and zone 1 for the bottom. A period still
		/// open when the hours run out is not drawn.
		/// </summary>
		private void DrawResourceLoadHeader(Graphics graphics, RectangleF clipRectangle, Pen lightPen, Pen darkPen)
		{
			DayOfWeek firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			Brush textBrush = new SolidBrush(ResourceLoadChartHeader.ForeColor);

			lock (syncRoot)
			{
				DateTime currentDay = DateTime.MinValue;
				DateTime currentWeek = DateTime.MinValue;
				DateTime currentMonth = DateTime.MinValue;
				DateTime currentQuarter = DateTime.MinValue;
				DateTime currentYear = DateTime.MinValue;
				DateTime currentDayTimeStart = DateTime.MinValue;
				DateTime currentWeekTimeStart = DateTime.MinValue;
				DateTime currentMonthTimeStart = DateTime.MinValue;
				DateTime currentQuarterTimeStart = DateTime.MinValue;
				DateTime currentYearTimeStart = DateTime.MinValue;
				DateTime currentHour = DateTime.MinValue;
				foreach (DateTime dateHour in dateHourPositions.Keys)
					switch (ScaleType)
					{
						case ScaleType.Days:
							float x = dateHourPositions[dateHour];
							// Days: the top row holds the long date of each day, and the bottom
							// row one cell per hour, labelled with its two-digit hour.
							if (GetDay(dateHour) != currentDay)
							{
								if (currentDay > DateTime.MinValue)
								{
									float x1 = GetShowingDateHourPosition(currentDayTimeStart);
									DrawScaleRectangle(graphics, x1, x, 0, MajorScaleDateFormatDelegate != null ? MajorScaleDateFormatDelegate(currentDay) : currentDay.ToLongDateString(), textBrush, clipRectangle.Height, lightPen, darkPen);
								}
								currentDay = GetDay(dateHour);
								currentDayTimeStart = dateHour;
							}
							if (dateHour != currentHour)
							{
								if (currentHour > DateTime.MinValue)
								{
									float x1 = GetShowingDateHourPosition(currentHour);
									DrawScaleRectangle(graphics, x1, x, 1, MinorScaleDateFormatDelegate != null ? MinorScaleDateFormatDelegate(currentHour) : currentHour.ToString("HH"), textBrush, clipRectangle.Height, lightPen, darkPen);
								}
								currentHour = dateHour;
							}
							break;
						case ScaleType.Weeks:
							x = dateHourPositions[dateHour];
							if (GetWeek(dateHour) != currentWeek)
							{
								if (currentWeek > DateTime.MinValue)
								{
									float x1 = GetShowingDateHourPosition(currentWeekTimeStart);
									// The week label names the week's first date, moved to Monday
									// for cultures that start on Sunday; the cell is drawn from
									// x1, while the text starts at x2.
									DateTime weekDay = currentWeekTimeStart.Date;
									if (firstDayOfWeek == DayOfWeek.Sunday && weekDay.DayOfWeek == DayOfWeek.Sunday)
										weekDay = weekDay.AddDays(1d);
									float x2 = GetShowingDateHourPosition(weekDay);
									DrawScaleRectangle(graphics, x1, x2, x, 0, MajorScaleDateFormatDelegate != null ? MajorScaleDateFormatDelegate(weekDay) : weekDay.ToShortDateString(), textBrush, clipRectangle.Height, lightPen, darkPen);
								}
								currentWeek = GetWeek(dateHour);
								currentWeekTimeStart = dateHour;
							}
							if (GetDay(dateHour) != currentDay)
							{
								if (currentDay > DateTime.MinValue)
								{
									float x1 = GetShowingDateHourPosition(currentDayTimeStart);
									// The bottom row has one cell per day, labelled with the first
									// letter of the culture's day name, upper-cased.
									DrawScaleRectangle(graphics, x1, x, 1, MinorScaleDateFormatDelegate != null ? MinorScaleDateFormatDelegate(currentDay) : currentDay.ToString("dddd").Length > 0 ? currentDay.ToString("dddd").Substring(0, 1).ToUpper() : string.Empty, textBrush, clipRectangle.Height, lightPen, darkPen);
								}
								currentDay = GetDay(dateHour);
								currentDayTimeStart = dateHour;
							}
							break;
						case ScaleType.Months:
							x = dateHourPositions[dateHour];
							if (GetMonth(dateHour) != currentMonth)
							{
								if (currentMonth > DateTime.MinValue)
								{
									float x1 = GetShowingDateHourPosition(currentMonthTimeStart);
									// Top row: month name with a capital first letter, and the
									// year appended for January only. Bottom row: day of the month
									// of each week start.
									DrawScaleRectangle(graphics, x1, x, 0, MajorScaleDateFormatDelegate != null ? MajorScaleDateFormatDelegate(currentMonth) : string.Format("{0}{1}", currentMonth.ToString("MMMM").Length > 0 ? currentMonth.ToString("MMMM").Substring(0, 1).ToUpper() + currentMonth.ToString("MMMM").Substring(1) : string.Empty, currentMonth.Month == 1 ? string.Format(" {0}", currentMonth.ToString("yyyy")) : string.Empty), textBrush, clipRectangle.Height, lightPen, darkPen);
								}
								currentMonth = GetMonth(dateHour);
								currentMonthTimeStart = dateHour;
							}
							if (GetWeek(dateHour) != currentWeek)
							{
								if (currentWeek > DateTime.MinValue)
								{
									float x1 = GetShowingDateHourPosition(currentWeekTimeStart);
									DrawScaleRectangle(graphics, x1, x, 1, MinorScaleDateFormatDelegate != null ? MinorScaleDateFormatDelegate(currentWeek) : currentWeek.Day.ToString(), textBrush, clipRectangle.Height, lightPen, darkPen);
								}
								currentWeek = GetWeek(dateHour);
								currentWeekTimeStart = dateHour;
							}
							break;
						case ScaleType.Quarters:
							x = dateHourPositions[dateHour];
							if (GetQuarter(dateHour) != currentQuarter)
							{
								if (currentQuarter > DateTime.MinValue)
								{
									float x1 = GetShowingDateHourPosition(currentQuarterTimeStart);
									// Quarter label from the resource format, with the year added
									// for the first quarter.
									DrawScaleRectangle(graphics, x1, x, 0, MajorScaleDateFormatDelegate != null ? MajorScaleDateFormatDelegate(currentQuarter) : string.Format("{0}{1}", GetQuarterName(currentQuarter), currentQuarter.Month == 1 ? string.Format(" {0}", currentQuarter.ToString("yyyy")) : string.Empty), textBrush, clipRectangle.Height, lightPen, darkPen);
								}
								currentQuarter = GetQuarter(dateHour);
								currentQuarterTimeStart = dateHour;
							}
							if (GetMonth(dateHour) != currentMonth)
							{
								if (currentMonth > DateTime.MinValue)
								{
									float x1 = GetShowingDateHourPosition(currentMonthTimeStart);
									DrawScaleRectangle(graphics, x1, x, 1, MinorScaleDateFormatDelegate != null ? MinorScaleDateFormatDelegate(currentMonth) : currentMonth.ToString("MMMM").Length > 0 ? currentMonth.ToString("MMMM").Substring(0, 1).ToUpper() + currentMonth.ToString("MMMM").Substring(1) : string.Empty, textBrush, clipRectangle.Height, lightPen, darkPen);
								}
								currentMonth = GetMonth(dateHour);
								currentMonthTimeStart = dateHour;
							}
							break;
						case ScaleType.Years:
							// Years: the top row shows each year, and the bottom row its quarters.
							x = dateHourPositions[dateHour];
							if (GetYear(dateHour) != currentYear)
							{
								if (currentYear > DateTime.MinValue)
								{
									float x1 = GetShowingDateHourPosition(currentYearTimeStart);
									DrawScaleRectangle(graphics, x1, x, 0, MajorScaleDateFormatDelegate != null ? MajorScaleDateFormatDelegate(currentYear) : currentYear.ToString("yyyy"), textBrush, clipRectangle.Height, lightPen, darkPen);
								}
								currentYear = GetYear(dateHour);
								currentYearTimeStart = dateHour;
							}
							if (GetQuarter(dateHour) != currentQuarter)
							{
								if (currentQuarter > DateTime.MinValue)
								{
									float x1 = GetShowingDateHourPosition(currentQuarterTimeStart);
									DrawScaleRectangle(graphics, x1, x, 1, MinorScaleDateFormatDelegate != null ? MinorScaleDateFormatDelegate(currentQuarter) : GetQuarterName(currentQuarter), textBrush, clipRectangle.Height, lightPen, darkPen);
								}
								currentQuarter = GetQuarter(dateHour);
								currentQuarterTimeStart = dateHour;
							}
							break;
					}
			}
			textBrush.Dispose();
		}

		/// <summary>
		/// Paints in layers: day shading, period lines, percent grid, load bars, overload,
		/// completed work, then the 100 percent line and the now line on top. Shading is skipped
		/// below HourScale 0.25, which happens at the Years scale.
		/// </summary>
		private void DrawResourceLoad(Graphics graphics, RectangleF clipRectangle)
		{
			float height = clipRectangle.Height;
			lock (syncRoot)
			{
				// draws nonworking time
				if (HourScale >= 3.0f / 12)
				{
					Brush nonworkingBrush = NonworkingTimeBrush;
					foreach (DateTime dateHour in nonworkingHours)
					{
						// Each column is drawn at the origin after a translation to its x and is
						// shifted back afterwards, so the transform is left as found.
						graphics.TranslateTransform(dateHourPositions[dateHour], 0);
						graphics.FillRectangle(GetBrush(dateHour, nonworkingBrush), 0, 0, HourScale, height);
						graphics.TranslateTransform(-dateHourPositions[dateHour], 0);
					}

					// Working hours get a column only when a date or weekday brush is set for
					// them.
					foreach (DateTime dateHour in showingHours)
						if (!nonworkingHours.Contains(dateHour))
						{
							Brush brush = GetBrush(dateHour, null);
							if (brush != null)
							{
								graphics.TranslateTransform(dateHourPositions[dateHour], 0);
								graphics.FillRectangle(brush, 0, 0, HourScale, height);
								graphics.TranslateTransform(-dateHourPositions[dateHour], 0);
							}
						}
				}

				// draws period lines
				Pen pen = PeriodLinePen;
				DateTime currentDay = DateTime.MinValue;
				DateTime currentWeek = DateTime.MinValue;
				DateTime currentMonth = DateTime.MinValue;
				DateTime currentQuarter = DateTime.MinValue;
				DateTime currentYear = DateTime.MinValue;
				// Period lines mark the start of each day, week, month, quarter or year, depending
				// on the scale type.
				foreach (DateTime dateHour in dateHourPositions.Keys)
					switch (ScaleType)
					{
						case ScaleType.Days:
							if (GetDay(dateHour) != currentDay)
							{
								float x = dateHourPositions[dateHour];
								graphics.DrawLine(pen, x, 0, x, height);
								currentDay = GetDay(dateHour);
							}
							break;
						case ScaleType.Weeks:
							if (GetWeek(dateHour) != currentWeek)
							{
								float x = dateHourPositions[dateHour];
								graphics.DrawLine(pen, x, 0, x, height);
								currentWeek = GetWeek(dateHour);
							}
							break;
						case ScaleType.Months:
							if (GetMonth(dateHour) != currentMonth)
							{
								float x = dateHourPositions[dateHour];
								graphics.DrawLine(pen, x, 0, x, height);
								currentMonth = GetMonth(dateHour);
							}
							break;
						case ScaleType.Quarters:
							if (GetQuarter(dateHour) != currentQuarter)
							{
								float x = dateHourPositions[dateHour];
								graphics.DrawLine(pen, x, 0, x, height);
								currentQuarter = GetQuarter(dateHour);
							}
							break;
						case ScaleType.Years:
							if (GetYear(dateHour) != currentYear)
							{
								float x = dateHourPositions[dateHour];
								graphics.DrawLine(pen, x, 0, x, height);
								currentYear = GetYear(dateHour);
							}
							break;
					}

				// draws intervals
				float width = clipRectangle.Width;
				decimal percentValueDifference = MaximumPercentValue - MinimumPercentValue;
				for (decimal i = MinimumPercentValue + PercentValueInterval; i <= MaximumPercentValue - PercentValueInterval; i += PercentValueInterval)
					if (i != 100)
						DrawScaleLine(graphics, width, height, percentValueDifference, IntervalLinePen, i);
				// draws work loads as rectangles:
				foreach (RectangleF workLoadRectangle in workLoadRectangles)
					graphics.FillRectangle(WorkLoadBrush, workLoadRectangle);
				foreach (RectangleF workOverloadRectangle in workOverloadRectangles)
					graphics.FillRectangle(WorkOverloadBrush, workOverloadRectangle);
				if (ShowCompletedWork)
					foreach (RectangleF completedWorkLoadRectangle in completedWorkLoadRectangles)
						graphics.FillRectangle(CompletedWorkLoadBrush, completedWorkLoadRectangle);
				DrawScaleLine(graphics, width, height, percentValueDifference, SpecialIntervalLinePen, 100);

				// shows a "Now" indication mark if present
				DateTime dateHourToCheck = GetDateHour(DateTime.Now);
				// The now line appears only if the current hour is a key of the map, so it is
				// absent when now lies outside the built days.
				if (dateHourPositions.ContainsKey(dateHourToCheck))
				{
					float x = dateHourPositions[dateHourToCheck];
					graphics.DrawLine(NowLinePen, x, 0, x, height);
				}
			}
		}

		/// <summary>
		/// Lookups use the date without its time, so one DateBrushes entry covers all 24 hours of
		/// that day.
		/// </summary>
		private Brush GetBrush(DateTime dateTime, Brush defaultBrush)
		{
			if (DateBrushes.ContainsKey(dateTime.Date))
				return DateBrushes[dateTime.Date];
			if (DayOfWeekBrushes.ContainsKey(dateTime.DayOfWeek))
				return DayOfWeekBrushes[dateTime.DayOfWeek];
			return defaultBrush;
		}

        #region Events
        
		/// <summary>
		/// Each event below keeps its handlers in a private delegate field, its accessors are
		/// synchronized on the instance, and each On method raises the event only when a handler
		/// exists.
		/// </summary>
		[Category("Behavior"), Description("Occurs when a property of the control is changed")]
        public virtual event PropertyChangedEventHandler PropertyChanged
        {
			[MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(propertyChanged, value);
            }
			[MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(propertyChanged, value);
            }
        }

		[Category("Data"), Description("Occurs when the data source of the control is changed")]
        public virtual event EventHandler DataSourceChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				dataSourceChanged = (EventHandler)Delegate.Combine(dataSourceChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				dataSourceChanged = (EventHandler)Delegate.Remove(dataSourceChanged, value);
			}
		}

		protected virtual void OnDataSourceChanged()
		{
			if (dataSourceChanged != null)
				dataSourceChanged(this, EventArgs.Empty);
		}

		[Category("Data"), Description("Occurs when the data member of the control is changed")]
        public virtual event EventHandler DataMemberChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				dataMemberChanged = (EventHandler)Delegate.Combine(dataMemberChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				dataMemberChanged = (EventHandler)Delegate.Remove(dataMemberChanged, value);
			}
		}

		protected virtual void OnDataMemberChanged()
		{
			if (dataMemberChanged != null)
				dataMemberChanged(this, EventArgs.Empty);
		}

		[Category("Data"), Description("Occurs when the indent level member of the control is changed")]
        public virtual event EventHandler IndentLevelMemberChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				indentLevelMemberChanged = (EventHandler)Delegate.Combine(indentLevelMemberChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				indentLevelMemberChanged = (EventHandler)Delegate.Remove(indentLevelMemberChanged, value);
			}
		}

		protected virtual void OnIndentLevelMemberChanged()
		{
			if (indentLevelMemberChanged != null)
				indentLevelMemberChanged(this, EventArgs.Empty);
		}

		[Category("Data"), Description("Occurs when the start member of the control is changed")]
        public virtual event EventHandler StartMemberChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				startMemberChanged = (EventHandler)Delegate.Combine(startMemberChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				startMemberChanged = (EventHandler)Delegate.Remove(startMemberChanged, value);
			}
		}

		protected virtual void OnStartMemberChanged()
		{
			if (startMemberChanged != null)
				startMemberChanged(this, EventArgs.Empty);
		}

		[Category("Data"), Description("Occurs when the work member of the control is changed")]
        public virtual event EventHandler WorkMemberChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				workMemberChanged = (EventHandler)Delegate.Combine(workMemberChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				workMemberChanged = (EventHandler)Delegate.Remove(workMemberChanged, value);
			}
		}

		protected virtual void OnWorkMemberChanged()
		{
			if (workMemberChanged != null)
				workMemberChanged(this, EventArgs.Empty);
		}

		[Category("Data"), Description("Occurs when the completed work member of the control is changed")]
        public virtual event EventHandler CompletedWorkMemberChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				completedWorkMemberChanged = (EventHandler)Delegate.Combine(completedWorkMemberChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				completedWorkMemberChanged = (EventHandler)Delegate.Remove(completedWorkMemberChanged, value);
			}
		}

		protected virtual void OnCompletedWorkMemberChanged()
		{
			if (completedWorkMemberChanged != null)
				completedWorkMemberChanged(this, EventArgs.Empty);
		}

		[Category("Data"), Description("Occurs when the resources member of the control is changed")]
		public virtual event EventHandler ResourcesMemberChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				resourcesMemberChanged = (EventHandler)Delegate.Combine(resourcesMemberChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				resourcesMemberChanged = (EventHandler)Delegate.Remove(resourcesMemberChanged, value);
			}
		}

		protected virtual void OnResourcesMemberChanged()
		{
			if (resourcesMemberChanged != null)
				resourcesMemberChanged(this, EventArgs.Empty);
		}

		[Category("Data"), Description("Occurs when the interruptions member of the control is changed")]
		public virtual event EventHandler InterruptionsMemberChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				interruptionsMemberChanged = (EventHandler)Delegate.Combine(interruptionsMemberChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				interruptionsMemberChanged = (EventHandler)Delegate.Remove(interruptionsMemberChanged, value);
			}
		}

		protected virtual void OnInterruptionsMemberChanged()
		{
			if (interruptionsMemberChanged != null)
				interruptionsMemberChanged(this, EventArgs.Empty);
		}

		[Category("Data"), Description("Occurs when a data bound operation complete")]
		public virtual event EventHandler DataBindingComplete
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				dataBindingComplete = (EventHandler)Delegate.Combine(dataBindingComplete, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				dataBindingComplete = (EventHandler)Delegate.Remove(dataBindingComplete, value);
			}
		}

		/// <summary>
		/// Raised at the end of DataBind; with asynchronous operations the rebuild has only been
		/// scheduled by then, so bars may not be built yet.
		/// </summary>
		protected virtual void OnDataBindingComplete()
		{
			if (dataBindingComplete != null)
				dataBindingComplete(this, EventArgs.Empty);
		}

		[Category("Appearance"), Description("Occurs after the Resource Load Scale header is painted")]
		public virtual event PaintEventHandler ResourceLoadScaleHeaderPostPaint
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				resourceLoadScaleHeaderPostPaint = (PaintEventHandler)Delegate.Combine(resourceLoadScaleHeaderPostPaint, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				resourceLoadScaleHeaderPostPaint = (PaintEventHandler)Delegate.Remove(resourceLoadScaleHeaderPostPaint, value);
			}
		}

		/// <summary>
		/// Post-paint events share the panel's Graphics after the built-in drawing, so handlers
		/// draw on top; they receive the paint event's clip rectangle.
		/// </summary>
		protected virtual void OnResourceLoadScaleHeaderPostPaint(Graphics graphics, Rectangle clipRectangle)
		{
			if (resourceLoadScaleHeaderPostPaint != null)
				resourceLoadScaleHeaderPostPaint(this, new PaintEventArgs(graphics, clipRectangle));
		}

		[Category("Appearance"), Description("Occurs after the Resource Load Scale area is painted")]
		public virtual event PaintEventHandler ResourceLoadScaleAreaPostPaint
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				resourceLoadScaleAreaPostPaint = (PaintEventHandler)Delegate.Combine(resourceLoadScaleAreaPostPaint, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				resourceLoadScaleAreaPostPaint = (PaintEventHandler)Delegate.Remove(resourceLoadScaleAreaPostPaint, value);
			}
		}

		protected virtual void OnResourceLoadScaleAreaPostPaint(Graphics graphics, Rectangle clipRectangle)
		{
			if (resourceLoadScaleAreaPostPaint != null)
				resourceLoadScaleAreaPostPaint(this, new PaintEventArgs(graphics, clipRectangle));
		}

		[Category("Appearance"), Description("Occurs after the Resource Load Chart header is painted")]
		public virtual event PaintEventHandler ResourceLoadChartHeaderPostPaint
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				resourceLoadChartHeaderPostPaint = (PaintEventHandler)Delegate.Combine(resourceLoadChartHeaderPostPaint, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				resourceLoadChartHeaderPostPaint = (PaintEventHandler)Delegate.Remove(resourceLoadChartHeaderPostPaint, value);
			}
		}

		protected virtual void OnResourceLoadChartHeaderPostPaint(Graphics graphics, Rectangle clipRectangle)
		{
			if (resourceLoadChartHeaderPostPaint != null)
				resourceLoadChartHeaderPostPaint(this, new PaintEventArgs(graphics, clipRectangle));
		}

		[Category("Appearance"), Description("Occurs after the Resource Load Chart area is painted")]
		public virtual event PaintEventHandler ResourceLoadChartAreaPostPaint
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				resourceLoadChartAreaPostPaint = (PaintEventHandler)Delegate.Combine(resourceLoadChartAreaPostPaint, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				resourceLoadChartAreaPostPaint = (PaintEventHandler)Delegate.Remove(resourceLoadChartAreaPostPaint, value);
			}
		}

		protected virtual void OnResourceLoadChartAreaPostPaint(Graphics graphics, Rectangle clipRectangle)
		{
			if (resourceLoadChartAreaPostPaint != null)
				resourceLoadChartAreaPostPaint(this, new PaintEventArgs(graphics, clipRectangle));
		}

		[Category("Behavior"), Description("Occurs after the Resource Load Chart inner controls have been loaded")]
		public virtual event EventHandler InnerControlsLoaded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				innerControlsLoaded = (EventHandler)Delegate.Combine(innerControlsLoaded, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				innerControlsLoaded = (EventHandler)Delegate.Remove(innerControlsLoaded, value);
			}
		}

		/// <summary>
		/// Runs after LoadControls: fits the scroll bar to the system height, and resizes the areas
		/// again whenever the system colours change.
		/// </summary>
		protected virtual void OnInnerControlsLoaded()
		{
			ResetScrollBars();
			SystemColorsChanged += new EventHandler(ResourceLoadChartView_SystemColorsChanged);
			if (innerControlsLoaded != null)
				innerControlsLoaded(this, EventArgs.Empty);
		}

		void ResourceLoadChartView_SystemColorsChanged(object sender, EventArgs e)
		{
			ResetScrollBars();
		}

		/// <summary>
		/// Takes the height a new HScrollBar gets by default, then pins the bar to the bottom and
		/// shrinks both areas to fit between the header and the bar.
		/// </summary>
		private void ResetScrollBars()
		{
			if (ResourceLoadChartCurrentDateScrollBar != null)
			{
				// sets the heights according to the system control scrollbar heights:
				ResourceLoadChartCurrentDateScrollBar.Height = new HScrollBar().Height;
				ResourceLoadChartCurrentDateScrollBar.Top = ClientSize.Height - ResourceLoadChartCurrentDateScrollBar.Height;
				if (ResourceLoadChartHeader != null && ResourceLoadChartArea != null)
					ResourceLoadChartArea.Height = ClientSize.Height - ResourceLoadChartHeader.Height - ResourceLoadChartCurrentDateScrollBar.Height;
				if (ResourceLoadScaleHeader != null && ResourceLoadScaleArea != null)
					ResourceLoadScaleArea.Height = ClientSize.Height - ResourceLoadScaleHeader.Height - ResourceLoadChartCurrentDateScrollBar.Height;
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Unhooks the previous list first, so it stops triggering rebuilds. The source may be an
		/// IListSource, resolved as commented below, or an IList used as is; any other object
		/// leaves data null. After Rebind, the new list is hooked if it is an IBindingList.
		/// </summary>
		protected virtual void DataBind()
		{
			IBindingList bindingList = data as IBindingList;
			if (bindingList != null)
				bindingList.ListChanged -= new ListChangedEventHandler(data_ListChanged);
			
			object source = DataSource;
			IListSource listSource = source as IListSource;
			if (listSource != null)
			{
				IList list = listSource.GetList();
				// For a source holding several lists, the first item's DataMember property
				// (case-insensitive) supplies the list. If that property cannot be found, source
				// stays the data source itself and data is null unless it is an IList.
				if (listSource.ContainsListCollection && !string.IsNullOrEmpty(DataMember))
				{
					ITypedList typedList = list as ITypedList;
					if (typedList != null)
					{
						PropertyDescriptorCollection itemProperties = typedList.GetItemProperties(new PropertyDescriptor[] {});
						if (itemProperties != null && itemProperties.Count > 0)
						{
							object firstItem = list[0];
							PropertyDescriptor dataMemberProperty = itemProperties.Find(DataMember, true);
							if (dataMemberProperty != null)
								source = dataMemberProperty.GetValue(firstItem) as IList;
						}
					}
				}
				else
					source = list;
			}
			data = source as IList;
			Rebind();
			if (data != null)
			{
				bindingList = data as IBindingList;
				if (bindingList != null)
					bindingList.ListChanged += new ListChangedEventHandler(data_ListChanged);
			}
			OnDataBindingComplete();
		}

		/// <summary>
		/// Row-level changes shift or drop cached tasks by index: an added row counts 1, a changed
		/// row 0 and a deleted row -1. Any other change, such as a reset, clears the whole cache.
		/// </summary>
		private void data_ListChanged(object sender, ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case ListChangedType.ItemAdded:
					Rebind(e.NewIndex, 1);
					break;
				case ListChangedType.ItemChanged:
					Rebind(e.NewIndex, 0);
					break;
				case ListChangedType.ItemDeleted:
					Rebind(e.NewIndex, -1);
				break;
				default:
					Rebind();
					break;
			}
		}

		public virtual void Rebind()
		{
			ClearCache();
			Rebuild();
		}

		public virtual void RebindSynchronously()
		{
			ClearCache();
			RebuildSynchronously();
		}

		/// <summary>
		/// Keeps the cache for unaffected rows before scheduling a rebuild.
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

		private void ClearCache()
		{
			lock (syncRoot)
				cache.Clear();
		}

		private void ClearCache(int rowIndex)
		{
			lock (syncRoot)
				cache.Remove(rowIndex);
		}

		private void ClearCache(int index, int count)
		{
			lock (syncRoot)
			{
				// A count of 0 drops only the changed row.
				if (count == 0)
					cache.Remove(index);
				else if (count > 0)
				{
					int oldCount = data.Count;
					int newCount = oldCount + count;
					// The loop walks down from the end, so each cache[i - count] is read before
					// its slot is overwritten. Example: inserting one row at index 1 with
					// data.Count 4 visits i = 4, 3 and 2, copying entries 3, 2 and 1 one slot up.
					for (int i = newCount; --i >= index + count; )
					{
						cache.Remove(i);
						if (cache.ContainsKey(i - count))
							cache.Add(i, cache[i - count]);
					}
					for (int i = index; i < index + count; i++)
						cache.Remove(i);
				}
				else
				{
					// Deleting walks upward, so each cache[i + count] is read before a later step
					// overwrites it. Example: deleting row 1 with data.Count 4 copies entry 2 to
					// slot 1 and entry 3 to slot 2, then clears slot 3. Slots whose source entry
					// is missing stay empty, and GetTask recreates them.
					count = -count;
					int oldCount = data.Count;
					for (int i = index; i < oldCount - count; i++)
					{
						cache.Remove(i);
						if (cache.ContainsKey(i + count))
							cache.Add(i, cache[i + count]);
					}
					for (int i = oldCount - count; i < oldCount; i++)
						cache.Remove(i);
				}
			}
		}

		/// <summary>
		/// Stop and Start restart the 1 ms timer, so calls made in one pass of the message loop end
		/// in one tick.
		/// </summary>
		protected virtual void Rebuild()
		{
			if (UseAsynchronousOperations)
			{
				rebuildTimer.Stop();
				rebuildTimer.Start();
			}
			else
				RebuildSynchronously();
		}

		protected virtual void RebuildSynchronously()
		{
			// While a rebuild is running, the request is dropped.
			if (duringRebuild)
				return;

			duringRebuild = true;
			RebuildCore();
			RebuildCompleted();
			duringRebuild = false;
		}

		private void rebuildTimer_Tick(object sender, EventArgs e)
		{
			// Returning before Stop leaves the timer running, so it ticks again until the worker
			// is done; a change made during a background rebuild still gets a rebuild of its own.
			if (duringRebuild)
				return;

			duringRebuild = true;
			rebuildBackgroundWorker.RunWorkerAsync();
			rebuildTimer.Stop();
		}

		/// <summary>
		/// Runs on a worker thread; RebuildCore writes the shared lists under syncRoot.
		/// </summary>
		private void rebuildBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			RebuildCore();
		}

		/// <summary>
		/// Runs on the UI thread, since the worker was started from a timer tick there. The flag is
		/// cleared only after the layout, picker update and repaint, so a waiting timer tick can
		/// then start the next rebuild.
		/// </summary>
		private void rebuildBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			RebuildCompleted();
			duringRebuild = false;
		}

		protected virtual void RebuildCompleted()
		{
			Reset();
			ResetResources();
		}

		/// <summary>
		/// Three cases. If the picker is hidden and the header still holds children, the fields and
		/// children are cleared and the method returns. If the picker is shown but not built, the
		/// label and combo box are created and added. Whenever a combo box exists, its items are
		/// synced with AvailableResources and the earlier pick is reselected.
		/// </summary>
		protected virtual void ResetResources()
		{
			if (DesignMode || ResourceLoadScaleHeader == null)
				return;

			if (!ShowAvailableResources && ResourceLoadScaleHeader.Controls.Count > 0)
			{
				availableResourcesComboBox = null;
				availableResourcesLabel = null;
				ResourceLoadScaleHeader.Controls.Clear();
				return;
			}

			if (ShowAvailableResources && availableResourcesComboBox == null)
			{
				ResourceLoadScaleHeader.Controls.Clear();
				if (availableResourcesLabel == null)
				{
					availableResourcesLabel = new Label();
					availableResourcesLabel.BorderStyle = BorderStyle.Fixed3D;
					availableResourcesLabel.Text = "Resource:";
					availableResourcesLabel.TextAlign = ContentAlignment.MiddleLeft;
					availableResourcesLabel.Dock = DockStyle.Fill;
				}
				ResourceLoadScaleHeader.Controls.Add(availableResourcesLabel);
				if (availableResourcesComboBox == null)
				{
					availableResourcesComboBox = new ComboBox();
					availableResourcesComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
					availableResourcesComboBox.Sorted = true;
					availableResourcesComboBox.Dock = DockStyle.Bottom;
					availableResourcesComboBox.SelectedIndexChanged += new EventHandler(resourcesComboBox_SelectedIndexChanged);
				}
				ResourceLoadScaleHeader.Controls.Add(availableResourcesComboBox);
			}

			if (availableResourcesComboBox != null)
			{
				// Removing an item may raise SelectedIndexChanged and pick another name, so the
				// name picked before the upkeep is the one selected after it.
				string pickedResourceName = ResourceName;
				List<string> availableResourcesList = new List<string>();
				foreach (string resource in AvailableResources)
				{
					availableResourcesList.Add(resource);
					if (!availableResourcesComboBox.Items.Contains(resource))
						availableResourcesComboBox.Items.Add(resource);
				}
				List<string> removedItems = new List<string>();
				// Items to drop are collected first, since the item collection cannot change while
				// it is being enumerated.
				foreach (string item in availableResourcesComboBox.Items)
					if (!availableResourcesList.Contains(item))
						removedItems.Add(item);
				foreach (string item in removedItems)
					availableResourcesComboBox.Items.Remove(item);

				availableResourcesComboBox.Enabled = availableResourcesComboBox.Items.Count > 0;
				// Assigning SelectedItem raises SelectedIndexChanged and sets ResourceName. The
				// ResourceName setter returns on an equal value, which ends the cycle. When the picked
				// item already sits at the selected index, no event is raised, so the name is set too.
				if (!string.IsNullOrEmpty(pickedResourceName) && availableResourcesComboBox.Items.Contains(pickedResourceName))
				{
					availableResourcesComboBox.SelectedItem = pickedResourceName;
					ResourceName = pickedResourceName;
				}
			}

			Repaint();
		}

		/// <summary>
		/// Picking a resource sets ResourceName, which binds the data again and, after the rebuild,
		/// comes back through ResetResources.
		/// </summary>
		private void resourcesComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			ResourceName = (string)comboBox.SelectedItem;		
		}

		protected virtual void Reset()
		{
			ResetCore();
			Repaint();
		}

		/// <summary>
		/// Lays out the panels from the scale header's size: the scale area below it, the chart
		/// header to its right at the same height, and the chart area under the chart header,
		/// filling the rest above the scroll bar. Only the chart area is checked, since
		/// InitializeControls creates the panels together.
		/// </summary>
		protected virtual void ResetCore()
		{
			if (ResourceLoadChartArea != null)
			{
				ResourceLoadScaleArea.Width = ResourceLoadScaleHeader.Width;
				ResourceLoadScaleArea.Top = ResourceLoadScaleHeader.Height;
				ResourceLoadScaleArea.Height = ClientSize.Height - ResourceLoadScaleHeader.Height - ResourceLoadChartCurrentDateScrollBar.Height;
				ResourceLoadChartHeader.Height = ResourceLoadScaleHeader.Height;
				ResourceLoadChartHeader.Left = ResourceLoadScaleHeader.Width;
				ResourceLoadChartHeader.Width = ClientSize.Width - ResourceLoadScaleHeader.Width;
				ResourceLoadChartArea.Height = ResourceLoadScaleArea.Height;
				ResourceLoadChartArea.Top = ResourceLoadChartHeader.Height;
				ResourceLoadChartArea.Width = ResourceLoadChartHeader.Width;
				ResourceLoadChartArea.Left = ResourceLoadScaleArea.Width;
				if (ResourceLoadChartCurrentDateScrollBar != null)
					ResourceLoadChartCurrentDateScrollBar.Top = ClientSize.Height - ResourceLoadChartCurrentDateScrollBar.Height;
			}
		}

		/// <summary>
		/// The scroll bar is not invalidated here.
		/// </summary>
		protected virtual void Repaint()
		{
			if (ResourceLoadScaleHeader != null)
				ResourceLoadScaleHeader.Invalidate();
			if (ResourceLoadScaleArea != null)
				ResourceLoadScaleArea.Invalidate();
			if (ResourceLoadChartHeader != null)
				ResourceLoadChartHeader.Invalidate();
			if (ResourceLoadChartArea != null)
				ResourceLoadChartArea.Invalidate();
		}

		/// <summary>
		/// Backs today up to the culture's first day of the week; on a Thursday with Monday first,
		/// that is three days back. initialDate is assigned first, bypassing its setter, and the
		/// CurrentDate setter then resyncs and rebuilds from both.
		/// </summary>
		private void ResetCurrentDate()
		{
			DateTime today = DateTime.Today;
			DayOfWeek firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			while (today.DayOfWeek != firstDayOfWeek)
				today = today.AddDays(-1d);
			CurrentDate = initialDate = today;
		}

		/// <summary>
		/// The position is the day offset of CurrentDate from InitialDate. With nonworking days
		/// hidden, only working days are counted, in [InitialDate, CurrentDate) going forward or
		/// (CurrentDate, InitialDate] going back. The bar gets the value clamped to its range and
		/// the excess is kept; for example, Maximum 730 and position 740 give Value 730 and
		/// scrollPosInc 10.
		/// </summary>
		private void ResetCurrentDateScroll()
		{
			if (ResourceLoadChartCurrentDateScrollBar != null)
			{
				int scrollPos = 0;
				// same: with or without nonworking:
				if (ShowNonworkingDays || Schedule == null)
					scrollPos = (int)CurrentDate.Subtract(InitialDate).TotalDays;
				// less: without nonworking
				else if (CurrentDate > InitialDate)
				{
					for (DateTime day = InitialDate; day < CurrentDate; day = day.AddDays(1d))
						if (Schedule.IsWorkingDay(day))
							scrollPos++;
				}
				// more: without nonworking
				else if (CurrentDate < InitialDate)
				{
					for (DateTime day = InitialDate; day > CurrentDate; day = day.AddDays(-1d))
						if (Schedule.IsWorkingDay(day))
							scrollPos--;
				}
				ResourceLoadChartCurrentDateScrollBar.Value = scrollPos >= ResourceLoadChartCurrentDateScrollBar.Minimum && scrollPos <= ResourceLoadChartCurrentDateScrollBar.Maximum ? scrollPos : scrollPos < ResourceLoadChartCurrentDateScrollBar.Minimum ? ResourceLoadChartCurrentDateScrollBar.Minimum : ResourceLoadChartCurrentDateScrollBar.Maximum;

				this.scrollPos = scrollPos;
				scrollPosInc = Math.Max(0, scrollPos - ResourceLoadChartCurrentDateScrollBar.Maximum);
				scrollPosDec = Math.Max(0, ResourceLoadChartCurrentDateScrollBar.Minimum - scrollPos);
			}
		}

		/// <summary>
		/// A new size changes how many hours fit, so the cache is cleared and the chart is rebuilt.
		/// </summary>
		private void ResourceLoadChartView_Resize(object sender, EventArgs e)
		{
			Rebind();
		}

		/// <summary>
		/// Arrow steps move scrollPos even at the bar's ends. Past an end, the excess is counted.
		/// On the way back it is repaid first while e.NewValue is held at e.OldValue, so the thumb
		/// stays at the end until the logical position re-enters the range. Other scroll types,
		/// except EndScroll, take the bar's value and clear the excess.
		/// </summary>
		private void ResourceLoadChartCurrentDateScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			if (e.Type == ScrollEventType.SmallIncrement)
			{
				scrollPos += ResourceLoadChartCurrentDateScrollBar.SmallChange;
				if (e.OldValue == e.NewValue) // max limit reached
					scrollPosInc += ResourceLoadChartCurrentDateScrollBar.SmallChange;
				else
					if (scrollPosDec > 0) // min limit exceeded
					{
						scrollPosDec -= ResourceLoadChartCurrentDateScrollBar.SmallChange;
						e.NewValue = e.OldValue;
					}
			}
			else if (e.Type == ScrollEventType.SmallDecrement)
			{
				scrollPos -= ResourceLoadChartCurrentDateScrollBar.SmallChange;
				if (e.OldValue == e.NewValue) // min limit reached
					scrollPosDec += ResourceLoadChartCurrentDateScrollBar.SmallChange;
				else
					if (scrollPosInc > 0) // max limit exceeded
					{
						scrollPosInc -= ResourceLoadChartCurrentDateScrollBar.SmallChange;
						e.NewValue = e.OldValue;
					}
			}
			else if (e.Type != ScrollEventType.EndScroll)
			{
				scrollPos = e.NewValue;
				scrollPosInc = 0;
				scrollPosDec = 0;
			}
			// scrollPos then becomes a date. Either it counts plain days after InitialDate, or,
			// with nonworking days hidden, working-day steps from the first working day at or
			// after InitialDate. Example: InitialDate a Monday, weekends off, scrollPos 5: Tuesday
			// to Friday, skip Saturday and Sunday, then Monday.
			if (ShowNonworkingDays || Schedule == null)
				CurrentDate = InitialDate.AddDays(scrollPos);
			else
			{
				DateTime date = InitialDate;
				for (; !Schedule.IsWorkingDay(date); date = date.AddDays(1d))
				{
				}
				if (scrollPos > 0)
					for (int i = 0; i < scrollPos; i++)
					{
						date = date.AddDays(1d);
						for (; !Schedule.IsWorkingDay(date); date = date.AddDays(1d))
						{
						}
					}
				else
					for (int i = 0; i > scrollPos; i--)
					{
						date = date.AddDays(-1d);
						for (; !Schedule.IsWorkingDay(date); date = date.AddDays(-1d))
						{
						}
					}
				CurrentDate = date;
			}
		}
		#endregion

		/// <summary>
		/// Builds for the current first day at the chart area's present size.
		/// </summary>
		protected virtual void RebuildCore()
		{
			if (ResourceLoadChartArea == null)
				return;

			RebuildCore(CurrentDate, ResourceLoadChartArea.Width, ResourceLoadChartArea.Height);
		}

		/// <summary>
		/// Clears every shared list, builds the hour timeline, sums the loads of the tasks for
		/// ResourceName into per-hour bars, and gathers resource names. All of this happens under
		/// syncRoot, so painting and hit tests see a complete state. Without a chart area or
		/// schedule everything stays empty; without data only the timeline is built.
		/// </summary>
		protected virtual void RebuildCore(DateTime currentDate, int width, int height)
		{
			lock (syncRoot)
			{
				dateHourPositions.Clear();
				showingHours.Clear();
				nonworkingHours.Clear();
				workLoadRectangles.Clear();
				workOverloadRectangles.Clear();
				completedWorkLoadRectangles.Clear();
				currentResources.Clear();
				if (ResourceLoadChartArea == null || Schedule == null)
					return;

				// extra width for partially visible periods
				int extraWidth = (int)Math.Ceiling(80 * (ShowNonworkingDaytime ? 24 : DaytimeInterval.GetDuration(Schedule.GetScheduleIntervals())));
				width += extraWidth;

				// Days are added from the first day until x reaches the widened width. Each of the
				// 24 hours gets a key at the current x, but only shown hours take a column and
				// advance x by HourScale.
				float x = 0;
				DateTime day = currentDate.Date;
				// add the display elements for work:
				while (x < width)
				{
					Schedule.GetScheduleIntervals(day);
					bool show;
					for (int i = 0; i < 24; i++)
					{
						show = false;
						bool isWorkingDaytime = Schedule.HasWorkingDaytime(day, i, i + 1);
						bool isWorkingDay = Schedule.IsWorkingDay(day);
						bool isWorkingPeriod = false;
						// With nonworking days shown, an hour appears if it is working time that
						// day, if nonworking daytime is shown, or if it is working time in the
						// schedule in general. Without them, an hour appears only if it is working
						// time, or if nonworking daytime is shown and the day is a working day.
						// Shown hours that are not working time that day go into nonworkingHours.
						if (ShowNonworkingDays)
						{
							if (isWorkingDaytime || (isWorkingPeriod = ShowNonworkingDaytime || Schedule.HasWorkingDaytime(i, i + 1)))
								show = true;
						}
						else if (isWorkingDaytime || (ShowNonworkingDaytime && isWorkingDay))
							show = true;
						DateTime showingHour = day.AddHours(i);
						dateHourPositions.Add(showingHour, x);
						if (show)
						{
							showingHours.Add(showingHour);
							if (!isWorkingDaytime || isWorkingPeriod)
								nonworkingHours.Add(showingHour);
							x += HourScale;
						}
					}
					day = day.AddDays(1d);
				}
				// nonworking time bars are added at drawing to the scale

				if (data == null)
					return;

				Dictionary<DateTime, decimal> workLoads = new Dictionary<DateTime, decimal>();
				Dictionary<DateTime, decimal> completedWorkLoads = new Dictionary<DateTime, decimal>();
				// for each task
				for (int i = 0; i < data.Count; i++)
				{
					// Rows come from the cache. Parent rows are skipped when excluded, and tasks
					// without a resource named ResourceName add nothing.
					Task task = GetTask(i);
					if (task.IsParent && ExcludeParentTasks)
						continue;
					Resource resource = task.Resources.Find(ResourceName);
					if (resource == null)
						continue;
					// for each time interval
					foreach (var startFinish in schedule.GetStartFinishes(task.Start, task.Work, task.Interruptions))
					{
						// Each working interval of the task, taken from the schedule, is spread
						// over the shown hours; empty intervals, and those wholly before or after
						// the shown hours, are skipped.
						DateTime start = startFinish.Key;
						DateTime finish = startFinish.Value;
						if (finish == start)
							continue;
						if (showingHours.Count > 0 && showingHours[0] >= finish)
							continue;
						if (showingHours.Count > 0 && showingHours[showingHours.Count - 1] < start)
							continue;
						int showingHourStartIndex = -1;
						int showingHourEndIndex = -1;
						// Finds the last shown hour before the first one strictly later than
						// start, and likewise for finish. Example: with shown hours 8 to 12 and an
						// interval from 9:30 to 11:15, the start index is 9:00 and the end index
						// 11:00.
						for (int j = 1; j < showingHours.Count; j++)
						{
							if (showingHours[j] > start && showingHourStartIndex < 0)
								showingHourStartIndex = j - 1;
							if (showingHours[j] > finish && showingHourEndIndex < 0)
								showingHourEndIndex = j - 1;
							if (showingHourStartIndex >= 0 && showingHourEndIndex >= 0)
								break;
						}
						if (showingHourStartIndex < 0 && showingHourEndIndex < 0)
							continue;
						if (showingHourStartIndex < 0)
							showingHourStartIndex = 0;
						if (showingHourEndIndex < 0)
							showingHourEndIndex = showingHours.Count - 1;

						// The first hour gets the units times the share of the hour after start,
						// and the last hour the share before finish. Hours between get the full
						// units unless they are nonworking. In the example above, 9:00 gets 0.5
						// units, 11:00 gets 0.25 and 10:00 gets 1. A start before the first shown
						// hour moves the index to -1, so that hour counts in full. A finish more
						// than an hour past the end hour moves the end index one further, with the
						// same effect.
						DateTime firstPartialHour = showingHours[showingHourStartIndex];
						TimeSpan firstLoad = start - firstPartialHour;
						if (firstLoad.TotalHours < 0) // shift left to have the initial dateHour of the given data
						{
							showingHourStartIndex--;
						}
						else
						{
							if (!workLoads.ContainsKey(firstPartialHour))
								workLoads.Add(firstPartialHour, 0);
							workLoads[firstPartialHour] += resource.AllocationUnits * (decimal)(1 - firstLoad.TotalHours);
						}
						if (showingHourEndIndex > showingHourStartIndex)
						{
							DateTime lastPartialHour = showingHours[showingHourEndIndex];
							TimeSpan lastLoad = finish - lastPartialHour;
							if (lastLoad.TotalHours <= 1) // shift right to have the final dateHour of the given data
							{
								if (!workLoads.ContainsKey(lastPartialHour))
									workLoads.Add(lastPartialHour, 0);
								workLoads[lastPartialHour] += resource.AllocationUnits * (decimal)(finish - lastPartialHour).TotalHours;
							}
							else
								showingHourEndIndex++;

							for (int j = showingHourStartIndex + 1; j <= showingHourEndIndex - 1; j++)
							{
								DateTime current = showingHours[j];
								if (nonworkingHours.Contains(current))
									continue;
								if (!workLoads.ContainsKey(current))
									workLoads.Add(current, 0);
								workLoads[current] += resource.AllocationUnits;
							}
						}
					}
					// Completed work is spread the same way, from the task's completed work, into
					// its own totals.
					if (ShowCompletedWork)
						foreach (var startFinish in schedule.GetStartFinishes(task.Start, task.CompletedWork, task.Interruptions))
						{
							DateTime start = startFinish.Key;
							DateTime finish = startFinish.Value;
							if (finish == start)
								continue;
							if (showingHours.Count > 0 && showingHours[0] >= finish)
								continue;
							if (showingHours.Count > 0 && showingHours[showingHours.Count - 1] < start)
								continue;
							int showingHourStartIndex = -1;
							int showingHourEndIndex = -1;
							for (int j = 1; j < showingHours.Count; j++)
							{
								if (showingHours[j] > start && showingHourStartIndex < 0)
									showingHourStartIndex = j - 1;
								if (showingHours[j] > finish && showingHourEndIndex < 0)
									showingHourEndIndex = j - 1;
								if (showingHourStartIndex >= 0 && showingHourEndIndex >= 0)
									break;
							}
							if (showingHourStartIndex < 0 && showingHourEndIndex < 0)
								continue;
							if (showingHourStartIndex < 0)
								showingHourStartIndex = 0;
							if (showingHourEndIndex < 0)
								showingHourEndIndex = showingHours.Count - 1;

							DateTime firstPartialHour = showingHours[showingHourStartIndex];
							TimeSpan firstLoad = start - firstPartialHour;
							if (firstLoad.TotalHours < 0) // shift left to have the initial dateHour of the given data
							{
								showingHourStartIndex--;
							}
							else
							{
								if (!completedWorkLoads.ContainsKey(firstPartialHour))
									completedWorkLoads.Add(firstPartialHour, 0);
								completedWorkLoads[firstPartialHour] += resource.AllocationUnits * (decimal)(1 - firstLoad.TotalHours);
							}
							if (showingHourEndIndex > showingHourStartIndex)
							{
								DateTime lastPartialHour = showingHours[showingHourEndIndex];
								TimeSpan lastLoad = finish - lastPartialHour;
								if (lastLoad.TotalHours <= 1) // shift right to have the final dateHour of the given data
								{
									if (!completedWorkLoads.ContainsKey(lastPartialHour))
										completedWorkLoads.Add(lastPartialHour, 0);
									completedWorkLoads[lastPartialHour] += resource.AllocationUnits * (decimal)(finish - lastPartialHour).TotalHours;
								}
								else
									showingHourEndIndex++;

								for (int j = showingHourStartIndex + 1; j <= showingHourEndIndex - 1; j++)
								{
									DateTime current = showingHours[j];
									if (nonworkingHours.Contains(current))
										continue;
									if (!completedWorkLoads.ContainsKey(current))
										completedWorkLoads.Add(current, 0);
									completedWorkLoads[current] += resource.AllocationUnits;
								}
							}
						}
				}
				// Bar height is load × 100 × height / range, with its top at height − (barHeight −
				// min × height / range). Example: height 150 and range 0 to 150 make load 1.2 a
				// 120 px bar from y 30. The overload part, (1.2 − 1) × 100 = 20 px, starts at the
				// same top and covers y 30 to 50, above the 100 percent line at 50. A minimum
				// above zero pushes the bar's bottom below the area.
				decimal percentValueDifference = MaximumPercentValue - MinimumPercentValue;
				foreach (DateTime dateHour in showingHours)
					if (workLoads.ContainsKey(dateHour))
					{
						float dateHourPosition = GetShowingDateHourPosition(dateHour);
						float barHeight = (float)(workLoads[dateHour] * 100 * height / percentValueDifference);
						float y = barHeight - (float)(MinimumPercentValue * height / percentValueDifference);
						workLoadRectangles.Add(new RectangleF(dateHourPosition, height - y, HourScale, barHeight));
						if (workLoads[dateHour] > 1)
						{
							barHeight = (float)((workLoads[dateHour] - 1) * 100 * height / percentValueDifference);
							workOverloadRectangles.Add(new RectangleF(dateHourPosition, height - y, HourScale, barHeight));
						}
					}
				if (ShowCompletedWork)
					foreach (DateTime dateHour in showingHours)
						if (completedWorkLoads.ContainsKey(dateHour))
						{
							float barHeight = (float)(completedWorkLoads[dateHour] * 100 * height / percentValueDifference);
							float y = barHeight - (float)(MinimumPercentValue * height / percentValueDifference);
							completedWorkLoadRectangles.Add(new RectangleF(GetShowingDateHourPosition(dateHour), height - y, HourScale, barHeight));
						}

				// add the elements for resources
				if (ShowAvailableResources)
					for (int i = 0; i < data.Count; i++)
					{
						// Names come from every task except excluded parents, whatever resource is
						// selected, so the picker lists all choices.
						Task task = GetTask(i);
						if (task.IsParent && ExcludeParentTasks)
							continue;
						foreach (Resource resource in task.Resources)
							if (!currentResources.Contains(resource.Name))
								currentResources.Add(resource.Name);
					}
			}
		}

		/// <summary>
		/// Creates the Task for a row on first use; cached tasks are reused until ClearCache drops
		/// them.
		/// </summary>
		private Task GetTask(int index)
		{
			lock (syncRoot)
			{
				if (!cache.ContainsKey(index))
					cache.Add(index, Task.Create(this, data, index));
				return cache[index];
			}
		}

		private float GetShowingPosition(DateTime dateTime, int width)
		{
			DateTime dateHour = dateTime.Date.AddHours(dateTime.Hour);
			float x1 = GetExtraShowingDateHourPosition(dateHour, width);
			float x2 = GetExtraShowingDateHourPosition(dateHour.AddHours(1), width);
			float hourFraction = (float)(dateTime - dateHour).TotalHours;
			return x1 + hourFraction * (x2 - x1);
		}

		private DateTime GetExtraShowingDateHour(DateTime dateTime)
		{
			lock (syncRoot)
			{
				int count = showingHours.Count;
				if (count > 0)
				{
					if (dateTime < showingHours[0])
						return DateTime.MinValue;
					if (dateTime > showingHours[count - 1])
						return DateTime.MaxValue;
				}
				foreach (DateTime dateHour in showingHours)
					if (dateHour >= dateTime)
						return dateHour;
				return DateTime.MaxValue;
			}
		}

		private float GetExtraShowingDateHourPosition(DateTime dateTime, int width)
		{
			lock (syncRoot)
			{
				DateTime dateHour = GetExtraShowingDateHour(dateTime);
				return dateHour < DateTime.MaxValue ? dateHour > DateTime.MinValue ? dateHourPositions[dateHour] : -(width + 1) : width + 1;
			}
		}

		/// <summary>
		/// Each panel is drawn over its whole client rectangle, whatever the invalid region is.
		/// </summary>
		private void ResourceLoadScaleHeader_Paint(object sender, PaintEventArgs e)
		{
			if (ResourceLoadScaleHeader == null)
				return;
			DrawResourceLoadScaleHeader(e.Graphics, ResourceLoadScaleHeader.ClientRectangle, SystemPens.ControlLightLight, SystemPens.ControlDark);
			OnResourceLoadScaleHeaderPostPaint(e.Graphics, e.ClipRectangle);
		}

		private void ResourceLoadScaleArea_Paint(object sender, PaintEventArgs e)
		{
			if (ResourceLoadScaleArea == null)
				return;
			DrawResourceLoadScaleArea(e.Graphics, ResourceLoadScaleArea.ClientRectangle);
			OnResourceLoadScaleAreaPostPaint(e.Graphics, e.ClipRectangle);
		}

		private void ResourceLoadChartHeader_Paint(object sender, PaintEventArgs e)
		{
			if (ResourceLoadChartHeader == null)
				return;
			DrawResourceLoadHeader(e.Graphics, ResourceLoadChartHeader.ClientRectangle, SystemPens.ControlLightLight, SystemPens.ControlDark);
			OnResourceLoadChartHeaderPostPaint(e.Graphics, e.ClipRectangle);
		}

		/// <summary>
		/// Quarter starts are months 1, 4, 7 and 10, which give the numbers 1 to 4 for the resource
		/// format.
		/// </summary>
		private static string GetQuarterName(DateTime quarter)
		{
			return string.Format(Properties.Resources.Quarter, 1 + quarter.Month / 3);
		}

		/// <summary>
		/// Returns the first shown hour at or after the given time, found by a linear scan, or null
		/// when the time lies past every shown hour.
		/// </summary>
		private DateTime? GetShowingDateHour(DateTime dateTime)
		{
			lock (syncRoot)
			{
				foreach (DateTime dateHour in showingHours)
					if (dateHour >= dateTime)
						return dateHour;
				return null;
			}
		}

		/// <summary>
		/// Past the last shown hour, the right edge of the chart area is returned, or 0 when there
		/// is no area.
		/// </summary>
		private float GetShowingDateHourPosition(DateTime dateTime)
		{
			lock (syncRoot)
			{
				var dateHour = GetShowingDateHour(dateTime);
				return dateHour != null ? dateHourPositions[dateHour.Value] : ResourceLoadChartArea != null ? ResourceLoadChartArea.Width : 0;
			}

		}

		private void DrawScaleRectangle(Graphics g, float left, float right, int verticalZone, string text, Brush brush, float height, Pen lightPen, Pen darkPen)
		{
			DrawScaleRectangle(g, left, left, right, verticalZone, text, brush, height, lightPen, darkPen);
		}

		/// <summary>
		/// height is halved so that zone 0 is the top row and zone 1 the bottom, and the bottom
		/// cell is one pixel shorter. The text is clipped to the cell inset by 2 pixels and centred
		/// vertically, and the previous clip is restored afterwards.
		/// </summary>
		private void DrawScaleRectangle(Graphics g, float leftRectangle, float leftText, float right, int verticalZone, string text, Brush brush, float height, Pen lightPen, Pen darkPen)
		{
			if (ResourceLoadChartHeader == null)
				return;
			height /= 2;
			g.TranslateTransform(leftRectangle, height * verticalZone);
			g.DrawRectangle(lightPen, 1, 1, right - leftRectangle, height - verticalZone);
			g.DrawRectangle(darkPen, 0, 0, right - leftRectangle, height - verticalZone);
			g.TranslateTransform(-leftRectangle, -height * verticalZone);
			if (text != null)
			{
				Region region = g.Clip;
				g.SetClip(new RectangleF(leftRectangle + 2, height * verticalZone + 2, right - leftRectangle - 4, height - 4), CombineMode.Intersect);
				g.DrawString(text, ResourceLoadChartHeader.Font, brush, leftText + 2, height * verticalZone + height / 2 - ResourceLoadChartHeader.Font.Height / 2);
				g.Clip = region;
			}
		}

		private void ResourceLoadChartArea_Paint(object sender, PaintEventArgs e)
		{
			if (ResourceLoadChartArea == null)
				return;
			DrawResourceLoad(e.Graphics, ResourceLoadChartArea.ClientRectangle);
			OnResourceLoadChartAreaPostPaint(e.Graphics, e.ClipRectangle);
		}

		private DateTime GetShowingDateHour(float x)
		{
			return GetDateHour(GetShowingDateTime(x));
		}

		/// <summary>
		/// Truncates to the whole hour, matching the keys of dateHourPositions.
		/// </summary>
		private static DateTime GetDateHour(DateTime dateTime)
		{
			return dateTime.Date.AddHours(dateTime.Hour);
		}

		private static DateTime GetDay(DateTime dateHour)
		{
			return dateHour.Date;
		}

		/// <summary>
		/// Walks back to the culture's first day of the week.
		/// </summary>
		private static DateTime GetWeek(DateTime dateHour)
		{
			DayOfWeek firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			DateTime week = dateHour.Date;
			while (week.DayOfWeek != firstDayOfWeek)
				week = week.AddDays(-1d);
			return week;
		}

		private static DateTime GetMonth(DateTime dateHour)
		{
			return new DateTime(dateHour.Year, dateHour.Month, 1);
		}

		/// <summary>
		/// Walks back to month 1, 4, 7 or 10; for example, August gives 1 July.
		/// </summary>
		private static DateTime GetQuarter(DateTime dateHour)
		{
			DateTime quarter = GetMonth(dateHour);
			while (quarter.Month % 3 != 1)
				quarter = quarter.AddMonths(-1);
			return quarter;
		}

		private static DateTime GetYear(DateTime dateHour)
		{
			return new DateTime(dateHour.Year, 1, 1);
		}

		/// <summary>
		/// Disposing components also disposes the two timers created with it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer set-up: wires the worker's DoWork and completion handlers, sets both timers to
		/// 1 ms with their Tick handlers, and hooks Load and Resize; the control starts at 640 by
		/// 100.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.rebuildBackgroundWorker = new System.ComponentModel.BackgroundWorker();
			this.rebuildTimer = new System.Windows.Forms.Timer(this.components);
			this.loadControlsTimer = new System.Windows.Forms.Timer(this.components);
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
			// ResourceLoadChartView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "ResourceLoadChartView";
			this.Size = new System.Drawing.Size(640, 100);
			this.Load += new System.EventHandler(this.ResourceLoadChartView_Load);
			this.Resize += new System.EventHandler(this.ResourceLoadChartView_Resize);
			this.ResumeLayout(false);
		}
	}
}
