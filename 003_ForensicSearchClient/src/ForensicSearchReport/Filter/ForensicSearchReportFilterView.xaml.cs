/*
 * Code-behind for a filter panel where the user picks one of the configured cameras from a combo
 * box, sees a cached JPEG thumbnail of it, and drags rectangles over that image to mark regions of
 * interest. Thumbnails are read from a per-camera file under the user data folder; when none
 * exists, a video thumbnail query fetches one and writes it there, and ShowImage then reloads from
 * disk. The selected camera Guid, the drag points and the view model's CameraSelectionAreas list
 * are shared by the mouse, combo box and button handlers. A drag must run in order: MouseDown
 * attaches the move and up handlers and captures the mouse, and MouseUp detaches them and stores
 * the finished rectangle. Config changes from the service prune cameras and regions, and every
 * change recounts the distinct cameras that have regions, which sets the two button labels.
 */
using Telvonex.LoggerRegistryConfig;
using ForensicSearchClient.Service;
using ForensicSearchClient.Service.Events;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Queries.Video;
using Genetec.Sdk.Workspace;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ForensicSearchCommon.Filters;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Brush = System.Windows.Media.Brush;

namespace ForensicSearchClient.ForensicSearchReport.Filter
{
    /// <summary>
    /// Interaction logic for ForensicSearchReportFilterView.xaml
    /// </summary>
    public partial class ForensicSearchReportFilterView
    {
        /// <summary>
        /// Registered only for its default of 0, which the constructor reads as the initial combo
        /// box index.
        /// </summary>
        public static readonly DependencyProperty CameraGuidsSelectedIndexProperty = DependencyProperty.Register("CameraGuidsSelectedIndex", typeof(int), typeof(ForensicSearchReportFilterView), new PropertyMetadata(0));
        /// <summary>
        /// The trailing backslash is needed because GetLocalThumbnailFile and the directory
        /// creation join this to the user data folder by plain string concatenation.
        /// </summary>
        private readonly string thumbnailFolderName = @"Camera Thumbnails\";
        private readonly IEngine myEngine;
        /// <summary>
        /// Drag start and current point, both relative to drawImage.
        /// </summary>
        private Point selectionStartPoint;
        private Point selectionLastPoint;
        /// <summary>
        /// Set by every DrawRectangle call, including the redraw of saved regions; MouseMove
        /// resizes whichever rectangle it holds.
        /// </summary>
        private Rectangle selectionRectangle;
        /// <summary>
        /// Regions drawn and cleared are tied to this Guid; it stays Guid.Empty until a combo box
        /// selection sets it.
        /// </summary>
        private Guid selectedCameraGuid;
        private IForensicSearchClientService objectService;
        /// <summary>
        /// Written through NoOfRegionSelectedCameras so that the button texts stay in step.
        /// </summary>
        private int noOfRegionSelectedCameras;

        /// <summary>
        /// Valid only once DataContext is assigned in the constructor.
        /// </summary>
        private ForensicSearchReportFilterViewModel ViewModel => (ForensicSearchReportFilterViewModel)this.DataContext;

