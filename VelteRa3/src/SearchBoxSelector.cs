/*
 * Chooses a cell template for rows that are XML elements: an element named SEARCH gets the
 * "dtSerachTextBox" resource, any other element gets a TextBlock built on the fly around the
 * binding passed in, and any other item yields null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace VelteRa3
{
    public class SearchBoxSelector : DataTemplateSelector
    {
        private GridViewColumn OwnerColumn;
        /// <summary>
        /// Binding that the generated TextBlock's Text uses for ordinary rows; every template this
        /// selector builds shares it.
        /// </summary>
        private System.Windows.Data.Binding binding;

        public SearchBoxSelector(GridViewColumn OwnerColumn,System.Windows.Data.Binding binding)
        {
            this.OwnerColumn = OwnerColumn;
            this.binding = binding;
        }

        /// <summary>
        /// The resource is looked up from the window that holds the container, so it must be
        /// defined there or in application resources. Any failure, including a container with no
        /// window, is swallowed and null is returned, which leaves WPF's default choice.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try
            {
                Window Owner = System.Windows.Application.Current.MainWindow;
                Owner = Window.GetWindow(container);
                if (item != null && item is XmlElement)
                {
                    XmlElement xe = item as XmlElement;
                    if (xe.Name == "SEARCH")
                        return Owner.FindResource("dtSerachTextBox") as DataTemplate;
                    else
                    {
                        // Ordinary rows get a text template that shows the column's
                        // plain display binding.
                        FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
                        text.SetBinding(TextBlock.TextProperty, binding);
                        return new DataTemplate { VisualTree = text };
                    }
                }
            }
            catch { }
            return null;
        }
    }
}
