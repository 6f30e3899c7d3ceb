/*
 * Collects the XML Schema facets that constrain a node's or a schema type's value, along with its
 * type code, so callers can ask for all facets or only those of one facet class. Both constructors
 * start with a None type code and an empty facet queue, then walk the type. Simple types
 * contribute their list item type, their union members or their restriction facets, then those of
 * their base types. Complex types contribute only the facets of a simple-content restriction
 * before moving on to their base type. Facets are queued in the order the walk finds them, so a
 * type's own facets come before those of its base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace EldaTo.Xml
{
    public class SchemaInfo
    {
        #region constructors
        /// <summary>
        /// Creates an SchemaInfo from a node
        /// </summary>
        public SchemaInfo(XmlNode Node)
        {
            SchemaType = null;
            TypeCode = XmlTypeCode.None;
            Facets = new Queue<XmlSchemaFacet>();
            // With no node, no post-validation schema info or no schema type, the object keeps the
            // None code and an empty facet list.
            if ((Node == null) || (Node.SchemaInfo == null) || (Node.SchemaInfo.SchemaType == null))
                return;
            SchemaType = Node.SchemaInfo.SchemaType;
            TypeCode = SchemaType.TypeCode;
            GetSchemaTypeFacets(SchemaType);
        }

        /// <summary>
        /// Creates an SchemaInfo from a XmlSchemaType
        /// </summary>
        public SchemaInfo(XmlSchemaType SchemaType)
        {
            this.SchemaType = SchemaType;
            TypeCode = XmlTypeCode.None;
            if (SchemaType != null)
                TypeCode = SchemaType.TypeCode;
            Facets = new Queue<XmlSchemaFacet>();
            GetSchemaTypeFacets(SchemaType);
        }
        #endregion
        #region propertoes
        /// <summary>
        /// returns the typecode for the schemanode
        /// </summary>
        public XmlTypeCode TypeCode { get; private set; }
        /// <summary>
        /// returns the schematype
        /// </summary>
        public XmlSchemaType SchemaType { get; private set; }

        #endregion
        #region public methods
        /// <summary>
        /// Returns the facets for the current schemanode
        /// </summary>
        public XmlSchemaFacet[] GetFacets()
        {
            return Facets.ToArray();
        }

        /// <summary>
        /// Matches on the exact runtime class, so facets whose class derives from FacetType are not
        /// returned; the results keep the queue order.
        /// </summary>
        public XmlSchemaFacet[] GetFacets(Type FacetType)
        {
            Queue<XmlSchemaFacet> q = new Queue<XmlSchemaFacet>();
            foreach (XmlSchemaFacet f in Facets)
            {
                if (f.GetType() == FacetType)
                    q.Enqueue(f);
            }
            return q.ToArray();
        }
        #endregion
        #region private methods
        private void GetSchemaTypeFacets(XmlSchemaType schemaType)
        {
            // A type without a compiled datatype adds nothing and ends the walk up its base chain.
            if ((schemaType == null) || (schemaType.Datatype == null))
            {
                return;
            }
            if (schemaType is XmlSchemaSimpleType)
            {
                GetSimpleTypeFacets((XmlSchemaSimpleType)schemaType);
                return;
            }
            if (schemaType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType ct = (XmlSchemaComplexType)schemaType;
                // Only simple content carries facets; any other content model contributes none.
                XmlSchemaSimpleContent sc = ct.ContentModel as XmlSchemaSimpleContent;
                XmlSchemaSimpleContentRestriction r = (sc == null) ? null : sc.Content as XmlSchemaSimpleContentRestriction;
                if (r != null)
                    PrintFacets(r.Facets);
                // Continuing with the base type collects facets inherited through a chain of
                // derivations; the chain ends at a type with no datatype or at a built-in simple
                // type.
                GetSchemaTypeFacets(ct.BaseXmlSchemaType);
            }
        }

        private void GetSimpleTypeFacets(XmlSchemaSimpleType st)
        {
            // Built-in XML Schema types end the recursion, so only facets declared in the user's
            // schemas are collected.
            if ((st == null) || (st.QualifiedName.Namespace == XmlSchema.Namespace)) return;
            XmlSchemaDatatypeVariety ve = st.Datatype.Variety;
            // A restriction of a list or union type still reports that variety, but its content is
            // a restriction, so forcing Atomic keeps the list or union casts below from throwing
            // on it.
            if (st.Content is XmlSchemaSimpleTypeRestriction) ve = XmlSchemaDatatypeVariety.Atomic;
            switch (ve)
            {
                case XmlSchemaDatatypeVariety.List:
                    XmlSchemaSimpleTypeList l = (XmlSchemaSimpleTypeList)st.Content;

                    XmlSchemaSimpleType itemType = l.BaseItemType;

                    // A list type contributes its item type's facets, not facets placed on the
                    // list itself.
                    GetSimpleTypeFacets(itemType);
                    break;
                case XmlSchemaDatatypeVariety.Union:
                    XmlSchemaSimpleTypeUnion su = (XmlSchemaSimpleTypeUnion)st.Content;
                    foreach (XmlSchemaSimpleType s in su.BaseMemberTypes)
                    {
                        GetSimpleTypeFacets(s);
                    }
                    break;
                case XmlSchemaDatatypeVariety.Atomic:
                    XmlSchemaSimpleTypeRestriction str = (XmlSchemaSimpleTypeRestriction)st.Content;
                    PrintFacets(str.Facets);
                    break;
            }
            // The base is cast with as, so a non-simple base becomes null and ends the walk.
            if (st.BaseXmlSchemaType != null)
                GetSimpleTypeFacets((st.BaseXmlSchemaType as XmlSchemaSimpleType));
        }

        private void PrintFacets(XmlSchemaObjectCollection facets)
        {
            foreach (XmlSchemaObject o in facets)
            {
                XmlSchemaFacet f=(XmlSchemaFacet)o;
                Facets.Enqueue(f);
            }
        }
        #endregion

        private Queue<XmlSchemaFacet> Facets;
    }
}
