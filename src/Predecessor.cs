using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// A link from a task to one of its predecessor tasks.
	/// </summary>
	public class Predecessor
	{
		internal Predecessor(int index, DependencyType dependencyType, double lag)
		{
			this.index = index;
			this.dependencyType = dependencyType;
			this.lag = lag;
		}

		int index;
		DependencyType dependencyType;
		double lag;

		/// <summary>
		/// Gets the zero based row index of the predecessor task.
		/// </summary>
		public int Index { get { return index; } }

		/// <summary>
		/// Gets the dependency type of the link.
		/// </summary>
		public DependencyType DependencyType { get { return dependencyType; } }

		/// <summary>
		/// Gets the lag of the link, in working hours.
		/// </summary>
		public double Lag { get { return lag; } }

		/// <summary>
		/// Gets or sets the pen that draws this link, or null to use the task's pen.
		/// </summary>
		public Pen Pen { get; set; }
	}

	/// <summary>
	/// The predecessors of a task, at most one for each predecessor row index.
	/// </summary>
	public class PredecessorCollection : IEnumerable<Predecessor>
	{
		List<Predecessor> items = new List<Predecessor>();

		/// <summary>
		/// Adds a finish-start predecessor with no lag.
		/// </summary>
		public void Add(int index)
		{
			Add(index, DependencyType.FinishStart);
		}

		/// <summary>
		/// Adds a predecessor with no lag.
		/// </summary>
		public void Add(int index, DependencyType dependencyType)
		{
			Add(index, dependencyType, 0);
		}

		/// <summary>
		/// Adds a predecessor, replacing the one with the same index.
		/// </summary>
		public void Add(int index, DependencyType dependencyType, double lag)
		{
			Remove(index);
			items.Add(new Predecessor(index, dependencyType, lag));
		}

		/// <summary>
		/// Removes the predecessor with the specified row index, if any.
		/// </summary>
		public void Remove(int index)
		{
			items.RemoveAll(predecessor => predecessor.Index == index);
		}

		/// <summary>
		/// Checks whether a predecessor with the specified row index exists.
		/// </summary>
		public bool Contains(int index)
		{
			return Find(index) != null;
		}

		/// <summary>
		/// Returns the predecessor with the specified row index, or null when there is none.
		/// </summary>
		public Predecessor Find(int index)
		{
			return items.Find(predecessor => predecessor.Index == index);
		}

		public IEnumerator<Predecessor> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
