/*
 * Defines the exam host window: a StackPanel that holds the panels, a ButtonBar, key events,
 * device panel visibility, modal or modeless showing, closing, and messages.
 */
using EldaTo.Toolbox;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace VelteRa.Exams.Visual
{
    public interface IExamWindow
    {
        event KeyEventHandler KeyPress;

        StackPanel Panels { get; }

        ButtonBar ButtonBar { get; }

        Visibility DevicePanelVisibility { get; set; }

        bool? ShowDialog();

        void Close();

        void Show();

        void Message(string message);
    }
}
