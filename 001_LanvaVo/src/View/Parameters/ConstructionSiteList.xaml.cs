/*
 * Code-behind that shows the device's construction-site list in an SfDataGrid and keeps the grid's
 * add-new row in step with the list's capacity. The IDevice is taken from the DataContext. On each
 * resize of the grid, the add row is shown while the list has room and hidden once it is full, and
 * then the columns are re-sized.
 */
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using Syncfusion.UI.Xaml.Grid;

namespace LanvaVo.View.Parameters
{
	public partial class ConstructionSiteList : UserControl
	{
		private IDevice _device;

		public ConstructionSiteList()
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

			var limitedConstructionSiteList = _device.ConstructionSiteList as LimitedConstructionSiteList;
			
			// A list that is not a LimitedConstructionSiteList, or has a MaxCount of zero or less,
			// counts as unlimited and keeps the add row.
			if (limitedConstructionSiteList is {MaxCount: > 0})
			{
				if (limitedConstructionSiteList.Count < limitedConstructionSiteList.MaxCount)
				{
					SfDataGrid.AddNewRowPosition = AddNewRowPosition.FixedRow;
				}
				else
				{
					if (SfDataGrid.AddNewRowPosition == AddNewRowPosition.FixedRow)
					{
						SfDataGrid.AddNewRowPosition = AddNewRowPosition.None;
						SfDataGrid.SelectedIndex = limitedConstructionSiteList.Count - 1;
					}
				}
			}
			else
			{
				SfDataGrid.AddNewRowPosition = AddNewRowPosition.FixedRow;
			}

			SfDataGrid.GridColumnSizer.Refresh();
		}

        private void Grid_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                SfDataGrid.Width = e.NewSize.Width / 2;
            }
        }
	}
}
