/*
 * Keeps the list of areas marked on an image for extraction, each with a position, size and type.
 * Every AddArea overload ends in the one that takes an item, which skips null. RemoveArea and
 * ClearAreas edit the same observable list, so a bound view sees each change.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CefImaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Cef.MyRecorder.ViewModel {
    public sealed class ImageExtractControlViewModel : ViewModelBase, System.ComponentModel.INotifyPropertyChanged {
        public ImageExtractControlViewModel() {
            this.Areas = new ObservableCollection<ImageExtractItem>();

            this.ClearAreasCommand = new RelayCommand(this.ClearAreas);
        }

        /// <summary>
        /// Adds an area with width and height 0 at the given point.
        /// </summary>
        public void AddArea(double x, double y, ImageExtractItemType type) {
            this.AddArea(x, y, 0, 0, type);
        }

        public void AddArea(double x, double y, double width, double height, ImageExtractItemType type) {
            this.AddArea(new ImageExtractItem { X = x, Y = y, Width = width, Height = height, Type = type });
        }

        public void AddArea(ImageExtractItem area) {
            if (area == null) return;
            this.Areas.Add(area);
        }

        public void RemoveArea(ImageExtractItem area) {
            // ImageExtractItem declares no equality, so the lookup matches the same instance only;
            // a copy with equal values is not removed.
            var found = this.Areas.FirstOrDefault(a => a == area);
            if (found != null) this.Areas.Remove(area);
        }

        public void ClearAreas() {
            this.Areas.Clear();
        }

        public ObservableCollection<ImageExtractItem> Areas {
            get;
            private set;
        }

        public RelayCommand ClearAreasCommand {
            get;
            private set;
        }
    }
}
