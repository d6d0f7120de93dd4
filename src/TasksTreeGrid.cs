using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// Displays the tasks of a <see cref="GanttChartView"/> as a tree. The rows keep the order of the bound
	/// list, and each row's indent level (<see cref="IndentLevelMember"/>) places it under the nearest row
	/// above it that has a lower level.
	/// </summary>
	/// <remarks>
	/// <para>The tree column (<see cref="TreeColumnIndex"/>) draws each row indented by its level, with an
	/// expand/collapse glyph on parent rows (a click on it toggles the row) and the <see cref="TreeImageList"/>
	/// image given by <see cref="ImageIndexMember"/>. Collapsing a parent hides all its descendants.</para>
	/// <para>Alt+Shift+Right indents the current row (at most one level deeper than the row above it) and
	/// Alt+Shift+Left outdents it, while no cell is being edited and the grid is not read-only.</para>
	/// <para>The member names refer to properties of the bound items, or to column names when the grid is not
	/// bound. Columns are not sortable, so that row indexes always equal list indexes.</para>
	/// </remarks>
	public class TasksTreeGrid : DataGridView, INotifyPropertyChanged
	{
		// Room for the expand/collapse glyph, kept on every row so that the texts line up.
		private const int GlyphWidth = 16;
		private const int GlyphSize = 8;

		private string indentLevelMember = string.Empty;
		private string isExpandedMember = string.Empty;
		private string imageIndexMember = string.Empty;
		private int treeColumnIndex;
		private ImageList treeImageList;
		private int indentationWidth = 16;
		private bool showRowIndexes = true;
		private CurrencyManager listManager;
		private bool updatingRowsVisibility;
		// The last known indent level and expanded state of each item (the bound item, or the row itself when
		// unbound), so that a change is reported once whichever way it arrives; when IsExpandedMember is empty,
		// the expanded states are kept here too.
		private ConditionalWeakTable<object, RowState> rowStates = new ConditionalWeakTable<object, RowState>();

		private sealed class RowState
		{
			internal int IndentLevel;
			internal bool IsExpanded = true;
			internal bool LocalIsExpanded = true;
		}

		#region Properties

		/// <summary>
		/// Gets or sets the name of the member holding each row's indent level, an integer (0 at the top level).
		/// </summary>
		[Category("Data"), DefaultValue("")]
		[Description("Specifies the indent level property name of the bound items (the property type should be integer)")]
		public virtual string IndentLevelMember
		{
			get { return this.indentLevelMember; }
			set
			{
				if (value == this.IndentLevelMember)
					return;
				this.indentLevelMember = value;
				this.ResetRowStates();
				this.OnPropertyChanged("IndentLevelMember");
			}
		}

		/// <summary>
		/// Gets or sets the name of the member holding whether each row is expanded, a <see cref="bool"/>
		/// (true when missing). When empty, the grid keeps the expanded states itself.
		/// </summary>
		[Category("Data"), DefaultValue("")]
		[Description("Specifies the is expanded property name of the bound items (the property type should be boolean)")]
		public virtual string IsExpandedMember
		{
			get { return this.isExpandedMember; }
			set
			{
				if (value == this.IsExpandedMember)
					return;
				this.isExpandedMember = value;
				this.ResetRowStates();
				this.OnPropertyChanged("IsExpandedMember");
			}
		}

		/// <summary>
		/// Gets or sets the name of the member holding the index of each row's image in
		/// <see cref="TreeImageList"/>, an integer (-1 for none).
		/// </summary>
		[Category("Data"), DefaultValue("")]
		[Description("Specifies the tree image index property name of the bound items (the property type should be integer)")]
		public virtual string ImageIndexMember
		{
			get { return this.imageIndexMember; }
			set
			{
				if (value == this.ImageIndexMember)
					return;
				this.imageIndexMember = value;
				this.Invalidate();
				this.OnPropertyChanged("ImageIndexMember");
			}
		}

		/// <summary>
		/// Gets or sets the index of the column that is displayed as a tree.
		/// </summary>
		[Category("Behavior"), DefaultValue(0)]
		[Description("Specifies the index of the column that should be displayed as a tree")]
		public virtual int TreeColumnIndex
		{
			get { return this.treeColumnIndex; }
			set
			{
				if (value == this.TreeColumnIndex)
					return;
				this.treeColumnIndex = value;
				this.Invalidate();
				this.OnPropertyChanged("TreeColumnIndex");
			}
		}

		/// <summary>
		/// Gets or sets the image list of the tree images; while set, room for an image is kept on every row.
		/// </summary>
		[Category("Appearance"), DefaultValue(null)]
		[Description("Specifies the image list to use for displaying tree row images")]
		public virtual ImageList TreeImageList
		{
			get { return this.treeImageList; }
			set
			{
				if (value == this.TreeImageList)
					return;
				this.treeImageList = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the width in pixels of one indent level in the tree column.
		/// </summary>
		[Category("Appearance"), DefaultValue(16)]
		[Description("Specifies the width in pixels of one indent level in the tree column")]
		public virtual int IndentationWidth
		{
			get { return this.indentationWidth; }
			set
			{
				this.indentationWidth = Math.Max(0, value);
				this.Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets whether the row headers show the 1-based row numbers. Inside a
		/// <see cref="GanttChartView"/> this is its <see cref="GanttChartView.ShowTaskRowIndexes"/>.
		/// </summary>
		[Category("Appearance"), DefaultValue(true)]
		[Description("Specifies whether to display the row indexes in the row headers")]
		public virtual bool ShowRowIndexes
		{
			get { return this.InternalGanttChartView != null ? this.InternalGanttChartView.ShowTaskRowIndexes : this.showRowIndexes; }
			set
			{
				this.showRowIndexes = value;
				if (this.InternalGanttChartView != null)
					this.InternalGanttChartView.ShowTaskRowIndexes = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// The Gantt Chart view that owns this grid, or null.
		/// </summary>
		internal GanttChartView InternalGanttChartView { get; set; }

		#endregion

		#region Events

		/// <summary>
		/// Occurs when IndentLevelMember, IsExpandedMember, ImageIndexMember or TreeColumnIndex is changed.
		/// </summary>
		[Category("Behavior"), Description("Occurs when a property of the control is changed")]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Occurs after the bound list has changed and the grid has updated its rows, with the list's arguments.
		/// </summary>
		[Category("Data"), Description("Occurs after the bound list has changed")]
		public event ListChangedEventHandler DataSourceListChanged;

		/// <summary>
		/// Occurs when a row's indent level has changed: by an edit, through the bound list, or by an indent or
		/// outdent.
		/// </summary>
		[Category("Behavior"), Description("Occurs when the indent level of a row has changed")]
		public event DataGridViewRowEventHandler RowIndentLevelChanged;

		/// <summary>
		/// Occurs when a row has been expanded or collapsed.
		/// </summary>
		[Category("Behavior"), Description("Occurs when a row has been expanded or collapsed")]
		public event DataGridViewRowEventHandler RowIsExpandedChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnDataSourceListChanged(ListChangedEventArgs e)
		{
			if (this.DataSourceListChanged != null)
				this.DataSourceListChanged(this, e);
		}

		protected virtual void OnRowIndentLevelChanged(DataGridViewRowEventArgs e)
		{
			if (this.RowIndentLevelChanged != null)
				this.RowIndentLevelChanged(this, e);
		}

		protected virtual void OnRowIsExpandedChanged(DataGridViewRowEventArgs e)
		{
			if (this.RowIsExpandedChanged != null)
				this.RowIsExpandedChanged(this, e);
		}

		#endregion

		/// <summary>
		/// Gets the number of visible rows shown from the first displayed scrolling row on. Rows
		/// that a collapsed parent hides are not counted, as the view's layout expects; the
		/// base count on Mono counts them too.
		/// </summary>
		public new int DisplayedRowCount(bool includePartialRow)
		{
			int available = this.ClientSize.Height - (this.ColumnHeadersVisible ? this.ColumnHeadersHeight : 0) - (this.HorizontalScrollBar.Visible ? this.HorizontalScrollBar.Height : 0);
			int count = 0, height = 0;
			for (int i = Math.Max(this.FirstDisplayedScrollingRowIndex, 0); i < this.Rows.Count && height < available; i++)
			{
				if (!this.Rows[i].Visible)
					continue;
				height += this.Rows[i].Height;
				if (height <= available || includePartialRow)
					count++;
			}
			return count;
		}

		#region Tree

		/// <summary>
		/// Gets the indent level of a row; 0 for out-of-range rows and the new row.
		/// </summary>
		public virtual int GetIndentLevel(int rowIndex)
		{
			return Math.Max(0, this.GetRowValue(rowIndex, this.IndentLevelMember, 0));
		}

		/// <summary>
		/// Gets whether a row is expanded (true unless its member says otherwise).
		/// </summary>
		public virtual bool GetIsExpanded(int rowIndex)
		{
			if (!String.IsNullOrEmpty(this.IsExpandedMember))
				return this.GetRowValue(rowIndex, this.IsExpandedMember, true);
			var state = this.GetRowState(rowIndex);
			return state == null || state.LocalIsExpanded;
		}

		/// <summary>
		/// Gets whether the next row is indented deeper. Out-of-range rows and the new row are never parents.
		/// </summary>
		public virtual bool HasChildRows(int rowIndex)
		{
			return this.IsTreeRow(rowIndex) && this.IsTreeRow(rowIndex + 1) && this.GetIndentLevel(rowIndex + 1) > this.GetIndentLevel(rowIndex);
		}

		/// <summary>
		/// Gets the nearest row above a row with a lower indent level, or -1 at the top level, out of range and
		/// for the new row.
		/// </summary>
		public virtual int GetParentRowIndex(int rowIndex)
		{
			if (!this.IsTreeRow(rowIndex))
				return -1;
			int indentLevel = this.GetIndentLevel(rowIndex);
			for (int i = rowIndex - 1; i >= 0 && indentLevel > 0; i--)
				if (this.GetIndentLevel(i) < indentLevel)
					return i;
			return -1;
		}

		/// <summary>
		/// Gets the indexes of a row's direct children, in row order.
		/// </summary>
		public virtual List<int> GetChildRowsIndexes(int rowIndex)
		{
			var rowIndexes = new List<int>();
			// A descendant is a direct child when no row between the two has a lower level than it.
			int lowestIndentLevel = int.MaxValue;
			foreach (int childIndex in this.GetAllLevelsChildRowsIndexes(rowIndex))
			{
				int indentLevel = this.GetIndentLevel(childIndex);
				if (indentLevel <= lowestIndentLevel)
				{
					rowIndexes.Add(childIndex);
					lowestIndentLevel = indentLevel;
				}
			}
			return rowIndexes;
		}

		/// <summary>
		/// Gets the indexes of all a row's descendants, in row order.
		/// </summary>
		public virtual List<int> GetAllLevelsChildRowsIndexes(int rowIndex)
		{
			var rowIndexes = new List<int>();
			int indentLevel = this.GetIndentLevel(rowIndex);
			for (int i = rowIndex + 1; this.IsTreeRow(rowIndex) && this.IsTreeRow(i) && this.GetIndentLevel(i) > indentLevel; i++)
				rowIndexes.Add(i);
			return rowIndexes;
		}

		/// <summary>
		/// Gets the indexes of all a row's ancestors, from its parent up to the top level.
		/// </summary>
		public virtual List<int> GetAllLevelsParentRowsIndexes(int rowIndex)
		{
			var rowIndexes = new List<int>();
			for (int i = this.GetParentRowIndex(rowIndex); i >= 0; i = this.GetParentRowIndex(i))
				rowIndexes.Add(i);
			return rowIndexes;
		}

		/// <summary>
		/// Expands or collapses a row: collapsing hides its descendants, expanding shows them again down to
		/// collapsed sub-parents. The state is written to <see cref="IsExpandedMember"/>, and a change raises
		/// <see cref="RowIsExpandedChanged"/>.
		/// </summary>
		public virtual void SetIsExpanded(int rowIndex, bool isExpanded)
		{
			if (!this.IsTreeRow(rowIndex))
				throw new ArgumentOutOfRangeException("rowIndex");
			if (String.IsNullOrEmpty(this.IsExpandedMember))
				this.GetRowState(rowIndex).LocalIsExpanded = isExpanded;
			else
				Task.SetValue(this.GetRowItem(rowIndex), this.IsExpandedMember, isExpanded);
			this.CheckRow(rowIndex);
		}

		/// <summary>
		/// Indents a row by one level, at most one level deeper than the row above it; a collapsed row that
		/// becomes its parent is expanded first. Returns whether the level changed.
		/// </summary>
		public virtual bool IndentRow(int rowIndex)
		{
			if (!this.IsTreeRow(rowIndex) || rowIndex == 0 || String.IsNullOrEmpty(this.IndentLevelMember))
				return false;
			int indentLevel = this.GetIndentLevel(rowIndex);
			if (indentLevel > this.GetIndentLevel(rowIndex - 1))
				return false;
			int parentIndex = rowIndex - 1;
			while (parentIndex >= 0 && this.GetIndentLevel(parentIndex) > indentLevel)
				parentIndex--;
			if (parentIndex >= 0 && !this.GetIsExpanded(parentIndex))
				this.SetIsExpanded(parentIndex, true);
			return this.SetIndentLevel(rowIndex, indentLevel + 1);
		}

		/// <summary>
		/// Outdents a row by one level. Its following siblings become its children, so a collapsed row that
		/// has some is expanded first. Returns whether the level changed.
		/// </summary>
		public virtual bool OutdentRow(int rowIndex)
		{
			if (!this.IsTreeRow(rowIndex) || String.IsNullOrEmpty(this.IndentLevelMember))
				return false;
			int indentLevel = this.GetIndentLevel(rowIndex);
			if (indentLevel == 0)
				return false;
			int nextIndex = rowIndex + 1 + this.GetAllLevelsChildRowsIndexes(rowIndex).Count;
			if (this.IsTreeRow(nextIndex) && this.GetIndentLevel(nextIndex) == indentLevel && !this.GetIsExpanded(rowIndex))
				this.SetIsExpanded(rowIndex, true);
			return this.SetIndentLevel(rowIndex, indentLevel - 1);
		}

		private bool SetIndentLevel(int rowIndex, int indentLevel)
		{
			Task.SetValue(this.GetRowItem(rowIndex), this.IndentLevelMember, indentLevel);
			this.CheckRow(rowIndex);
			return this.GetIndentLevel(rowIndex) == indentLevel;
		}

		private bool IsTreeRow(int rowIndex)
		{
			return rowIndex >= 0 && rowIndex < this.Rows.Count && rowIndex != this.NewRowIndex;
		}

		// The object whose members are read: the bound item, or the row itself when unbound.
		private object GetRowItem(int rowIndex)
		{
			if (!this.IsTreeRow(rowIndex))
				return null;
			var row = this.Rows[rowIndex];
			return row.DataBoundItem ?? row;
		}

		private T GetRowValue<T>(int rowIndex, string member, T defaultValue)
		{
			try
			{
				return Task.GetValue(this.GetRowItem(rowIndex), member, defaultValue);
			}
			catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
			{
				return defaultValue; // such as a cell holding text that is not a number
			}
		}

		private RowState GetRowState(int rowIndex)
		{
			object item = this.GetRowItem(rowIndex);
			RowState state = null;
			if (item == null || this.rowStates.TryGetValue(item, out state))
				return state;
			// A row seen for the first time is known as it is. GetValue adds safely if the Gantt chart's
			// background rebuild reads the tree at the same time.
			return this.rowStates.GetValue(item, key => new RowState
			{
				IndentLevel = this.GetIndentLevel(rowIndex),
				IsExpanded = String.IsNullOrEmpty(this.IsExpandedMember) || this.GetRowValue(rowIndex, this.IsExpandedMember, true)
			});
		}

		// Takes every row's current values as known (after a member name change) and updates the view.
		private void ResetRowStates()
		{
			for (int i = 0; i < this.Rows.Count; i++)
			{
				var state = this.GetRowState(i);
				if (state == null)
					continue;
				state.IndentLevel = this.GetIndentLevel(i);
				state.IsExpanded = this.GetIsExpanded(i);
			}
			this.UpdateRowsVisibility();
			this.Invalidate();
		}

		// Compares a row with its last known values; on a change, updates the view and raises the events.
		private void CheckRow(int rowIndex)
		{
			var state = this.GetRowState(rowIndex);
			if (state == null)
				return;
			int indentLevel = this.GetIndentLevel(rowIndex);
			bool isExpanded = this.GetIsExpanded(rowIndex);
			bool indentLevelChanged = indentLevel != state.IndentLevel;
			bool isExpandedChanged = isExpanded != state.IsExpanded;
			if (!indentLevelChanged && !isExpandedChanged)
				return;
			state.IndentLevel = indentLevel;
			state.IsExpanded = isExpanded;
			this.UpdateRowsVisibility();
			this.Invalidate();
			if (indentLevelChanged)
				this.OnRowIndentLevelChanged(new DataGridViewRowEventArgs(this.Rows[rowIndex]));
			if (isExpandedChanged)
				this.OnRowIsExpandedChanged(new DataGridViewRowEventArgs(this.Rows[rowIndex]));
		}

		// Shows the rows whose ancestors are all expanded and hides the others. A current cell on a row to hide
		// first moves to the nearest shown ancestor, as a bound grid cannot hide its current row.
		private void UpdateRowsVisibility()
		{
			if (this.updatingRowsVisibility)
				return;
			this.updatingRowsVisibility = true;
			try
			{
				var visible = new bool[this.Rows.Count];
				int collapsedIndentLevel = -1; // the level of the collapsed parent whose descendants are skipped
				for (int i = 0; i < visible.Length; i++)
				{
					int indentLevel = this.GetIndentLevel(i);
					if (this.GetRowState(i) != null && collapsedIndentLevel >= 0 && indentLevel > collapsedIndentLevel)
						continue;
					visible[i] = true;
					collapsedIndentLevel = this.HasChildRows(i) && !this.GetIsExpanded(i) ? indentLevel : -1;
				}
				var currentCell = this.CurrentCell;
				if (currentCell != null && currentCell.RowIndex >= 0 && currentCell.RowIndex < visible.Length && !visible[currentCell.RowIndex])
				{
					int rowIndex = currentCell.RowIndex;
					do
						rowIndex = this.GetParentRowIndex(rowIndex);
					while (rowIndex >= 0 && !visible[rowIndex]);
					try
					{
						this.CurrentCell = rowIndex >= 0 ? this.Rows[rowIndex].Cells[currentCell.ColumnIndex] : null;
					}
					catch (InvalidOperationException)
					{ }
				}
				for (int i = 0; i < visible.Length; i++)
				{
					try
					{
						if (this.Rows[i].Visible != visible[i])
							this.Rows[i].Visible = visible[i];
					}
					catch (InvalidOperationException)
					{ } // a bound grid's current row stays shown when the current cell could not move
				}
			}
			finally
			{
				this.updatingRowsVisibility = false;
			}
		}

		#endregion

		#region Data binding

		// Listens to the bound list through the grid's currency manager. Subscribing again after each binding
		// change keeps this handler after the grid's, so that DataSourceListChanged finds the rows updated.
		private void AttachListManager()
		{
			if (this.listManager != null)
				this.listManager.ListChanged -= this.ListManager_ListChanged;
			this.listManager = null;
			try
			{
				if (this.DataSource != null && this.BindingContext != null)
					this.listManager = this.BindingContext[this.DataSource, this.DataMember ?? string.Empty] as CurrencyManager;
			}
			catch (ArgumentException)
			{ } // the data member names no list of the data source
			if (this.listManager != null)
				this.listManager.ListChanged += this.ListManager_ListChanged;
			this.UpdateRowsVisibility();
		}

		private void ListManager_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.ItemChanged && this.IsTreeRow(e.NewIndex))
				this.CheckRow(e.NewIndex);
			else
				this.UpdateRowsVisibility();
			this.OnDataSourceListChanged(e);
		}

		protected override void OnDataSourceChanged(EventArgs e)
		{
			base.OnDataSourceChanged(e);
			this.AttachListManager();
		}

		protected override void OnDataMemberChanged(EventArgs e)
		{
			base.OnDataMemberChanged(e);
			this.AttachListManager();
		}

		protected override void OnBindingContextChanged(EventArgs e)
		{
			base.OnBindingContextChanged(e);
			this.AttachListManager();
		}

		protected override void OnDataBindingComplete(DataGridViewBindingCompleteEventArgs e)
		{
			base.OnDataBindingComplete(e);
			this.AttachListManager();
		}

		protected override void OnRowsAdded(DataGridViewRowsAddedEventArgs e)
		{
			base.OnRowsAdded(e);
			if (this.DataSource == null) // bound rows are handled when the list reports its change
				this.UpdateRowsVisibility();
		}

		protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
		{
			base.OnRowsRemoved(e);
			if (this.DataSource == null)
				this.UpdateRowsVisibility();
		}

		protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
		{
			base.OnCellValueChanged(e);
			this.CheckRow(e.RowIndex);
		}

		protected override void OnColumnAdded(DataGridViewColumnEventArgs e)
		{
			base.OnColumnAdded(e);
			// Sorting would move the rows away from the list indexes that the Gantt chart uses.
			e.Column.SortMode = DataGridViewColumnSortMode.NotSortable;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.listManager != null)
				this.listManager.ListChanged -= this.ListManager_ListChanged;
			base.Dispose(disposing);
		}

		#endregion

		#region Drawing and input

		protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
		{
			base.OnCellFormatting(e);
			// The padding keeps both the text and the editing control right of the indentation, glyph and image.
			// It starts from the cell's inherited padding, as a runtime may format the same style twice.
			if (e.ColumnIndex == this.TreeColumnIndex && this.IsTreeRow(e.RowIndex) && e.CellStyle != null)
			{
				var padding = this.Rows[e.RowIndex].Cells[e.ColumnIndex].InheritedStyle.Padding;
				int offset = this.GetIndentLevel(e.RowIndex) * this.IndentationWidth + GlyphWidth + (this.TreeImageList != null ? this.TreeImageList.ImageSize.Width + 2 : 0);
				e.CellStyle.Padding = new Padding(padding.Left + offset, padding.Top, padding.Right, padding.Bottom);
			}
		}

		protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
		{
			base.OnCellPainting(e);
			if (e.Handled || e.ColumnIndex != this.TreeColumnIndex || !this.IsTreeRow(e.RowIndex))
				return;
			// A text is drawn here, the same way on every runtime; other contents are painted by the cell, within
			// the padding that OnCellFormatting set.
			bool drawText = (e.PaintParts & DataGridViewPaintParts.ContentForeground) != 0 && e.FormattedValue is string;
			e.Paint(e.ClipBounds, drawText ? e.PaintParts & ~DataGridViewPaintParts.ContentForeground : e.PaintParts);
			e.Handled = true;
			var graphics = e.Graphics;
			var graphicsState = graphics.Save();
			graphics.IntersectClip(e.CellBounds);
			int x = e.CellBounds.X + this.GetIndentLevel(e.RowIndex) * this.IndentationWidth;
			int middleY = e.CellBounds.Y + e.CellBounds.Height / 2;
			if (this.HasChildRows(e.RowIndex))
			{
				var box = new Rectangle(x + (GlyphWidth - GlyphSize) / 2, middleY - GlyphSize / 2, GlyphSize, GlyphSize);
				graphics.FillRectangle(SystemBrushes.Window, box);
				graphics.DrawRectangle(SystemPens.ControlDark, box);
				graphics.DrawLine(SystemPens.ControlText, box.Left + 2, middleY, box.Right - 2, middleY);
				if (!this.GetIsExpanded(e.RowIndex))
					graphics.DrawLine(SystemPens.ControlText, box.Left + GlyphSize / 2, box.Top + 2, box.Left + GlyphSize / 2, box.Bottom - 2);
			}
			int imageIndex = this.GetRowValue(e.RowIndex, this.ImageIndexMember, -1);
			if (this.TreeImageList != null && imageIndex >= 0 && imageIndex < this.TreeImageList.Images.Count)
				this.TreeImageList.Draw(graphics, x + GlyphWidth, middleY - this.TreeImageList.ImageSize.Height / 2, imageIndex);
			if (drawText)
			{
				var padding = e.CellStyle.Padding;
				var textBounds = new Rectangle(e.CellBounds.X + padding.Left, e.CellBounds.Y + padding.Top, e.CellBounds.Width - padding.Horizontal - 1, e.CellBounds.Height - padding.Vertical - 1);
				var color = (e.State & DataGridViewElementStates.Selected) != 0 ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor;
				TextRenderer.DrawText(graphics, (string)e.FormattedValue, e.CellStyle.Font ?? this.Font, textBounds, color,
					TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
			}
			graphics.Restore(graphicsState);
		}

		protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e)
		{
			base.OnRowPostPaint(e);
			if (!this.ShowRowIndexes || !this.RowHeadersVisible || e.RowIndex < 0 || e.RowIndex == this.NewRowIndex)
				return;
			var style = this.RowHeadersDefaultCellStyle;
			var bounds = new Rectangle(e.RowBounds.X, e.RowBounds.Y, this.RowHeadersWidth - 4, e.RowBounds.Height);
			TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(CultureInfo.CurrentCulture), style.Font ?? this.Font, bounds,
				style.ForeColor.IsEmpty ? this.ForeColor : style.ForeColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
		}

		protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
		{
			base.OnCellMouseDown(e);
			// The glyph takes GlyphWidth pixels after the row's indentation; e.X is relative to the cell.
			if (e.Button != MouseButtons.Left || e.ColumnIndex != this.TreeColumnIndex || !this.HasChildRows(e.RowIndex))
				return;
			int glyphX = this.GetIndentLevel(e.RowIndex) * this.IndentationWidth;
			if (e.X >= glyphX && e.X < glyphX + GlyphWidth)
				this.SetIsExpanded(e.RowIndex, !this.GetIsExpanded(e.RowIndex));
		}

		/// <summary>
		/// Indents the current row on Alt+Shift+Right and outdents it on Alt+Shift+Left, unless a cell is being
		/// edited or the grid is read-only.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			return this.ProcessIndentKey(keyData) || base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Handles the indent keys as <see cref="ProcessCmdKey"/> does, for runtimes (Mono) that bring them here only.
		/// </summary>
		protected override bool ProcessDataGridViewKey(KeyEventArgs e)
		{
			return this.ProcessIndentKey(e.KeyData) || base.ProcessDataGridViewKey(e);
		}

		private bool ProcessIndentKey(Keys keyData)
		{
			if (keyData != (Keys.Alt | Keys.Shift | Keys.Right) && keyData != (Keys.Alt | Keys.Shift | Keys.Left))
				return false;
			if (this.ReadOnly || this.IsCurrentCellInEditMode || this.CurrentCell == null)
				return false;
			if ((keyData & Keys.KeyCode) == Keys.Right)
				this.IndentRow(this.CurrentCell.RowIndex);
			else
				this.OutdentRow(this.CurrentCell.RowIndex);
			return true;
		}

		#endregion
	}
}
