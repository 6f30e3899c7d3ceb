/*
 * Builds a button whose look comes entirely from a control template assembled in code: four nested
 * borders, each drawing either its top-left or its bottom-right edge in a dark or light brush,
 * form a bevel around the content. Triggers in the same template change the bevel and shift the
 * content on hover and press, and fade the whole button when it is disabled. The constructor sets
 * default colours and padding, then installs the template. Bindings inside the template route the
 * button's Background, Padding and content alignment to the parts that use them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace VelteRa.Exams.Visual;

public class Button3D : Button
{
    public Button3D()
    {
        this.Background = new SolidColorBrush(Color.FromRgb(224, 224, 224));
        this.Foreground = new SolidColorBrush(Color.FromRgb(51, 51, 51));
        this.Padding = new Thickness(10, 5, 10, 5);
        // Clearing the focus visual removes the dashed keyboard-focus rectangle, so focus has no
        // separate cue on this button.
        this.FocusVisualStyle = null;
        // The template is set as a local value, which outranks any Template a style supplies, so
        // styles cannot replace this look.
        this.Template = this.CreateButton3DTemplate();
    }

    private ControlTemplate CreateButton3DTemplate()
    {
        var template = new ControlTemplate(typeof(Button3D));

        var dark = new SolidColorBrush(Color.FromRgb(64, 64, 64));
        var darkDisabled = new SolidColorBrush(Color.FromRgb(160, 160, 160));
        var lightDisabled = Brushes.White;

        // Each border paints only two sides; the dark or light pairing of each ring decides which
        // corners look lit.
        var outerBorderDark = new FrameworkElementFactory(typeof(Border));
        outerBorderDark.Name = "OuterDark";
        outerBorderDark.SetValue(Border.BorderThicknessProperty, new Thickness(1, 1, 0, 0));
        outerBorderDark.SetValue(Border.BorderBrushProperty, dark);
        outerBorderDark.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
        // Only the outermost border paints the background, bound to the button's Background; the
        // hover trigger sets this border's Background directly.
        outerBorderDark.SetBinding(Border.BackgroundProperty, new Binding("Background") { RelativeSource = RelativeSource.TemplatedParent });

        var outerBorderLight = new FrameworkElementFactory(typeof(Border));
        outerBorderLight.Name = "OuterLight";
        outerBorderLight.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 1));
        outerBorderLight.SetValue(Border.BorderBrushProperty, lightDisabled);
        outerBorderLight.SetValue(UIElement.SnapsToDevicePixelsProperty, true);

        var innerBorderLight = new FrameworkElementFactory(typeof(Border));
        innerBorderLight.Name = "InnerLight";
        innerBorderLight.SetValue(Border.BorderThicknessProperty, new Thickness(1, 1, 0, 0));
        innerBorderLight.SetValue(Border.BorderBrushProperty, lightDisabled);
        innerBorderLight.SetValue(UIElement.SnapsToDevicePixelsProperty, true);

        var innerBorderDark = new FrameworkElementFactory(typeof(Border));
        innerBorderDark.Name = "InnerDark";
        innerBorderDark.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 1));
        innerBorderDark.SetValue(Border.BorderBrushProperty, dark);
        innerBorderDark.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
        // Padding is bound on the innermost border, so the button's Padding spaces the content
        // inside the bevel rather than outside it.
        innerBorderDark.SetBinding(Border.PaddingProperty, new Binding("Padding") { RelativeSource = RelativeSource.TemplatedParent });

        var contentPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
        contentPresenter.Name = "contentPresenter";
        // With access keys recognised, an underscore in string content marks the mnemonic
        // character.
        contentPresenter.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);
        contentPresenter.SetBinding(FrameworkElement.HorizontalAlignmentProperty, new Binding("HorizontalContentAlignment") { RelativeSource = RelativeSource.TemplatedParent });
        contentPresenter.SetBinding(FrameworkElement.VerticalAlignmentProperty, new Binding("VerticalContentAlignment") { RelativeSource = RelativeSource.TemplatedParent });

        // Nesting runs from the outer dark ring through the outer light and inner light rings to
        // the inner dark ring, then the content. The trigger TargetNames below must match these
        // names.
        innerBorderDark.AppendChild(contentPresenter);
        innerBorderLight.AppendChild(innerBorderDark);
        outerBorderLight.AppendChild(innerBorderLight);
        outerBorderDark.AppendChild(outerBorderLight);

        var hover = new Trigger();
        hover.Property = UIElement.IsMouseOverProperty;
        hover.Value = true;
        // This setter targets the outer border's Background, which outranks both its binding and
        // the button's local Background.
        hover.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(232, 232, 232)), "OuterDark"));
        template.Triggers.Add(hover);

        var pressed = new Trigger();
        pressed.Property = ButtonBase.IsPressedProperty;
        pressed.Value = true;
        // Pressing swaps the inner light edge for grey, so the raised inner bevel flattens.
        pressed.Setters.Add(new Setter(Border.BorderBrushProperty, darkDisabled, "InnerLight"));
        pressed.Setters.Add(new Setter(Border.BorderBrushProperty, dark, "InnerDark"));
        // A one-pixel left and top margin moves the content down and to the right while pressed.
        pressed.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(1, 1, 0, 0), "contentPresenter"));
        template.Triggers.Add(pressed);

        var disabled = new Trigger();
        disabled.Property = UIElement.IsEnabledProperty;
        disabled.Value = false;
        // With no TargetName this setter applies to the button itself, so content and borders fade
        // together to 30% opacity.
        disabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.3));
        template.Triggers.Add(disabled);

        template.VisualTree = outerBorderDark;

        return template;
    }
}
