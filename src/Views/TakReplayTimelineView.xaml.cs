using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using OxyPlot;
using TakReplay.DockPanes;

namespace TakReplay.Views
{
    public partial class TakReplayTimelineView : UserControl
    {
        private TakReplayTimelineDockPane _pane;
        private double _cursorPosition;

        public TakReplayTimelineView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Moves the cursor to the given fraction (0..1) of the chart's plot area, where the bars are
        /// drawn. May be called from any thread.
        /// </summary>
        internal void UpdateCursorPosition(double percentProgress)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => UpdateCursorPosition(percentProgress));
                return;
            }

            // The pane divides by the total time span, which is zero before a recording is loaded.
            if (double.IsNaN(percentProgress))
                percentProgress = 0.0;

            _cursorPosition = Math.Max(0.0, Math.Min(1.0, percentProgress));
            PlaceCursor();
        }

        private void PlaceCursor()
        {
            // The plot area is inset by the left axis; the line's own width is taken off so it stays
            // visible at the right end.
            var plotArea = PlotArea;
            double left = plotArea.Left + _cursorPosition * Math.Max(0.0, plotArea.Width - CursorLine.Width);
            CursorLine.Margin = new Thickness(left, 0.0, 0.0, 0.0);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_pane != null)
                _pane.Reseted -= OnReseted;

            _pane = DataContext as TakReplayTimelineDockPane;

            if (_pane != null)
            {
                _pane.View = this;
                _pane.Reseted += OnReseted;
            }
        }

        private void OnReseted(object sender, EventArgs e)
        {
            UpdateCursorPosition(0.0);
        }

        /// <summary>
        /// The model's plot area in the chart's coordinates, empty until the chart has been drawn.
        /// </summary>
        private OxyRect PlotArea => _pane?.Model?.PlotArea ?? new OxyRect();

        private void OnChartSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // After the chart is drawn at its new size, so that the plot area is current.
            Dispatcher.BeginInvoke(new Action(PlaceCursor), DispatcherPriority.Loaded);
        }

        private void OnChartPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // UpdatePlayerTime needs the recording's events, which are loaded before Model is set.
            var plotArea = PlotArea;
            if (_pane == null || _pane.Model == null || _pane.IsLoading || plotArea.Width <= 0.0)
                return;

            double fraction = Math.Max(0.0, Math.Min(1.0, (e.GetPosition(ChartArea).X - plotArea.Left) / plotArea.Width));
            _pane.UpdatePlayerTime(fraction);
            // UpdatePlayerTime sets the time without going through the PlayerTime setter, so the
            // cursor is not moved by the pane.
            UpdateCursorPosition(fraction);
        }
    }
}
