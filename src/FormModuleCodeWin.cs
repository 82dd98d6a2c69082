using System.Windows.Forms;

namespace Project1
{
	/// <summary>The code window of a composite module, shown by ProcModuleShowCodeWindow.</summary>
	internal class FormModuleCodeWin : Form
	{
	}
}
