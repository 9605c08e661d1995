/*
 * Two concrete series turn array data into points on the wrapped Windows Forms series. StockSeries
 * takes one object array holding dates and four price arrays, and it rebuilds its points whenever
 * that array is set to a non-null value. StocklLineSeries takes dates and values as two separate
 * properties and uses a flag so that its points are rebuilt only after both have been assigned.
 * Both clear the existing points before adding new ones, so each rebuild replaces the whole
 * series, and assigning null leaves the points as they are.
 */
using System;
using System.Windows;
using System.Windows.Forms.DataVisualization.Charting;

namespace ChartControl
{
    public class StockSeries: DataSeries
    {
        /// <summary>
        /// Expects five entries in this order: the dates as DateTime[], then close, high, low and
        /// open, each as double[].
        /// </summary>
        public static readonly DependencyProperty StockPricePreperty =
            DependencyProperty.Register("StockPrice", typeof(object[]), typeof(StockSeries),
            new UIPropertyMetadata(null, new PropertyChangedCallback(OnStockPriceChanged)));

        public object[] StockPrice
        {
            get { return (object[])GetValue(StockPricePreperty); }
            set { SetValue(StockPricePreperty, value); }
        }

        private static void OnStockPriceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            StockSeries stockSeries = sender as StockSeries;
            if(stockSeries == null) return;
            if(e.NewValue != null)
            {
                stockSeries.UpdateSeries();
            }
        }

        public StockSeries()
            :base()
        {
            // The constructor fixes the stock chart type and DateTime X values, so XAML using this
            // class need not set them.
            WinformSeries.ChartType = SeriesChartType.Stock;
            WinformSeries.XValueType = ChartValueType.DateTime;
        }
        private void UpdateSeries()
        {
            // Clearing first keeps point i at index i, which the YValues writes below depend on.
            WinformSeries.Points.Clear();
            // Each entry is cast with as, so it must have the listed type, or the variable becomes
            // null. The point count comes from the close array, so the other arrays must be at
            // least that long.
            DateTime[] date = StockPrice[0] as DateTime[];
            double[] c = StockPrice[1] as double[];
            double[] high = StockPrice[2] as double[];
            double[] low = StockPrice[3] as double[];
            double[] open = StockPrice[4] as double[];

            for (int i = 0; i < c.Length; ++i)
            {
                // AddXY stores high as Y value 0. The remaining slots are then filled in the order
                // a stock point takes: high, low, open, close. Example: 3 closes give 3 points,
                // with high[2], low[2], open[2] and c[2] on the last point.
                WinformSeries.Points.AddXY(date[i], high[i]);
                WinformSeries.Points[i].YValues[1] = low[i];
                WinformSeries.Points[i].YValues[2] = open[i];
                WinformSeries.Points[i].YValues[3] = c[i];
            }
        }
    }
    public class StocklLineSeries : DataSeries
    {
        /// <summary>
        /// Counts non-null assignments. The first one only sets this flag, and the second one
        /// triggers a redraw and clears it again, once the other property holds a value too.
        /// Assigning the same array twice in a row counts as two.
        /// </summary>
        bool update = false;
        public static readonly DependencyProperty DatePreperty =
            DependencyProperty.Register("Date", typeof(DateTime[]), typeof(StocklLineSeries),
            new UIPropertyMetadata(null, new PropertyChangedCallback(OnDateChanged)));

        public DateTime[] Date
        {
            get { return (DateTime[])GetValue(DatePreperty); }
            set { SetValue(DatePreperty, value); }
        }

        private static void OnDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            StocklLineSeries stockSeries = sender as StocklLineSeries;
            if (stockSeries == null) return;
            if (e.NewValue != null)
            {
                // Redraws only when the flag is already set and Y holds a value; otherwise it just
                // sets the flag. For example, setting Date and then Y redraws when Y is set, and
                // setting Y and then Date redraws when Date is set.
                if (stockSeries.update && stockSeries.Y != null)
                    stockSeries.UpdateSeries();
                else
                    stockSeries.update = true;
            }
        }


        public static readonly DependencyProperty YPreperty =
            DependencyProperty.Register("Y", typeof(double[]), typeof(StocklLineSeries),
            new UIPropertyMetadata(null, new PropertyChangedCallback(OnYChanged)));

        public double[] Y
        {
            get { return (double[])GetValue(YPreperty); }
            set { SetValue(YPreperty, value); }
        }

        private static void OnYChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            StocklLineSeries stockSeries = sender as StocklLineSeries;
            if (stockSeries == null) return;
            if (e.NewValue != null)
            {
                // This is the same rule as in OnDateChanged, with the roles of the two properties
                // swapped.
                if (stockSeries.update && stockSeries.Date != null)
                    stockSeries.UpdateSeries();
                else
                    stockSeries.update = true;
            }
        }

        private void UpdateSeries()
        {
            WinformSeries.Points.Clear();
            // The count comes from Date, so Y must hold at least as many values. Clearing the flag
            // afterwards means two more non-null assignments are needed before the next redraw.
            for (int i = 0; i < Date.Length; ++i)
            {
                WinformSeries.Points.AddXY(Date[i], Y[i]);
            }
            update = false;
        }
    }
}
