/*
 * Converts an XML node bound in WPF into what the view shows, and writes edits back into that
 * node. Convert records the node on its owning XmlBinding. The owner's ConverterKind then chooses
 * the output: the node's schema type code, whether the node has facets, the values of one facet
 * class read through SchemaInfo, or the node's own value, which the owner's ValueConverter may
 * turn into another type. ConvertBack works on the node recorded by the last Convert, so it
 * changes a node only after Convert has seen one; XmlValidator reads the same recorded node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Windows.Data;
using System.Windows.Controls;

namespace EldaTo.Xml
{
    [ValueConversion(typeof(XmlNode), typeof(object))]
    public class XmlBindingConverter : IValueConverter
    {
        #region constructors
        public XmlBindingConverter(XmlBinding Owner)
        {
            this.Owner = Owner;
        }
        #endregion
        #region properties
        private XmlBinding Owner { get; set; }
        #endregion
        #region privates
        /// <summary>
        /// Always returns an array, empty for a null node, so callers can test Length without a
        /// null check. Each facet kind copies the string values of the matching facets in the order
        /// SchemaInfo found them.
        /// </summary>
        private string[] GetList(XmlNode Node, XmlBindingConverterKind Kind)
        {
            if (Node == null)
                return new string[] { };

            SchemaInfo schemaInfo = new SchemaInfo(Node);

            Queue<string> q = new Queue<string>();
            switch (Kind)
            {
                case XmlBindingConverterKind.Type:
                    // Example: a node validated as xs:int has type code Int and yields the single
                    // string INT.
                    q.Enqueue(schemaInfo.TypeCode.ToString().ToUpper());
                    return q.ToArray();
                // Yields "true" when the node has facets and "false" when it has none.
                case XmlBindingConverterKind.Hasfacets:
                    if (schemaInfo.GetFacets().Length == 0)
                        q.Enqueue("false");
                    else
                        q.Enqueue("true");
                    return q.ToArray();
                case XmlBindingConverterKind.NumericFacet:
                    foreach (XmlSchemaFacet f in schemaInfo.GetFacets(typeof(XmlSchemaNumericFacet)))
                    {
                        q.Enqueue(f.Value);
                    }
                    return q.ToArray();
                case XmlBindingConverterKind.PatternFacet:
                    foreach (XmlSchemaFacet f in schemaInfo.GetFacets(typeof(XmlSchemaPatternFacet)))
                    {
                        q.Enqueue(f.Value);
                    }
                    return q.ToArray();
                case XmlBindingConverterKind.EnumerationFacet:
                    foreach (XmlSchemaFacet f in schemaInfo.GetFacets(typeof(XmlSchemaEnumerationFacet)))
                    {
                        q.Enqueue(f.Value);
                    }
                    return q.ToArray();
                case XmlBindingConverterKind.MinExclusiveFacet:
                    foreach (XmlSchemaFacet f in schemaInfo.GetFacets(typeof(XmlSchemaMinExclusiveFacet)))
                    {
                        q.Enqueue(f.Value);
                    }
                    return q.ToArray();
                case XmlBindingConverterKind.MinInclusiveFacet:
                    foreach (XmlSchemaFacet f in schemaInfo.GetFacets(typeof(XmlSchemaMinInclusiveFacet)))
                    {
                        q.Enqueue(f.Value);
                    }
                    return q.ToArray();
                case XmlBindingConverterKind.MaxExclusiveFacet:
                    foreach (XmlSchemaFacet f in schemaInfo.GetFacets(typeof(XmlSchemaMaxExclusiveFacet)))
                    {
                        q.Enqueue(f.Value);
                    }
                    return q.ToArray();
                case XmlBindingConverterKind.MaxInclusiveFacet:
                    foreach (XmlSchemaFacet f in schemaInfo.GetFacets(typeof(XmlSchemaMaxInclusiveFacet)))
                    {
                        q.Enqueue(f.Value);
                    }
                    return q.ToArray();
                case XmlBindingConverterKind.WhitespaceFacet:
                    foreach (XmlSchemaFacet f in schemaInfo.GetFacets(typeof(XmlSchemaWhiteSpaceFacet)))
                    {
                        q.Enqueue(f.Value);
                    }
                    return q.ToArray();
                // Every kind without its own case gets a one-element array holding the node's
                // Value, which is null for element nodes.
                default:
                    q.Enqueue(Node.Value);
                    return q.ToArray();
            }
        }
        #endregion
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            XmlNode Node = null;
            try
            {
                Node = value as XmlNode;
                // Recording the node here is what later lets ConvertBack and XmlValidator reach
                // it; a value that is not a node records null and yields null.
                Owner.Node = Node;
            }
            catch
            {
                return null;
            }
            if (Node == null)
                return null;

            string[] l = GetList(Node, Owner.ConverterKind);

            // For the Value kind with a ValueConverter, the raw node value goes through that
            // converter instead of the list; Length is above zero whenever the default branch ran.
            if ((Owner.ConverterKind == XmlBindingConverterKind.Value) && (Owner.ValueConverter != null) && (l.Length>0))
            {
                return Owner.ValueConverter.Convert(Node.Value, targetType, parameter, Node, culture);
            }


            // A target of IEnumerable always gets the array, even when empty. Other targets get
            // null for no entries, the bare string for one and the array otherwise. Example: two
            // enumeration facets give both strings, and a single facet gives just its string.
            if (targetType == typeof(System.Collections.IEnumerable))
            {
                return l;
            }
            else
            {
                if (l.Length == 0) return null;
                if (l.Length == 1) return l[0];
                return l;
            }
        }

        /// <summary>
        /// Writes only for the Value kind and only once Convert has recorded a node; every other
        /// case leaves the node untouched and returns it as it is.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((Owner.ConverterKind == XmlBindingConverterKind.Value) && (Owner.Node != null))
            {
                if (Owner.ValueConverter == null)
                {
                    try
                    {
                        Owner.Node.Value = value.ToString();
                    }
                    catch
                    {
                        // Reached when ToString throws, as it does for a null value; the node is
                        // then cleared to an empty string.
                        Owner.Node.Value = "";
                    }
                }
                else
                {
                    // A null result from the value converter is stored as an empty string.
                    Owner.Node.Value = (Owner.ValueConverter.ConvertBack(value, targetType, parameter, Owner.Node, culture) ?? "").ToString();
                }
            }
            return Owner.Node;
        }

        #endregion
    }
}
