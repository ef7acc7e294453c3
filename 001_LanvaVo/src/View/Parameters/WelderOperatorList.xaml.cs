/*
 * Code-behind that shows the device's welder-operator list in an SfDataGrid and keeps the add-new
 * row in step with the list's capacity. The IDevice comes from the DataContext. Each grid resize
 * shows or hides the add row and refreshes the column sizes, and the grid width follows half the
 * width of its container.
 */
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using Syncfusion.UI.Xaml.Grid;

namespace LanvaVo.View.Parameters
{
	public partial class WelderOperatorList : UserControl
	{
		private IDevice _device;

		public WelderOperatorList()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var device = DataContext as IDevice;
			if (device != null)
			{
				_device = device;
			}
		}

		private void SfDataGridOperators_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (_device == null)
			{
				return;
			}

			var limitedWelderOperatorList = _device.WelderOperatorList as LimitedWelderOperatorList;
			
			if (limitedWelderOperatorList is {MaxCount: > 0})
			{
				if (limitedWelderOperatorList.Count < limitedWelderOperatorList.MaxCount)
				{
					SfDataGrid.AddNewRowPosition = AddNewRowPosition.FixedRow;
				}
				else
				{
					if (SfDataGrid.AddNewRowPosition == AddNewRowPosition.FixedRow)
					{
						// Filling up hides the add row and selects the last row only if the add
						// row was visible. For example, MaxCount 10 with 10 operators selects
						// index 9, and later resizes leave the selection alone.
						SfDataGrid.AddNewRowPosition = AddNewRowPosition.None;
						SfDataGrid.SelectedIndex = limitedWelderOperatorList.Count - 1;
					}
				}
			}
			else
			{
				SfDataGrid.AddNewRowPosition = AddNewRowPosition.FixedRow;
			}

			SfDataGrid.GridColumnSizer.Refresh();
		}

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                SfDataGrid.Width = e.NewSize.Width / 2;
            }
        }
    }
}
