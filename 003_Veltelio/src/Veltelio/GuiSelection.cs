using System;

namespace Veltelio
{
    /// <summary>GUI selection.</summary>
    public class GuiSelection
	{
		/// <summary>
		/// Pairs a GUI with its project. Both are needed to locate the GUI's package.
		/// </summary>
		public GuiSelection(Guid guiId, Guid projectId)
		{
			GuiId = guiId;
			ProjectId = projectId;
		}

		/// <summary>Gets or sets the GUI identifier.</summary>
		/// <value>The GUI identifier.</value>
		public Guid GuiId { get; set; }

		/// <summary>Gets or sets the project identifier.</summary>
		/// <value>The project identifier.</value>
		public Guid ProjectId { get; set; }
	}
}
