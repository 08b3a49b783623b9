using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TakReplay;
using TAKEngine.Core;
using WinTak.Display;
using WinTak.Graphics;

namespace TakReplay.SelectionOptions
{
    /// <summary>
    /// This selection option uses the extents of the current map view to select the area for the exported archive.
    /// </summary>

    #region IAreaSelectionOption Implementation

    internal class MapExtentSelectionOption : WinTak.Mapping.Services.IAreaSelectionOption
    {
        #region Public Properties

        public string Title { get => Properties.Resources.SelectMapView; }

        #endregion Public Properties

        #region Public Events

        public event EventHandler<VectorMapItemBase> AreaChanged;

        public event EventHandler Cancelled;

        #endregion Public Events

        #region Private Fields

        private Polyline _mapExtentPolyline;

        #endregion Private Fields

        #region Public Methods

        public void CancelSelection()
        {
            // Clearing the polyline lets the next SelectAreaAsync build a new one and subscribe
            // again.
            _mapExtentPolyline = null;
            MapViewControl.ActiveMapView.ExtentChanged -= ActiveMapView_ExtentChanged;
        }

        /// <summary>
        /// Handles the logic to finalize the selection of an area. This method is called when the area selection is complete, and it allows the selection option to take any necessary actions to flush data or
        /// to save configuration changes.
        /// </summary>
        public void FinalizeSelection()
        {
            // This selection option does not require any special finalization, as it simply uses the current map extents for the export area.
        }

        public Task<VectorMapItemBase> SelectAreaAsync()
        {
            // The polyline is built and the extent handler subscribed only once per selection, so
            // repeated calls return the same object without stacking handlers.
            if (_mapExtentPolyline == null)
            {
                _mapExtentPolyline = new Polyline();
                MapViewControl mapViewControl = MapViewControl.ActiveMapView;
                mapViewControl.ExtentChanged += ActiveMapView_ExtentChanged;
                // With no extent yet, an empty polyline is returned and the first extent change
                // fills it.
                if (mapViewControl.Extent != null)
                {
                    // Corners run from (min, min) up the west edge, across the top and down the
                    // east side.
                    _mapExtentPolyline.Add(new GeoPoint(mapViewControl.Extent.getMinY(), mapViewControl.Extent.getMinX()));
                    _mapExtentPolyline.Add(new GeoPoint(mapViewControl.Extent.getMaxY(), mapViewControl.Extent.getMinX()));
                    _mapExtentPolyline.Add(new GeoPoint(mapViewControl.Extent.getMaxY(), mapViewControl.Extent.getMaxX()));
                    _mapExtentPolyline.Add(new GeoPoint(mapViewControl.Extent.getMinY(), mapViewControl.Extent.getMaxX()));
                }
                // Closed joins the fourth corner back to the first, so that corner is not repeated,
                // also when the first extent change fills the points.
                _mapExtentPolyline.Closed = true;
            }

            return Task.FromResult((VectorMapItemBase)_mapExtentPolyline);
        }

        #endregion Public Methods

        #region Protected Methods

        protected virtual void OnAreaChanged()
        {
            // Listeners always receive the shared polyline itself.
            AreaChanged?.Invoke(this, _mapExtentPolyline);
        }

        #endregion Protected Methods

        #region Private Methods

        private void ActiveMapView_ExtentChanged(object sender, EventArgs e)
        {
            MapViewControl mapViewControl = sender as MapViewControl;
            List<GeoPoint> currentExtent = new List<GeoPoint>();
            currentExtent.Add(new GeoPoint(mapViewControl.Extent.getMinY(), mapViewControl.Extent.getMinX()));
            currentExtent.Add(new GeoPoint(mapViewControl.Extent.getMaxY(), mapViewControl.Extent.getMinX()));
            currentExtent.Add(new GeoPoint(mapViewControl.Extent.getMaxY(), mapViewControl.Extent.getMaxX()));
            currentExtent.Add(new GeoPoint(mapViewControl.Extent.getMinY(), mapViewControl.Extent.getMaxX()));
            // This refreshes the points of the object the caller already holds, rather than
            // replacing it.
            _mapExtentPolyline.Update(currentExtent);
            OnAreaChanged();
        }

        #endregion Private Methods

        #region Singleton Implementation

        private static MapExtentSelectionOption _instance;

        /// <summary>
        /// All callers share one instance, so one selection's polyline and subscription are visible
        /// to every caller.
        /// </summary>
        public static MapExtentSelectionOption Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MapExtentSelectionOption();
                }
                return _instance;
            }
        }

        private MapExtentSelectionOption()
        { }

        #endregion Singleton Implementation
    }

    #endregion IAreaSelectionOption Implementation
}
