/*
 * Lets the user pick cameras or video units from an entity tree, starting from an engine and the
 * cameras already added. Tree selection changes turn the OK button on or off. OK sets DialogResult
 * to true and closes the dialog, and Cancel stops the tree's search before closing. The search box
 * keeps the placeholder "Search" in the view model's SearchInputText, clears it on the first click
 * or keystroke, and restores it when the box is emptied. Enter searches the tree, and empty or
 * placeholder text refreshes it instead.
 */
#pragma warning disable 1591

namespace ForensicSearchClient.ConfigPages.SelectCamera
{
    using System;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Input;
    using System.Collections.Generic;
    using Genetec.Sdk;

    public partial class SelectCameraDialog : Window
    {
        public SelectCameraDialog(Engine engine, List<CameraData> allreadyAddedCameras)
        {
            this.InitializeComponent();

            // The tree shows only camera and video unit entities. The filter is assigned before
            // Initialize receives the engine and the cameras already added.
            this.CameraTree.EntityFilter = new List<EntityType> { EntityType.Camera, EntityType.VideoUnit };
            this.CameraTree.Initialize(engine, allreadyAddedCameras);

            CameraTree.SelectedItemChanged += CameraTree_SelectedItemChanged;
            // Keeps the maximize and restore buttons matching the window state.
            this.StateChanged += this.MainWindowStateChangeRaised;
        }


        public void DisableButtonInput()
        {
            this.CancelButton.IsEnabled = false;
            this.OK_Button.IsEnabled = false;
            this.InputText.IsEnabled = false;
        }
        public void EnableButtonInput()
        {
            this.CancelButton.IsEnabled = true;
            // OK only with a selected item, as in CameraTree_SelectedItemChanged.
            this.OK_Button.IsEnabled = CameraTree.SelectedItemList.Count > 0;
            this.InputText.IsEnabled = true;
            // Puts the caret back in the search box once input is allowed again.
            this.InputText.Focus();
        }
        private void CameraTree_SelectedItemChanged(object sender, EventArgs e)
        {
            if (CameraTree.SelectedItemList.Count > 0)
            {
                this.OK_Button.IsEnabled = true;
            }
            else
            {
                this.OK_Button.IsEnabled = false;
            }
        }

        private void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every command routed through this handler is always enabled.
            e.CanExecute = true;
        }

        private void Maximize(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void Restore(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        private void Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void MainWindowStateChangeRaised(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                RestoreButton.Visibility = Visibility.Visible;
                MaximizeButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                RestoreButton.Visibility = Visibility.Collapsed;
                MaximizeButton.Visibility = Visibility.Visible;
            }
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {

            ((SelectCameraDialog)(Window.GetWindow(this))).DialogResult = true;
            Window.GetWindow(this).Close();
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            // Stops any search the tree is running before the window goes away, without setting
            // DialogResult.
            CameraTree.CancelSearch();
            Window.GetWindow(this).Close();
        }

        private void SearchTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // While the placeholder is shown, the first typed character replaces the whole text.
            // Handled stops the character from being inserted a second time. For example, typing
            // "a" over "Search" gives "a" with the caret at 1.
            if (((SelectCameraViewModel)(this.DataContext)).SearchInputText == "Search")
            {
                ((SelectCameraViewModel)(this.DataContext)).SearchInputText = (e.Text);
                e.Handled = true;
                ((TextBox)sender).SelectionStart = 1;
            }
        }

        private void SearchForCameras(string searchString)
        {
            // Empty text and the placeholder both mean no filter, so the tree is refreshed rather
            // than searched for the literal word "Search".
            if(searchString == string.Empty || searchString == "Search")
            {
                CameraTree.Refresh();
            }
            else
            {
                // The dialog passes itself to the tree's search.
                CameraTree.Search(searchString, this);
            }
        }

        private void SearchTextBox_KeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Searches with the view model text, which the TextChanged handler has already
                // stripped of trailing carriage returns and line feeds.
                SearchForCameras(((SelectCameraViewModel)(this.DataContext)).SearchInputText);
            }
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((SelectCameraViewModel)(this.DataContext)).SearchInputText = ((SelectCameraViewModel)(this.DataContext)).SearchInputText.TrimEnd('\r', '\n');
            // Trimming can leave the text empty, for example when it was only a newline. The
            // placeholder then comes back with the caret at 0, and the tree is refreshed.
            if (((SelectCameraViewModel)(this.DataContext)).SearchInputText.Length == 0)
            {
                ((SelectCameraViewModel)(this.DataContext)).SearchInputText = "Search";
                ((TextBox)sender).SelectionStart = 0;
                SearchForCameras(((SelectCameraViewModel)(this.DataContext)).SearchInputText);
            }
            else if (((SelectCameraViewModel)(this.DataContext)).SearchInputText == "Search")
            {
                ((TextBox)sender).SelectionStart = 0;
            }
        }

        private void Cancel_Search_Button_Click(object sender, RoutedEventArgs e)
        {
            ((SelectCameraViewModel)(this.DataContext)).SearchInputText = string.Empty;
        }

        private void SearchTextBox_PreviewGotFocus(object sender, MouseButtonEventArgs e)
        {
            // A mouse press on the placeholder clears it and focuses the box. Handled skips the
            // default mouse handling.
            if (((SelectCameraViewModel)(this.DataContext)).SearchInputText == "Search")
            {
                ((SelectCameraViewModel)(this.DataContext)).SearchInputText = string.Empty;
                e.Handled = true;
                ((TextBox)sender).SelectionStart = 0;
                ((TextBox)sender).Focus();
            }
        }

        private void GridLeftClick(object sender, MouseButtonEventArgs e)
        {
            // Passes the press to the window's own handler first.
            this.OnMouseLeftButtonDown(e);
            // Dragging starts only when the press lands on GridBar itself, not on a control inside
            // it.
            if (e.Source == this.GridBar)
            {
                this.DragMove();
            }
        }
    }
}
