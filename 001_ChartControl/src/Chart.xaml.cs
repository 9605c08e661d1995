/*
 * Hosts a Windows Forms chart inside a WPF control and keeps it in step with two observable
 * collections, one of series wrappers and one of chart-area wrappers. When either collection
 * property is assigned, the change callback unhooks the old collection and removes its items, then
 * hooks the new collection and adds its items. After that, the collection's CollectionChanged
 * handler adds and removes items one at a time. Each item goes to two places: the hosted chart's
 * own collection and listView1's items. The constructor gives each instance fresh collections, and
 * the Loaded handler adds each current item to both places, ignoring any add that throws; the
 * remaining properties pass straight through to the hosted chart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms.DataVisualization.Charting;

namespace ChartControl
{
    /// <summary>
    /// Chart.xaml 的交互逻辑
    /// </summary>
    public partial class Chart : UserControl
    {
        /// <summary>
        /// Registers the DataSeries property. The default collection in the metadata is shared, so
        /// each Chart sets a collection of its own in its constructor.
        /// </summary>
        public static readonly DependencyProperty DataSeriesPreperty =
            DependencyProperty.Register("DataSeries",
                                        typeof(ObservableCollection<DataSeries>),
                                        typeof(Chart),
                                        new UIPropertyMetadata(new ObservableCollection<DataSeries>(), new PropertyChangedCallback(OnDataSeriesChanged)));

        /// <summary>
        /// Reads and writes through GetValue and SetValue, so an assignment from XAML or a binding
        /// runs OnDataSeriesChanged.
        /// </summary>
        public ObservableCollection<DataSeries> DataSeries
        {
            get
            {
                return (ObservableCollection<DataSeries>)GetValue(DataSeriesPreperty);
            }
            set
            {
                SetValue(DataSeriesPreperty, value);
            }
        }

        private static void OnDataSeriesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            if (chart == null) return;
            // The old collection's handler is detached first, so later edits to a collection this
            // chart no longer holds do not reach it; the old items are also taken out of both the
            // hosted chart and the list view.
            if(e.OldValue != null)
            {
                ObservableCollection<DataSeries> oldvalue = (ObservableCollection<DataSeries>)e.OldValue;
                oldvalue.CollectionChanged -= chart.DataSeries_CollectionChanged;
                foreach (DataSeries dataseries in oldvalue)
                {
                    chart.WinformChart.Series.Remove(dataseries.WinformSeries);
                    chart.listView1.Items.Remove(dataseries);
                }
            }
            if(e.NewValue != null)
            {
                ObservableCollection<DataSeries> newvalue = (ObservableCollection<DataSeries>)e.NewValue;
                // This assigns the value the property already holds, and a dependency property
                // raises no change callback for an equal value, so the callback does not run
                // again.
                chart.DataSeries = newvalue;
                // The handler is hooked before the existing items are copied: the loop below adds
                // the items already present, and DataSeries_CollectionChanged adds later ones.
                newvalue.CollectionChanged += chart.DataSeries_CollectionChanged;
                foreach (DataSeries dataseries in newvalue)
                {
                    chart.WinformChart.Series.Add(dataseries.WinformSeries);
                    chart.listView1.Items.Add(dataseries);
                }
            }
        }

        /// <summary>
        /// The sender of CollectionChanged is the collection itself, so each Chart hooks its own
        /// handler, and the series added to or removed from the collection follow it.
        /// </summary>
        private void DataSeries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Chart chart = this;
            // NewItems and OldItems are null when a change carries no item list, as with a Reset
            // from Clear, so an empty array is used and the loop runs zero times. A Replace fills
            // both lists, and the new series is added before the old one is removed.
            IList added = e.NewItems ?? new DataSeries[0];
            foreach (DataSeries dataseries in added)
            {
                chart.WinformChart.Series.Add(dataseries.WinformSeries);
                chart.listView1.Items.Add(dataseries);
            }
            IList removed = e.OldItems ?? new DataSeries[0];
            foreach (DataSeries dataseries in removed)
            {
                chart.WinformChart.Series.Remove(dataseries.WinformSeries);
                chart.listView1.Items.Remove(dataseries);
            }
        }
        /// <summary>
        /// Looks the series up in the hosted chart by name, which is the SeriesName set on the
        /// DataSeries wrapper.
        /// </summary>
        public Series GetChartSeries(string name)
        {
            return WinformChart.Series[name];
        }


        /// <summary>
        /// Registers the ChartAreas property. As with DataSeries, the default collection is shared,
        /// so each Chart sets a collection of its own in its constructor.
        /// </summary>
        public static readonly DependencyProperty ChartAreasPreperty =
            DependencyProperty.Register("ChartAreas",
                                        typeof(ObservableCollection<ChartAreas>),
                                        typeof(Chart),
                                        new UIPropertyMetadata(new ObservableCollection<ChartAreas>(), new PropertyChangedCallback(OnChartAreasChanged)));

        /// <summary>
        /// Backed by a dependency property in the same way as DataSeries, so an assignment runs
        /// OnChartAreasChanged.
        /// </summary>
        public ObservableCollection<ChartAreas> ChartAreas
        {
            get
            {
                return (ObservableCollection<ChartAreas>)GetValue(ChartAreasPreperty);
            }
            set
            {
                SetValue(ChartAreasPreperty, value);
            }
        }

        /// <summary>
        /// Mirrors OnDataSeriesChanged: it detaches the old collection and removes its areas, then
        /// attaches the new collection and adds its areas to the hosted chart and the list view.
        /// </summary>
        private static void OnChartAreasChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            if (chart == null) return;
            if (e.OldValue != null)
            {
                ObservableCollection<ChartAreas> oldvalue = (ObservableCollection<ChartAreas>)e.OldValue;
                oldvalue.CollectionChanged -= chart.ChartArea_CollectionChanged;
                foreach (ChartAreas chartArea in oldvalue)
                {
                    chart.WinformChart.ChartAreas.Remove(chartArea.WinformChartArea);
                    chart.listView1.Items.Remove(chartArea);
                }
            }
            if (e.NewValue != null)
            {
                ObservableCollection<ChartAreas> newvalue = (ObservableCollection<ChartAreas>)e.NewValue;
                chart.ChartAreas = newvalue;
                newvalue.CollectionChanged += chart.ChartArea_CollectionChanged;
                foreach (ChartAreas chartArea in newvalue)
                {
                    chart.WinformChart.ChartAreas.Add(chartArea.WinformChartArea);
                    chart.listView1.Items.Add(chartArea);
                }
            }
        }
        /// <summary>
        /// As with series, the sender here is the collection, so each Chart hooks its own handler.
        /// </summary>
        private void ChartArea_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Chart chart = this;
            // Add, Remove and Replace are handled as in DataSeries_CollectionChanged, and a change
            // with no item lists changes nothing here.
            IList added = e.NewItems ?? new ChartAreas[0];
            foreach (ChartAreas chartArea in added)
            {
                chart.WinformChart.ChartAreas.Add(chartArea.WinformChartArea);
                chart.listView1.Items.Add(chartArea);
            }
            IList removed = e.OldItems ?? new ChartAreas[0];
            foreach (ChartAreas chartArea in removed)
            {
                chart.WinformChart.ChartAreas.Remove(chartArea.WinformChartArea);
                chart.listView1.Items.Remove(chartArea);
            }
        }

        /// <summary>
        /// Passes through to the hosted chart's DataSource, which that chart's data binding reads
        /// together with each series' XValueMember and YValueMembers.
        /// </summary>
        public object DataSource
        {
            get { return WinformChart.DataSource; }
            set { WinformChart.DataSource = value; }
        }

        /// <summary>
        /// Exposes the hosted chart's live series collection, so changes made through it bypass
        /// both the DataSeries collection and listView1.
        /// </summary>
        public System.Windows.Forms.DataVisualization.Charting.SeriesCollection WinformSeries
        {
            get { return WinformChart.Series; }
        }

        public Chart()
        {
            InitializeComponent();
            // These assignments give the instance its own collections in place of the shared
            // metadata default. Each one runs the change callback, which hooks this chart's
            // handler onto the new collection.
            DataSeries = new ObservableCollection<DataSeries>();
            ChartAreas = new ObservableCollection<ChartAreas>();
        }

        /// <summary>
        /// Adds items that never went through a collection change. A failure on one item, for
        /// example a name that is already present, is swallowed so the rest still load.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (DataSeries series in DataSeries)
            {
                try
                {
                    // The hosted series is added first, so if the hosted add throws for a name that
                    // is already present, the list view gets no second entry.
                    WinformChart.Series.Add(series.WinformSeries);
                    listView1.Items.Add(series);
                }
                catch (Exception)
                {
                }
            }
            // Chart areas follow the same pattern, with each add wrapped on its own so one failure
            // does not stop the rest.
            foreach (ChartAreas chartArea in ChartAreas)
            {
                try
                {
                    WinformChart.ChartAreas.Add(chartArea.WinformChartArea);
                    listView1.Items.Add(chartArea);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// This and the following properties read and write the hosted chart directly and are not
        /// dependency properties, so they cannot be binding targets.
        /// </summary>
        public System.Drawing.Color BackColor 
        {
            get { return WinformChart.BackColor; }
            set { WinformChart.BackColor = value; }
        }
        public GradientStyle BackGradientStyle
        {
            get { return WinformChart.BackGradientStyle; }
            set { WinformChart.BackGradientStyle = value; }
        }
        public System.Drawing.Color BorderlineColor
        {
            get { return WinformChart.BorderlineColor; }
            set { WinformChart.BorderlineColor = value; }
        }
        public ChartDashStyle BorderlineDashStyle
        {
            get { return WinformChart.BorderlineDashStyle; }
            set { WinformChart.BorderlineDashStyle = value; }
        }
        public int BorderlineWidth
        {
            get { return WinformChart.BorderlineWidth; }
            set { WinformChart.BorderlineWidth = value; }
        }
        /// <summary>
        /// The underscore stands for the nested path BorderSkin.SkinStyle on the hosted chart.
        /// </summary>
        public BorderSkinStyle BorderSkin_SkinStyle
        {
            get { return WinformChart.BorderSkin.SkinStyle; }
            set { WinformChart.BorderSkin.SkinStyle = value; }
        }
    }
}
