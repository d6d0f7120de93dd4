namespace DalvoZa.ProjectDataControlLibrary.Properties
{
	using System.Resources;

	/// <summary>
	/// Gives typed access to the strings of Resources.resx.
	/// </summary>
	internal static class Resources
	{
		static ResourceManager resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceManager == null)
					resourceManager = new ResourceManager("DalvoZa.ProjectDataControlLibrary.Properties.Resources", typeof(Resources).Assembly);
				return resourceManager;
			}
		}

		/// <summary>Text telling how to obtain a license.</summary>
		internal static string ContactInformation { get { return ResourceManager.GetString("ContactInformation", null); } }

		/// <summary>The text of the Delete menu item.</summary>
		internal static string Delete { get { return ResourceManager.GetString("Delete", null); } }

		/// <summary>The not licensed notice: {0} type, {1} product, {2} company, {3} contact information.</summary>
		internal static string NotLicensed { get { return ResourceManager.GetString("NotLicensed", null); } }

		/// <summary>The product title: {0} company, {1} product.</summary>
		internal static string ProductName { get { return ResourceManager.GetString("ProductName", null); } }

		/// <summary>A quarter of a year: {0} quarter number.</summary>
		internal static string Quarter { get { return ResourceManager.GetString("Quarter", null); } }
	}
}