        /// <summary>
        /// Subscribes to config changes and fills any null view model members, so state already
        /// held by a reused view model is kept rather than reset.
        /// </summary>
        public ForensicSearchReportFilterView(ForensicSearchReportFilterViewModel forensicSearchFilterViewModel, Workspace workspace)
        {
            Log.Debug(nameof(ForensicSearchReportFilterView), Array.Empty<object>());
            objectService = workspace.Services.Get<IForensicSearchClientService>();
            objectService.ConfigChanged += new EventHandler<ConfigEventArgs>(ObjectService_ConfigChanged);

            InitializeComponent();
            DataContext = forensicSearchFilterViewModel;
            if (ViewModel.CameraSelectionAreas == null) {
                ViewModel.CameraSelectionAreas = new List<SelectionRectangle>();
                ViewModel.ClearAllButtonText = "Clear All (0)";
                // On the fresh empty list this counts 0, and the setter rewrites both label texts.
                NoOfRegionSelectedCameras = ViewModel.CameraSelectionAreas.Select(o => o.Camera).Distinct().Count();
            }
            if (ViewModel.VehicleColor == null) {
                ViewModel.VehicleColor = new ObjectColor();
                // Assigns the new instance back to itself, running the view model's setter a
                // second time with the same object.
                ViewModel.VehicleColor = ViewModel.VehicleColor;
            }
            if (ViewModel.UpperBodyColor == null) {
                ViewModel.UpperBodyColor = new ObjectColor();
                ViewModel.UpperBodyColor = ViewModel.UpperBodyColor;
            }
            if (ViewModel.LowerBodyColor == null) {
                ViewModel.LowerBodyColor = new ObjectColor();
                ViewModel.LowerBodyColor = ViewModel.LowerBodyColor;
            }
            this.myEngine = workspace.Sdk;
            forensicSearchFilterViewModel.ComboBoxCameras = new System.Collections.ObjectModel.ObservableCollection<ComboBoxItem>();
            forensicSearchFilterViewModel.ComboBoxCameras.Clear();
            // Reads the registered default of 0, so the first camera is selected.
            forensicSearchFilterViewModel.CameraGuidsSelectedIndex = (int)ForensicSearchReportFilterView.CameraGuidsSelectedIndexProperty.DefaultMetadata.DefaultValue;
            // Fills the combo box from the service's current camera list.
            UpdateConfiguredCameras(objectService.GetConfiguredCameras());
            Log.Debug("ForensicSearchReportFilterView finished", Array.Empty<object>());
        }

        /// <summary>
        /// Setting 3, for example, gives "Clear All (3)" and "Region of interest   (3 cameras
        /// selected)".
        /// </summary>
        public int NoOfRegionSelectedCameras
        {
            get
            {
                return this.noOfRegionSelectedCameras;
            }
            set
            {
                this.noOfRegionSelectedCameras = value;
                ViewModel.ClearAllButtonText = string.Format("Clear All ({0})", this.NoOfRegionSelectedCameras);
                ViewModel.RegionGroupBoxText = string.Format("Region of interest   ({0} cameras selected)", this.NoOfRegionSelectedCameras);
            }
        }

        private void ObjectService_ConfigChanged(object sender, ConfigEventArgs e)
        {
            // Runs synchronously on the view's dispatcher thread, where the bound combo box
            // collection is changed.
            this.Dispatcher.Invoke(() =>
            {
                // Iterates over a snapshot, because items are removed from the live collection
                // inside the loop.
                foreach (ComboBoxItem comboBoxItem in ViewModel.ComboBoxCameras.ToList())
                {
                    // Removes cameras no longer in the new config; UpdateConfiguredCameras then
                    // adds the newly listed ones.
                    if (!e.NewPluginConfig.CameraList.Contains((Guid)comboBoxItem.Tag))
                        ViewModel.ComboBoxCameras.Remove(comboBoxItem);
                }
                this.UpdateConfiguredCameras(e.NewPluginConfig.CameraList);
            });
        }

        private void UpdateConfiguredCameras(List<Guid> cameraList)
        {
            Log.Debug(nameof(UpdateConfiguredCameras), Array.Empty<object>());
            // A camera is added only if its Guid is not listed yet, so the list never holds
            // duplicates. A camera the engine cannot resolve (deleted or not loaded) is left out.
            foreach (Guid cameraGuid in cameraList)
            {
                Camera entity = this.myEngine.GetEntity(cameraGuid) as Camera;
                if (entity != null && !ViewModel.ComboBoxCameras.Any(i => (Guid)i.Tag == cameraGuid))
                    ViewModel.ComboBoxCameras.Add(new ComboBoxItem()
                    {
                        Content = entity.Name,
                        Tag = entity.Guid
                    });
            }
            // Drops regions of cameras the service no longer lists; the check queries
            // GetConfiguredCameras again for each region.
            ViewModel.CameraSelectionAreas.RemoveAll(x => !this.objectService.GetConfiguredCameras().Contains(x.Camera));
            // Assigns the pruned list back to itself so the view model setter runs.
            ViewModel.CameraSelectionAreas = ViewModel.CameraSelectionAreas;
            this.NoOfRegionSelectedCameras = ViewModel.CameraSelectionAreas.Select(o => o.Camera).Distinct().Count();
            Log.Debug("UpdateConfiguredCameras finished", Array.Empty<object>());
        }

