using System.Collections;
using System.Collections.Generic;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// A pause in the work of a task.
	/// </summary>
	public class Interruption
	{
		internal Interruption(double position, double duration)
		{
			this.position = position;
			this.duration = duration;
		}

		double position;
		double duration;

		/// <summary>
		/// Gets the position of the pause, in working hours done before it.
		/// </summary>
		public double Position { get { return position; } }

		/// <summary>
		/// Gets the duration of the pause, in hours.
		/// </summary>
		public double Duration { get { return duration; } }
	}

	/// <summary>
	/// The interruptions of a task, at most one for each position.
	/// </summary>
	public class InterruptionCollection : IEnumerable<Interruption>
	{
		List<Interruption> items = new List<Interruption>();

		/// <summary>
		/// Adds an interruption, replacing the one at the same position.
		/// </summary>
		public void Add(double position, double duration)
		{
			Remove(position);
			items.Add(new Interruption(position, duration));
		}

		/// <summary>
		/// Removes the interruption at the specified position, if any.
		/// </summary>
		public void Remove(double position)
		{
			items.RemoveAll(interruption => interruption.Position == position);
		}

		/// <summary>
		/// Returns the interruption at the specified position, or null when there is none.
		/// </summary>
		public Interruption Find(double position)
		{
			return items.Find(interruption => interruption.Position == position);
		}

		/// <summary>
		/// Returns the positions and durations, in ascending position order.
		/// </summary>
		public IDictionary<double, double> ToDictionary()
		{
			var dictionary = new SortedDictionary<double, double>();
			foreach (Interruption interruption in items)
				dictionary.Add(interruption.Position, interruption.Duration);
			return dictionary;
		}

		public IEnumerator<Interruption> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
