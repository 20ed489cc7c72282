/*
 * Code-behind for a camera list on a config page: each handler casts DataContext to
 * CameraPluginConfigPage, whose CameraListBox collection the add dialog fills and the remove
 * button empties. The Remove button is enabled only while the list view has a selection.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Genetec.Sdk.Entities;

namespace ForensicSearchClient.ConfigPages
{
	/// <summary>
	/// Interaction logic for CameraConfigPageView.xaml
	/// </summary>
	public partial class CameraConfigPageView : UserControl
	{
		public CameraConfigPageView()
		{
			InitializeComponent();
		}

		private void Button_Click_AddCamera(object sender, RoutedEventArgs e)
		{
			// The dialog gets the SDK and a new List copied from CameraListBox, so it never holds
			// the bound collection itself.
			var dialog = new SelectCamera.SelectCameraDialog(((CameraPluginConfigPage)this.DataContext).Workspace.Sdk, ((CameraPluginConfigPage)this.DataContext).CameraListBox.ToList());
			var dialogViewModel = new SelectCamera.SelectCameraViewModel();
			dialog.DataContext = dialogViewModel;
			dialog.Width = 400;
			dialog.Height = 400;
			dialog.Owner = Application.Current.MainWindow;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dialog.ShowDialog();
			if (dialog.DialogResult == true)
			{
				// Cameras are added only when the dialog returns true: each selected id is
				// resolved through the SDK to a Camera for its name and icon.
				foreach (var cam in dialog.CameraTree.SelectedItemList.ToList())
				{
					var camera = ((CameraPluginConfigPage)this.DataContext).Workspace.Sdk.GetEntity(cam) as Camera;
					((CameraPluginConfigPage)this.DataContext).CameraListBox.Add(new CameraData(cam, camera.Name, camera.GetIcon(true)));
				}
			}
			else
			{
				// Any other result adds nothing and calls CancelSearch on the dialog's camera
				// tree.
				dialog.CameraTree.CancelSearch();
			}
			
		}

		private void CameraListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Enabled while any item stays selected, also after one of several is deselected.
			if (e.AddedItems.Count > 0)
			{
				RemoveCamera.IsEnabled = true;
				return;
			}

			RemoveCamera.IsEnabled = this.cameraListBoxView.SelectedItems.Count > 0;
		}

		private void RemoveCamera_Click(object sender, RoutedEventArgs e)
		{
			if (this.cameraListBoxView.SelectedItems != null)
			{
				// The selection is copied to an array first, because removing an item from the
				// bound collection also drops it from SelectedItems, which would change the
				// collection being enumerated.
				foreach (var cam in this.cameraListBoxView.SelectedItems.Cast<object>().ToArray())
				{
					((CameraPluginConfigPage)this.DataContext).CameraListBox.Remove((CameraData)cam);
				}
			}
		}
	}
}
