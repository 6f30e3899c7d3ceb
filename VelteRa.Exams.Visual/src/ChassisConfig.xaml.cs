/*
 * Lays out a vehicle's axles as vertical rows, each holding an axle graphic between optional left
 * and right templated content. Setting Vehicle subscribes to the drive train's axle BindingList. A
 * change to that list or to any layout property calls Refresh, which rebuilds every row in pnlRows
 * from scratch. Each axle is paired with a ChassisConfigItem that Refresh carries over between
 * rebuilds, so whatever was put in LeftContent or RightContent survives. Each graphic takes its
 * wheel layout and style from the axle and vehicle and is bound two-way to the axle's flags.
 */
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using EldaTo.Toolbox;
using EldaTo.Devices;
using VelteRa.Common;
using System.Linq;

namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Per-axle data context handed to the left and right templates, which can bind to Axle and to
    /// the two content slots.
    /// </summary>
    public class ChassisConfigItem : DataModel
    {
        public Axle Axle { get; private set; }

        object _LeftContent;
        public object LeftContent
        {
            get { return _LeftContent; }
            set { SetAndNotify(ref value, ref _LeftContent, nameof(LeftContent)); }
        }

        object _RightContent;
        public object RightContent
        {
            get { return _RightContent; }
            set { SetAndNotify(ref value, ref _RightContent, nameof(RightContent)); }
        }

        public ChassisConfigItem(Axle axle)
        {
            Axle = axle;
        }
    }

    /// <summary>
    /// Interaction logic for ChassisConfig.xaml
    /// </summary>
    public partial class ChassisConfig : UserControl
    {
        #region Dependency Properties
        public static readonly DependencyProperty VehicleProperty = DependencyProperty.Register("Vehicle", typeof(Vehicle), typeof(ChassisConfig), new PropertyMetadata(null, OnVehicleChanged));

        public Vehicle Vehicle
        {
            get { return (Vehicle)GetValue(VehicleProperty); }
            set { SetValue(VehicleProperty, value); }
        }

        /// <summary>
        /// Height of each axle row and graphic; it also scales the graphic's column width.
        /// </summary>
        public static readonly DependencyProperty AxleHeightProperty = DependencyProperty.Register("AxleHeight", typeof(double), typeof(ChassisConfig), new PropertyMetadata(50.0, OnLayoutPropertyChanged));
        public double AxleHeight
        {
            get { return (double)GetValue(AxleHeightProperty); }
            set { SetValue(AxleHeightProperty, value); }
        }

        public static readonly DependencyProperty GroupSpacingProperty = DependencyProperty.Register("GroupSpacing", typeof(double), typeof(ChassisConfig), new PropertyMetadata(100.0, OnLayoutPropertyChanged));
        public double GroupSpacing
        {
            get { return (double)GetValue(GroupSpacingProperty); }
            set { SetValue(GroupSpacingProperty, value); }
        }

        public static readonly DependencyProperty LeftTemplateProperty = DependencyProperty.Register("LeftTemplate", typeof(DataTemplate), typeof(ChassisConfig), new PropertyMetadata(null, OnLayoutPropertyChanged));
        public DataTemplate LeftTemplate
        {
            get { return (DataTemplate)GetValue(LeftTemplateProperty); }
            set { SetValue(LeftTemplateProperty, value); }
        }

        public static readonly DependencyProperty RightTemplateProperty = DependencyProperty.Register("RightTemplate", typeof(DataTemplate), typeof(ChassisConfig), new PropertyMetadata(null, OnLayoutPropertyChanged));
        public DataTemplate RightTemplate
        {
            get { return (DataTemplate)GetValue(RightTemplateProperty); }
            set { SetValue(RightTemplateProperty, value); }
        }

        public static readonly DependencyProperty AxleStyleProperty = DependencyProperty.Register("AxleStyle", typeof(Style), typeof(ChassisConfig), new PropertyMetadata(null, OnLayoutPropertyChanged));
        public Style AxleStyle
        {
            get { return (Style)GetValue(AxleStyleProperty); }
            set { SetValue(AxleStyleProperty, value); }
        }
        #endregion

        readonly List<ChassisConfigItem> items = new List<ChassisConfigItem>();
        public IList<ChassisConfigItem> Items
        {
            get { return items; }
        }

        /// <summary>
        /// Looks up a row by its axle's Mark and returns the first match, or null if none matches
        /// or no rows have been built yet.
        /// </summary>
        public ChassisConfigItem this[string mark]
        {
            get
            {
                return items.FirstOrDefault(x => x.Axle != null && x.Axle.Mark == mark);
            }
        }

        /// <summary>
        /// The axle list currently subscribed to, kept so its handler can be removed when the
        /// vehicle or drive train changes.
        /// </summary>
        BindingList<Axle> hookedAxles;

        static void OnVehicleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (ChassisConfig)d;
            instance.HookAxles(e.NewValue as Vehicle);
            instance.Refresh();
        }

        static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChassisConfig)d).Refresh();
        }

        void HookAxles(Vehicle vehicle)
        {
            var axles = vehicle?.DriveTrain?.Axles;
            // Returning when the list is unchanged avoids attaching the handler twice; a null
            // vehicle or drive train just unhooks the old list.
            if (ReferenceEquals(axles, hookedAxles)) return;

            if (hookedAxles != null)
                hookedAxles.ListChanged -= Axles_ListChanged;
            hookedAxles = axles;
            if (hookedAxles != null)
                hookedAxles.ListChanged += Axles_ListChanged;
        }

        void Axles_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Additions, removals, moves and resets rebuild the rows; ItemChanged does not, so
            // edits to an existing axle's properties leave the rows in place.
            if (e.ListChangedType != ListChangedType.ItemChanged)
                Refresh();
        }

        static AxleWheels GetWheels(Vehicle vehicle, Axle axle)
        {
            // Explicit Sides from axle.Temp win: a single Center side means one centred wheel, and
            // any other non-empty set means left and right wheels.
            var sides = axle.Temp?.Sides;
            if (sides != null && sides.Length > 0)
                return sides.Length == 1 && sides[0] == Side.Center ? AxleWheels.Center : AxleWheels.LeftRight;

            // Otherwise bikes get one centred wheel, and so does axle "A" of a trike; a trike's
            // axle "B" and every axle of other vehicles get left and right wheels.
            return !vehicle.IsBike && (!vehicle.IsTrike || axle.Mark != "A") ? AxleWheels.LeftRight : AxleWheels.Center;
        }

        static WheelStyle GetWheelStyle(Vehicle vehicle, Axle axle)
        {
            // A brake bench type on the axle picks the style directly; any other value falls
            // through to the vehicle checks below.
            var brakeBench = axle.Temp?.BrakeBench;
            if (brakeBench != null)
            {
                switch (brakeBench)
                {
                case BrakeBenchType.Truck: return WheelStyle.Truck;
                case BrakeBenchType.Car: return WheelStyle.Car;
                case BrakeBenchType.Bike: return WheelStyle.Bike;
                }
            }

            // Bikes and trikes get bike wheels, heavy vehicles get truck wheels and the rest get
            // car wheels.
            if (vehicle.IsBike || vehicle.IsTrike) return WheelStyle.Bike;
            return !vehicle.IsHeavy ? WheelStyle.Car : WheelStyle.Truck;
        }

        static void Bind(DependencyObject target, DependencyProperty property, object source, string path)
        {
            // TwoWay, so toggling a flag on the graphic writes it back to the axle property named
            // by path.
            BindingOperations.SetBinding(target, property, new Binding(path) { Source = source, Mode = BindingMode.TwoWay });
        }

        ContentPresenter CreateContent(ChassisConfigItem item, DataTemplate template, int column)
        {
            // The item is the content, so the template binds against its Axle, LeftContent and
            // RightContent.
            var result = new ContentPresenter { Content = item, ContentTemplate = template, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(result, column);
            return result;
        }

        void Refresh()
        {
            // pnlRows is only connected by InitializeComponent, so property changes that arrive
            // earlier are skipped and the constructor refreshes once afterwards.
            if (pnlRows == null) return;
            pnlRows.Children.Clear();

            var vehicle = Vehicle;
            var axles = vehicle?.DriveTrain != null ? vehicle.DriveTrain.Axles.ToList() : new List<Axle>();
            var oldItems = new List<ChassisConfigItem>(items);
            items.Clear();

            // If any axle has a positive AxleGroup, rows are grouped by AxleGroup; otherwise each
            // axle is its own group (i + 1), so a spacer goes between every pair.
            bool hasGroups = axles.Any(x => x.AxleGroup > 0);

            // Column width is 3.2 times the row height; with the default AxleHeight of 50 that is
            // 160.
            double axleWidth = AxleHeight * 960 / 300;

            for (int i = 0, lastGroup = 0; i < axles.Count; i++)
            {
                var axle = axles[i];
                int group = hasGroups ? axle.AxleGroup : i + 1;

                // A spacer comes before any axle whose group differs from the previous one: groups
                // 1, 1, 2 give one spacer, before the third row.
                if (i > 0 && group != lastGroup)
                    pnlRows.Children.Add(new Border { Height = GroupSpacing });

                lastGroup = group;

                // Reusing the previous item for the same axle keeps its left and right content,
                // and axles new to the list get a fresh item.
                var axleItem = oldItems.FirstOrDefault(x => x.Axle == axle) ?? new ChassisConfigItem(axle);
                items.Add(axleItem);

                var grid = new Grid { MinHeight = AxleHeight };
                // The side columns size to their content and, under a shared-size scope on an
                // ancestor, share one width across all rows so the graphics line up.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "ChassisConfigLeft" });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(axleWidth) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "ChassisConfigRight" });

                if (LeftTemplate != null)
                    grid.Children.Add(CreateContent(axleItem, LeftTemplate, 0));

                var graphic = new ChassisConfigAxle();
                graphic.Height = AxleHeight;
                graphic.VerticalAlignment = VerticalAlignment.Center;
                if (AxleStyle != null)
                    graphic.Style = AxleStyle;
                graphic.Wheels = GetWheels(vehicle, axle);
                graphic.WheelStyle = GetWheelStyle(vehicle, axle);
                Bind(graphic, ChassisConfigAxle.SteeredProperty, axle, "Steered");
                Bind(graphic, ChassisConfigAxle.DrivenProperty, axle, "Driven");
                Bind(graphic, ChassisConfigAxle.ParkingBrakeProperty, axle, "ParkingBrake");
                Bind(graphic, ChassisConfigAxle.DrumBrakeProperty, axle, "DrumBrake");
                Grid.SetColumn(graphic, 1);
                grid.Children.Add(graphic);

                if (RightTemplate != null)
                    grid.Children.Add(CreateContent(axleItem, RightTemplate, 2));

                pnlRows.Children.Add(grid);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ChassisConfig()
        {
            InitializeComponent();
            // Builds the rows now that pnlRows exists; with no Vehicle the panel just stays empty.
            Refresh();
        }
    }
}
