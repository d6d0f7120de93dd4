using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace DalvoZa.ProjectDataControlLibrary
{
    /// <summary>
    /// Displays project tasks in a Gantt Chart, allowing to edit task and project properties inline, or using dialog boxes.  Indentation links are controlled using arrows buttons, task dependencies are controlled drag and drop.
    /// </summary>
    /// <remarks>Use <see cref="GanttChartView.DataSource"/> to bind the control to an <see cref="System.Collections.Generic.IEnumerable{ProjectTask}"/> data source, or to a <see cref="System.Data.DataTable"/>.
    /// <para>When specifying the <see cref="GanttChartView.DataSource"/>, you can optionally set to use asynchronous operations, or to show task baselines using some specific planned members.</para>
    /// </remarks>
    public partial class GanttChartView : UserControl, INotifyPropertyChanged
    {
        #region Appearance

        /// <summary>
        /// Gets or sets the default <see cref="System.Drawing.Brush"/> for tasks assignments.
        /// </summary>
        [Browsable(false)]
        public Brush DefaultAssignmentsBrush { get { return defaultAssignmentsBrush; } set { if (value == DefaultAssignmentsBrush) return; defaultAssignmentsBrush = value; Rebind(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DefaultAssignmentsBrush))); } }
        /// <summary>
        /// Gets or sets the default <see cref="System.Drawing.Font"/> for tasks assignments.
        /// </summary>
        [Browsable(false)]
        public Font DefaultAssignmentsFont { get { return defaultAssignmentsFont; } set { if (value == DefaultAssignmentsFont) return; defaultAssignmentsFont = value; Rebind(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DefaultAssignmentsFont))); } }

        /// <summary>
        /// Gets or sets the default <see cref="System.Drawing.Brush"/> for bar texts.
        /// </summary>
        [Browsable(false)]
        public Brush DefaultBarTextsBrush { get { return defaultBarTextsBrush; } set { if (value == DefaultBarTextsBrush) return; defaultBarTextsBrush = value; Rebind(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DefaultBarTextsBrush))); } }
        /// <summary>
        /// Gets or sets the default <see cref="System.Drawing.Font"/> for bar texts.
        /// </summary>
        [Browsable(false)]
        public Font DefaultBarTextsFont { get { return defaultBarTextsFont; } set { if (value == DefaultBarTextsFont) return; defaultBarTextsFont = value; Rebind(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DefaultBarTextsFont))); } }

        /// <summary>
        /// Gets or sets the default <see cref="System.Drawing.Brush"/> for left texts.
        /// </summary>
        [Browsable(false)]
        public Brush DefaultLeftTextsBrush { get { return defaultLeftTextsBrush; } set { if (value == DefaultLeftTextsBrush) return; defaultLeftTextsBrush = value; Rebind(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DefaultLeftTextsBrush))); } }
        /// <summary>
        /// Gets or sets the default <see cref="System.Drawing.Font"/> for left texts.
        /// </summary>
        [Browsable(false)]
        public Font DefaultLeftTextsFont { get { return defaultLeftTextsFont; } set { if (value == DefaultLeftTextsFont) return; defaultLeftTextsFont = value; Rebind(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DefaultLeftTextsFont))); } }

        /// <summary>
        /// Gets or sets the default <see cref="System.Drawing.Brush"/> for top texts.
        /// </summary>
        [Browsable(false)]
        public Brush DefaultTopTextsBrush { get { return defaultTopTextsBrush; } set { if (value == DefaultTopTextsBrush) return; defaultTopTextsBrush = value; Rebind(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DefaultTopTextsBrush))); } }
        /// <summary>
        /// Gets or sets the default <see cref="System.Drawing.Font"/> for top texts.
        /// </summary>
        [Browsable(false)]
        public Font DefaultTopTextsFont { get { return defaultTopTextsFont; } set { if (value == DefaultTopTextsFont) return; defaultTopTextsFont = value; Rebind(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DefaultTopTextsFont))); } }

        /// <summary>
        /// Gets or sets the default <see cref="System.Drawing.Brush"/> for bottom texts.
        /// </summary>
        [Browsable(false)]
        public Brush DefaultBottomTextsBrush { get { return defaultBottomTextsBrush; } set { if (value == DefaultBottomTextsBrush) return; defaultBottomTextsBrush = value; Rebind(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DefaultBottomTextsBrush))); } }
        /// <summary>
        /// Gets or sets the default <see cref="System.Drawing.Font"/> for bottom texts.
        /// </summary>
        [Browsable(false)]
        public Font DefaultBottomTextsFont { get { return defaultBottomTextsFont; } set { if (value == DefaultBottomTextsFont) return; defaultBottomTextsFont = value; Rebind(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DefaultBottomTextsFont))); } }

        /// <summary>
        /// Gets or sets the default <see cref="System.Drawing.Brush"/> for critical remainings texts.
        /// </summary>
        [Browsable(false)]
        public Brush DefaultCriticalRemainingsTextBrush { get { return defaultCriticalRemainingsTextBrush; } set { if (value == DefaultCriticalRemainingsTextBrush) return; defaultCriticalRemainingsTextBrush = value; Rebind(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DefaultCriticalRemainingsTextBrush))); } }
        /// <summary>
        /// Gets or sets the default <see cref="System.Drawing.Font"/> for critical remainings texts.
        /// </summary>
        [Browsable(false)]
        public Font DefaultCriticalRemainingsTextFont { get { return defaultCriticalRemainingsTextFont; } set { if (value == DefaultCriticalRemainingsTextFont) return; defaultCriticalRemainingsTextFont = value; Rebind(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DefaultCriticalRemainingsTextFont))); } }

        #endregion

        #region Behavior

        /// <summary>
        /// Gets or sets a value indicating if asynchronous operations are to be used internally by the component.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(true)]
        public virtual bool UseAsynchronousOperations { get { return useAsynchronousOperations; } set { if (value == UseAsynchronousOperations) return; useAsynchronousOperations = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(UseAsynchronousOperations))); } }

        /// <summary>
        /// Provides printing support, managed internally.
        /// </summary>
        [Browsable(false)]
        public virtual PrintDocument PrintDocument { get { return printDocument; } }

        /// <summary>
        /// Displays a native print dialog box.
        /// </summary>
        [Browsable(false)]
        public virtual PrintDialog PrintDialog { get { return printDialog; } }

        /// <summary>
        /// Displays a native print preview dialog box.
        /// </summary>
        [Browsable(false)]
        public virtual PrintPreviewDialog PrintPreviewDialog { get { return printPreviewDialog; } }

        /// <summary>
        /// Displays a native print setup dialog box.
        /// </summary>
        [Browsable(false)]
        public virtual PageSetupDialog PageSetupDialog { get { return pageSetupDialog; } }

        #endregion

        #region Data

        #region Data source

        // Data Source member.

        /// <summary>
        /// Gets or sets the source data object for the Gantt Chart view control.
        /// </summary>
        /// <remarks>You can bind the data source to an <see cref="System.Collections.Generic.IEnumerable{ProjectTask}"/> data source, or to a <see cref="System.Data.DataTable"/> object.
        /// <para>When using a data source, the other related data source member properties are also used.</para>
        /// </remarks>
        [Description("Indicates the source of data for the Gantt Chart view control")]
        [Category("Data")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [AttributeProvider(typeof(IListSource))]
        [DefaultValue(null)]
        public virtual object DataSource { get { return dataSource; } set { if (value == DataSource) return; dataSource = value; DataBind(); OnDataSourceChanged(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DataSource))); } }

        /// <summary>
        /// Gets or sets the sub-list (member) of the data source to show in the Gantt Chart view control.
        /// </summary>
        /// <remarks>This works when the data source is a collection of lists</remarks>
        [Description("Indicates a sub-list of the DataSource to show in the Gantt Chart view control")]
        [Category("Data")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        [DefaultValue("")]
        public virtual string DataMember { get { return dataMember; } set { if (value == DataMember) return; dataMember = value; DataBind(); OnDataMemberChanged(); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(DataMember))); } }

        #endregion

        #region Bar row indent members

        // Indent Level member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the indent level column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be an integer.</remarks>
        [Description("Specifies the indent level property name of the databound items (the property type should be integer)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string IndentLevelMember
        {
            get { return indentLevelMember; }
            // Of all the member setters shown, only this one resets parents and checks
            // dependencies. A change to the indent level member can alter which task is a parent,
            // and the other members are not handled that way.
            set
            {
                // C# string equality compares contents, so assigning the same name again returns
                // at once. No parent reset, dependency check, rebind or event happens in that
                // case. Null and the empty string count as different values here, so switching
                // between them runs every step below.
                if (value == IndentLevelMember)
                    return;
                indentLevelMember = value;
                // The grid is updated only when it exists. With no grid, the name is still stored
                // in the field above, and the parent, dependency and rebind steps below still run.
                if (TasksTreeGrid != null)
                    TasksTreeGrid.IndentLevelMember = indentLevelMember;
                // ResetParents runs both before and after the two dependency checks. Keep both
                // calls and keep them in this order. Dropping or moving either one changes the
                // parent state the checks start from, and the state Rebind sees afterwards.
                ResetParents();
                // The dependency checks run only after parents have been reset for the new indent
                // level member. Calling them before that first ResetParents would make them work
                // on parent state left over from the previous member name.
                CheckDependencies();
                CheckDependentTasks();
                ResetParents();
                // Rebind comes after all four parent and dependency calls. The chart is therefore
                // rebuilt once per assignment, from settled state, rather than after each step.
                Rebind();
                // Both notifications are raised after Rebind. Handlers therefore see the control
                // already rebound to the new indent level member, never a half-updated state.
                OnIndentLevelMemberChanged();
                // PropertyChanged is raised after the typed changed event. A listener here sees
                // the rebound control as well as anything the typed handler has already done.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(IndentLevelMember)));
            }
        }

        // Tree Image Index member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the tree image index column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be an integer.</remarks>
        [Description("Specifies the tree image index property name of the databound items (the property type should be integer)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string TreeImageIndexMember
        {
            get { return treeImageIndexMember; }
            // This setter never calls Rebind. The new name reaches only the grid, as its image
            // index member, and the chart is not rebuilt when it changes.
            set
            {
                // A repeated assignment returns before the grid is touched. Setting the grid's
                // image index member directly therefore bypasses this check and both events.
                if (value == TreeImageIndexMember)
                    return;
                treeImageIndexMember = value;
                // Without a grid, the name is only kept in the field, and no other step in this
                // setter applies it.
                if (TasksTreeGrid != null)
                    TasksTreeGrid.ImageIndexMember = treeImageIndexMember;
                // The typed event fires even when no grid took the new name, so handlers cannot
                // use it as a sign that the grid was updated.
                OnTreeImageIndexMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(TreeImageIndexMember)));
            }
        }

        // Is Expanded member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the is expanded column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="bool"/>.</remarks>
        [Description("Specifies the is expanded property name of the databound items (the property type should be boolean)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string IsExpandedMember
        {
            get { return isExpandedMember; }
            // No parent or dependency state is reset here, even though this member affects the
            // tree. Only the indent level member triggers that work.
            set
            {
                // Equal names skip the grid update as well as the rebind. The grid is told only
                // about real changes.
                if (value == IsExpandedMember)
                    return;
                isExpandedMember = value;
                // Unlike the tree image index member, this name goes to the grid and is also
                // applied through Rebind below.
                if (TasksTreeGrid != null)
                    TasksTreeGrid.IsExpandedMember = isExpandedMember;
                // Rebind is called only after the grid has received the new name, so the rebuild
                // never runs while the grid still holds the old expanded member.
                Rebind();
                OnIsExpandedMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsExpandedMember)));
            }
        }

        #endregion

        #region Bar row element visibility

        // Tool Tip member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the tool-tip column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="string"/>.</remarks>
        [Description("Specifies the tool-tip property name of the databound items (the property type should be string)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string ToolTipMember
        {
            get { return toolTipMember; }
            set
            {
                if (value == ToolTipMember)
                    return;
                // This setter does not touch the grid. The tool-tip member takes effect only
                // through the Rebind call that follows.
                toolTipMember = value;
                // Rebind rebuilds from the whole data source, so even a tool-tip change costs as
                // much as changing a date or work member.
                Rebind();
                OnToolTipMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(ToolTipMember)));
            }
        }

        // Is Visible member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the is visible column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="bool"/>.</remarks>
        [Description("Specifies the is visible property name of the databound items (the property type should be Boolean), used to show or hide the task in the Gantt Chart")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string IsVisibleMember
        {
            get { return isVisibleMember; }
            set
            {
                if (value == IsVisibleMember)
                    return;
                // The visibility member is stored and rebound like the chart members. It does not
                // run the parent or dependency steps that the indent level member needs.
                isVisibleMember = value;
                // The new visibility member only takes effect once Rebind has run. Until then, the
                // typed event and PropertyChanged have not fired either.
                Rebind();
                OnIsVisibleMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsVisibleMember)));
            }
        }

        #endregion

        #region Bar row chart members

        // Start member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the start column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be either a <see cref="DateTime"/> structure, or a <see cref="string"/>.</remarks>
        [Description("Specifies the start property name of the databound items (the property type should be DateTime or string)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string StartMember
        {
            get { return startMember; }
            set
            {
                // A repeated start member name returns before Rebind, so assigning the same value
                // in a loop does not rebuild the chart each time.
                if (value == StartMember)
                    return;
                startMember = value;
                // From here on, every chart member setter follows one order: store the field,
                // Rebind, raise the typed changed event, then raise PropertyChanged. Keep Rebind
                // ahead of both events so that no handler observes the old binding.
                Rebind();
                OnStartMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(StartMember)));
            }
        }

        // Planned Start member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the baseline (planned) start column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be either a <see cref="DateTime"/> structure, or a <see cref="string"/>.</remarks>
        [Description("Specifies the baseline (planned) start property name of the databound items (the property type should be DateTime or string)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string PlannedStartMember
        {
            get { return plannedStartMember; }
            set
            {
                // Planned and actual members are compared separately, so the same name may be used
                // for both without either setter treating it as unchanged.
                if (value == PlannedStartMember)
                    return;
                plannedStartMember = value;
                // Baseline members are stored and rebound on their own. Setting the planned start
                // member leaves the start member as it is, and the reverse holds too.
                Rebind();
                OnPlannedStartMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PlannedStartMember)));
            }
        }

        // Work member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the work column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be either a <see cref="double"/>, or a <see cref="string"/>.</remarks>
        [Description("Specifies the work property name of the databound items (the property type should be double or string)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string WorkMember
        {
            get { return workMember; }
            set
            {
                if (value == WorkMember)
                    return;
                workMember = value;
                // Each member assignment rebinds the whole source. Setting the work, completed
                // work and their planned counterparts one after another causes four rebinds.
                Rebind();
                OnWorkMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(WorkMember)));
            }
        }

        // Planned Work member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the baseline (planned) work column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be either a <see cref="double"/>, or a <see cref="string"/>.</remarks>
        [Description("Specifies the baseline (planned) work property name of the databound items (the property type should be double or string)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string PlannedWorkMember
        {
            get { return plannedWorkMember; }
            set
            {
                if (value == PlannedWorkMember)
                    return;
                plannedWorkMember = value;
                // Changing the planned work member triggers a full Rebind, just as the actual work
                // member does.
                Rebind();
                OnPlannedWorkMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PlannedWorkMember)));
            }
        }

        // Completed Work member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the completed work column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be either a <see cref="double"/>, or a <see cref="string"/>.</remarks>
        [Description("Specifies the completed work property name of the databound items (the property type should be double or string)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string CompletedWorkMember
        {
            get { return completedWorkMember; }
            set
            {
                if (value == CompletedWorkMember)
                    return;
                completedWorkMember = value;
                // The completed work member rebinds on its own. Nothing in this setter checks it
                // against the work member or compares the two values.
                Rebind();
                OnCompletedWorkMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(CompletedWorkMember)));
            }
        }

        // Planned Completed Work member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the baseline (planned) completed work column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be either a <see cref="double"/>, or a <see cref="string"/>.</remarks>
        [Description("Specifies the baseline (planned) completed work property name of the databound items (the property type should be double or string)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string PlannedCompletedWorkMember
        {
            get { return plannedCompletedWorkMember; }
            set
            {
                if (value == PlannedCompletedWorkMember)
                    return;
                plannedCompletedWorkMember = value;
                // The planned completed work member is independent of the actual completed work
                // member and rebinds the chart alone.
                Rebind();
                OnPlannedCompletedWorkMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PlannedCompletedWorkMember)));
            }
        }

        // Resources member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to resources column in the Gantt Chart view control (for databinding).
        /// </summary>
        [Description("Specifies the resources property name of the databound items (the property type should be string or collection of strings)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string ResourcesMember
        {
            get { return resourcesMember; }
            set
            {
                if (value == ResourcesMember)
                    return;
                // The resources member only stores a name. Whether the named field holds one
                // string or a collection is left to Rebind.
                resourcesMember = value;
                // Rebind runs before ResourcesMemberChanged, so a handler for that event sees the
                // chart already rebound to the new resources field.
                Rebind();
                OnResourcesMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(ResourcesMember)));
            }
        }

        // Bar Text member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the bar text column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="string"/>, or a type converted to <see cref="string"/>.</remarks>
        [Description("Specifies the bar text property name of the databound items (the property type should be string)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string BarTextMember
        {
            get { return barTextMember; }
            set
            {
                if (value == BarTextMember)
                    return;
                barTextMember = value;
                // The bar, left, top and bottom text members are each rebound separately. Setting
                // all four causes four full rebinds.
                Rebind();
                OnBarTextMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(BarTextMember)));
            }
        }

        // Left Text member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the left text column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="string"/>, or a type converted to <see cref="string"/>.</remarks>
        [Description("Specifies the left text property name of the databound items (the property type should be string)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string LeftTextMember
        {
            get { return leftTextMember; }
            set
            {
                if (value == LeftTextMember)
                    return;
                leftTextMember = value;
                // The left text member follows the same store, rebind and notify order as the
                // other text members, with no link to the left text font or brush defaults.
                Rebind();
                OnLeftTextMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(LeftTextMember)));
            }
        }

        // Top Text member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the top text column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="string"/>, or a type converted to <see cref="string"/>.</remarks>
        [Description("Specifies the top text property name of the databound items (the property type should be string)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string TopTextMember
        {
            get { return topTextMember; }
            set
            {
                if (value == TopTextMember)
                    return;
                topTextMember = value;
                // A repeated top text member name returns before Rebind, so no rebuild happens and
                // neither event is raised.
                Rebind();
                OnTopTextMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(TopTextMember)));
            }
        }

        // Bottom Text member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the bottom text column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="string"/>, or a type converted to <see cref="string"/>.</remarks>
        [Description("Specifies the bottom text property name of the databound items (the property type should be string)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string BottomTextMember
        {
            get { return bottomTextMember; }
            set
            {
                if (value == BottomTextMember)
                    return;
                bottomTextMember = value;
                // The bottom text member is applied only through Rebind. This setter leaves the
                // grid alone.
                Rebind();
                OnBottomTextMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(BottomTextMember)));
            }
        }

        // Predecessors member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the predecessors column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="string"/>, or a collection of integer indexes, or dictionary of integer indexes and <see cref="DependencyType"/> objects, or <see cref="PredecessorCollection"/>.</remarks>
        [Description("Specifies the predecessors property name of the databound items (the property type should be string, or collection of integer indexes, dictionary of integer indexes and DependencyType objects, or PredecessorCollection)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string PredecessorsMember
        {
            get { return predecessorsMember; }
            set
            {
                if (value == PredecessorsMember)
                    return;
                // Changing the predecessors member runs no dependency check. Only the indent level
                // member setter calls CheckDependencies and CheckDependentTasks.
                predecessorsMember = value;
                // Rebind is the only step that applies the new predecessors member. The equality
                // check above is the one way this setter avoids a rebuild.
                Rebind();
                OnPredecessorsMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PredecessorsMember)));
            }
        }

        // Interruptions member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the interruptions column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a dictionary of work relative start points and intervals, both in hours, or an <see cref="InterruptionCollection"/>.</remarks>
        [Description("Specifies the interruptions property name of the databound items (the property type should be dictionary of double work relative start points in hours-duration and double intervals in hours or InterruptionCollection)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string InterruptionsMember
        {
            get { return interruptionsMember; }
            set
            {
                if (value == InterruptionsMember)
                    return;
                // The remarks describe each interruption as a start point and an interval, both in
                // hours of work. For example, an entry of 8 and 4 would mean a pause of 4 hours
                // that begins after 8 hours of work.
                interruptionsMember = value;
                // Rebind picks up the new interruptions member. The planned interruptions member
                // is left as it was.
                Rebind();
                OnInterruptionsMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(InterruptionsMember)));
            }
        }

        // Planned Interruptions member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the baseline (planned) interruptions column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a dictionary of work relative start points and intervals, both in hours, or an <see cref="InterruptionCollection"/>.</remarks>
        [Description("Specifies the baseline (planned) interruptions property name of the databound items (the property type should be dictionary of double work relative start points in hours-duration and double intervals in hours or InterruptionCollection)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string PlannedInterruptionsMember
        {
            get { return plannedInterruptionsMember; }
            set
            {
                if (value == PlannedInterruptionsMember)
                    return;
                // Baseline interruptions use their own member name, so the actual and planned bars
                // can take interruptions from different fields.
                plannedInterruptionsMember = value;
                Rebind();
                OnPlannedInterruptionsMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PlannedInterruptionsMember)));
            }
        }

        // Parent Pen member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the Gantt Chart parent bar's <see cref="Pen"/> column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="Pen"/>.</remarks>
        [Description("Specifies the Gantt Chart parent pen property name of the databound items (the property type should be Brush)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string ParentPenMember
        {
            get { return parentPenMember; }
            set
            {
                if (value == ParentPenMember)
                    return;
                // Pen and brush members rebind the whole source, exactly like date and work
                // members. These setters have no lighter repaint-only path.
                parentPenMember = value;
                Rebind();
                OnParentPenMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(ParentPenMember)));
            }
        }

        // Pen member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the Gantt Chart bar's <see cref="Pen"/> column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="Pen"/>.</remarks>
        [Description("Specifies the Gantt Chart pen property name of the databound items (the property type should be Brush)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string PenMember
        {
            get { return penMember; }
            set
            {
                if (value == PenMember)
                    return;
                // The bar pen member is independent of the parent pen member, so each can name a
                // different field or be left empty on its own.
                penMember = value;
                Rebind();
                OnPenMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PenMember)));
            }
        }

        // Planned Pen member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the baseline (planned) Gantt Chart bar's <see cref="Pen"/> column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="Pen"/>.</remarks>
        [Description("Specifies the baseline (planned) Gantt Chart pen property name of the databound items (the property type should be Brush)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string PlannedPenMember
        {
            get { return plannedPenMember; }
            set
            {
                if (value == PlannedPenMember)
                    return;
                // Setting the planned pen member rebinds even when no planned start or work member
                // has been set. Nothing in this setter checks for that.
                plannedPenMember = value;
                Rebind();
                OnPlannedPenMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PlannedPenMember)));
            }
        }

        // Interruption Pen member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the Gantt Chart interruption's <see cref="Pen"/> column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="Pen"/>.</remarks>
        [Description("Specifies the Gantt Chart interruption pen property name of the databound items (the property type should be Brush)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string InterruptionPenMember
        {
            get { return interruptionPenMember; }
            set
            {
                if (value == InterruptionPenMember)
                    return;
                // The interruption pen member rebinds separately from the interruption brush
                // member. Changing both costs two rebinds.
                interruptionPenMember = value;
                Rebind();
                OnInterruptionPenMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(InterruptionPenMember)));
            }
        }

        // Planned Interruption Pen member.
        
        /// <summary>
        /// Gets or sets the name of the property that is bound to the baseline (planned) Gantt Chart interruption's <see cref="Pen"/> column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="Pen"/>.</remarks>
        [Description("Specifies the baseline (planned) Gantt Chart interruption pen property name of the databound items (the property type should be Brush)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string PlannedInterruptionPenMember
        {
            get { return plannedInterruptionPenMember; }
            set
            {
                if (value == PlannedInterruptionPenMember)
                    return;
                // The planned interruption pen member follows the same store, rebind and notify
                // order as the actual interruption pen member.
                plannedInterruptionPenMember = value;
                Rebind();
                OnPlannedInterruptionPenMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PlannedInterruptionPenMember)));
            }
        }

        // Parent Work Brush member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the Gantt Chart parent bar's work <see cref="Brush"/> column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="Brush"/>.</remarks>
        [Description("Specifies the Gantt Chart parent work brush property name of the databound items (the property type should be Brush)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string ParentWorkBrushMember
        {
            get { return parentWorkBrushMember; }
            set
            {
                if (value == ParentWorkBrushMember)
                    return;
                // The parent work brush member is kept apart from the work brush member, so parent
                // bars and ordinary bars can read their brushes from different fields.
                parentWorkBrushMember = value;
                Rebind();
                OnParentWorkBrushMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(ParentWorkBrushMember)));
            }
        }

        // Work Brush member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the Gantt Chart bar's work <see cref="Brush"/> column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="System.Drawing.Brush"/>.</remarks>
        [Description("Specifies the Gantt Chart work brush property name of the databound items (the property type should be Brush)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string WorkBrushMember
        {
            get { return workBrushMember; }
            set
            {
                if (value == WorkBrushMember)
                    return;
                // The new work brush member takes effect only after Rebind. Handlers for
                // WorkBrushMemberChanged run after the rebuild.
                workBrushMember = value;
                Rebind();
                OnWorkBrushMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(WorkBrushMember)));
            }
        }

        // Planned Work Brush member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the baseline (planned) Gantt Chart bar's work <see cref="Brush"/> column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="Brush"/>.</remarks>
        [Description("Specifies the baseline (planned) Gantt Chart work brush property name of the databound items (the property type should be Brush)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string PlannedWorkBrushMember
        {
            get { return plannedWorkBrushMember; }
            set
            {
                if (value == PlannedWorkBrushMember)
                    return;
                // Setting the planned work brush member rebinds on its own. It does not touch the
                // actual work brush member.
                plannedWorkBrushMember = value;
                Rebind();
                OnPlannedWorkBrushMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PlannedWorkBrushMember)));
            }
        }

        // Interruption Brush member.

        /// <summary>
        /// Gets or sets the name of the property that is bound to the Gantt Chart interruption's work <see cref="Brush"/> column in the Gantt Chart view control (for databinding).
        /// </summary>
        /// <remarks>The property type should be a <see cref="Brush"/>.</remarks>
        [Description("Specifies the Gantt Chart interruption brush property name of the databound items (the property type should be Brush)")]
        [Category("Data")]
        [DefaultValue("")]
        [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string InterruptionBrushMember
        {
            get { return interruptionBrushMember; }
            set
            {
                if (value == InterruptionBrushMember)
                    return;
                // The interruption brush member is compared, stored and rebound independently of
                // the interruption pen member.
                interruptionBrushMember = value;
                Rebind();
                OnInterruptionBrushMemberChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(InterruptionBrushMember)));
            }
        }

        #endregion

        #endregion
    }
}
