using System;
using System.Windows.Forms;

namespace CADImport.CADImportForms
{
	/// <summary>
	/// A tool window that belongs to the drawing being edited: while a form of exactly this type
	/// becomes active, EntitiesCreator keeps creating the entity instead of ending when its control
	/// loses focus (any other active form ends the creation). It shows without a taskbar button and
	/// stays over its owner.
	/// </summary>
	public class CreatorHostForm : System.Windows.Forms.Form
	{
		public CreatorHostForm()
		{
			ShowInTaskbar = false;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			StartPosition = FormStartPosition.Manual;
		}
	}
}