        private void CanvasDraw_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a 1×1 rectangle at the press point, which MouseMove then stretches.
            this.selectionStartPoint = Mouse.GetPosition(this.drawImage);
            this.selectionLastPoint = this.selectionStartPoint;
            this.DrawRectangle(this.selectionStartPoint.X, this.selectionStartPoint.Y, 1, 1);
            // Attached per press and detached in MouseUp, so each drag has exactly one pair; the
            // capture keeps move and up events coming even when the cursor leaves the canvas.
            this.drawImage.MouseMove += new MouseEventHandler(this.CanvasDraw_MouseMove);
            this.drawImage.MouseUp += new MouseButtonEventHandler(this.CanvasDraw_MouseUp);
            this.drawImage.CaptureMouse();
        }

        private void CanvasDraw_MouseMove(object sender, MouseEventArgs e)
        {
            this.selectionLastPoint = Mouse.GetPosition(this.drawImage);
            // Clamps to 0..MaxImageWidth and 0..MaxImageHeight; a cursor at x = -20 becomes 0.
            if (this.selectionLastPoint.X < 0.0)
                this.selectionLastPoint.X = 0.0;
            if (this.selectionLastPoint.Y < 0.0)
                this.selectionLastPoint.Y = 0.0;
            if (this.selectionLastPoint.X > ViewModel.MaxImageWidth)
                this.selectionLastPoint.X = ViewModel.MaxImageWidth;
            if (this.selectionLastPoint.Y > ViewModel.MaxImageHeight)
                this.selectionLastPoint.Y = ViewModel.MaxImageHeight;
            // Abs and Min allow dragging in any direction: start (100,80) and current (40,120)
            // give left 40, top 80, width 60, height 40.
            this.selectionRectangle.Width = Math.Abs(this.selectionLastPoint.X - this.selectionStartPoint.X);
            this.selectionRectangle.Height = Math.Abs(this.selectionLastPoint.Y - this.selectionStartPoint.Y);
            Canvas.SetLeft(this.selectionRectangle, Math.Min(this.selectionLastPoint.X, this.selectionStartPoint.X));
            Canvas.SetTop(this.selectionRectangle, Math.Min(this.selectionLastPoint.Y, this.selectionStartPoint.Y));
        }

        private void DrawRectangle(double x, double y, int width, int height)
        {
            this.selectionRectangle = new Rectangle();
            SolidColorBrush solidColorBrush = new SolidColorBrush();
            // Semi-transparent fill, alpha 150 of 255, so the image shows through.
            solidColorBrush.Color = System.Windows.Media.Color.FromArgb(150, 250, 128, 114);
            this.selectionRectangle.Fill = solidColorBrush;
            this.selectionRectangle.Width = width;
            this.selectionRectangle.Height = height;
            this.selectionRectangle.StrokeThickness = 1.0;
            this.selectionRectangle.Cursor = System.Windows.Input.Cursors.Cross;
            // Region rectangles are added after child 0; the clear handlers keep child 0 and
            // remove everything after it.
            this.drawImage.Children.Add(this.selectionRectangle);
            Canvas.SetLeft(this.selectionRectangle, x);
            Canvas.SetTop(this.selectionRectangle, y);
        }

