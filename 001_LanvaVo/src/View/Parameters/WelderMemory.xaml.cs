/*
 * Code-behind for the welder memory control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace LanvaVo.View.Parameters
{
	public partial class WelderMemory : UserControl
	{
		public WelderMemory()
		{
			InitializeComponent();
		}
	}
}
