using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;

namespace EldaTo.Xml
{
    /// <summary>
    /// Each binding gets its own validator and converter that both refer back to this binding, so
    /// they share its Node, ConverterKind and ValueConverter.
    /// </summary>
    public class XmlBinding : Binding
    {
        public XmlBinding()
            : base()
        {
            ValidationRules.Add(new XmlValidator(this));

            XmlBindingConverter conv = new XmlBindingConverter(this);
            Converter=conv;
        }

        #region private members
        private XmlNode _Node;
        #endregion

        #region public properties
        /// <summary>
        /// Set by the converter each time a value is converted, so it holds the node currently
        /// shown.
        /// </summary>
        public XmlNode Node { get { return _Node; } set {  _Node = value; } }
        /// <summary>
        /// determines what the binding delivers from the node
        /// </summary>
        public XmlBindingConverterKind ConverterKind { get; set; }
        /// <summary>
        /// Converter between the node's value and the view
        /// </summary>
        public IXmlValueConverter ValueConverter { get; set; }

        #endregion
    }



}
