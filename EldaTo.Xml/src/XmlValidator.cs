/*
 * Checks a bound node's edited value against its document's schemas, for bindings of the Value
 * kind that already have a node. The value from the view is first turned back into its stored text
 * by the binding's ValueConverter and written into the node. Only that node is then validated:
 * errors on other nodes do not count, and exceptions thrown during validation are ignored.
 * BlankRule accepts every value.
 */
using System;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Globalization;

namespace EldaTo.Xml
{
    public class XmlValidator : ValidationRule
    {
        public XmlValidator(XmlBinding Owner)
        {
            this.Owner = Owner;
        }
        #region properties
        private XmlBinding Owner{get;set;}
        #endregion
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (Owner.ConverterKind != XmlBindingConverterKind.Value)
                return new ValidationResult(true, null);
            if (Owner.Node == null)
                return new ValidationResult(true, null);
            
            if (Owner.ValueConverter != null)
                value = Owner.ValueConverter.ConvertBack(value, typeof(string), Owner.ConverterParameter, Owner.Node, Owner.ConverterCulture);
            

            XmlDocument doc = Owner.Node.OwnerDocument;
            bool Valid = true;
            ValidationEventHandler handler = (sender, e) =>
            {
                string message = e.Message;

                if ((e.Exception as XmlSchemaValidationException).SourceObject == Owner.Node)
                {
                    Valid = false;
                }
            };

            // The node keeps the new text even when it turns out to be invalid; a null value
            // leaves the node unchanged.
            if (value!=null)
                Owner.Node.Value = value.ToString();
            try
            {
                doc.Validate(handler, Owner.Node);
            }
            catch
            {

            }
            return new ValidationResult(Valid, "");
        }
    }

    public class BlankRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return ValidationResult.ValidResult;
        }
    }

}
