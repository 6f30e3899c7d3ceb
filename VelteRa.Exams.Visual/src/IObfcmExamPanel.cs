/*
 * Defines an OBFCM read-out view. It has a read button with enabled and visibility state, throbber
 * and progress text, and the dataset that was read along with a success flag. It also holds the
 * VIN and distance, fuel and energy figures.
 */
using VelteRa.Common;
using System.Windows;

namespace VelteRa.Exams.Visual
{
    public interface IObfcmExamPanel
    {
        event RoutedEventHandler ReadButtonClick;

        bool IsReadButtonEnabled { get; set; }

        Visibility ReadButtonVisibility { get; set; }

        Visibility ThrobberVisibility { get; set; }

        string ProgressText { get; set; }

        ObfcmDataset Dataset { get; set; }

        bool ReadSuccessful { get; set; }

        string VIN { get; set; }

        /// <summary>
        /// These figures are nullable doubles, so any of them can be left without a value.
        /// </summary>
        double? KmSum { get; set; }

        double? LiterSum { get; set; }

        double? KmDischargeEngineOff { get; set; }

        double? KmDischargeEngineOn { get; set; }

        double? LiterDischarge { get; set; }

        double? KmCharge { get; set; }

        double? LiterCharge { get; set; }

        double? KWhSum { get; set; }
    }
}