        private void CanvasDraw_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.drawImage.ReleaseMouseCapture();
            this.drawImage.MouseMove -= new MouseEventHandler(this.CanvasDraw_MouseMove);
            this.drawImage.MouseUp -= new MouseButtonEventHandler(this.CanvasDraw_MouseUp);
            // These clamps use the canvas Width and Height minus one: on a 320-wide canvas, x =
            // 320 becomes 319.
            if (this.selectionLastPoint.X < 0.0)
                this.selectionLastPoint.X = 0.0;
            if (this.selectionLastPoint.X >= this.drawImage.Width)
                this.selectionLastPoint.X = this.drawImage.Width - 1.0;
            if (this.selectionLastPoint.Y < 0.0)
                this.selectionLastPoint.Y = 0.0;
            if (this.selectionLastPoint.Y >= this.drawImage.Height)
                this.selectionLastPoint.Y = this.drawImage.Height - 1.0;
            // Coordinates are truncated to int, and the +1 makes the size inclusive: start x 10
            // and end x 19 give width 10, and a click without movement gives a 1×1 area.
            int startX = (int)Math.Min(this.selectionLastPoint.X, this.selectionStartPoint.X);
            int startY = (int)Math.Min(this.selectionLastPoint.Y, this.selectionStartPoint.Y);
            int width = (int)Math.Abs(this.selectionLastPoint.X - this.selectionStartPoint.X) + 1;
            int height = (int)Math.Abs(this.selectionLastPoint.Y - this.selectionStartPoint.Y) + 1;
            List<SelectionRectangle> areas = ViewModel.CameraSelectionAreas;
            // The area is stored against the currently selected camera, together with the current
            // maximum image size.
            areas.Add(new SelectionRectangle(this.selectedCameraGuid, startX, startY, width, height, ViewModel.MaxImageWidth, ViewModel.MaxImageHeight));
            ViewModel.CameraSelectionAreas = areas;
            this.NoOfRegionSelectedCameras = ViewModel.CameraSelectionAreas.Select(o => o.Camera).Distinct().Count();
            // Releases the reference, so later mouse moves no longer resize this rectangle.
            this.selectionRectangle = null;
        }

        /// <summary>
        /// Clears the drawn rectangles and the stored regions of the selected camera only; other
        /// cameras keep theirs.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.drawImage.Children.Count > 1)
                this.drawImage.Children.RemoveRange(1, this.drawImage.Children.Count - 1);
            List<SelectionRectangle> cameraSelectionAreas = ViewModel.CameraSelectionAreas;
            cameraSelectionAreas.RemoveAll(i => i.Camera == this.selectedCameraGuid);
            ViewModel.CameraSelectionAreas = cameraSelectionAreas;
            this.NoOfRegionSelectedCameras = ViewModel.CameraSelectionAreas.Select(o => o.Camera).Distinct().Count();
        }

        /// <summary>
        /// Removes the regions of every camera, so the count drops to 0.
        /// </summary>
        private void ClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.drawImage.Children.Count > 1)
                this.drawImage.Children.RemoveRange(1, this.drawImage.Children.Count - 1);
            List<SelectionRectangle> cameraSelectionAreas = ViewModel.CameraSelectionAreas;
            cameraSelectionAreas.Clear();
            ViewModel.CameraSelectionAreas = cameraSelectionAreas;
            this.NoOfRegionSelectedCameras = ViewModel.CameraSelectionAreas.Select(o => o.Camera).Distinct().Count();
        }

        /// <summary>
        /// Queries thumbnails over a window that ends now and reaches timeoutSeconds back, e.g.
        /// 86400 for the last day or 5 for the last five seconds. Every path returns null; the
        /// result is the file written to disk. Each row with thumbnail bytes overwrites the same
        /// file, so the last such row wins.
        /// </summary>
        private async Task<byte[]> GetSnapshotsAsync(IEngine engine, Guid cameraGuid, int timeoutSeconds, CancellationTokenSource cts)
        {
            try
            {
                CancellationTokenSource timeoutToken = new CancellationTokenSource();
                timeoutToken.CancelAfter(120000);
                VideoThumbnailQuery videoThumbnailQuery = engine.ReportManager.CreateReportQuery(ReportType.VideoThumbnail) as VideoThumbnailQuery;
                if (videoThumbnailQuery != null)
                {
                    videoThumbnailQuery.QueryTimeout = 100000;
                    DateTime utcNow = DateTime.Now;
                    utcNow = utcNow.ToUniversalTime();
                    DateTime from = utcNow.AddSeconds(-timeoutSeconds);
                    utcNow = DateTime.Now;
                    videoThumbnailQuery.AddTimestampRange(cameraGuid, from, utcNow.ToUniversalTime(), 1, 800, Guid.NewGuid());
                    // Wraps the query's Begin/End pair in a Task so it can be awaited.
                    QueryCompletedEventArgs queryCompletedEventArgs = await Task.Factory.FromAsync(videoThumbnailQuery.BeginQuery(null, null), videoThumbnailQuery.EndQuery);
                    // The file is written only when the query succeeded and the token has not been
                    // cancelled.
                    if (!cts.Token.IsCancellationRequested && queryCompletedEventArgs != null && queryCompletedEventArgs.Success)
                    {
                        foreach (DataRow row in queryCompletedEventArgs.Data.Rows)
                        {
                            byte[] bytes = row["Thumbnail"] as byte[];
                            if (bytes != null && bytes.Length != 0)
                            {
                                using (MemoryStream memoryStream = new MemoryStream(bytes))
                                {
                                    using Bitmap bitmap = new Bitmap(memoryStream);
                                    // Creating the directory first lets File.Delete run, because a
                                    // missing file is no error but a missing directory is.
                                    Directory.CreateDirectory(ForensicSearchCommon.Globals.ApplicationUserDataFolder + this.thumbnailFolderName);
                                    File.Delete(this.GetLocalThumbnailFile(cameraGuid));
                                    // Always saved as JPEG, whatever format the thumbnail bytes
                                    // were in.
                                    bitmap.Save(this.GetLocalThumbnailFile(cameraGuid), ImageFormat.Jpeg);
                                }
                            }
                            else
                                Log.Debug("No thumbnail image found", Array.Empty<object>());
                        }
                    }
                }
                else if (timeoutToken.IsCancellationRequested)
                    Log.Debug("Image query timed out, retry later", Array.Empty<object>());
                return null;
            }
            catch (Exception ex)
            {
                // On any failure, shows whatever thumbnail is already cached, or the placeholder.
                this.ShowImage(cameraGuid);
                Log.Debug("GetSnapshotsAsync " + ex);
                return null;
            }
        }

        /// <summary>
        /// With no cached file it shows the placeholder, and EmptyThumbnail detaches drawing; with
        /// a file it shows the image and enables drawing.
        /// </summary>
        private void ShowImage(Guid cameraGuid)
        {
            if (!File.Exists(this.GetLocalThumbnailFile(cameraGuid)))
            {
                this.imgOriginal.Source = (System.Windows.Media.ImageSource)this.EmptyThumbnail();
            }
            else
            {
                this.imgOriginal.Source = (System.Windows.Media.ImageSource)this.ImageFromUri(new Uri(this.GetLocalThumbnailFile(cameraGuid)));
                // Removed first, so a second ShowImage for the same fetch does not attach it twice.
                this.drawImage.MouseDown -= new MouseButtonEventHandler(this.CanvasDraw_MouseDown);
                this.drawImage.MouseDown += new MouseButtonEventHandler(this.CanvasDraw_MouseDown);
            }
        }

        /// <summary>
        /// OnLoad reads the whole file during EndInit and does not keep it open, so
        /// GetSnapshotsAsync can later delete and rewrite the same path.
        /// </summary>
        private System.Windows.Media.ImageSource ImageFromUri(Uri source)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = source;
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            return (System.Windows.Media.ImageSource)bitmapImage;
        }

        /// <summary>
        /// Drawing is detached first and is re-enabled only once a real thumbnail is shown.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.drawImage.MouseDown -= new MouseButtonEventHandler(this.CanvasDraw_MouseDown);
            // With no added or removed items, the previous selectedCameraGuid is kept.
            if (e.AddedItems.Count > 0 || e.RemovedItems.Count > 0)
            {
                if (this.drawImage.Children.Count > 1)
                    this.drawImage.Children.RemoveRange(1, this.drawImage.Children.Count - 1);
                // An index of -1 (no selection) falls back to the first camera, and an index past
                // the end leaves the handler.
                if (ViewModel.CameraGuidsSelectedIndex == -1)
                    ViewModel.CameraGuidsSelectedIndex = 0;
                if (ViewModel.CameraGuidsSelectedIndex >= ViewModel.ComboBoxCameras.Count)
                    return;
                ComboBoxItem comboBoxItem = ViewModel.ComboBoxCameras[ViewModel.CameraGuidsSelectedIndex];
                if (comboBoxItem == null)
                    return;
                this.selectedCameraGuid = (Guid)comboBoxItem.Tag;
            }
            // A cached thumbnail is shown at once; otherwise the placeholder appears while a query
            // over the last 86400 seconds runs.
            if (File.Exists(this.GetLocalThumbnailFile(this.selectedCameraGuid)))
            {
                this.ShowImage(this.selectedCameraGuid);
            }
            else
            {
                this.imgOriginal.Source = (System.Windows.Media.ImageSource)this.FetchingThumbnail();
                CancellationTokenSource cts = new CancellationTokenSource();
                // The continuation reads selectedCameraGuid when it runs, so it shows the camera
                // selected at that time, and it runs whether the query succeeded or not.
                this.GetSnapshotsAsync(this.myEngine, this.selectedCameraGuid, 86400, cts).ContinueWith(_ => this.Dispatcher.Invoke(() => this.ShowImage(this.selectedCameraGuid)));
            }
            // Prunes regions of unconfigured cameras and recounts, as UpdateConfiguredCameras
            // does.
            ViewModel.CameraSelectionAreas.RemoveAll(x => !this.objectService.GetConfiguredCameras().Contains(x.Camera));
            ViewModel.CameraSelectionAreas = ViewModel.CameraSelectionAreas;
            this.NoOfRegionSelectedCameras = ViewModel.CameraSelectionAreas.Select(o => o.Camera).Distinct().Count();
            // Redraws the saved regions of this camera, converting each through
            // SelectionRectangle's MaskToImage methods with the current maximum image size.
            foreach (SelectionRectangle selectionArea in ViewModel.CameraSelectionAreas.Where(i => i.Camera == this.selectedCameraGuid))
                this.DrawRectangle((double)selectionArea.MaskToImageX(ViewModel.MaxImageWidth), (double)selectionArea.MaskToImageY(ViewModel.MaxImageHeight), selectionArea.MaskToImageWidth(ViewModel.MaxImageWidth), selectionArea.MaskToImageHeight(ViewModel.MaxImageHeight));
        }

        /// <summary>
        /// Detaches drawing so no regions can be drawn on the placeholder.
        /// </summary>
        private System.Windows.Media.ImageSource EmptyThumbnail()
        {
            this.drawImage.MouseDown -= new MouseButtonEventHandler(this.CanvasDraw_MouseDown);
            return (System.Windows.Media.ImageSource)new BitmapImage(new Uri("pack://application:,,,/ForensicSearchClient;component/Resources/NoThumbnail.png", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Detaches drawing for the same reason while a fetch is running.
        /// </summary>
        private System.Windows.Media.ImageSource FetchingThumbnail()
        {
            this.drawImage.MouseDown -= new MouseButtonEventHandler(this.CanvasDraw_MouseDown);
            return (System.Windows.Media.ImageSource)new BitmapImage(new Uri("pack://application:,,,/ForensicSearchClient;component/Resources/FetchingThumbnail.png", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Produces the user data folder, then "Camera Thumbnails\Camera_&lt;guid&gt;.jpg", with
        /// the Guid in its default hyphenated form.
        /// </summary>
        private string GetLocalThumbnailFile(Guid cameraGuid)
        {
            return ForensicSearchCommon.Globals.ApplicationUserDataFolder + this.thumbnailFolderName + string.Format("Camera_{0}.jpg", cameraGuid);
        }

        /// <summary>
        /// Queries only the last 5 seconds; if no row has thumbnail bytes, the cached file is
        /// neither deleted nor replaced, and ShowImage shows it again.
        /// </summary>
        private void RefreshThumbnail_Click(object sender, RoutedEventArgs e)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            Log.Debug(nameof(RefreshThumbnail_Click), Array.Empty<object>());
            this.imgOriginal.Source = (System.Windows.Media.ImageSource)this.FetchingThumbnail();
            this.GetSnapshotsAsync(this.myEngine, this.selectedCameraGuid, 5, cts).ContinueWith(_ => this.Dispatcher.Invoke(() => this.ShowImage(this.selectedCameraGuid)));
        }
    }
}
