using System.Collections;
using System.Collections.Generic;

namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// A resource assigned to a task.
	/// </summary>
	public class Resource
	{
		internal Resource(string name)
		{
			this.name = name;
		}

		string name;
		decimal allocationUnits = 1;

		/// <summary>
		/// Gets the name of the resource.
		/// </summary>
		public string Name { get { return name; } }

		/// <summary>
		/// Gets or sets the share of the resource's time that the task uses; 1 is full time.
		/// </summary>
		public decimal AllocationUnits { get { return allocationUnits; } set { allocationUnits = value; } }
	}

	/// <summary>
	/// The resources assigned to a task, at most one for each name.
	/// </summary>
	public class ResourceCollection : IEnumerable<Resource>
	{
		List<Resource> items = new List<Resource>();

		/// <summary>
		/// Adds a full time resource, unless one with the same name is there.
		/// </summary>
		public void Add(string name)
		{
			if (!Contains(name))
				items.Add(new Resource(name));
		}

		/// <summary>
		/// Removes the resource with the specified name, if any.
		/// </summary>
		public void Remove(string name)
		{
			items.RemoveAll(resource => resource.Name == name);
		}

		/// <summary>
		/// Checks whether a resource with the specified name exists.
		/// </summary>
		public bool Contains(string name)
		{
			return Find(name) != null;
		}

		/// <summary>
		/// Returns the resource with the specified name, or null when there is none.
		/// </summary>
		public Resource Find(string name)
		{
			return items.Find(resource => resource.Name == name);
		}

		/// <summary>
		/// Returns the names of the resources.
		/// </summary>
		public List<string> ToList()
		{
			return items.ConvertAll(resource => resource.Name);
		}

		public IEnumerator<Resource> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
