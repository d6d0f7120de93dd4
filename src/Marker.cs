using System.Collections;
using System.Collections.Generic;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// An image shown on a task bar at a working time position.
	/// </summary>
	public class Marker
	{
		internal Marker(double position, int imageIndex)
		{
			this.position = position;
			this.imageIndex = imageIndex;
		}

		double position;
		int imageIndex;

		/// <summary>
		/// Gets the position of the marker, in working hours from the task start.
		/// </summary>
		public double Position { get { return position; } }

		/// <summary>
		/// Gets the index of the marker image.
		/// </summary>
		public int ImageIndex { get { return imageIndex; } }
	}

	/// <summary>
	/// The markers of a task, at most one for each position.
	/// </summary>
	public class MarkerCollection : IEnumerable<Marker>
	{
		List<Marker> items = new List<Marker>();

		/// <summary>
		/// Adds a marker, replacing the one at the same position.
		/// </summary>
		public void Add(double position, int imageIndex)
		{
			Remove(position);
			items.Add(new Marker(position, imageIndex));
		}

		/// <summary>
		/// Removes the marker at the specified position, if any.
		/// </summary>
		public void Remove(double position)
		{
			items.RemoveAll(marker => marker.Position == position);
		}

		/// <summary>
		/// Checks whether a marker exists at the specified position.
		/// </summary>
		public bool Contains(double position)
		{
			return Find(position) != null;
		}

		/// <summary>
		/// Returns the marker at the specified position, or null when there is none.
		/// </summary>
		public Marker Find(double position)
		{
			return items.Find(marker => marker.Position == position);
		}

		public IEnumerator<Marker> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
