/*
 * Wraps one Windows Forms chart area in a WPF control so that it can be declared in XAML and
 * placed in a Chart's ChartAreas collection. The wrapped area is created in the constructor and,
 * because its setter is private, is kept for the life of the instance; Chart adds that same object
 * to its hosted chart. Each property reads and writes one setting of the area, and an underscore
 * in a name stands for a nested path, as AxisX_MinorGrid_LineColor does for
 * AxisX.MinorGrid.LineColor. Only the logarithmic setter does more than pass its value through.
 */
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Forms.DataVisualization.Charting;

namespace ChartControl
{
    public class ChartAreas : UserControl
    {
        /// <summary>
        /// Chart adds and removes this exact object in its hosted chart, so settings changed here
        /// after the area is added apply to the area the chart holds.
        /// </summary>
        public ChartArea WinformChartArea { get; private set; }

        public ChartAreas()
        {
            WinformChartArea = new ChartArea();
        }

        /// <summary>
        /// This is the name that series refer to through their ChartArea property, and that other
        /// areas can give in AlignWithChartArea.
        /// </summary>
        public string AreasName
        {
            get { return WinformChartArea.Name; }
            set { WinformChartArea.Name = value; }
        }
        public bool AxisY_IsLogarithmic
        {
            get { return WinformChartArea.AxisY.IsLogarithmic; }
            set
            {
                // Setting true also enables the X axis minor grid with an interval of 0. Setting
                // false only returns the Y axis to linear and leaves that grid as it is, so
                // setting true and then false still leaves the X minor grid enabled.
                WinformChartArea.AxisY.IsLogarithmic = value;
                if (WinformChartArea.AxisY.IsLogarithmic)
                {
                    WinformChartArea.AxisX.MinorGrid.Interval = 0;
                    WinformChartArea.AxisX.MinorGrid.Enabled = true;
                }

            }
        }
        public Color AxisX_MinorGrid_LineColor
        {
            get { return WinformChartArea.AxisX.MinorGrid.LineColor; }
            set { WinformChartArea.AxisX.MinorGrid.LineColor = value; }
        }
        public Color AxisY_MinorGrid_LineColor
        {
            get { return WinformChartArea.AxisY.MinorGrid.LineColor; }
            set { WinformChartArea.AxisY.MinorGrid.LineColor = value; }
        }
        public Color AxisX_MajorGrid_LineColor
        {
            get { return WinformChartArea.AxisX.MajorGrid.LineColor; }
            set { WinformChartArea.AxisX.MajorGrid.LineColor = value; }
        }
        public Color AxisY_MajorGrid_LineColor
        {
            get { return WinformChartArea.AxisY.MajorGrid.LineColor; }
            set { WinformChartArea.AxisY.MajorGrid.LineColor = value; }
        }
        public GradientStyle BackGradientStyle
        {
            get { return WinformChartArea.BackGradientStyle; }
            set { WinformChartArea.BackGradientStyle = value; }
        }
        public Color BackColor
        {
            get { return WinformChartArea.BackColor; }
            set { WinformChartArea.BackColor = value; }
        }
        /// <summary>
        /// A .NET format string applied to the X axis labels, for example a date pattern when the X
        /// values are dates.
        /// </summary>
        public string AxisX_LabelStyle_Format
        {
            get { return WinformChartArea.AxisX.LabelStyle.Format; }
            set { WinformChartArea.AxisX.LabelStyle.Format = value; }
        }

        public bool AxisX_ScrollBar_Enabled
        {
            get { return WinformChartArea.AxisX.ScrollBar.Enabled;}
            set { WinformChartArea.AxisX.ScrollBar.Enabled = value; }
        }

        /// <summary>
        /// Names another chart area to line this one up with, matched against that area's
        /// AreasName.
        /// </summary>
        public string AlignWithChartArea
        {
            get { return WinformChartArea.AlignWithChartArea; }
            set { WinformChartArea.AlignWithChartArea = value; }
        }

        public bool InnerPlotPosition_Auto
        {
            get { return WinformChartArea.InnerPlotPosition.Auto; }
            set { WinformChartArea.InnerPlotPosition.Auto = value; }
        }
        

        /// <summary>
        /// Applies to the Y axis only.
        /// </summary>
        public bool IsStartedFromZero
        {
            get { return WinformChartArea.AxisY.IsStartedFromZero; }
            set { WinformChartArea.AxisY.IsStartedFromZero = value; }
        }
        /// <summary>
        /// Lets the user place the X cursor with the mouse, while the next property lets the user
        /// drag a selection range along X.
        /// </summary>
        public bool CursorX_IsUserEnabled
        {
            get { return WinformChartArea.CursorX.IsUserEnabled; }
            set { WinformChartArea.CursorX.IsUserEnabled = value; }
        }
        public bool CursorX_IsUserSelectionEnalbed
        {
            get { return WinformChartArea.CursorX.IsUserSelectionEnabled; }
            set { WinformChartArea.CursorX.IsUserSelectionEnabled = value; }
        }

        public bool AxisX_LabelStyle_Enabled
        {
            get { return WinformChartArea.AxisX.LabelStyle.Enabled; }
            set { WinformChartArea.AxisX.LabelStyle.Enabled = value; }
        }
        
        public bool AxisY_LabelStyle_Enabled
        {
            get { return WinformChartArea.AxisY.LabelStyle.Enabled; }
            set { WinformChartArea.AxisY.LabelStyle.Enabled = value; }
        }

        /// <summary>
        /// The Position_ properties below set where the whole area sits within the chart, through
        /// the area's Position element.
        /// </summary>
        public bool Position_Auto
        {
            get{ return WinformChartArea.Position.Auto; }
            set { WinformChartArea.Position.Auto = value; }
        }
        public float Position_Height
        {
            get { return WinformChartArea.Position.Height; }
            set { WinformChartArea.Position.Height = value; }
        }
        public float Position_Width
        {
            get { return WinformChartArea.Position.Width; }
            set { WinformChartArea.Position.Width = value; }
        }
        public float Position_X
        {
            get { return WinformChartArea.Position.X; }
            set { WinformChartArea.Position.X = value; }
        }
        public float Position_Y
        {
            get { return WinformChartArea.Position.Y; }
            set { WinformChartArea.Position.Y = value; }
        }

    }
}
