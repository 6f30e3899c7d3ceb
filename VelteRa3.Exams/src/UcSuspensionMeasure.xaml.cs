/*
 * Plots left and right wheel forces, labelled in kg, on one shared chart. Each side has an
 * observable point source drawn as a coloured line graph and a horizontal line of the same colour
 * marking its static value. Callers pick a side with Side and can clear it, set its axis range and
 * static line, and append batches of points. The viewport is shared, so the last SetupChart call
 * sets the range for both sides.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using EldaTo.Toolbox;
using Point = System.Windows.Point;
using EldaTo.Visual;
using EldaTo.Log;
using EldaTo.Hardware.Drivers;

using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Interaction logic for UcSuspensionMeasure.xaml
    /// </summary>
    public partial class UcSuspensionMeasure : UserControl
    {
        public ObservableDataSource<Point> pontokBal
        {
            get;
            set;
        }

        public ObservableDataSource<Point> pontokJobb
        {
            get;
            set;
        }


        /// <summary>
        /// These lines mark the static force set by SetupChart; ResetChart sets them back to 0.
        /// </summary>
        public HorizontalLine stBal = new HorizontalLine();
        public HorizontalLine stJobb = new HorizontalLine();

        public UcSuspensionMeasure()
        {
            InitializeComponent();
            // Binding expressions in the XAML resolve against this control's own properties.
            this.DataContext = this;

            pontokBal = new Microsoft.Research.DynamicDataDisplay.DataSources.ObservableDataSource<Point>();
            pontokJobb = new Microsoft.Research.DynamicDataDisplay.DataSources.ObservableDataSource<Point>();

            // Points are plotted as they are, with X used as X and Y used as Y.
            pontokBal.SetXYMapping(p => p);
            pontokJobb.SetXYMapping(p => p);


            Microsoft.Research.DynamicDataDisplay.LineGraph gBal = new Microsoft.Research.DynamicDataDisplay.LineGraph(pontokBal);
            gBal.LinePen = new System.Windows.Media.Pen(new SolidColorBrush(Colors.Blue), 1.0);
            Microsoft.Research.DynamicDataDisplay.Charts.Legend.SetDescription(gBal, "Bal talperő [kg]");
            chpWeights.Children.Add(gBal);

            Microsoft.Research.DynamicDataDisplay.LineGraph gJobb = new Microsoft.Research.DynamicDataDisplay.LineGraph(pontokJobb);
            gJobb.LinePen = new System.Windows.Media.Pen(new SolidColorBrush(Colors.Green), 1.0);
            Microsoft.Research.DynamicDataDisplay.Charts.Legend.SetDescription(gJobb, "Jobb talperő [kg]");
            chpWeights.Children.Add(gJobb);

            stBal.Stroke = new SolidColorBrush(Colors.Blue);
            stBal.StrokeThickness = 1.0;
            stJobb.Stroke = new SolidColorBrush(Colors.Green);
            stJobb.StrokeThickness = 1.0;

            chpWeights.Children.Add(stBal);
            chpWeights.Children.Add(stJobb);
        }

        /// <summary>
        /// Clears only the chosen side's points and static line, so the other side's curve stays
        /// visible. Any value other than Side.Right means the left side.
        /// </summary>
        public void ResetChart(Side oldal)
        {            
            ObservableDataSource<Point> pontok = pontokBal;
            HorizontalLine st = stBal;

            if (oldal == Side.Right)
            {
                pontok = pontokJobb;
                st = stJobb;
            }
            
            pontok.Collection.Clear();
            st.Value = 0.0;
        }

        public void SetupChart(Side oldal, double statikusTalpero)
        {
            // A negative static force falls back to 200, which gives a 300 axis top.
            if (statikusTalpero < 0.0) statikusTalpero = 200.0;

            double maxY = statikusTalpero * 1.7;
            // The top of the Y axis is 1.7 times the static force, rounded to the nearest hundred;
            // for example, 300 gives 510, which becomes 500. Math.Round rounds halves to even, so
            // 250 gives 425 and then 400, which is below 425.
            maxY = Math.Round(maxY / 100.0) * 100.0;
            
            Microsoft.Research.DynamicDataDisplay.ChartPlotter cp = chpWeights;
            HorizontalLine stPlus = stBal;

            if (oldal == Side.Right) stPlus = stJobb;

            // The X axis is fixed at 0 to 10, and both the domain and the visible area are set so
            // the view starts at the full range.
            cp.Viewport.Domain = new Rect(0.0, 0.0, 10.0, maxY);
            cp.Visible = new Rect(0.0, 0.0, 10.0, maxY);
            
            stPlus.Value = statikusTalpero;
        }

        /// <summary>
        /// Appends a batch of points to the chosen side, which redraws its line graph. Earlier
        /// points stay until ResetChart is called.
        /// </summary>
        public void AddChartPoints(Side oldal, List<Point> points)
        {
            ObservableDataSource<Point> pontok = pontokBal;

            if (oldal == Side.Right) pontok = pontokJobb;

            pontok.AppendMany(points);
        }

    }
}
