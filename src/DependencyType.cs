namespace DalvoZa.ProjectDataControlLibrary
{
	/// <summary>
	/// Specifies how a task depends on its predecessor. The capital initials of each name (FS, SS,
	/// FF, SF) are the short form used in predecessor text.
	/// </summary>
	public enum DependencyType
	{
		/// <summary>The task starts after the predecessor finishes.</summary>
		FinishStart,
		/// <summary>The task starts after the predecessor starts.</summary>
		StartStart,
		/// <summary>The task finishes after the predecessor finishes.</summary>
		FinishFinish,
		/// <summary>The task finishes after the predecessor starts.</summary>
		StartFinish
	}
}
