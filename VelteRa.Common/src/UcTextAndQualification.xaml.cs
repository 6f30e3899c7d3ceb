/*
 * Display control with three dependency properties: Text and Qualification, both null by default,
 * and QualificationWeight, which defaults to normal weight. Callers can therefore set the emphasis
 * of the qualification separately from its text. The constructor only loads the markup.
 */
using System.Windows;

namespace VelteRa.Common
{
    public partial class UcTextAndQualification
    {

        #region Text

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(UcTextAndQualification), new PropertyMetadata(null));

        #endregion

        #region Qualification

        public string Qualification
        {
            get { return (string)GetValue(QualificationProperty); }
            set { SetValue(QualificationProperty, value); }
        }

        public static readonly DependencyProperty QualificationProperty = DependencyProperty.Register("Qualification", typeof(string), typeof(UcTextAndQualification), new PropertyMetadata(null));

        #endregion

        #region Qualification weight

        public FontWeight QualificationWeight
        {
            get { return (FontWeight)GetValue(QualificationWeightProperty); }
            set { SetValue(QualificationWeightProperty, value); }
        }

        /// <summary>
        /// The default is a boxed FontWeights.Normal value. WPF rejects a default whose type
        /// differs from the registered FontWeight type, so changing the property type means
        /// changing this default too.
        /// </summary>
        public static readonly DependencyProperty QualificationWeightProperty = DependencyProperty.Register("QualificationWeight", typeof(FontWeight), typeof(UcTextAndQualification), new PropertyMetadata(FontWeights.Normal));

        #endregion

        public UcTextAndQualification()
        {
            InitializeComponent();
        }

    }
}
