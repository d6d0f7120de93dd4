/*
 * Wraps one bound task item for a Gantt chart view or a resource load chart view. The item can be
 * a grid row, an item that describes its own properties (ICustomTypeDescriptor), or a plain object
 * read by reflection. Factory methods read each needed value once through the generic GetValue and
 * SetValue helpers, using member names set on the view, and cache the results in fields; pens,
 * brushes and fonts fall back to the view's defaults. Before resources, predecessors, markers and
 * interruptions are read, each member's declared type is probed into flags. Those flags decide
 * both how the value is parsed and how later edits are written back. Setters and the Add, Remove
 * and Set methods update the cached value first and then the source item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

namespace DalvoZa.ProjectDataControlLibrary
{
    /// <summary>
    /// A Task is a snapshot: its private fields are filled only by a factory, a property setter or
    /// an Add, Remove or Set method of this class. A change made to the source item by other means
    /// is not seen until a new Task is built.
    /// </summary>
    internal class Task
    {
        #region Constructors

        /// <summary>
        /// Stores only the view and the item; every other field keeps its default until a factory
        /// fills it, so callers obtain tasks through Create, CreateDependency or CreateWork.
        /// </summary>
        private Task(GanttChartView ganttChartView, object dataObject)
        {
            this.ganttChartView = ganttChartView;
            this.dataObject = dataObject;
        }

        /// <summary>
        /// Builds a task with every value filled for a full Gantt row. Order matters: type flags
        /// are probed before the readers that use them. Start, work and completed work are read
        /// before their planned counterparts, which default to the actual values, and interruptions
        /// are read before planned interruptions, which copy them when no planned member is bound.
        /// The index addresses both the data list and the tree grid rows, so the two must be in the
        /// same order.
        /// </summary>
        internal static Task Create(GanttChartView ganttChartView, IList data, int index)
        {
            // Same selection as GetDataItem: with no data list, the grid row itself is the item.
            // An index at or past the end yields null, and a null item makes every reader return
            // its default.
            var task = new Task(ganttChartView, data == null ? (index < ganttChartView.TasksTreeGrid.RowCount ? ganttChartView.TasksTreeGrid.Rows[index] : null) : (index < data.Count ? data[index] : null));
            task.resourcesIEnumerableEnabled = GetResourcesIEnumerableEnabled(task.dataObject, task.ganttChartView);
            task.resourcesStringEnabled = GetResourcesStringEnabled(task.dataObject, task.GanttChartView);
            task.predecessorsIEnumerableEnabled = GetPredecessorsIEnumerableEnabled(task.dataObject, task.ganttChartView);
            task.predecessorsDictionaryEnabled = GetPredecessorsDictionaryEnabled(task.dataObject, task.ganttChartView);
            task.predecessorsCollectionEnabled = GetPredecessorsCollectionEnabled(task.dataObject, task.ganttChartView);
            task.predecessorsStringEnabled = GetPredecessorsStringEnabled(task.dataObject, task.ganttChartView);
            task.markersDictionaryEnabled = GetMarkersDictionaryEnabled(task.dataObject, task.ganttChartView);
            task.interruptionsDictionaryEnabled = GetInterruptionsDictionaryEnabled(task.dataObject, task.ganttChartView);
            task.plannedInterruptionsDictionaryEnabled = GetPlannedInterruptionsDictionaryEnabled(task.dataObject, task.ganttChartView);
            // Parent, indent and expansion state come from the tree grid at this index, not from
            // the data item.
            task.isParent = GetIsParent(task.ganttChartView, index);
            task.indentLevel = GetIndentLevel(task.ganttChartView, index);
            task.isExpanded = GetIsExpanded(task.ganttChartView, index);
            task.toolTip = GetToolTip(task.dataObject, task.ganttChartView);
            task.isVisible = GetIsVisible(task.dataObject, task.GanttChartView);
            // With no start member or value, the start is DateTime.Now at the moment of reading,
            // so it differs from one task build to the next.
            task.start = GetStart(task.dataObject, task.ganttChartView);
            // Passing the start just read makes an unbound planned start equal the actual start,
            // rather than a second, slightly later DateTime.Now reading.
            task.plannedStart = GetPlannedStart(task.dataObject, task.ganttChartView, task.start);
            task.work = GetWork(task.dataObject, task.ganttChartView);
            task.plannedWork = GetPlannedWork(task.dataObject, task.ganttChartView, task.work);
            // A task is a milestone when its work is zero, negative or NaN. Work read with no
            // member bound is 8.0, which is not a milestone. The flag is computed only here; the
            // Work setter leaves it as it is.
            task.isMilestone = task.Work <= 0 || Double.IsNaN(task.Work);
            task.completedWork = GetCompletedWork(task.dataObject, task.ganttChartView);
            task.plannedCompletedWork = GetPlannedCompletedWork(task.dataObject, task.ganttChartView, task.completedWork);
            // The two resource flags were probed above, so the parser knows whether the member is
            // an enumerable of names, separated text, or neither.
            task.resources = GetResources(task.dataObject, task.ganttChartView, task.resourcesIEnumerableEnabled, task.resourcesStringEnabled);
            task.barText = GetBarText(task.dataObject, task.ganttChartView);
            task.leftText = GetLeftText(task.dataObject, task.ganttChartView);
            task.topText = GetTopText(task.dataObject, task.ganttChartView);
            task.bottomText = GetBottomText(task.dataObject, task.ganttChartView);
            // Predecessors are parsed with dictionary, then enumerable, then string precedence.
            // The collection flag is not passed because it matters only when edits are written
            // back.
            task.predecessors = GetPredecessors(task.dataObject, task.ganttChartView, task.predecessorsDictionaryEnabled, task.predecessorsIEnumerableEnabled, task.predecessorsStringEnabled);
            task.ganttImageIndex = GetGanttImageIndex(task.dataObject, task.ganttChartView);
            task.markers = GetMarkers(task.dataObject, task.ganttChartView, task.markersDictionaryEnabled);
            task.interruptions = GetInterruptions(task.dataObject, task.ganttChartView, task.interruptionsDictionaryEnabled);
            // The actual interruptions just read are passed in so that planned interruptions can
            // copy them when the item has no planned member.
            task.plannedInterruptions = GetPlannedInterruptions(task.dataObject, task.ganttChartView, task.plannedInterruptionsDictionaryEnabled, task.interruptions);
            task.parentPen = GetParentPen(task.dataObject, task.ganttChartView);
            // This overload takes the row index so that a critical task gets the view's critical
            // pen. CreateDependency uses the overload without an index and so never applies that
            // highlighting.
            task.pen = GetPen(task.dataObject, task.ganttChartView, index);
            task.plannedPen = GetPlannedPen(task.dataObject, task.ganttChartView, index);
            task.interruptionPen = GetInterruptionPen(task.dataObject, task.ganttChartView);
            task.plannedInterruptionPen = GetPlannedInterruptionPen(task.dataObject, task.ganttChartView);
            task.parentWorkBrush = GetParentWorkBrush(task.dataObject, task.ganttChartView);
            // As with the pen, critical highlighting replaces the work brush from the data when
            // the view highlights critical tasks.
            task.workBrush = GetWorkBrush(task.dataObject, task.ganttChartView, index);
            task.plannedWorkBrush = GetPlannedWorkBrush(task.dataObject, task.ganttChartView, index);
            task.interruptionBrush = GetInterruptionBrush(task.dataObject, task.ganttChartView);
            task.plannedInterruptionBrush = GetPlannedInterruptionBrush(task.dataObject, task.ganttChartView);
            task.completedWorkBrush = GetCompletedWorkBrush(task.dataObject, task.ganttChartView);
            task.plannedCompletedWorkBrush = GetPlannedCompletedWorkBrush(task.dataObject, task.ganttChartView);
            task.assignmentsBrush = GetAssignmentsBrush(task.dataObject, task.ganttChartView);
            task.assignmentsFont = GetAssignmentsFont(task.dataObject, task.ganttChartView);
            task.barTextsBrush = GetBarTextsBrush(task.dataObject, task.ganttChartView);
            task.barTextsFont = GetBarTextsFont(task.dataObject, task.ganttChartView);
            task.leftTextsBrush = GetLeftTextsBrush(task.dataObject, task.ganttChartView);
            task.leftTextsFont = GetLeftTextsFont(task.dataObject, task.ganttChartView);
            task.topTextsBrush = GetTopTextsBrush(task.dataObject, task.ganttChartView);
            task.topTextsFont = GetTopTextsFont(task.dataObject, task.ganttChartView);
            task.bottomTextsBrush = GetBottomTextsBrush(task.dataObject, task.ganttChartView);
            task.bottomTextsFont = GetBottomTextsFont(task.dataObject, task.ganttChartView);
            task.criticalRemainingsTextBrush = GetCriticalRemainingsTextBrush(task.dataObject, task.ganttChartView);
            task.criticalRemainingsTextFont = GetCriticalRemainingsTextFont(task.dataObject, task.ganttChartView);
            return task;
        }

        /// <summary>
        /// Reads a reduced set of values: predecessors and their type flags, interruptions, parent
        /// state, visibility, start, work, milestone state and the two pens. Fields it does not set
        /// keep their defaults. Resources, markers and planned interruptions stay null, text values
        /// are null, and most drawing properties return the view defaults through their null
        /// fallbacks.
        /// </summary>
        internal static Task CreateDependency(GanttChartView ganttChartView, IList data, int index)
        {
            var task = new Task(ganttChartView, data == null ? (index < ganttChartView.TasksTreeGrid.RowCount ? ganttChartView.TasksTreeGrid.Rows[index] : null) : (index < data.Count ? data[index] : null));
            task.predecessorsIEnumerableEnabled = GetPredecessorsIEnumerableEnabled(task.dataObject, task.ganttChartView);
            task.predecessorsDictionaryEnabled = GetPredecessorsDictionaryEnabled(task.dataObject, task.ganttChartView);
            task.predecessorsCollectionEnabled = GetPredecessorsCollectionEnabled(task.dataObject, task.ganttChartView);
            task.predecessorsStringEnabled = GetPredecessorsStringEnabled(task.dataObject, task.ganttChartView);
            task.interruptionsDictionaryEnabled = GetInterruptionsDictionaryEnabled(task.dataObject, task.ganttChartView);
            task.isParent = GetIsParent(task.ganttChartView, index);
            task.isVisible = GetIsVisible(task.dataObject, task.GanttChartView);
            task.start = GetStart(task.dataObject, task.ganttChartView);
            task.work = GetWork(task.dataObject, task.ganttChartView);
            task.isMilestone = task.Work <= 0 || Double.IsNaN(task.Work);
            task.predecessors = GetPredecessors(task.dataObject, task.ganttChartView, task.predecessorsDictionaryEnabled, task.predecessorsIEnumerableEnabled, task.predecessorsStringEnabled);
            task.interruptions = GetInterruptions(task.dataObject, task.ganttChartView, task.interruptionsDictionaryEnabled);
            task.parentPen = GetParentPen(task.dataObject, task.ganttChartView);
            // The overload without an index reads only the data member or the default pen, with no
            // critical highlighting.
            task.pen = GetPen(task.dataObject, task.ganttChartView);
            return task;
        }

        /// <summary>
        /// Reads only tooltip, visibility, parent state, start, work, milestone state, completed
        /// work and interruptions. Resources, predecessors and markers stay null, so code holding a
        /// task from this factory must not enumerate them.
        /// </summary>
        internal static Task CreateWork(GanttChartView ganttChartView, IList data, int index)
        {
            var task = new Task(ganttChartView, GetDataItem(ganttChartView, data, index));
            task.interruptionsDictionaryEnabled = GetInterruptionsDictionaryEnabled(task.dataObject, task.ganttChartView);
            task.isParent = GetIsParent(task.ganttChartView, index);
            task.toolTip = GetToolTip(task.dataObject, task.ganttChartView);
            task.isVisible = GetIsVisible(task.dataObject, task.GanttChartView);
            task.start = GetStart(task.dataObject, task.ganttChartView);
            task.work = GetWork(task.dataObject, task.ganttChartView);
            task.isMilestone = task.Work <= 0 || Double.IsNaN(task.Work);
            task.completedWork = GetCompletedWork(task.dataObject, task.ganttChartView);
            task.interruptions = GetInterruptions(task.dataObject, task.ganttChartView, task.interruptionsDictionaryEnabled);
            return task;
        }

        /// <summary>
        /// The variant of a resource load chart, which has no tree grid: a task is a parent when
        /// the next item is indented deeper. It reads only what the loads need, and has no Gantt
        /// chart view, so the members that fall back to its defaults must not be read.
        /// </summary>
        internal static Task Create(ResourceLoad.ResourceLoadChartView resourceLoadChartView, IList data, int index)
        {
            // The Gantt view is null, so each reader receives the resource load view's member name
            // directly through the string-member overloads. A missing start still defaults to
            // DateTime.Now and a missing work to 8.0.
            var task = new Task(null, GetDataItem(null, data, index));
            task.resourcesIEnumerableEnabled = GetResourcesIEnumerableEnabled(task.dataObject, resourceLoadChartView.ResourcesMember);
            task.resourcesStringEnabled = GetResourcesStringEnabled(task.dataObject, resourceLoadChartView.ResourcesMember);
            task.interruptionsDictionaryEnabled = GetInterruptionsDictionaryEnabled(task.dataObject, resourceLoadChartView.InterruptionsMember);
            // A missing next item is null, so its level reads as 0. With indent levels 0, 1, 1,
            // the first item is a parent (1 > 0), the second is not (1 > 1 is false), and the
            // third compares 0 with 1 and is not either.
            task.isParent = GetValue(GetDataItem(null, data, index + 1), resourceLoadChartView.IndentLevelMember, 0) > GetValue(task.dataObject, resourceLoadChartView.IndentLevelMember, 0);
            task.start = GetStart(task.dataObject, resourceLoadChartView.StartMember);
            task.work = GetWork(task.dataObject, resourceLoadChartView.WorkMember);
            task.completedWork = GetCompletedWork(task.dataObject, resourceLoadChartView.CompletedWorkMember);
            task.resources = GetResources(task.dataObject, resourceLoadChartView.ResourcesMember, task.resourcesIEnumerableEnabled, task.resourcesStringEnabled);
            task.interruptions = GetInterruptions(task.dataObject, resourceLoadChartView.InterruptionsMember, task.interruptionsDictionaryEnabled);
            return task;
        }

        /// <summary>
        /// With a null data list, the tree grid rows are the items, so the view must then be
        /// non-null; the resource load factory passes a null view and relies on a list being given.
        /// An index at or beyond the count returns null instead of throwing, so a caller may look
        /// one past the end.
        /// </summary>
        internal static object GetDataItem(GanttChartView ganttChartView, IList data, int index)
        {
            return (data == null ? (index < ganttChartView.TasksTreeGrid.RowCount ? ganttChartView.TasksTreeGrid.Rows[index] : null) : (index < data.Count ? data[index] : null));
        }

        /// <summary>
        /// These three helpers ask the tree grid by row index, so they are valid only while grid
        /// rows and data items line up.
        /// </summary>
        static bool GetIsParent(GanttChartView ganttChartView, int rowIndex)
        {
            return ganttChartView.TasksTreeGrid.HasChildRows(rowIndex);
        }

        static int GetIndentLevel(GanttChartView ganttChartView, int rowIndex)
        {
            return ganttChartView.TasksTreeGrid.GetIndentLevel(rowIndex);
        }

        static bool GetIsExpanded(GanttChartView ganttChartView, int rowIndex)
        {
            return ganttChartView.TasksTreeGrid.GetIsExpanded(rowIndex);
        }
        #endregion
        #region Properties Support

        /// <summary>
        /// Returns the declared type of the named member for each item kind. It returns null for a
        /// null item, an empty name, or a grid without that column. For a grid cell whose ValueType
        /// is object, gridRowDefaultType is returned instead: string probes pass typeof(string) and
        /// interface probes pass typeof(object), so an untyped column counts as string-shaped and
        /// as nothing else.
        /// </summary>
        internal static Type GetPropertyType(object data, string propertyName, Type gridRowDefaultType)
        {
            if (data != null)
            {
                if (!String.IsNullOrEmpty(propertyName))
                {
                    var dataGridViewRow = data as DataGridViewRow;
                    if (dataGridViewRow != null)
                    {
                        if (!dataGridViewRow.DataGridView.Columns.Contains(propertyName))
                            return null;
                        return dataGridViewRow.Cells[propertyName].ValueType == typeof(object) ? gridRowDefaultType : dataGridViewRow.Cells[propertyName].ValueType;
                    }
                    // A descriptor item with no property of that name leaves the loop and reaches
                    // the final null, so every probe on it reports false.
                    var customTypeDescriptor = data as ICustomTypeDescriptor;
                    if (customTypeDescriptor != null)
                    {
                        foreach (PropertyDescriptor propertyDescriptor in customTypeDescriptor.GetProperties())
                            if (propertyDescriptor.Name == propertyName)
                                return propertyDescriptor.PropertyType;
                    }
                    else
                        return data.GetType().GetProperty(propertyName).PropertyType;
                }
            }
            return null;
        }

        /// <summary>
        /// True when the member's declared type equals, derives from or implements the given type.
        /// For an interface, implemented interfaces are searched, so a List&lt;string&gt; property
        /// matches IEnumerable&lt;string&gt;. A property declared as the interface itself is not
        /// among its own interfaces and is caught by the equality test at the end.
        /// </summary>
        internal static bool IsPropertyType(object data, string propertyName, Type gridRowDefaultType, Type type)
        {
            Type propertyType = GetPropertyType(data, propertyName, gridRowDefaultType);
            if (propertyType == null)
                return false;
            if (type.IsInterface)
                foreach (var propertyTypeInterface in propertyType.GetInterfaces())
                    if (propertyTypeInterface == type)
                        return true;
            return propertyType == type || propertyType.IsSubclassOf(type);
        }

        /// <summary>
        /// Reads the named member from a grid row, a descriptor item or a plain object by
        /// reflection. It returns defaultValue when the item is null, the name is empty, a grid
        /// lacks the column, a descriptor item lacks the property, or the value is null or DBNull.
        /// For example, an int 5 in a work member comes back as 5.0 when T is double.
        /// </summary>
        internal static T GetValue<T>(object data, string propertyName, T defaultValue)
        {
            if (data != null)
            {
                if (!String.IsNullOrEmpty(propertyName))
                {
                    var dataGridViewRow = data as DataGridViewRow;
                    if (dataGridViewRow != null)
                    {
                        object valueObject = dataGridViewRow.DataGridView.Columns.Contains(propertyName) ? dataGridViewRow.Cells[propertyName].Value : null;
                        if (valueObject == null || valueObject == DBNull.Value)
                            return defaultValue;
                        // Grid values always go through Convert.ChangeType. A value that cannot
                        // become T throws here instead of falling back to the default.
                        return (T)Convert.ChangeType(valueObject, typeof(T));
                    }
                    var customTypeDescriptor = data as ICustomTypeDescriptor;
                    if (customTypeDescriptor != null)
                    {
                        foreach (PropertyDescriptor propertyDescriptor in customTypeDescriptor.GetProperties())
                            if (propertyDescriptor.Name == propertyName)
                            {
                                object valueObject = propertyDescriptor.GetValue(customTypeDescriptor);
                                if (valueObject == null || valueObject == DBNull.Value)
                                    return defaultValue;
                                // Strings and numbers are IConvertible and are converted. Pens,
                                // brushes, fonts and collections are not, so they are cast as they
                                // are and must already be a T.
                                return (!(valueObject is IConvertible)) ? (T)valueObject : (T)Convert.ChangeType(valueObject, typeof(T));
                            }
                    }
                    else
                    {
                        object valueObject = data.GetType().GetProperty(propertyName).GetValue(data, null);
                        if (valueObject == null || valueObject == DBNull.Value)
                            return defaultValue;
                        return (!(valueObject is IConvertible)) ? (T)valueObject : (T)Convert.ChangeType(valueObject, typeof(T));
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Writes through the same three item kinds. A grid cell gets the value converted to its
        /// ValueType, and a missing column is ignored. A descriptor property gets the value as
        /// given, skipping equal values and wrapping the write in BeginEdit and EndEdit when the
        /// item is an IEditableObject. A reflected property gets the value converted to its
        /// declared type.
        /// </summary>
        internal static void SetValue<T>(object data, string propertyName, T value)
        {
            if (data != null)
            {
                if (!String.IsNullOrEmpty(propertyName))
                {
                    var dataGridViewRow = data as DataGridViewRow;
                    if (dataGridViewRow != null)
                    {
                        if (dataGridViewRow.DataGridView.Columns.Contains(propertyName))
                        {
                            var dataGridViewCell = dataGridViewRow.Cells[propertyName];
                            dataGridViewCell.Value = Convert.ChangeType(value, dataGridViewCell.ValueType);
                        }
                    }
                    else
                    {
                        var customTypeDescriptor = data as ICustomTypeDescriptor;
                        if (customTypeDescriptor != null)
                        {
                            foreach (PropertyDescriptor propertyDescriptor in customTypeDescriptor.GetProperties())
                                if (propertyDescriptor.Name == propertyName)
                                {
                                    object oldValueObject = propertyDescriptor.GetValue(customTypeDescriptor);
                                    // Returning early on an equal value means no BeginEdit and
                                    // EndEdit cycle runs for a write that changes nothing.
                                    if (value.Equals(oldValueObject))
                                        break; // Skip this on the same value
                                    var editableObject = customTypeDescriptor as IEditableObject;
                                    if (editableObject != null)
                                        editableObject.BeginEdit();
                                    propertyDescriptor.SetValue(customTypeDescriptor, value);
                                    if (editableObject != null)
                                        editableObject.EndEdit();
                                    break;
                                }
                        }
                        else
                        {
                            var property = data.GetType().GetProperty(propertyName);
                            // Convert.ChangeType rounds halves to even when narrowing, so a work
                            // of 8.5 written to an int property is stored as 8.
                            property.SetValue(data, Convert.ChangeType(value, property.PropertyType), null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds to a member holding an ICollection&lt;V&gt; and treats it like a set: a value
        /// already present is not added twice. The member's collection is changed in place rather
        /// than replaced. Only descriptor and reflected items are handled here, with no grid-row
        /// branch.
        /// </summary>
        internal static void AddValue<V>(object data, string propertyName, V value)
        {
            if (data != null)
            {
                if (!String.IsNullOrEmpty(propertyName))
                {
                    var customTypeDescriptor = data as ICustomTypeDescriptor;
                    if (customTypeDescriptor != null)
                    {
                        foreach (PropertyDescriptor propertyDescriptor in customTypeDescriptor.GetProperties())
                            if (propertyDescriptor.Name == propertyName)
                            {
                                var values = (ICollection<V>)propertyDescriptor.GetValue(customTypeDescriptor);
                                if (values.Contains(value))
                                    break; // Skip this on the same value
                                values.Add(value);
                                break;
                            }
                    }
                    else
                    {
                        var property = data.GetType().GetProperty(propertyName);
                        var values = (ICollection<V>)property.GetValue(data, null);
                        if (!values.Contains(value))
                            values.Add(value);
                    }
                }
            }
        }

        /// <summary>
        /// Removes from the member's collection in place. An absent value leaves the collection
        /// unchanged, as ICollection.Remove simply returns false.
        /// </summary>
        internal static void RemoveValue<V>(object data, string propertyName, V value)
        {
            if (data != null)
            {
                if (!String.IsNullOrEmpty(propertyName))
                {
                    var customTypeDescriptor = data as ICustomTypeDescriptor;
                    if (customTypeDescriptor != null)
                    {
                        foreach (PropertyDescriptor propertyDescriptor in customTypeDescriptor.GetProperties())
                            if (propertyDescriptor.Name == propertyName)
                            {
                                var values = (ICollection<V>)propertyDescriptor.GetValue(customTypeDescriptor);
                                values.Remove(value);
                                break;
                            }
                    }
                    else
                    {
                        var property = data.GetType().GetProperty(propertyName);
                        var values = (ICollection<V>)property.GetValue(data, null);
                        values.Remove(value);
                    }
                }
            }
        }

        /// <summary>
        /// Upserts into a member holding an IDictionary&lt;K,V&gt;: a new key is added, and an
        /// existing key has its value replaced. So writing a marker at an existing position
        /// overwrites its image index.
        /// </summary>
        internal static void AddValue<K, V>(object data, string propertyName, K key, V value)
        {
            if (data != null)
            {
                if (!String.IsNullOrEmpty(propertyName))
                {
                    var customTypeDescriptor = data as ICustomTypeDescriptor;
                    if (customTypeDescriptor != null)
                    {
                        foreach (PropertyDescriptor propertyDescriptor in customTypeDescriptor.GetProperties())
                            if (propertyDescriptor.Name == propertyName)
                            {
                                var values = (IDictionary<K, V>)propertyDescriptor.GetValue(customTypeDescriptor);
                                if (!values.ContainsKey(key))
                                    values.Add(key, value);
                                else
                                    values[key] = value;
                                break;
                            }
                    }
                    else
                    {
                        var property = data.GetType().GetProperty(propertyName);
                        var values = (IDictionary<K, V>)property.GetValue(data, null);
                        if (!values.ContainsKey(key))
                            values.Add(key, value);
                        else
                            values[key] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Removes a key from the dictionary member. The value type is needed only to cast the
        /// member, so callers spell out both type arguments to match the declared dictionary.
        /// </summary>
        internal static void RemoveValue<K, V>(object data, string propertyName, K key)
        {
            if (data != null)
            {
                if (!String.IsNullOrEmpty(propertyName))
                {
                    var customTypeDescriptor = data as ICustomTypeDescriptor;
                    if (customTypeDescriptor != null)
                    {
                        foreach (PropertyDescriptor propertyDescriptor in customTypeDescriptor.GetProperties())
                            if (propertyDescriptor.Name == propertyName)
                            {
                                var values = (IDictionary<K, V>)propertyDescriptor.GetValue(customTypeDescriptor);
                                values.Remove(key);
                                break;
                            }
                    }
                    else
                    {
                        var property = data.GetType().GetProperty(propertyName);
                        var values = (IDictionary<K, V>)property.GetValue(data, null);
                        values.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// A null tooltip is returned when no member is bound or the value is empty.
        /// </summary>
        static string GetToolTip(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.ToolTipMember, default(string));
        }

        /// <summary>
        /// An item is visible unless the bound member says otherwise; no member, a null item or a
        /// null value all give true.
        /// </summary>
        static bool GetIsVisible(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.IsVisibleMember, true);
        }

        static DateTime GetStart(object data, GanttChartView ganttChartView)
        {
            return GetStart(data, ganttChartView.StartMember);
        }

        /// <summary>
        /// The string-member overloads serve the resource load factory, which has no Gantt view;
        /// the view overloads only pass along the view's member name.
        /// </summary>
        static DateTime GetStart(object data, string startMember)
        {
            return GetValue(data, startMember, DateTime.Now);
        }

        static void SetStart(object data, GanttChartView ganttChartView, DateTime value)
        {
            SetValue(data, ganttChartView.StartMember, value);
        }

        static DateTime GetPlannedStart(object data, GanttChartView ganttChartView, DateTime defaultStart)
        {
            return GetValue(data, ganttChartView.PlannedStartMember, defaultStart);
        }

        static double GetWork(object data, GanttChartView ganttChartView)
        {
            return GetWork(data, ganttChartView.WorkMember);
        }

        /// <summary>
        /// With no member or value, work defaults to 8.0, which is why an unbound task is drawn as
        /// a bar rather than a milestone.
        /// </summary>
        static double GetWork(object data, string workMember)
        {
            return GetValue(data, workMember, 8.0);
        }

        static void SetWork(object data, GanttChartView ganttChartView, double value)
        {
            SetValue(data, ganttChartView.WorkMember, value);
        }

        static double GetPlannedWork(object data, GanttChartView ganttChartView, double defaultWork)
        {
            return GetValue(data, ganttChartView.PlannedWorkMember, defaultWork);
        }

        static double GetCompletedWork(object data, GanttChartView ganttChartView)
        {
            return GetCompletedWork(data, ganttChartView.CompletedWorkMember);
        }

        /// <summary>
        /// Completed work defaults to zero, so an unbound task shows no progress.
        /// </summary>
        static double GetCompletedWork(object data, string completedWorkMember)
        {
            return GetValue(data, completedWorkMember, 0D);
        }

        static void SetCompletedWork(object data, GanttChartView ganttChartView, double value)
        {
            SetValue(data, ganttChartView.CompletedWorkMember, value);
        }

        static double GetPlannedCompletedWork(object data, GanttChartView ganttChartView, double defaultCompletedWork)
        {
            return GetValue(data, ganttChartView.PlannedCompletedWorkMember, defaultCompletedWork);
        }

        static bool GetResourcesIEnumerableEnabled(object data, GanttChartView ganttChartView)
        {
            return GetResourcesIEnumerableEnabled(data, ganttChartView.ResourcesMember);
        }

        /// <summary>
        /// Passing typeof(object) as the grid default means an untyped grid column never counts as
        /// an enumerable of names.
        /// </summary>
        static bool GetResourcesIEnumerableEnabled(object data, string resourcesMember)
        {
            return IsPropertyType(data, resourcesMember, typeof(object), typeof(IEnumerable<string>));
        }

        static bool GetResourcesStringEnabled(object data, GanttChartView ganttChartView)
        {
            return GetResourcesStringEnabled(data, ganttChartView.ResourcesMember);
        }

        /// <summary>
        /// Passing typeof(string) as the grid default means an untyped grid column counts as a
        /// string member, so its resources are parsed from and written as separated text.
        /// </summary>
        static bool GetResourcesStringEnabled(object data, string resourcesMember)
        {
            return IsPropertyType(data, resourcesMember, typeof(string), typeof(string));
        }

        /// <summary>
        /// Captured once, from the culture of the thread that first touches the class. The first
        /// character of the culture's list separator is used for splitting, or a comma when that
        /// separator is empty. Later culture changes are not picked up.
        /// </summary>
        static char listSeparatorChar = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator.Length > 0 ? Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator[0] : ',';
        /// <summary>
        /// Joining uses the full separator followed by a space, for example ", " for a comma.
        /// Parsing trims each entry, so the added space survives a write and re-read.
        /// </summary>
        static string listSeparatorString = String.Format("{0} ", Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator);

        static ResourceCollection GetResources(object data, GanttChartView ganttChartView, bool resourcesIEnumerableEnabled, bool resourcesStringEnabled)
        {
            return GetResources(data, ganttChartView.ResourcesMember, resourcesIEnumerableEnabled, resourcesStringEnabled);
        }

        /// <summary>
        /// Applies the probed shapes in order: an enumerable member is copied name by name, a
        /// string member is split, and anything else is read as a ResourceCollection. When the
        /// enumerable or string value is null, control drops to the final read, which then returns
        /// an empty collection. The default passed there is a new instance on each call, so tasks
        /// never share an empty default.
        /// </summary>
        static ResourceCollection GetResources(object data, string resourcesMember, bool resourcesIEnumerableEnabled, bool resourcesStringEnabled)
        {
            ResourceCollection resources;
            if (resourcesIEnumerableEnabled)
            {
                var resourceEnumerable = GetValue<IEnumerable<string>>(data, resourcesMember, null);
                if (resourceEnumerable != null)
                {
                    resources = new ResourceCollection();
                    foreach (string resource in resourceEnumerable)
                        resources.Add(resource);
                    return resources;
                }
            }
            else if (resourcesStringEnabled)
            {
                string resourcesString = GetValue(data, resourcesMember, default(string));
                if (resourcesString != null)
                {
                    resources = new ResourceCollection();
                    // The whole string is trimmed, split on the separator character with empty
                    // entries dropped, and each name is trimmed again. With a comma, " Design,
                    // Test ," yields "Design" and "Test".
                    string[] resourceNames = resourcesString.Trim().Split(new char[] { listSeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string resourceName in resourceNames)
                        resources.Add(resourceName.Trim());
                    return resources;
                }
            }
            // Covers members that already hold a ResourceCollection, and the null cases from the
            // branches above.
            return GetValue(data, resourcesMember, new ResourceCollection());
        }

        static void AddResource(object data, GanttChartView ganttChartView, string resource)
        {
            AddValue(data, ganttChartView.ResourcesMember, resource);
        }

        static void RemoveResource(object data, GanttChartView ganttChartView, string resource)
        {
            RemoveValue(data, ganttChartView.ResourcesMember, resource);
        }

        /// <summary>
        /// Rebuilds the whole string from the collection, joining each resource's Name with the
        /// separator and a space. String members are rewritten this way on every add or remove,
        /// instead of being patched.
        /// </summary>
        static void SetResources(object data, GanttChartView ganttChartView, ResourceCollection resources)
        {
            var resourceNames = new List<string>();
            foreach (Resource resource in resources)
                resourceNames.Add(resource.Name);
            string resourceNamesString = String.Join(listSeparatorString, resourceNames.ToArray());
            SetValue(data, ganttChartView.ResourcesMember, resourceNamesString);
        }

        static string GetBarText(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.BarTextMember, default(string));
        }

        static string GetLeftText(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.LeftTextMember, default(string));
        }

        static string GetTopText(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.TopTextMember, default(string));
        }

        static string GetBottomText(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.BottomTextMember, default(string));
        }

        static bool GetPredecessorsIEnumerableEnabled(object data, GanttChartView ganttChartView)
        {
            // All four predecessor probes use the same member. A List<int> property sets both the
            // enumerable and the collection flags; a string member, or an untyped grid column
            // through the string default, sets only the string flag.
            return IsPropertyType(data, ganttChartView.PredecessorsMember, typeof(object), typeof(IEnumerable<int>));
        }

        static bool GetPredecessorsDictionaryEnabled(object data, GanttChartView ganttChartView)
        {
            return IsPropertyType(data, ganttChartView.PredecessorsMember, typeof(object), typeof(IDictionary<int, DependencyType>));
        }

        static bool GetPredecessorsCollectionEnabled(object data, GanttChartView ganttChartView)
        {
            return IsPropertyType(data, ganttChartView.PredecessorsMember, typeof(object), typeof(ICollection<int>));
        }

        static bool GetPredecessorsStringEnabled(object data, GanttChartView ganttChartView)
        {
            return IsPropertyType(data, ganttChartView.PredecessorsMember, typeof(string), typeof(string));
        }

        /// <summary>
        /// Reads predecessors by precedence: a dictionary from zero-based index to dependency type,
        /// an enumerable of zero-based indexes added without a type, or a text list. Anything else,
        /// including a null dictionary or enumerable, is read as a PredecessorCollection or becomes
        /// an empty one.
        /// </summary>
        static PredecessorCollection GetPredecessors(object data, GanttChartView ganttChartView, bool predecessorsDictionaryEnabled, bool predecessorsIEnumerableEnabled, bool predecessorsStringEnabled)
        {
            if (predecessorsDictionaryEnabled)
            {
                var predecessorsDictionary = GetValue<IDictionary<int, DependencyType>>(data, ganttChartView.PredecessorsMember, null);
                if (predecessorsDictionary != null)
                {
                    var predecessors = new PredecessorCollection();
                    foreach (var index in predecessorsDictionary.Keys)
                        predecessors.Add(index, predecessorsDictionary[index]);
                    return predecessors;
                }
            }
            else if (predecessorsIEnumerableEnabled)
            {
                var predecessorEnumerable = GetValue<IEnumerable<int>>(data, ganttChartView.PredecessorsMember, null);
                if (predecessorEnumerable != null)
                {
                    var predecessors = new PredecessorCollection();
                    foreach (int indexValue in predecessorEnumerable)
                        predecessors.Add(indexValue);
                    return predecessors;
                }
            }
            else if (predecessorsStringEnabled)
            {
                string predecessorsString = GetValue(data, ganttChartView.PredecessorsMember, default(string));
                if (predecessorsString != null)
                {
                    var predecessors = new PredecessorCollection();
                    // The text form uses one-based row numbers. Each number may be followed by a
                    // dependency type name or its initials and then a signed lag. Entries are
                    // split on the separator character, empty ones are dropped, and each entry is
                    // trimmed before parsing.
                    string[] predecessorTexts = predecessorsString.Split(new char[] { listSeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string predecessorText in predecessorTexts)
                    {
                        string indexString = predecessorText.Trim();
                        if (!String.IsNullOrEmpty(indexString))
                        {
                            double lag = 0;
                            // The first '+' or '-' starts the lag. For "4FS+2", the lag text is
                            // "+2", the lag becomes 2, and "4FS" remains. If the lag does not
                            // parse, the text keeps its sign, the integer conversion below fails,
                            // and that entry is skipped.
                            int signIndex = indexString.IndexOfAny(new char[] { '+', '-' });
                            if (signIndex >= 0)
                            {
                                string lagString = indexString.Substring(signIndex);
                                try
                                {
                                    lag = (double)Convert.ChangeType(lagString, typeof(double));
                                    indexString = indexString.Substring(0, signIndex);
                                }
                                catch (InvalidCastException)
                                {
                                    // Do nothing
                                }
                                catch (FormatException)
                                {
                                    // Do nothing
                                }
                            }
                            // Without a recognised suffix, the type stays FinishStart. Enum values
                            // are tried in order, each by its full name and then by its initials,
                            // and the first suffix that matches is cut off along with trailing
                            // spaces. When FinishStart matches "4FS" through its initials, "4" is
                            // left.
                            var dependencyType = DependencyType.FinishStart;
                            foreach (DependencyType candidateDependencyType in Enum.GetValues(typeof(DependencyType)))
                            {
                                string candidateDependencyTypeString = candidateDependencyType.ToString();
                                string candidateDependencyTypeInitials = GetInitials(candidateDependencyTypeString);
                                if (indexString.EndsWith(candidateDependencyTypeString))
                                {
                                    dependencyType = candidateDependencyType;
                                    indexString = indexString.Substring(0, indexString.Length - candidateDependencyTypeString.Length).TrimEnd(); // lag or not
                                    break;
                                }
                                if (indexString.EndsWith(candidateDependencyTypeInitials))
                                {
                                    dependencyType = candidateDependencyType;
                                    indexString = indexString.Substring(0, indexString.Length - candidateDependencyTypeInitials.Length).TrimEnd(); // lag or not
                                    break;
                                }
                            }
                            try
                            {
                                // Text numbers are one-based and stored indexes are zero-based, so
                                // "4" becomes 3. With a duplicate index, the first entry's type
                                // and lag are kept. Text that is not an integer is dropped without
                                // an error.
                                int predecessor = (int)Convert.ChangeType(indexString, typeof(int)) - 1;
                                if (!predecessors.Contains(predecessor))
                                    predecessors.Add(predecessor, dependencyType, lag);
                            }
                            catch (InvalidCastException)
                            {
                                // Do nothing
                            }
                            catch (FormatException)
                            {
                                // Do nothing
                            }
                        }
                    }
                    return predecessors;
                }
            }
            // Reached for members that are none of the probed shapes, and for null dictionary or
            // enumerable values.
            return GetValue(data, ganttChartView.PredecessorsMember, new PredecessorCollection());
        }

        /// <summary>
        /// Write-back for collection members: the zero-based index is added to the
        /// ICollection&lt;int&gt;, and AddValue skips it when it is already present.
        /// </summary>
        private static void AddPredecessor(object data, GanttChartView ganttChartView, int index)
        {
            AddValue(data, ganttChartView.PredecessorsMember, index);
        }

        private static void RemovePredecessorFromCollection(object data, GanttChartView ganttChartView, int index)
        {
            RemoveValue(data, ganttChartView.PredecessorsMember, index);
        }

        /// <summary>
        /// A move in a collection member is a remove followed by an add, so the new index ends up
        /// wherever the collection places added items.
        /// </summary>
        private static void SetPredecessorInCollection(object data, GanttChartView ganttChartView, int index, int newIndex)
        {
            RemoveValue(data, ganttChartView.PredecessorsMember, index);
            AddValue(data, ganttChartView.PredecessorsMember, newIndex);
        }

        static void AddPredecessor(object data, GanttChartView ganttChartView, int index, DependencyType dependencyType)
        {
            AddValue(data, ganttChartView.PredecessorsMember, index, dependencyType);
        }

        static void RemovePredecessorFromDictionary(object data, GanttChartView ganttChartView, int index)
        {
            RemoveValue<int, DependencyType>(data, ganttChartView.PredecessorsMember, index);
        }

        /// <summary>
        /// Moves the key and writes the given dependency type. The upsert in AddValue means a move
        /// onto an existing key replaces that entry's type.
        /// </summary>
        private static void SetPredecessorInDictionary(object data, GanttChartView ganttChartView, int index, int newIndex, DependencyType dependencyType)
        {
            RemoveValue<int, DependencyType>(data, ganttChartView.PredecessorsMember, index);
            AddValue(data, ganttChartView.PredecessorsMember, newIndex, dependencyType);
        }

        /// <summary>
        /// Rebuilds the whole text from the collection. Each entry is written as its one-based
        /// number, with the type's initials appended unless the type is FinishStart, and entries
        /// are joined with the separator and a space. Indexes 3 and 1, both FinishStart, give "4,
        /// 2" with a comma. Lags are not written into the text.
        /// </summary>
        static void SetPredecessors(object data, GanttChartView ganttChartView, PredecessorCollection predecessors)
        {
            var predecessorNames = new List<string>();
            foreach (Predecessor predecessor in predecessors)
            {
                int index = predecessor.Index;
                var dependencyType = predecessor.DependencyType;
                predecessorNames.Add(String.Format("{0}{1}", index + 1, dependencyType == DependencyType.FinishStart ? String.Empty : GetInitials(dependencyType.ToString())));
            }
            string predecessorNamesString = String.Join(listSeparatorString, predecessorNames.ToArray());
            SetValue(data, ganttChartView.PredecessorsMember, predecessorNamesString);
        }

        /// <summary>
        /// Returns -1 when no member is bound or the value is empty.
        /// </summary>
        static int GetGanttImageIndex(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.GanttImageIndexMember, -1);
        }

        static bool GetMarkersDictionaryEnabled(object data, GanttChartView ganttChartView)
        {
            // Markers are written back only when this probe finds a dictionary from position to
            // image index.
            return IsPropertyType(data, ganttChartView.MarkersMember, typeof(object), typeof(IDictionary<double, int>));
        }

        /// <summary>
        /// A dictionary from position to image index is copied into a new MarkerCollection;
        /// otherwise the member is read as a MarkerCollection, or a new empty one when it is
        /// absent.
        /// </summary>
        static MarkerCollection GetMarkers(object data, GanttChartView ganttChartView, bool markersDictionaryEnabled)
        {
            if (markersDictionaryEnabled)
            {
                var markersDictionary = GetValue<IDictionary<double, int>>(data, ganttChartView.MarkersMember, null);
                if (markersDictionary != null)
                {
                    var markers = new MarkerCollection();
                    foreach (var position in markersDictionary.Keys)
                        markers.Add(position, markersDictionary[position]);
                    return markers;
                }
            }
            // else
            return GetValue(data, ganttChartView.MarkersMember, new MarkerCollection());
        }

        static void AddMarker(object data, GanttChartView ganttChartView, double position, int markerImageIndex)
        {
            AddValue(data, ganttChartView.MarkersMember, position, markerImageIndex);
        }

        static void RemoveMarker(object data, GanttChartView ganttChartView, double position)
        {
            RemoveValue<double, int>(data, ganttChartView.MarkersMember, position);
        }

        static bool GetInterruptionsDictionaryEnabled(object data, GanttChartView ganttChartView)
        {
            return GetInterruptionsDictionaryEnabled(data, ganttChartView.InterruptionsMember);
        }

        static bool GetInterruptionsDictionaryEnabled(object data, string interruptionsMember)
        {
            return IsPropertyType(data, interruptionsMember, typeof(object), typeof(IDictionary<double, double>));
        }

        static InterruptionCollection GetInterruptions(object data, GanttChartView ganttChartView, bool interruptionsDictionaryEnabled)
        {
            return GetInterruptions(data, ganttChartView.InterruptionsMember, interruptionsDictionaryEnabled);
        }

        /// <summary>
        /// A dictionary from position to duration is copied into a new InterruptionCollection;
        /// otherwise the member is read as an InterruptionCollection, or a new empty one when it is
        /// absent.
        /// </summary>
        static InterruptionCollection GetInterruptions(object data, string interruptionsMember, bool interruptionsDictionaryEnabled)
        {
            if (interruptionsDictionaryEnabled)
            {
                var interruptionsDictionary = GetValue<IDictionary<double, double>>(data, interruptionsMember, null);
                if (interruptionsDictionary != null)
                {
                    var interruptions = new InterruptionCollection();
                    foreach (var position in interruptionsDictionary.Keys)
                        interruptions.Add(position, interruptionsDictionary[position]);
                    return interruptions;
                }
            }
            // else
            return GetValue(data, interruptionsMember, new InterruptionCollection());
        }

        static void AddInterruption(object data, GanttChartView ganttChartView, double position, double duration)
        {
            AddValue(data, ganttChartView.InterruptionsMember, position, duration);
        }

        static void RemoveInterruption(object data, GanttChartView ganttChartView, double position)
        {
            RemoveValue<double, double>(data, ganttChartView.InterruptionsMember, position);
        }
        static bool GetPlannedInterruptionsDictionaryEnabled(object data, GanttChartView ganttChartView)
        {
            return IsPropertyType(data, ganttChartView.PlannedInterruptionsMember, typeof(object), typeof(IDictionary<double, double>));
        }

        /// <summary>
        /// Uses three tiers: a planned dictionary member, then a member that already holds an
        /// InterruptionCollection, then a copy of the actual interruptions. The null default in the
        /// middle tier is what lets an absent value fall through to the copy.
        /// </summary>
        static InterruptionCollection GetPlannedInterruptions(object data, GanttChartView ganttChartView, bool plannedInterruptionsDictionaryEnabled, InterruptionCollection defaultInterruptions)
        {
            if (plannedInterruptionsDictionaryEnabled)
            {
                var plannedInterruptionsDictionary = GetValue<IDictionary<double, double>>(data, ganttChartView.PlannedInterruptionsMember, null);
                if (plannedInterruptionsDictionary != null)
                {
                    var plannedInterruptions = new InterruptionCollection();
                    foreach (var position in plannedInterruptionsDictionary.Keys)
                        plannedInterruptions.Add(position, plannedInterruptionsDictionary[position]);
                    return plannedInterruptions;
                }
            }
            // else
            var interruptions = GetValue<InterruptionCollection>(data, ganttChartView.PlannedInterruptionsMember, null);
            if (interruptions != null)
                return interruptions;
            // else
            interruptions = new InterruptionCollection();
            // Copying into a new collection, instead of returning the actual one, keeps later
            // SetInterruption calls from also changing the planned interruptions.
            foreach (Interruption defaultInterruption in defaultInterruptions)
                interruptions.Add(defaultInterruption.Position, defaultInterruption.Duration);
            return interruptions;
        }

        static Pen GetParentPen(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.ParentPenMember, ganttChartView.DefaultParentPen);
        }

        static Pen GetPen(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.PenMember, ganttChartView.DefaultPen);
        }

        static Pen GetPen(object data, GanttChartView ganttChartView, int index)
        {
            // When the view highlights critical tasks, the critical pen overrides any pen from the
            // data. The project finish and the critical test are evaluated again for each task
            // built this way.
            if (ganttChartView.HighlightCriticalTasks && ganttChartView.IsCritical(index, ganttChartView.GetProjectFinish(), null, 0D))
                return ganttChartView.CriticalPen;
            // else
            return GetValue(data, ganttChartView.PenMember, ganttChartView.DefaultPen);
        }

        static Pen GetPlannedPen(object data, GanttChartView ganttChartView, int index)
        {
            return GetValue(data, ganttChartView.PlannedPenMember, ganttChartView.DefaultPlannedPen);
        }

        static Pen GetInterruptionPen(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.InterruptionPenMember, ganttChartView.DefaultInterruptionPen);
        }

        static Pen GetPlannedInterruptionPen(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.PlannedInterruptionPenMember, ganttChartView.DefaultPlannedInterruptionPen);
        }

        static Brush GetParentWorkBrush(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.ParentWorkBrushMember, ganttChartView.DefaultParentWorkBrush);
        }

        /// <summary>
        /// Uses the same critical test as the pen overload above, so a critical task's bar and
        /// outline are switched together.
        /// </summary>
        static Brush GetWorkBrush(object data, GanttChartView ganttChartView, int index)
        {
            if (ganttChartView.HighlightCriticalTasks && ganttChartView.IsCritical(index, ganttChartView.GetProjectFinish(), null, 0D))
                return ganttChartView.CriticalWorkBrush;
            // else
            return GetValue(data, ganttChartView.WorkBrushMember, ganttChartView.DefaultWorkBrush);
        }

        static Brush GetPlannedWorkBrush(object data, GanttChartView ganttChartView, int index)
        {
            return GetValue(data, ganttChartView.PlannedWorkBrushMember, ganttChartView.DefaultPlannedWorkBrush);
        }

        static Brush GetInterruptionBrush(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.InterruptionBrushMember, ganttChartView.DefaultInterruptionBrush);
        }

        static Brush GetPlannedInterruptionBrush(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.PlannedInterruptionBrushMember, ganttChartView.DefaultPlannedInterruptionBrush);
        }

        static Brush GetCompletedWorkBrush(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.CompletedWorkBrushMember, ganttChartView.DefaultCompletedWorkBrush);
        }

        static Brush GetPlannedCompletedWorkBrush(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.PlannedCompletedWorkBrushMember, ganttChartView.DefaultPlannedCompletedWorkBrush);
        }

        static Brush GetAssignmentsBrush(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.AssignmentsBrushMember, ganttChartView.DefaultAssignmentsBrush);
        }

        static Font GetAssignmentsFont(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.AssignmentsFontMember, ganttChartView.DefaultAssignmentsFont);
        }

        static Brush GetBarTextsBrush(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.BarTextsBrushMember, ganttChartView.DefaultBarTextsBrush);
        }

        static Font GetBarTextsFont(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.BarTextsFontMember, ganttChartView.DefaultBarTextsFont);
        }

        static Brush GetLeftTextsBrush(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.LeftTextsBrushMember, ganttChartView.DefaultLeftTextsBrush);
        }

        static Font GetLeftTextsFont(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.LeftTextsFontMember, ganttChartView.DefaultLeftTextsFont);
        }

        static Brush GetTopTextsBrush(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.TopTextsBrushMember, ganttChartView.DefaultTopTextsBrush);
        }

        static Font GetTopTextsFont(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.TopTextsFontMember, ganttChartView.DefaultTopTextsFont);
        }

        static Brush GetBottomTextsBrush(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.BottomTextsBrushMember, ganttChartView.DefaultBottomTextsBrush);
        }

        static Font GetBottomTextsFont(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.BottomTextsFontMember, ganttChartView.DefaultBottomTextsFont);
        }

        static Brush GetCriticalRemainingsTextBrush(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.CriticalRemainingsTextBrushMember, ganttChartView.DefaultCriticalRemainingsTextBrush);
        }

        static Font GetCriticalRemainingsTextFont(object data, GanttChartView ganttChartView)
        {
            return GetValue(data, ganttChartView.CriticalRemainingsTextFontMember, ganttChartView.DefaultCriticalRemainingsTextFont);
        }

        #endregion
        #region Basic Properties

        internal GanttChartView GanttChartView { get { return ganttChartView; } }
        internal object Data { get { return dataObject; } }
        internal bool IsParent { get { return isParent; } }
        internal int IndentLevel { get { return indentLevel; } }
        internal bool IsExpanded { get { return isExpanded; } }
        internal string ToolTip { get { return toolTip; } }
        internal bool IsVisible { get { return isVisible; } }

        /// <summary>
        /// Setting an equal value does nothing. A new value updates the cache and is written to the
        /// start member named by the Gantt view, so this setter needs a non-null view.
        /// </summary>
        internal DateTime Start
        {
            get
            {
                return start;
            }
            set
            {
                if (value == Start)
                    return;
                start = value;
                SetStart(dataObject, ganttChartView, start);
            }
        }

        internal DateTime PlannedStart { get { return plannedStart; } }

        /// <summary>
        /// Only work itself is stored and written back; PlannedWork and IsMilestone, which were
        /// derived from work at creation, keep their values. A NaN value never equals the current
        /// one, so it is always written.
        /// </summary>
        internal double Work
        {
            get
            {
                return work;
            }
            set
            {
                if (value == Work)
                    return;
                work = value;
                SetWork(dataObject, ganttChartView, work);
            }
        }

        internal double PlannedWork { get { return plannedWork; } }
        internal bool IsMilestone { get { return isMilestone; } }

        /// <summary>
        /// Writes back through the completed work member of the Gantt view, after the same equality
        /// check as Start.
        /// </summary>
        internal double CompletedWork
        {
            get
            {
                return completedWork;
            }
            set
            {
                if (value == CompletedWork)
                    return;
                completedWork = value;
                SetCompletedWork(dataObject, ganttChartView, completedWork);
            }
        }

        internal double PlannedCompletedWork { get { return plannedCompletedWork; } }
        internal ResourceCollection Resources { get { return resources; } }

        /// <summary>
        /// Updates the cached collection first, then the source according to the shape found at
        /// creation. For an enumerable member, the name is added in place through AddValue, which
        /// casts the member to ICollection&lt;string&gt;. For a string member, the whole string is
        /// rewritten from the updated cache.
        /// </summary>
        internal void AddResource(string resource)
        {
            this.resources.Add(resource);
            if (resourcesIEnumerableEnabled)
                AddResource(dataObject, ganttChartView, resource);
            else if (resourcesStringEnabled)
                SetResources(dataObject, ganttChartView, resources);
        }

        /// <summary>
        /// Mirrors AddResource: the cache is changed first, then the source is either edited in
        /// place or rewritten in full from the cache.
        /// </summary>
        internal void RemoveResource(string resource)
        {
            this.resources.Remove(resource);
            if (resourcesIEnumerableEnabled)
                RemoveResource(dataObject, ganttChartView, resource);
            else if (resourcesStringEnabled)
                SetResources(dataObject, ganttChartView, resources);
        }

        internal string BarText { get { return barText; } }
        internal string LeftText { get { return leftText; } }
        internal string TopText { get { return topText; } }
        internal string BottomText { get { return bottomText; } }
        internal PredecessorCollection Predecessors { get { return predecessors; } }

        /// <summary>
        /// Write-back checks the collection flag rather than the enumerable flag used when reading,
        /// so an enumerable member that is not an ICollection&lt;int&gt; is left unchanged in the
        /// source.
        /// </summary>
        internal void AddPredecessor(int index, DependencyType dependencyType)
        {
            this.predecessors.Add(index, dependencyType);
            if (predecessorsDictionaryEnabled)
                AddPredecessor(dataObject, ganttChartView, index, dependencyType);
            else if (predecessorsCollectionEnabled)
                AddPredecessor(dataObject, ganttChartView, index);
            else if (predecessorsStringEnabled)
                SetPredecessors(dataObject, ganttChartView, predecessors);
        }

        /// <summary>
        /// Mirrors AddPredecessor. For text members, the text is rebuilt from the cache after the
        /// removal, so the entry disappears together with its type initials.
        /// </summary>
        internal void RemovePredecessor(int index)
        {
            this.predecessors.Remove(index);
            if (predecessorsDictionaryEnabled)
                RemovePredecessorFromDictionary(dataObject, ganttChartView, index);
            else if (predecessorsCollectionEnabled)
                RemovePredecessorFromCollection(dataObject, ganttChartView, index);
            else if (predecessorsStringEnabled)
                SetPredecessors(dataObject, ganttChartView, predecessors);
        }

        /// <summary>
        /// Retargets a predecessor from index to newIndex while keeping its dependency type. When
        /// index is absent, FinishStart is used and the call simply adds newIndex.
        /// </summary>
        internal void SetPredecessor(int index, int newIndex)
        {
            var predecessor = predecessors.Find(index);
            var dependencyType = predecessor != null ? predecessor.DependencyType : DependencyType.FinishStart;
            this.predecessors.Remove(index);
            this.predecessors.Add(newIndex, dependencyType);
            if (predecessorsDictionaryEnabled)
                SetPredecessorInDictionary(dataObject, ganttChartView, index, newIndex, dependencyType);
            else if (predecessorsCollectionEnabled)
                SetPredecessorInCollection(dataObject, ganttChartView, index, newIndex);
            else if (predecessorsStringEnabled)
                SetPredecessors(dataObject, ganttChartView, predecessors);
        }

        internal int GanttImageIndex
        {
            get
            {
                return ganttImageIndex;
            }
        }

        internal MarkerCollection Markers { get { return markers; } }

        /// <summary>
        /// A negative image index deletes the marker at that position; otherwise the marker is
        /// replaced. SetMarker(2.5, 3) leaves exactly one marker at 2.5 with image 3, and
        /// SetMarker(2.5, -1) leaves none. Only dictionary-backed members are written back.
        /// </summary>
        internal void SetMarker(double position, int markerImageIndex)
        {
            this.markers.Remove(position);
            if (markersDictionaryEnabled)
                RemoveMarker(dataObject, ganttChartView, position);
            if (markerImageIndex >= 0)
            {
                this.markers.Add(position, markerImageIndex);
                if (markersDictionaryEnabled)
                    AddMarker(dataObject, ganttChartView, position, markerImageIndex);
            }
        }

        internal InterruptionCollection Interruptions { get { return interruptions; } }

        /// <summary>
        /// A NaN duration deletes the interruption at that position; any other duration replaces
        /// it. Only dictionary-backed members are written back, and the planned interruptions are
        /// not touched.
        /// </summary>
        internal void SetInterruption(double position, double duration)
        {
            this.interruptions.Remove(position);
            if (interruptionsDictionaryEnabled)
                RemoveInterruption(dataObject, ganttChartView, position);
            if (!Double.IsNaN(duration))
            {
                this.interruptions.Add(position, duration);
                if (interruptionsDictionaryEnabled)
                    AddInterruption(dataObject, ganttChartView, position, duration);
            }
        }

        internal InterruptionCollection PlannedInterruptions { get { return plannedInterruptions; } }
        /// <summary>
        /// The null fallbacks serve fields that a factory did not set, such as most of them after
        /// CreateDependency and all of them after CreateWork, and a view default that was null at
        /// creation. In those cases the view's current default is used, so neither a data member
        /// nor critical highlighting applies.
        /// </summary>
        internal Pen ParentPen { get { return parentPen ?? ganttChartView.DefaultParentPen; } }
        internal Pen Pen { get { return pen ?? ganttChartView.DefaultPen; } }
        internal Pen PlannedPen { get { return plannedPen ?? ganttChartView.DefaultPlannedPen; } }
        internal Pen InterruptionPen { get { return interruptionPen ?? ganttChartView.DefaultInterruptionPen; } }
        internal Pen PlannedInterruptionPen { get { return plannedInterruptionPen ?? ganttChartView.DefaultPlannedInterruptionPen; } }
        internal Brush ParentWorkBrush { get { return parentWorkBrush ?? ganttChartView.DefaultParentWorkBrush; } }
        internal Brush WorkBrush { get { return workBrush ?? ganttChartView.DefaultWorkBrush; } }
        internal Brush PlannedWorkBrush { get { return plannedWorkBrush ?? ganttChartView.DefaultPlannedWorkBrush; } }
        internal Brush InterruptionBrush { get { return interruptionBrush ?? ganttChartView.DefaultInterruptionBrush; } }
        internal Brush PlannedInterruptionBrush { get { return plannedInterruptionBrush ?? ganttChartView.DefaultPlannedInterruptionBrush; } }
        internal Brush CompletedWorkBrush { get { return completedWorkBrush ?? ganttChartView.DefaultCompletedWorkBrush; } }
        internal Brush PlannedCompletedWorkBrush { get { return plannedCompletedWorkBrush ?? ganttChartView.DefaultPlannedCompletedWorkBrush; } }
        internal Brush AssignmentsBrush { get { return assignmentsBrush ?? ganttChartView.DefaultAssignmentsBrush; } }
        internal Font AssignmentsFont { get { return assignmentsFont ?? ganttChartView.DefaultAssignmentsFont; } }
        internal Brush BarTextsBrush { get { return barTextsBrush ?? ganttChartView.DefaultBarTextsBrush; } }
        internal Font BarTextsFont { get { return barTextsFont ?? ganttChartView.DefaultBarTextsFont; } }
        internal Brush LeftTextsBrush { get { return leftTextsBrush ?? ganttChartView.DefaultLeftTextsBrush; } }
        internal Font LeftTextsFont { get { return leftTextsFont ?? ganttChartView.DefaultLeftTextsFont; } }
        internal Brush TopTextsBrush { get { return topTextsBrush ?? ganttChartView.DefaultTopTextsBrush; } }
        internal Font TopTextsFont { get { return topTextsFont ?? ganttChartView.DefaultTopTextsFont; } }
        internal Brush BottomTextsBrush { get { return bottomTextsBrush ?? ganttChartView.DefaultBottomTextsBrush; } }
        internal Font BottomTextsFont { get { return bottomTextsFont ?? ganttChartView.DefaultBottomTextsFont; } }
        internal Brush CriticalRemainingsTextBrush { get { return criticalRemainingsTextBrush ?? ganttChartView.DefaultCriticalRemainingsTextBrush; } }
        internal Font CriticalRemainingsTextFont { get { return criticalRemainingsTextFont ?? ganttChartView.DefaultCriticalRemainingsTextFont; } }

        /// <summary>
        /// Exposes the joining form, the separator plus a space, not the single character used for
        /// splitting.
        /// </summary>
        internal static string ListSeparator { get { return listSeparatorString; } }
        #endregion

        /// <summary>
        /// Keeps only upper-case letters, so "FinishStart" gives "FS". A name with no upper-case
        /// letters gives an empty string.
        /// </summary>
        static string GetInitials(string value)
        {
            var initialsBuilder = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
                if (Char.IsUpper(value[i]))
                    initialsBuilder.Append(value[i]);
            return initialsBuilder.ToString();
        }

        /// <summary>
        /// The view that supplies member names and defaults; it is null for tasks built for a
        /// resource load chart.
        /// </summary>
        GanttChartView ganttChartView;
        /// <summary>
        /// The item that values are read from and written to: a grid row, a list element, or null
        /// when the index was past the end.
        /// </summary>
        object dataObject;
        bool isParent;
        int indentLevel;
        bool isExpanded;
        string toolTip;
        bool isVisible;
        DateTime start;
        DateTime plannedStart;
        double work;
        double plannedWork;
        bool isMilestone;
        double completedWork;
        double plannedCompletedWork;
        ResourceCollection resources;
        string barText;
        string leftText;
        string topText;
        string bottomText;
        PredecessorCollection predecessors;
        int ganttImageIndex;
        MarkerCollection markers;
        InterruptionCollection interruptions;
        InterruptionCollection plannedInterruptions;
        /// <summary>
        /// These stay null unless a factory reads them; the matching properties then fall back to
        /// the view defaults.
        /// </summary>
        Pen parentPen, pen, plannedPen, interruptionPen, plannedInterruptionPen;
        Brush parentWorkBrush, workBrush, plannedWorkBrush, interruptionBrush, plannedInterruptionBrush, completedWorkBrush, plannedCompletedWorkBrush;
        Brush assignmentsBrush, barTextsBrush, leftTextsBrush, topTextsBrush, bottomTextsBrush, criticalRemainingsTextBrush;
        Font assignmentsFont, barTextsFont, leftTextsFont, topTextsFont, bottomTextsFont, criticalRemainingsTextFont;

        /// <summary>
        /// Shape flags for the bound members, probed once at creation. They pick the parser when
        /// reading and the write-back path when editing; if the member's type changes after
        /// creation, they are not updated.
        /// </summary>
        bool resourcesIEnumerableEnabled, resourcesStringEnabled;
        bool predecessorsIEnumerableEnabled, predecessorsCollectionEnabled, predecessorsDictionaryEnabled, predecessorsStringEnabled;
        bool markersDictionaryEnabled;
        bool interruptionsDictionaryEnabled, plannedInterruptionsDictionaryEnabled;
    }
}
