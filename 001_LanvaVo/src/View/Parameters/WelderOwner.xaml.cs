using System.Windows;
using System.Windows.Controls;

namespace LanvaVo.View.Parameters
{
	public partial class WelderOwner : UserControl
	{
		/// <summary>
		/// All content of this view is bound in XAML.
		/// </summary>
		public WelderOwner()
		{
			InitializeComponent();
		}
	}
}
