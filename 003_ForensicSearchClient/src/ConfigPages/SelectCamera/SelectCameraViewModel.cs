namespace ForensicSearchClient.ConfigPages.SelectCamera
{
    using System.ComponentModel;

    /// <summary>
    /// Holds the text of the camera dialog's search box; the dialog starts it with the "Search"
    /// placeholder.
    /// </summary>
    public class SelectCameraViewModel : INotifyPropertyChanged
    {
        private string searchInputText = "Search";

        public event PropertyChangedEventHandler PropertyChanged;

        public string SearchInputText
        {
            get => searchInputText;
            set
            {
                if (searchInputText != value)
                {
                    searchInputText = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SearchInputText)));
                }
            }
        }
    }
}
