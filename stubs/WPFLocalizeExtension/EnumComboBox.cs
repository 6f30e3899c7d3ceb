// Stand-in for WPFLocalizeExtension's EnumComboBox (third-party library, not on the registry): lists the values of an enum, each shown by its resource "EnumType.Member".
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using WPFLocalizeExtension.Extensions;

namespace WPFLocalizeExtension.Engine
{
    public class EnumComboBox : ComboBox
    {
        Type type;

        public EnumComboBox()
        {
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding { Converter = new MemberToText(this) });
            ItemTemplate = new DataTemplate { VisualTree = text };
        }

        /// <summary>The enum whose values are listed.</summary>
        public Type Type
        {
            get => type;
            set
            {
                type = value;
                ItemsSource = value != null && value.IsEnum ? Enum.GetValues(value) : null;
            }
        }

        /// <summary>Resource "EnumType.Member" from the "*.resources" of the assemblies holding this box (nearest first), then the enum's own; else the member name.</summary>
        string TextOf(object member)
        {
            string key = member.GetType().Name + "." + member;
            for (DependencyObject node = this; node != null; node = LogicalTreeHelper.GetParent(node) ?? (node is Visual ? VisualTreeHelper.GetParent(node) : null))
            {
                string text = Lookup(node.GetType().Assembly, key);
                if (text != null)
                    return text;
            }
            return Lookup(member.GetType().Assembly, key) ?? member.ToString();
        }

        static string Lookup(Assembly assembly, string key)
        {
            if (assembly == typeof(EnumComboBox).Assembly || assembly.IsDynamic || assembly.GlobalAssemblyCache)
                return null;
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (!name.EndsWith(".resources") || name.EndsWith(".g.resources"))
                    continue;
                string dictionary = name.Substring(0, name.Length - ".resources".Length);
                dictionary = dictionary.Substring(dictionary.LastIndexOf('.') + 1);
                string text = LocExtension.GetManager(assembly.GetName().Name, dictionary)?.GetString(key, LocalizeDictionary.Instance.Culture);
                if (text != null)
                    return text;
            }
            return null;
        }

        class MemberToText : IValueConverter
        {
            readonly EnumComboBox box;

            public MemberToText(EnumComboBox box) { this.box = box; }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => value == null ? "" : box.TextOf(value);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                => throw new NotSupportedException();
        }
    }
}
