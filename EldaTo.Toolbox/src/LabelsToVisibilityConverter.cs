/*
 * Multi-binding converter that decides whether an item is shown by its labels: value 0 is the
 * filter collection, value 1 is the item's label list, and the result is Visible or Collapsed.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using System.Linq;

namespace EldaTo.Toolbox
{
    public class LabelsToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Malformed input, including a second value that is not a BindingList, falls back to
            // Visible rather than hiding the item.
            if (values == null || values.Length != 2 || !(values[1] is BindingList<string>)) return Visibility.Visible;

            // First part:  the filter list
            var filterLabels = values[0] is ObservableCollection<string> ? values[0] as ObservableCollection<string> : new ObservableCollection<string>();

            // Second part:  actual labels in the object (expect BindingList<>)
            var labels = values[1] as BindingList<string>;

            // Unlabelled items always show; otherwise at least one shared label is needed, so
            // filter {a} with labels {b, a} shows, while an empty filter collapses every labelled
            // item.
            if (labels.Count == 0 || (filterLabels.Count > 0 && labels.Select(x => x).Intersect(filterLabels).Any()))
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
