/*
 * Exposes a forensic search report filter to WPF bindings: nearly every property reads and writes
 * straight through to the one ForensicSearchReportFilter in _forensicSearchFilter, which holds the
 * object-type flags, colours, camera index, region rectangles and expander states, so assigning
 * ForensicSearchFilter replaces all of them at once. Setters raise PropertyChanged directly or
 * through SetProperty. The object-type flags, the vehicle colour flags and a filter swap recompute
 * ObjectTypeExpanderText, which like the other display texts lives in the view model, not the
 * filter. Until Initialize or one of those setters runs, that text is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Telvonex.LoggerRegistryConfig;
using ForensicSearchClient.Properties;
using JetBrains.Annotations;
using ForensicSearchCommon;
using ForensicSearchCommon.Filters;

namespace ForensicSearchClient.ForensicSearchReport.Filter
{
    public class ForensicSearchReportFilterViewModel : FrameworkElement, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as a fresh filter so every pass-through getter has a target before any filter is
        /// assigned.
        /// </summary>
        private ForensicSearchCommon.Filters.ForensicSearchReportFilter _forensicSearchFilter = new ForensicSearchCommon.Filters.ForensicSearchReportFilter();

        /// <inheritdoc />
        public ForensicSearchReportFilterViewModel()
        {
            Log.Debug("ForensicSearchReportFilterViewModel");
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fixed values, so they never raise PropertyChanged; bindings read them once.
        /// </summary>
        public int MaxImageWidth => 280;

        public int MaxImageHeight => 154;

        /// <summary>
        /// A plain auto-property: replacing the collection notifies nobody, only changes made
        /// inside the ObservableCollection reach bindings.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ComboBoxCameras { get; set; }

        /// <summary>
        /// Stored in the filter, so the selected index travels with it when ForensicSearchFilter is
        /// swapped; an unchanged value returns early and raises no event.
        /// </summary>
        public int CameraGuidsSelectedIndex
        {
            get => _forensicSearchFilter.CameraGuidsSelectedIndex;
            set
            {
                if (value == _forensicSearchFilter.CameraGuidsSelectedIndex)
                {
                    return;
                }
				_forensicSearchFilter.CameraGuidsSelectedIndex = value;
                OnPropertyChanged(nameof(CameraGuidsSelectedIndex));
            }
        }

        /// <summary>
        /// Swapping the filter is the way to load a whole saved state into the view; assigning the
        /// instance already held (or one that compares equal) does nothing.
        /// </summary>
        public ForensicSearchCommon.Filters.ForensicSearchReportFilter ForensicSearchFilter
        {
            get => _forensicSearchFilter;
            set
            {
                if (value == _forensicSearchFilter)
                {
                    return;
                }

                _forensicSearchFilter = value;
                // Every pass-through property now reads the new filter, so all bindings refresh.
                OnPropertyChanged(string.Empty);

                // The empty-name notification re-reads ObjectTypeExpanderText but only its stored
                // field, which still describes the old filter, so it is recomputed here from the
                // new one.
                UpdateObjectTypeExpanderText();
            }
        }

        /// <summary>
        /// Three states: null, true or false; null equals null, so re-setting null also returns
        /// early.
        /// </summary>
        public bool? IncludeImages
        {
            get => _forensicSearchFilter.IncludeImages;
            set
            {
                if (value == _forensicSearchFilter.IncludeImages)
                {
                    return;
                }

                _forensicSearchFilter.IncludeImages = value;
                OnPropertyChanged(nameof(IncludeImages));
            }
        }

        /// <summary>
        /// Human, Vehicle, Bike, Bus, Car, Truck, Face and LicensePlate share one pattern: skip if
        /// unchanged, write the flag, notify, then refresh the expander text, since any of these
        /// flags turns it to the active form.
        /// </summary>
        public bool Human
        {
            get => _forensicSearchFilter.IsHuman;
            set
            {
                if (value == _forensicSearchFilter.IsHuman)
                {
                    return;
                }

                _forensicSearchFilter.IsHuman = value;
                OnPropertyChanged(nameof(Human));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool Vehicle
        {
            get => _forensicSearchFilter.IsVehicle;
            set
            {
                if (value == _forensicSearchFilter.IsVehicle)
                {
                    return;
                }

                _forensicSearchFilter.IsVehicle = value;
                OnPropertyChanged(nameof(Vehicle));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool Bike
        {
            get => _forensicSearchFilter.IsBike;
            set
            {
                if (value == _forensicSearchFilter.IsBike)
                {
                    return;
                }

                _forensicSearchFilter.IsBike = value;
                OnPropertyChanged(nameof(Bike));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool Bus
        {
            get => _forensicSearchFilter.IsBus;
            set
            {
                if (value == _forensicSearchFilter.IsBus)
                {
                    return;
                }

                _forensicSearchFilter.IsBus = value;
                OnPropertyChanged(nameof(Bus));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool Car
        {
            get => _forensicSearchFilter.IsCar;
            set
            {
                if (value == _forensicSearchFilter.IsCar)
                {
                    return;
                }
				
				_forensicSearchFilter.IsCar = value;
                OnPropertyChanged(nameof(Car));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool Truck
        {
            get => _forensicSearchFilter.IsTruck;
            set
            {
                if (value == _forensicSearchFilter.IsTruck)
                {
                    return;
                }

                _forensicSearchFilter.IsTruck = value;
                OnPropertyChanged(nameof(Truck));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool Face
        {
            get => _forensicSearchFilter.IsFace;
            set
            {
                if (value == _forensicSearchFilter.IsFace)
                {
                    return;
                }

                _forensicSearchFilter.IsFace = value;
                OnPropertyChanged(nameof(Face));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool LicensePlate
        {
            get => _forensicSearchFilter.IsLicensePlate;
            set
            {
                if (value == _forensicSearchFilter.IsLicensePlate)
                {
                    return;
                }

                _forensicSearchFilter.IsLicensePlate = value;
                OnPropertyChanged(nameof(LicensePlate));
                UpdateObjectTypeExpanderText();
            }
        }

        /// <summary>
        /// No equality check here, so every assignment raises PropertyChanged; only VehicleColor
        /// itself is announced, and bindings to flags such as VehicleColorRed are not told to
        /// re-read the replaced object.
        /// </summary>
        public ObjectColor VehicleColor
        {
            get => _forensicSearchFilter.VehicleColor;
            set
            {
                _forensicSearchFilter.VehicleColor = value;
                OnPropertyChanged(nameof(VehicleColor));
            }
        }

        public ObjectColor UpperBodyColor
        {
            get => _forensicSearchFilter.UpperBodyColor;
            set
            {
                _forensicSearchFilter.UpperBodyColor = value;
                OnPropertyChanged(nameof(UpperBodyColor));
            }
        }

        public ObjectColor LowerBodyColor
        {
            get => _forensicSearchFilter.LowerBodyColor;
            set
            {
                _forensicSearchFilter.LowerBodyColor = value;
                OnPropertyChanged(nameof(LowerBodyColor));
            }
        }

        /// <summary>
        /// Each vehicle colour flag writes into the current VehicleColor object, notifies without
        /// an equality check, and recomputes the expander text, whose result depends only on the
        /// object-type flags.
        /// </summary>
        public bool VehicleColorBlack
        {
            get => _forensicSearchFilter.VehicleColor.IsBlack;
            set
            {
                _forensicSearchFilter.VehicleColor.IsBlack = value;
                OnPropertyChanged(nameof(VehicleColorBlack));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool VehicleColorWhite
        {
            get => _forensicSearchFilter.VehicleColor.IsWhite;
            set
            {
                _forensicSearchFilter.VehicleColor.IsWhite = value;
                OnPropertyChanged(nameof(VehicleColorWhite));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool VehicleColorGreen
        {
            get => _forensicSearchFilter.VehicleColor.IsGreen;
            set
            {
                _forensicSearchFilter.VehicleColor.IsGreen = value;
                OnPropertyChanged(nameof(VehicleColorGreen));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool VehicleColorBlue
        {
            get => _forensicSearchFilter.VehicleColor.IsBlue;
            set
            {
                _forensicSearchFilter.VehicleColor.IsBlue = value;
                OnPropertyChanged(nameof(VehicleColorBlue));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool VehicleColorYellow
        {
            get => _forensicSearchFilter.VehicleColor.IsYellow;
            set
            {
                _forensicSearchFilter.VehicleColor.IsYellow = value;
                OnPropertyChanged(nameof(VehicleColorYellow));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool VehicleColorRed
        {
            get => _forensicSearchFilter.VehicleColor.IsRed;
            set
            {
                _forensicSearchFilter.VehicleColor.IsRed = value;
                OnPropertyChanged(nameof(VehicleColorRed));
                UpdateObjectTypeExpanderText();
            }
        }

        public bool VehicleColorGray
        {
            get => _forensicSearchFilter.VehicleColor.IsGray;
            set
            {
                _forensicSearchFilter.VehicleColor.IsGray = value;
                OnPropertyChanged(nameof(VehicleColorGray));
                UpdateObjectTypeExpanderText();
            }
        }

        /// <summary>
        /// Upper and lower body colour flags write into their colour objects and notify on every
        /// set, but leave the expander text alone.
        /// </summary>
        public bool UpperBodyColorRed
        {
            get => _forensicSearchFilter.UpperBodyColor.IsRed;
            set
            {
                _forensicSearchFilter.UpperBodyColor.IsRed = value;
                OnPropertyChanged(nameof(UpperBodyColorRed));
            }
        }

        public bool UpperBodyColorGreen
        {
            get => _forensicSearchFilter.UpperBodyColor.IsGreen;
            set
            {
                _forensicSearchFilter.UpperBodyColor.IsGreen = value;
                OnPropertyChanged(nameof(UpperBodyColorGreen));
            }
        }

        public bool UpperBodyColorBlue
        {
            get => _forensicSearchFilter.UpperBodyColor.IsBlue;
            set
            {
                _forensicSearchFilter.UpperBodyColor.IsBlue = value;
                OnPropertyChanged(nameof(UpperBodyColorBlue));
            }
        }

        public bool UpperBodyColorYellow
        {
            get => _forensicSearchFilter.UpperBodyColor.IsYellow;
            set
            {
                _forensicSearchFilter.UpperBodyColor.IsYellow = value;
                OnPropertyChanged(nameof(UpperBodyColorYellow));
            }
        }

        public bool UpperBodyColorBeige
        {
            get => _forensicSearchFilter.UpperBodyColor.IsBeige;
            set
            {
                _forensicSearchFilter.UpperBodyColor.IsBeige = value;
                OnPropertyChanged(nameof(UpperBodyColorBeige));
            }
        }

        public bool UpperBodyColorWhite
        {
            get => _forensicSearchFilter.UpperBodyColor.IsWhite;
            set
            {
                _forensicSearchFilter.UpperBodyColor.IsWhite = value;
                OnPropertyChanged(nameof(UpperBodyColorWhite));
            }
        }

        public bool UpperBodyColorGray
        {
            get => _forensicSearchFilter.UpperBodyColor.IsGray;
            set
            {
                _forensicSearchFilter.UpperBodyColor.IsGray = value;
                OnPropertyChanged(nameof(UpperBodyColorGray));
            }
        }

        public bool UpperBodyColorBlack
        {
            get => _forensicSearchFilter.UpperBodyColor.IsBlack;
            set
            {
                _forensicSearchFilter.UpperBodyColor.IsBlack = value;
                OnPropertyChanged(nameof(UpperBodyColorBlack));
            }
        }

        /// <summary>
        /// Same pattern as the upper body flags, applied to the LowerBodyColor object.
        /// </summary>
        public bool LowerBodyColorRed
        {
            get => _forensicSearchFilter.LowerBodyColor.IsRed;
            set
            {
                _forensicSearchFilter.LowerBodyColor.IsRed = value;
                OnPropertyChanged(nameof(LowerBodyColorRed));
            }
        }

        public bool LowerBodyColorGreen
        {
            get => _forensicSearchFilter.LowerBodyColor.IsGreen;
            set
            {
                _forensicSearchFilter.LowerBodyColor.IsGreen = value;
                OnPropertyChanged(nameof(LowerBodyColorGreen));
            }
        }

        public bool LowerBodyColorBlue
        {
            get => _forensicSearchFilter.LowerBodyColor.IsBlue;
            set
            {
                _forensicSearchFilter.LowerBodyColor.IsBlue = value;
                OnPropertyChanged(nameof(LowerBodyColorBlue));
            }
        }

        public bool LowerBodyColorBeige
        {
            get => _forensicSearchFilter.LowerBodyColor.IsBeige;
            set
            {
                _forensicSearchFilter.LowerBodyColor.IsBeige = value;
                OnPropertyChanged(nameof(LowerBodyColorBeige));
            }
        }

        public bool LowerBodyColorWhite
        {
            get => _forensicSearchFilter.LowerBodyColor.IsWhite;
            set
            {
                _forensicSearchFilter.LowerBodyColor.IsWhite = value;
                OnPropertyChanged(nameof(LowerBodyColorWhite));
            }
        }

        public bool LowerBodyColorGray
        {
            get => _forensicSearchFilter.LowerBodyColor.IsGray;
            set
            {
                _forensicSearchFilter.LowerBodyColor.IsGray = value;
                OnPropertyChanged(nameof(LowerBodyColorGray));
            }
        }

        public bool LowerBodyColorBlack
        {
            get => _forensicSearchFilter.LowerBodyColor.IsBlack;
            set
            {
                _forensicSearchFilter.LowerBodyColor.IsBlack = value;
                OnPropertyChanged(nameof(LowerBodyColorBlack));
            }
        }

        /// <summary>
        /// Expander open states are kept in the filter, so swapping the filter also restores which
        /// sections are expanded.
        /// </summary>
        public bool IsObjectTypeExpanded
        {
            get => _forensicSearchFilter.IsObjectTypeExpanded;
            set
            {
                _forensicSearchFilter.IsObjectTypeExpanded = value;
                OnPropertyChanged(nameof(IsObjectTypeExpanded));
            }
        }

        public bool IsOptionsExpanded
        {
            get => _forensicSearchFilter.IsOptionsExpanded;
            set
            {
                _forensicSearchFilter.IsOptionsExpanded = value;
                OnPropertyChanged(nameof(IsOptionsExpanded));
            }
        }

        public bool IsRegionOfInterestExpanded
        {
            get => _forensicSearchFilter.IsRegionOfInterestExpanded;
            set
            {
                _forensicSearchFilter.IsRegionOfInterestExpanded = value;
                OnPropertyChanged(nameof(IsRegionOfInterestExpanded));
            }
        }

        #region RegionOfInterest


        /// <summary>
        /// Notifies only when the list itself is replaced; adding or removing rectangles in the
        /// existing list raises nothing here.
        /// </summary>
        public List<SelectionRectangle> CameraSelectionAreas
        {
            get => _forensicSearchFilter.CameraSelectionAreas;
            set
            {
                _forensicSearchFilter.CameraSelectionAreas = value;
                OnPropertyChanged(nameof(CameraSelectionAreas));
            }
        }
        #endregion

        #region DisplayText
        /// <summary>
        /// The display texts are kept in the view model rather than the filter, so they are not
        /// replaced when ForensicSearchFilter is swapped.
        /// </summary>
        private object clearAllButtonText;
        public object ClearAllButtonText
        {
            get => clearAllButtonText;
            // SetProperty compares with Equals, so assigning a string equal to the current text
            // raises no event.
            set => SetProperty(ref clearAllButtonText, value, nameof(ClearAllButtonText));
        }

        private object regionGroupBoxText;
        public object RegionGroupBoxText
        {
            get => regionGroupBoxText;
            set => SetProperty(ref regionGroupBoxText, value, nameof(RegionGroupBoxText));
        }

        private object objectTypeExpanderText;
        public object ObjectTypeExpanderText
        {
            get => objectTypeExpanderText;
            // Set by UpdateObjectTypeExpanderText rather than by bindings; going through
            // SetProperty means an event fires only when the text actually changes.
            set => SetProperty(ref objectTypeExpanderText, value, nameof(ObjectTypeExpanderText));
        }
		#endregion

		/// <summary>
		/// Sets the expander text from whatever filter is current; without this call the text stays
		/// null until a flag setter or a filter swap runs.
		/// </summary>
		public void Initialize()
		{
            UpdateObjectTypeExpanderText();
		}

        /// <summary>
        /// Called when changes are made (modification)
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // A null or empty name tells WPF bindings that every property may have changed, which
            // the ForensicSearchFilter setter relies on; with no subscribers nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true and raises PropertyChanged only when the value differs; static
        /// object.Equals also copes with a null field or value. Example: field "Object type" and
        /// new value "Object type" gives false with no event.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }
            return false;
        }
        #region Methods
        /// <summary>
        /// Only the eight object-type flags count; colours, images and regions do not. Example:
        /// only IsCar true gives "Object type   (Active)"; all eight false gives "Object type".
        /// </summary>
        private void UpdateObjectTypeExpanderText()
        {
            if (_forensicSearchFilter.IsHuman ||
                _forensicSearchFilter.IsFace ||
                _forensicSearchFilter.IsVehicle ||
                _forensicSearchFilter.IsBike ||
                _forensicSearchFilter.IsBus ||
                _forensicSearchFilter.IsCar ||
                _forensicSearchFilter.IsTruck ||
                _forensicSearchFilter.IsLicensePlate)
            {
                ObjectTypeExpanderText = "Object type   (Active)";
                return;
            }

            ObjectTypeExpanderText = "Object type";
        }
        #endregion
    }
}
