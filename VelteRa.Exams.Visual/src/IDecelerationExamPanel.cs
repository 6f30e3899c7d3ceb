/*
 * Defines a deceleration exam view with a selectable list of measures and separate click events
 * for the service and parking read buttons. It also has settable read data, button state, throbber
 * visibility and progress text.
 */
using VelteRa.Common;
using EldaTo.Toolbox;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace VelteRa.Exams.Visual
{
    public interface IDecelerationExamPanel
    {
        event SelectionChangedEventHandler ListSelectionChanged;
        event RoutedEventHandler ReadServiceButtonClick;
        event RoutedEventHandler ReadParkingButtonClick;

        /// <summary>
        /// Because this is a BindingList, it raises ListChanged, so bound controls can follow added
        /// and removed measure names.
        /// </summary>
        BindingList<string> MeasureList { get; set; }

        string SelectedMeasureName { get; set; }

        bool IsReadButtonEnabled { get; set; }

        string ReadedMeasureData { get; set; }

        Visibility ThrobberVisibility { get; set; }

        Visibility ReadParkingButtonVisibility { get; set; }

        string ProgressText { get; set; }
    }
}
