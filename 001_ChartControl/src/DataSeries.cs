/*
 * Holds a Windows Forms series inside an abstract WPF control of the kind that Chart's DataSeries
 * collection takes, and subclasses fill in its points. The series is created in the constructor
 * and never replaced, and each property passes one setting straight through to it.
 */
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Forms.DataVisualization.Charting;

namespace ChartControl
{
    public abstract class DataSeries : UserControl
    {
        /// <summary>
        /// Chart adds this exact object to its hosted chart and finds it again by SeriesName.
        /// </summary>
        public Series WinformSeries { get; private set; }

        public DataSeries()
        {
            WinformSeries = new Series();
        }

        public Color Color
        {
            get { return WinformSeries.Color; }
            set { WinformSeries.Color = value; }
        }
        public string SeriesName
        {
            get { return WinformSeries.Name; }
            set { WinformSeries.Name = value; }
        }
        /// <summary>
        /// Names the chart area to draw in, matched against a ChartAreas wrapper's AreasName.
        /// </summary>
        public string ChartArea
        {
            get { return WinformSeries.ChartArea; }
            set { WinformSeries.ChartArea = value; }
        }
        public SeriesChartType ChartType
        {
            get { return WinformSeries.ChartType; }
            set { WinformSeries.ChartType = value; }
        }
        /// <summary>
        /// Member names read from the chart's DataSource when it is bound; YValueMembers may list
        /// several names separated by commas.
        /// </summary>
        public string XValueMember
        {
            get { return WinformSeries.XValueMember; }
            set { WinformSeries.XValueMember = value; }
        }
        public bool IsXValueIndexed
        {
            get { return WinformSeries.IsXValueIndexed; }
            set { WinformSeries.IsXValueIndexed = value; }
        }
        public string YValueMembers
        {
            get { return WinformSeries.YValueMembers; }
            set { WinformSeries.YValueMembers = value; }
        }
        public ChartValueType XValueType
        {
            get { return WinformSeries.XValueType; }
            set { WinformSeries.XValueType = value; }
        }
        public ChartValueType YValueType
        {
            get { return WinformSeries.YValueType; }
            set { WinformSeries.YValueType = value; }
        }
    }

}
