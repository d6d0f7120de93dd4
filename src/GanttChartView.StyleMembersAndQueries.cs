#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;

#endregion

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// Represents the Gantt Chart control, which displays the project and program management data in the specified Gantt Chart format.
	/// </summary>
	public partial class GanttChartView : UserControl, INotifyPropertyChanged {

		#region Data bindings

		#region baseline interruptions brush member

		/// <summary>
		/// Gets or sets the Gantt Chart baseline planned interruption brush property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the baseline (planned) Gantt Chart interruption brush property name of the databound items (the property type should be Brush)"),
		Category("Data")
		]
		public virtual string PlannedInterruptionBrushMember {
			get { return plannedInterruptionBrushMember; }
			set {
				// An unchanged value returns early, so no rebind or change notification happens.
				// Every data member setter below follows this pattern.
				if (value == PlannedInterruptionBrushMember) {
					return;
				}
				plannedInterruptionBrushMember = value;
				// The field is assigned before Rebind so that rebinding reads the new member name.
				// The Changed hook and PropertyChanged run only after the rebind.
				Rebind();
				OnPlannedInterruptionBrushMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("PlannedInterruptionBrushMember"));
				}
			}
		}

		#endregion

		#region completed work brush member

		/// <summary>
		/// Gets or sets the Gantt Chart completed work brush property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the Gantt Chart completed work brush property name of the databound items (the property type should be Brush)"),
		Category("Data")
		]
		public virtual string CompletedWorkBrushMember {
			get { return completedWorkBrushMember; }
			set {
				if (value == CompletedWorkBrushMember) {
					return;
				}
				completedWorkBrushMember = value;
				Rebind();
				OnCompletedWorkBrushMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("CompletedWorkBrushMember"));
				}
			}
		}

		#endregion

		#region baseline completed work brush member

		/// <summary>
		/// Gets or sets the Gantt Chart baseline planned completed work brush property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the baseline (planned) Gantt Chart completed work brush property name of the databound items (the property type should be Brush)"),
		Category("Data")
		]
		public virtual string PlannedCompletedWorkBrushMember {
			get { return plannedCompletedWorkBrushMember; }
			set {
				if (value == PlannedCompletedWorkBrushMember) {
					return;
				}
				plannedCompletedWorkBrushMember = value;
				Rebind();
				OnPlannedCompletedWorkBrushMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("PlannedCompletedWorkBrushMember"));
				}
			}
		}

		#endregion

		#region assignments brush member

		/// <summary>
		/// Gets or sets the Gantt Chart assignments brush property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the assignments Gantt Chart brush property name of the databound items (the property type should be Brush)"),
		Category("Data")
		]
		public virtual string AssignmentsBrushMember {
			get { return assignmentsBrushMember; }
			set {
				if (value == AssignmentsBrushMember) {
					return;
				}
				assignmentsBrushMember = value;
				Rebind();
				OnAssignmentsBrushMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("AssignmentsBrushMember"));
				}
			}
		}

		#endregion

		#region assignments font member

		/// <summary>
		/// Gets or sets the Gantt Chart assignments font property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the assignments Gantt Chart font property name of the databound items (the property type should be Font)"),
		Category("Data")
		]
		public virtual string AssignmentsFontMember {
			get { return assignmentsFontMember; }
			set {
				if (value == AssignmentsFontMember) {
					return;
				}
				assignmentsFontMember = value;
				Rebind();
				OnAssignmentsFontMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("AssignmentsFontMember"));
				}
			}
		}

		#endregion

		#region bar texts brush member

		/// <summary>
		/// Gets or sets the Gantt Chart bar texts brush property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the bar texts Gantt Chart brush property name of the databound items (the property type should be Brush)"),
		Category("Data")
		]
		public virtual string BarTextsBrushMember {
			get { return barTextsBrushMember; }
			set {
				if (value == BarTextsBrushMember) {
					return;
				}
				barTextsBrushMember = value;
				Rebind();
				OnBarTextsBrushMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("BarTextsBrushMember"));
				}
			}
		}

		#endregion

		#region bar texts font member

		/// <summary>
		/// Gets or sets the Gantt Chart bar texts font property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the bar texts Gantt Chart font property name of the databound items (the property type should be Font)"),
		Category("Data")
		]
		public virtual string BarTextsFontMember {
			get { return barTextsFontMember; }
			set {
				if (value == BarTextsFontMember) {
					return;
				}
				barTextsFontMember = value;
				Rebind();
				OnBarTextsFontMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("BarTextsFontMember"));
				}
			}
		}

		#endregion

		#region left texts brush member

		/// <summary>
		/// Gets or sets the Gantt Chart left texts brush property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the left texts Gantt Chart brush property name of the databound items (the property type should be Brush)"),
		Category("Data")
		]
		public virtual string LeftTextsBrushMember {
			get { return leftTextsBrushMember; }
			set {
				if (value == LeftTextsBrushMember) {
					return;
				}
				leftTextsBrushMember = value;
				Rebind();
				OnLeftTextsBrushMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("LeftTextsBrushMember"));
				}
			}
		}

		#endregion

		#region left texts font member

		/// <summary>
		/// Gets or sets the Gantt Chart left texts font property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the left texts Gantt Chart font property name of the databound items (the property type should be Font)"),
		Category("Data")
		]
		public virtual string LeftTextsFontMember {
			get { return leftTextsFontMember; }
			set {
				if (value == LeftTextsFontMember) {
					return;
				}
				leftTextsFontMember = value;
				Rebind();
				OnLeftTextsFontMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("LeftTextsFontMember"));
				}
			}
		}

		#endregion

		#region top texts brush member

		/// <summary>
		/// Gets or sets the Gantt Chart top texts brush property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the top texts Gantt Chart brush property name of the databound items (the property type should be Brush)"),
		Category("Data")
		]
		public virtual string TopTextsBrushMember {
			get { return topTextsBrushMember; }
			set {
				if (value == TopTextsBrushMember) {
					return;
				}
				topTextsBrushMember = value;
				Rebind();
				OnTopTextsBrushMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("TopTextsBrushMember"));
				}
			}
		}

		#endregion

		#region top texts font member

		/// <summary>
		/// Gets or sets the Gantt Chart top texts font property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the top texts Gantt Chart font property name of the databound items (the property type should be Font)"),
		Category("Data")
		]
		public virtual string TopTextsFontMember {
			get { return topTextsFontMember; }
			set {
				if (value == TopTextsFontMember) {
					return;
				}
				topTextsFontMember = value;
				Rebind();
				OnTopTextsFontMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("TopTextsFontMember"));
				}
			}
		}

		#endregion

		#region bottom texts brush member

		/// <summary>
		/// Gets or sets the Gantt Chart bottom texts brush property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the bottom texts Gantt Chart brush property name of the databound items (the property type should be Brush)"),
		Category("Data")
		]
		public virtual string BottomTextsBrushMember {
			get { return bottomTextsBrushMember; }
			set {
				if (value == BottomTextsBrushMember) {
					return;
				}
				bottomTextsBrushMember = value;
				Rebind();
				OnBottomTextsBrushMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("BottomTextsBrushMember"));
				}
			}
		}

		#endregion

		#region bottom texts font member

		/// <summary>
		/// Gets or sets the Gantt Chart bottom texts font property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the bottom texts Gantt Chart font property name of the databound items (the property type should be Font)"),
		Category("Data")
		]
		public virtual string BottomTextsFontMember {
			get { return bottomTextsFontMember; }
			set {
				if (value == BottomTextsFontMember) {
					return;
				}
				bottomTextsFontMember = value;
				Rebind();
				OnBottomTextsFontMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("BottomTextsFontMember"));
				}
			}
		}

		#endregion

		#region critical remainings text brush member

		/// <summary>
		/// Gets or sets the Gantt Chart critical remainings text brush property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the remainings Gantt Chart brush property name of the databound items (the property type should be Brush)"),
		Category("Data")
		]
		public virtual string CriticalRemainingsTextBrushMember {
			get { return criticalRemainingsTextBrushMember; }
			set {
				if (value == CriticalRemainingsTextBrushMember) {
					return;
				}
				criticalRemainingsTextBrushMember = value;
				Rebind();
				OnCriticalRemainingsTextBrushMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("CriticalRemainingsTextBrushMember"));
				}
			}
		}

		#endregion

		#region critical remainings text font member

		/// <summary>
		/// Gets or sets the Gantt Chart critical remainings text font property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the remainings Gantt Chart font property name of the databound items (the property type should be Font)"),
		Category("Data")
		]
		public virtual string CriticalRemainingsTextFontMember {
			get { return criticalRemainingsTextFontMember; }
			set {
				if (value == CriticalRemainingsTextFontMember) {
					return;
				}
				criticalRemainingsTextFontMember = value;
				Rebind();
				OnCriticalRemainingsTextFontMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("CriticalRemainingsTextFontMember"));
				}
			}
		}

		#endregion

		#region Gantt image index member

		/// <summary>
		/// Gets or sets the Gantt Chart image index property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the Gantt Chart image index property name of the databound items (the property type should be integer)"),
		Category("Data")
		]
		public virtual string GanttImageIndexMember {
			get { return ganttImageIndexMember; }
			set {
				if (value == GanttImageIndexMember) {
					return;
				}
				ganttImageIndexMember = value;
				Rebind();
				OnGanttImageIndexMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("GanttImageIndexMember"));
				}
			}
		}

		#endregion

		#region markers member

		/// <summary>
		/// Gets or sets the Gantt Chart markers property name of the databound items.
		/// </summary>
		[
		DefaultValue(""),
		Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(UITypeEditor)),
		Description("Specifies the Gantt Chart markers property name of the databound items (the property type should be dictionary of decimal work relative start points in hours and integer marker image indexes or MarkerCollection)"),
		Category("Data")
		]
		public virtual string MarkersMember {
			get { return markersMember; }
			set {
				// The markers member may name either a dictionary from work-relative start points
				// in decimal hours to image indexes, or a MarkerCollection.
				if (value == MarkersMember) {
					return;
				}
				markersMember = value;
				Rebind();
				OnMarkersMemberChanged();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("MarkersMember"));
				}
			}
		}

		#endregion

		#endregion

		#region Methods

		#region Gantt Chart hit testing

		/// <summary>
		/// Calculates the specified point client coordinates into hit test information on the header of the Gantt Chart.
		/// </summary>
		/// <param name="x">The horizontal coordinate of the Gantt Chart header, where x is the number of pixels from the left border of the area of the control.</param>
		/// <param name="y">The vertical coordinate of the Gantt Chart control header, where y is the number of pixels from the top border of the area of the control.</param>
		/// <returns>The hit test information on the header of the Gantt Chart view.</returns>
		public HitTestInfo GanttChartHeaderHitTest(int x, int y) {
			// A missing header returns null. A point outside the header, or one before any date
			// positions exist, returns an empty HitTestInfo instead, so callers must handle both.
			if (GanttChartHeader == null) {
				return null;
			}
			HitTestInfo result = new HitTestInfo();
			lock (syncRoot) {
				if (x < 0 || x >= GanttChartHeader.Width || y < 0 || y >= GanttChartHeader.Height
					|| dateHourPositions.Count == 0) {
					return result; // no hit
				}
				// The upper half of the header is the date row and the lower half is the day-time
				// row. With a height of 40, y from 0 to 19 hits dates and y from 20 to 39 hits day
				// times.
				result.type = y < GanttChartHeader.Height / 2 ? GanttChartHitTestType.HeaderDateArea : GanttChartHitTestType.HeaderDayTimeArea;
				result.dateTime = GetShowingDateTime(x);
				// The hour is derived from the date-time just computed, so the two assignments
				// must stay in this order.
				result.dateHour = GetShowingDateHour(result.DateTime);
			}
			return result;
		}

		/// <summary>
		/// Calculates the specified point client coordinates into hit test information on the area of the Gantt Chart.
		/// </summary>
		/// <param name="x">The horizontal coordinate of the Gantt Chart map header control, where x is the number of pixels from the left border of the area of the control.</param>
		/// <param name="y">The vertical coordinate of the Gantt Chart control header, where y is the number of pixels from the top border of the area of the control.</param>
		/// <returns>The hit test information on the area of the Gantt chart view.</returns>
		public HitTestInfo GanttChartAreaHitTest(int x, int y) {
			if (GanttChartArea == null) {
				return null;
			}
			HitTestInfo result = new HitTestInfo();
			lock (syncRoot) {
				// A point outside the area, or a chart with no laid-out date positions, returns a
				// result with default fields.
				if (x < 0 || x >= GanttChartArea.Width || y < 0 || y >= GanttChartArea.Height || dateHourPositions.Count == 0) {
					return result; // no hit
				}
				result.dateTime = GetShowingDateTime(x);
				result.dateHour = GetShowingDateHour(result.DateTime);
				result.rowIndex = GetRowIndex(y);
				// A negative row index means the point lies below the last task row, and it is
				// reported as no hit.
				if (result.RowIndex >= 0) {
					result.type = GanttChartHitTestType.TaskArea;
					result.workPosition = GetWorkPosition(result.RowIndex, result.DateTime);
					// Math.Round defaults to rounding to even, so a work position of 2.5 gives
					// hour 2 and 3.5 gives hour 4.
					result.workHourPosition = (int)Math.Round(result.WorkPosition);
				}
				else {
					result.type = GanttChartHitTestType.None;
				}
			}
			return result;
		}

		/// <summary>
		/// Calculates the specified point client coordinates into dependency hit test information on the area of the Gantt Chart.
		/// </summary>
		/// <param name="x">The horizontal coordinate of the Gantt Chart map header control, where x is the number of pixels from the left border of the area of the control.</param>
		/// <param name="y">The vertical coordinate of the Gantt Chart control header, where y is the number of pixels from the top border of the area of the control.</param>
		/// <returns>The hit test information on the area of the Gantt chart view.</returns>
		public DependencyHitTestInfo GanttChartAreaDependencyHitTest(int x, int y) {
			if (GanttChartArea == null) {
				return null;
			}
			DependencyHitTestInfo result = new DependencyHitTestInfo();
			lock (syncRoot) {
				if (x < 0 || x >= GanttChartArea.Width || y < 0 || y >= GanttChartArea.Height || dateHourPositions.Count == 0) {
					return result; // no hit
				}
				// This is the hit tolerance in pixels: half of ExtraWidth, but never below 1. For
				// example, ExtraWidth 8 gives 4. Because the distance tests use a strict "<" on
				// integer coordinates, a tolerance of 1 only matches points exactly on the line.
				float tolerance = Math.Max(1, ExtraWidth / 2);
				foreach (Rectangle rectangle in dependencyLines.Keys) {
					var dependencyParameters = dependencyLines[rectangle];
					var dependencyType = dependencyParameters.Value.Key;
					var hit = false;
					switch (dependencyType) {
						case DependencyType.FinishStart:
						case DependencyType.StartFinish:
							// Each rectangle stores a dependency path as a horizontal run from (X,
							// Y) to (X + Width, Y), then a vertical run at X + Width from Y to Y +
							// Height. Width and Height may be negative, so each run is tested in
							// both directions.
							if (((rectangle.Width >= 0 && x >= rectangle.X && x <= rectangle.X + rectangle.Width) || (rectangle.Width < 0 && x <= rectangle.X && x >= rectangle.X + rectangle.Width)) && Math.Abs(rectangle.Y - y) < tolerance
								|| ((rectangle.Height >= 0 && y >= rectangle.Y && y <= rectangle.Y + rectangle.Height) || (rectangle.Height < 0 && y <= rectangle.Y && y >= rectangle.Y + rectangle.Height)) && Math.Abs(rectangle.X + rectangle.Width - x) < tolerance) {
								hit = true;
							}
							break;
						case DependencyType.StartStart:
							// Start-to-start paths turn ExtraWidth pixels before X + Width. The
							// vertical run sits at X + Width - ExtraWidth, and a final horizontal
							// run along Y + Height goes back out to X + Width.
							if (((rectangle.Width - ExtraWidth >= 0 && x >= rectangle.X && x <= rectangle.X + rectangle.Width - ExtraWidth) || (rectangle.Width - ExtraWidth < 0 && x <= rectangle.X && x >= rectangle.X + rectangle.Width - ExtraWidth)) && Math.Abs(rectangle.Y - y) < tolerance
								|| ((rectangle.Height >= 0 && y >= rectangle.Y && y <= rectangle.Y + rectangle.Height) || (rectangle.Height < 0 && y <= rectangle.Y && y >= rectangle.Y + rectangle.Height)) && Math.Abs(rectangle.X + rectangle.Width - ExtraWidth - x) < tolerance
								|| ((ExtraWidth >= 0 && x >= rectangle.X + rectangle.Width - ExtraWidth && x <= rectangle.X + rectangle.Width) || (ExtraWidth < 0 && x <= rectangle.X + rectangle.Width - ExtraWidth && x >= rectangle.X + rectangle.Width)) && Math.Abs(rectangle.Y + rectangle.Height - y) < tolerance) {
								hit = true;
							}
							break;
						case DependencyType.FinishFinish:
							// Finish-to-finish paths mirror the start-to-start case. The vertical
							// run sits ExtraWidth pixels past X + Width, and the bottom run comes
							// back from there to X + Width.
							if (((rectangle.Width + ExtraWidth >= 0 && x >= rectangle.X && x <= rectangle.X + rectangle.Width + ExtraWidth) || (rectangle.Width + ExtraWidth < 0 && x <= rectangle.X && x >= rectangle.X + rectangle.Width + ExtraWidth)) && Math.Abs(rectangle.Y - y) < tolerance
								|| ((rectangle.Height >= 0 && y >= rectangle.Y && y <= rectangle.Y + rectangle.Height) || (rectangle.Height < 0 && y <= rectangle.Y && y >= rectangle.Y + rectangle.Height)) && Math.Abs(rectangle.X + rectangle.Width + ExtraWidth - x) < tolerance
								|| ((ExtraWidth <= 0 && x >= rectangle.X + rectangle.Width + ExtraWidth && x <= rectangle.X + rectangle.Width) || (ExtraWidth > 0 && x <= rectangle.X + rectangle.Width + ExtraWidth && x >= rectangle.X + rectangle.Width)) && Math.Abs(rectangle.Y + rectangle.Height - y) < tolerance) {
								hit = true;
							}
							break;
					}
					// The loop does not stop at the first hit. When paths overlap, the last
					// matching rectangle in enumeration order decides the row, predecessor and
					// type.
					if (hit) {
						// The row index is Key.Value.Value.Key and the predecessor row index is
						// Key.Value.Value.Value of the stored parameters.
						result.rowIndex = dependencyLines[rectangle].Key.Value.Value.Key;
						result.predecessorRowIndex = dependencyLines[rectangle].Key.Value.Value.Value;
						result.dependencyType = dependencyType;
					}
				}
				// A line counts as hit only when both the row and the predecessor index are
				// non-negative.
				if (result.RowIndex >= 0 && result.PredecessorRowIndex >= 0) {
					result.type = GanttChartDependencyHitTestType.DependencyLine;
				}
				else {
					result.type = GanttChartDependencyHitTestType.None;
				}
			}
			return result;
		}

		#endregion

		#region data retrieval

		#region start and finish

		/// <summary>
		/// Gets the task start date at the specified row index.
		/// </summary>
		/// <param name="rowIndex">The index of the task row.</param>
		/// <returns>The start date of the task.</returns>
		public virtual DateTime GetStart(int rowIndex) {
			Task task = GetWorkTask(rowIndex);
			return task.Start;
		}

		/// <summary>
		/// Gets the task finish date at the specified row index.
		/// </summary>
		/// <param name="rowIndex">The index of the task row.</param>
		/// <returns>The finish date of the task.</returns>
		public virtual DateTime GetFinish(int rowIndex) {
			Task task = GetWorkTask(rowIndex);
			// The finish is not stored. It is derived by the schedule from the start, the work
			// hours and the interruptions.
			return Schedule.GetFinish(task.Start, task.Work, task.Interruptions.ToDictionary());
		}

		/// <summary>
		/// Gets the project start date.
		/// </summary>
		/// <returns>The start of the earliest starting task.</returns>
		public virtual DateTime GetProjectStart() {
			// If there are no task rows, this returns DateTime.MaxValue. Unlike the finish, parent
			// tasks are always included here.
			DateTime result = DateTime.MaxValue;
			for (int i = 0; i < RowCount; i++) {
				if (!TasksTreeGrid.Rows[i].IsNewRow) {
					Task task = GetWorkTask(i);
					DateTime date = task.Start;
					if (result > date) {
						result = date;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets the project finish date.
		/// </summary>
		/// <returns>The finish of the latest finishing task.</returns>
		public virtual DateTime GetProjectFinish() {
			// If there are no task rows, this returns DateTime.MinValue, and callers see no
			// finish.
			DateTime result = DateTime.MinValue;
			for (int i = 0; i < RowCount; i++) {
				if (!TasksTreeGrid.Rows[i].IsNewRow) {
					Task task = GetWorkTask(i);
					// The && binds before the ||. Parent tasks count toward the project finish
					// only when AllowUpdateParentTasks is true and AutoManageParentTasks is false.
					// Leaf tasks always count.
					if (!task.IsParent || AllowUpdateParentTasks && !AutoManageParentTasks) {
						DateTime date = Schedule.GetFinish(task.Start, task.Work, task.Interruptions.ToDictionary());
						if (result < date) {
							result = date;
						}
					}
				}
			}
			return result;
		}

		#endregion

		#region critical tasks

		/// <summary>
		/// Gets a value indicating whether the specified task row is critical or not, based on the specified project target finish date and task finish dates constraints. 
		/// </summary>
		/// <param name="rowIndex">The index of the task row.</param>
		/// <param name="maximumProjectFinishDate">The maximum allowed finish date for the entire project.</param>
		/// <param name="taskFinishConstraints">The dictionary with earliest finish end-dates for each task row index.</param>
		/// <param name="taskCriticalDuration">The duration in hours to consider a task critical. Default value is zero (0), meaning that tasks that actually violate schedule. Specifying a higher number (e.g. 24.0 hours) would include also tasks that are close to violation.</param>
		/// <returns>True if the task is critical, false otherwise.</returns>
		public virtual bool IsCritical(int rowIndex, DateTime maximumProjectFinishDate, IDictionary<int, DateTime> taskFinishConstraints, double taskCriticalDuration) {
			// With no grid or no schedule, nothing is ever reported as critical.
			if (TasksTreeGrid == null || Schedule == null) {
				return false;
			}
			// The grid's placeholder new row is never critical.
			if (TasksTreeGrid.Rows[rowIndex].IsNewRow) {
				return false;
			}
			DateTime thisFinish = GetFinish(rowIndex);
			// The task is critical when the schedule difference from its finish to the project
			// limit is at most taskCriticalDuration hours. With 24.0, a difference of 16 hours
			// counts as critical, and 30 hours does not.
			if (Schedule.GetDifference(thisFinish, maximumProjectFinishDate) <= taskCriticalDuration) {
				return true;
			}
			// A per-row finish constraint applies the same tolerance. Rows without an entry in the
			// dictionary, or a null dictionary, skip this test.
			if (taskFinishConstraints != null && taskFinishConstraints.ContainsKey(rowIndex)) {
				DateTime taskFinishConstraint = taskFinishConstraints[rowIndex];
				if (Schedule.GetDifference(thisFinish, taskFinishConstraint) <= taskCriticalDuration) {
					return true;
				}
			}
			// A leaf task is also critical when a critical successor waits on it. Each successor
			// is checked against this task and all its ancestors as predecessors. The successor
			// must have a finish-start link and must start no more than taskCriticalDuration hours
			// after this finish.
			if (!TasksTreeGrid.HasChildRows(rowIndex)) {
				List<int> rowIndexes = new List<int>();
				rowIndexes.Add(rowIndex);
				rowIndexes.AddRange(TasksTreeGrid.GetAllLevelsParentRowsIndexes(rowIndex));
				foreach (int predecessorRowIndex in rowIndexes) {
					for (int i = 0; i < RowCount; i++) {
						if (!TasksTreeGrid.Rows[i].IsNewRow) {
							Task task = GetDependencyTask(i);
							// Successors come from GetDependencyTask, while this task's finish
							// comes from GetWorkTask through GetFinish.
							if (task.Predecessors.Contains(predecessorRowIndex) && task.Predecessors.Find(predecessorRowIndex).DependencyType == DependencyType.FinishStart && !(Schedule.GetDifference(thisFinish, task.Start) > taskCriticalDuration)) {
								if (IsCritical(i, maximumProjectFinishDate, taskFinishConstraints, taskCriticalDuration)) {
									return true;
								}
							}
						}
					}
				}
			}
			else {
				// A parent task is critical exactly when at least one of its direct children is
				// critical. The children are checked recursively.
				List<int> rowIndexes = TasksTreeGrid.GetChildRowsIndexes(rowIndex);
				foreach (int row in rowIndexes) {
					if (IsCritical(row, maximumProjectFinishDate, taskFinishConstraints, taskCriticalDuration)) {
						return true;
					}
				}
			}
			return false;
		}

		#endregion

		#region printed pages

		/// <summary>
		/// Gets the number of printable pages required for printing all of this Gantt Chart view.
		/// </summary>
		/// <param name="printSize">The size of the printable area page to break the Gantt chart view in.</param>
		/// <returns>The total number of printable pages required.</returns>
		public virtual int GetPrintablePagesCount(Size printSize) {
			// Tree grid pages come first and chart pages follow. PrintPage relies on this order to
			// route page indexes.
			return GetPrintableTaskTreeGridPagesCount(printSize) + GetPrintableGanttChartPagesCount(printSize);
		}

		/// <summary>
		/// Gets the number of printable pages required to display all the content of the Gantt Chart view horizontally.
		/// </summary>
		/// <param name="printWidth">The width of the printable area page to break the Gantt chart view in.</param>
		/// <returns>The number of horizontal printable pages required.</returns>
		public virtual int GetPrintablePagesHorizontalCount(int printWidth) {
			return GetPrintableTaskTreeGridPagesHorizontalCount(printWidth) + GetPrintableGanttChartPagesHorizontalCount(printWidth);
		}

		/// <summary>
		/// Gets the number of printable pages required to display all the content of the Gantt Chart view vertically.
		/// </summary>
		/// <param name="printHeight">The height of the printable area page to break the Gantt chart view in.</param>
		/// <returns>The number of vertical printable pages required.</returns>
		public virtual int GetPrintablePagesVerticalCount(int printHeight) {
			if (TasksTreeGrid == null) {
				return 0;
			}
			int columnHeadersHeight = TasksTreeGrid.ColumnHeadersVisible ? TasksTreeGrid.ColumnHeadersHeight : 0;
			// The count starts at one page, so an empty grid still yields one. The column headers
			// are counted again at the top of each page. With printHeight 100, headers 20 and rows
			// of 30, two rows fit (80), and the third starts page 2 at 20 + 30.
			int pagesCount = 1, heightSpace = columnHeadersHeight;
			foreach (DataGridViewRow row in TasksTreeGrid.Rows) {
				if (row.Visible && !row.IsNewRow) {
					if (heightSpace + row.Height > printHeight) {
						pagesCount++;
						heightSpace = columnHeadersHeight;
					}
					heightSpace += row.Height;
				}
			}
			return pagesCount;
		}

		/// <summary>
		/// Gets the number of printable pages required to display all the content of the task tree grid (view) control portion of the Gantt Chart view.
		/// </summary>
		/// <param name="printSize">The size of the printable area page to break the Gantt chart view in.</param>
		/// <returns>The total number of task tree grid printable pages required.</returns>
		public virtual int GetPrintableTaskTreeGridPagesCount(Size printSize) {
			// The tree grid and the chart share the same vertical page count. Each part's total is
			// its horizontal count times that count.
			return GetPrintableTaskTreeGridPagesHorizontalCount(printSize.Width) * GetPrintablePagesVerticalCount(printSize.Height);
		}

		/// <summary>
		/// Gets the number of printable pages required to display all the content of the task tree grid (view) control portion of the Gantt Chart view horizontally.
		/// </summary>
		/// <param name="printWidth">The width of the printable area page to break the Gantt chart view in.</param>
		/// <returns>The number of horizontal task tree grid printable pages required.</returns>
		public virtual int GetPrintableTaskTreeGridPagesHorizontalCount(int printWidth) {
			if (TasksTreeGrid == null) {
				return 0;
			}
			if (!ShowTasksTreeGrid) {
				return 0;
			}
			// Row headers are counted on each horizontal page only when they are visible and row
			// indexes are shown.
			int rowHeadersWidth = TasksTreeGrid.RowHeadersVisible && TasksTreeGrid.ShowRowIndexes ? TasksTreeGrid.RowHeadersWidth : 0;
			// Columns are packed left to right, and each new page starts with the row header width
			// again.
			int pagesCount = 1, widthSpace = rowHeadersWidth;
			foreach (DataGridViewColumn column in DisplayedColumns(TasksTreeGrid.Columns)) {
				if (widthSpace + column.Width > printWidth) {
					pagesCount++;
					widthSpace = rowHeadersWidth;
				}
				widthSpace += column.Width;
			}
			return pagesCount;
		}

		/// <summary>
		/// Gets the number of printable pages required to display all the content of the Gantt Chart control portion of the Gantt Chart view.
		/// </summary>
		/// <param name="printSize">The size of the printable area page to break the Gantt chart view in.</param>
		/// <returns>The total number of Gantt Chart printable pages required.</returns>
		public virtual int GetPrintableGanttChartPagesCount(Size printSize) {
			return GetPrintableGanttChartPagesHorizontalCount(printSize.Width) * GetPrintablePagesVerticalCount(printSize.Height);
		}

		/// <summary>
		/// Gets the number of printable pages required to display all the content of the Gantt Chart control portion of the Gantt Chart view horizontally.
		/// </summary>
		/// <param name="printWidth">The width of the printable area page to break the Gantt chart view in.</param>
		/// <returns>The number of horizontal Gantt Chart printable pages required.</returns>
		public virtual int GetPrintableGanttChartPagesHorizontalCount(int printWidth) {
			if (Schedule == null) {
				return 0;
			}
			if (!ShowGanttChart) {
				return 0;
			}
			DateTime projectFinish = GetProjectFinish();
			int rowHeadersWidth = TasksTreeGrid.RowHeadersVisible && TasksTreeGrid.ShowRowIndexes ? TasksTreeGrid.RowHeadersWidth : 0;
			float widthSpace = rowHeadersWidth;
			int pagesCount = 1;

			// Each day from CurrentDate's date through the project finish is walked hour by hour.
			// Comparing midnight dates with the finish includes the whole finish day. With no
			// tasks, the finish is MinValue, the loop never runs, and one page is returned.
			for (DateTime date = CurrentDate.Date; date <= projectFinish; date = date.AddDays(1)) {
				Schedule.GetScheduleIntervals(date);
				for (int hourIndex = 0; hourIndex < 24; hourIndex++) {
					bool print = false;
					var hasWorkingDayTime = Schedule.HasWorkingDaytime(date, hourIndex, (hourIndex + 1));
					var isWorkingDay = Schedule.IsWorkingDay(date);
					// When non-working days are shown, an hour prints if this date has working
					// time in it, if ShowNonworkingDaytime is set, or if the date-less schedule
					// check finds working time in that hour.
					if (ShowNonworkingDays) {
						if (hasWorkingDayTime || (ShowNonworkingDaytime || Schedule.HasWorkingDaytime(hourIndex, hourIndex + 1))) {
							print = true;
						}
					}
					else if (hasWorkingDayTime || (ShowNonworkingDaytime && isWorkingDay)) {
						print = true;
					}

					if (print) {
						// Every printed hour takes HourScale pixels, and row headers repeat on
						// every page. With printWidth 500, row headers 40 and HourScale 20, a page
						// holds 23 hours (40 + 23 × 20 = 500), and the 24th hour starts a new
						// page.
						if (widthSpace + HourScale > printWidth) {
							pagesCount++;
							widthSpace = rowHeadersWidth;
						}
						widthSpace += HourScale;
					}
				}
			}
			return pagesCount;
		}

		/// <summary>
		/// Draws the specified printable page of the Gantt Chart view on the specified graphics.
		/// </summary>
		/// <param name="pageIndex">The index of the page to print.</param>
		/// <param name="graphics">The graphics surface on which to print the page.</param>
		/// <param name="printBounds">The printable area bounds.</param>
		public virtual void PrintPage(int pageIndex, Graphics graphics, Rectangle printBounds) {
			// Indexes below the tree grid page count print grid pages, and the rest are shifted
			// down into chart pages. With 6 grid pages, page index 7 prints chart page 1.
			int taskTreeGridPagesCount = GetPrintableTaskTreeGridPagesCount(printBounds.Size);
			if (pageIndex < taskTreeGridPagesCount) {
				PrintTasksTreeGridPage(pageIndex, graphics, printBounds);
			}
			else {
				PrintGanttChartPage(pageIndex - taskTreeGridPagesCount, graphics, printBounds);
			}
		}

		/// <summary>
		/// Draws the specified printable page of the task tree grid (view) control portion of the Gantt Chart view on the specified graphics.
		/// </summary>
		/// <param name="pageIndex">The index of the page to print.</param>
		/// <param name="graphics">The graphics surface on which to print the page.</param>
		/// <param name="printBounds">The printable area bounds.</param>
		public virtual void PrintTasksTreeGridPage(int pageIndex, Graphics graphics, Rectangle printBounds) {
			int verticalPagesCount = GetPrintablePagesVerticalCount(printBounds.Height);
			// The pages run down each horizontal strip before moving right. With 3 vertical pages,
			// index 4 is horizontal page 1, vertical page 1.
			PrintTasksTreeGridPage(pageIndex / verticalPagesCount, pageIndex % verticalPagesCount, graphics, printBounds);
		}
		#endregion


		#endregion

		#endregion
	}
}
