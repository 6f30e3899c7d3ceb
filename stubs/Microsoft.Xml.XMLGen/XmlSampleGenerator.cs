// Stand-in for Microsoft.Xml.XMLGen.XmlSampleGenerator (Microsoft's XML Sample Generator, not on NuGet): writes one sample document valid against a schema set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Microsoft.Xml.XMLGen
{
    /// <summary>
    /// Writes a sample instance of a schema: every element and attribute the schema allows
    /// (optional ones too, a choice by its first branch), each value taken from the fixed or
    /// default value, else the first enumeration value, else a sample valid for its type.
    /// </summary>
    public class XmlSampleGenerator
    {
        private readonly XmlSchemaSet schemaSet;
        private readonly XmlQualifiedName rootElement;
        private readonly List<XmlSchemaType> openTypes = new List<XmlSchemaType>();
        private readonly XmlNameTable nameTable = new NameTable();
        private readonly XmlNamespaceManager resolver;

        public XmlSampleGenerator(XmlSchemaSet schemas, XmlQualifiedName rootElem)
        {
            schemaSet = schemas;
            rootElement = rootElem ?? XmlQualifiedName.Empty;
            resolver = new XmlNamespaceManager(nameTable);
        }

        /// <summary>How many times a repeatable element or group is written (never fewer than its
        /// minOccurs), and the item count of list values.</summary>
        public int ListLength { get; set; } = 3;

        /// <summary>How many times one complex type may be open inside itself; a deeper element of
        /// that type is left out, which ends recursive schemas.</summary>
        public int MaxThreshold { get; set; } = 5;

        public void WriteXml(XmlWriter writer)
        {
            if (!schemaSet.IsCompiled)
                schemaSet.Compile();
            XmlSchemaElement root = FindRoot();
            if (root == null)
                throw new InvalidOperationException("No global element to build the sample from: " + rootElement);
            writer.WriteStartDocument();
            WriteElement(writer, root);
            writer.WriteEndDocument();
            writer.Flush();
        }

        /// <summary>The named global element, or with an empty name the first one in schema order.</summary>
        private XmlSchemaElement FindRoot()
        {
            if (!rootElement.IsEmpty)
                return Resolve(schemaSet.GlobalElements[rootElement] as XmlSchemaElement);
            foreach (XmlSchema schema in schemaSet.Schemas())
                foreach (XmlSchemaObject item in schema.Items)
                    if (item is XmlSchemaElement e && !e.IsAbstract)
                        return Resolve(schemaSet.GlobalElements[e.QualifiedName] as XmlSchemaElement);
            return null;
        }

        /// <summary>An element reference becomes its global declaration, an abstract element its
        /// first substitute.</summary>
        private XmlSchemaElement Resolve(XmlSchemaElement e)
        {
            if (e != null && !e.RefName.IsEmpty)
                e = schemaSet.GlobalElements[e.RefName] as XmlSchemaElement;
            if (e != null && e.IsAbstract)
                e = schemaSet.GlobalElements.Values.Cast<XmlSchemaElement>()
                    .FirstOrDefault(s => !s.IsAbstract && s.SubstitutionGroup == e.QualifiedName);
            return e;
        }

        private void WriteElement(XmlWriter writer, XmlSchemaElement e)
        {
            e = Resolve(e);
            if (e == null)
                return;
            XmlSchemaType type = e.ElementSchemaType;
            if (type is XmlSchemaComplexType && openTypes.Count(t => t == type) >= MaxThreshold)
                return;

            writer.WriteStartElement(e.QualifiedName.Name, e.QualifiedName.Namespace);
            if (type is XmlSchemaComplexType ct)
            {
                openTypes.Add(ct);
                WriteAttributes(writer, ct);
                if (ct.ContentType == XmlSchemaContentType.TextOnly)
                    writer.WriteString(SampleValue(ct, ct.Datatype, e.FixedValue, e.DefaultValue));
                else
                    WriteParticle(writer, ct.ContentTypeParticle);
                openTypes.RemoveAt(openTypes.Count - 1);
            }
            else if (type is XmlSchemaSimpleType st)
                writer.WriteString(SampleValue(st, st.Datatype, e.FixedValue, e.DefaultValue));
            writer.WriteEndElement();
        }

        private void WriteAttributes(XmlWriter writer, XmlSchemaComplexType ct)
        {
            foreach (XmlSchemaAttribute use in ct.AttributeUses.Values)
            {
                if (use.Use == XmlSchemaUse.Prohibited)
                    continue;
                XmlSchemaAttribute global = use.RefName.IsEmpty ? null : schemaSet.GlobalAttributes[use.RefName] as XmlSchemaAttribute;
                XmlSchemaSimpleType type = use.AttributeSchemaType ?? global?.AttributeSchemaType;
                writer.WriteAttributeString(use.QualifiedName.Name, use.QualifiedName.Namespace,
                    SampleValue(type, type?.Datatype, use.FixedValue ?? global?.FixedValue, use.DefaultValue ?? global?.DefaultValue));
            }
        }

        private void WriteParticle(XmlWriter writer, XmlSchemaParticle particle)
        {
            if (particle == null)
                return;
            decimal count = Math.Max(particle.MinOccurs, Math.Min(particle.MaxOccurs, ListLength));
            for (int i = 0; i < count; i++)
            {
                if (particle is XmlSchemaElement element)
                    WriteElement(writer, element);
                else if (particle is XmlSchemaGroupRef groupRef)
                    WriteParticle(writer, groupRef.Particle);
                else if (particle is XmlSchemaChoice choice)
                {
                    if (choice.Items.Count > 0)
                        WriteParticle(writer, choice.Items[0] as XmlSchemaParticle);
                }
                else if (particle is XmlSchemaGroupBase group)
                    foreach (XmlSchemaObject item in group.Items)
                        WriteParticle(writer, item as XmlSchemaParticle);
                // xs:any wildcards get no sample content.
            }
        }

        /// <summary>Fixed, else default, else the first candidate the type's datatype (with all
        /// its facets) accepts.</summary>
        private string SampleValue(XmlSchemaType type, XmlSchemaDatatype datatype, string fixedValue, string defaultValue)
        {
            if (fixedValue != null)
                return fixedValue;
            if (defaultValue != null)
                return defaultValue;
            if (datatype == null)
                return "";
            return Candidates(type, datatype).FirstOrDefault(c => IsValid(datatype, c)) ?? "";
        }

        private bool IsValid(XmlSchemaDatatype datatype, string value)
        {
            try
            {
                datatype.ParseValue(value, nameTable, resolver);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The restriction facets of a type and its user-defined bases, most derived first.</summary>
        private static List<XmlSchemaFacet> Facets(XmlSchemaType type)
        {
            List<XmlSchemaFacet> facets = new List<XmlSchemaFacet>();
            for (XmlSchemaType t = type; t != null && t.QualifiedName.Namespace != XmlSchema.Namespace; t = t.BaseXmlSchemaType)
            {
                XmlSchemaObjectCollection own = null;
                if (t is XmlSchemaSimpleType st && st.Content is XmlSchemaSimpleTypeRestriction r)
                    own = r.Facets;
                else if (t is XmlSchemaComplexType ct && ct.ContentModel?.Content is XmlSchemaSimpleContentRestriction cr)
                    own = cr.Facets;
                if (own != null)
                    facets.AddRange(own.OfType<XmlSchemaFacet>());
            }
            return facets;
        }

        private static T Content<T>(XmlSchemaType type) where T : XmlSchemaSimpleTypeContent
        {
            for (XmlSchemaType t = type; t != null; t = t.BaseXmlSchemaType)
                if (t is XmlSchemaSimpleType st && st.Content is T content)
                    return content;
            return null;
        }

        private IEnumerable<string> Candidates(XmlSchemaType type, XmlSchemaDatatype datatype)
        {
            List<XmlSchemaFacet> facets = Facets(type);
            foreach (XmlSchemaEnumerationFacet f in facets.OfType<XmlSchemaEnumerationFacet>())
                yield return f.Value;

            if (datatype.Variety == XmlSchemaDatatypeVariety.List)
            {
                XmlSchemaSimpleType itemType = Content<XmlSchemaSimpleTypeList>(type)?.BaseItemType;
                string item = itemType == null ? "a"
                    : Candidates(itemType, itemType.Datatype).FirstOrDefault(c => c.Length > 0 && IsValid(itemType.Datatype, c)) ?? "a";
                yield return string.Join(" ", Enumerable.Repeat(item, Math.Max(1, ListLength)));
                yield return item;
                yield return "";
                yield break;
            }
            if (datatype.Variety == XmlSchemaDatatypeVariety.Union)
            {
                XmlSchemaSimpleType[] members = Content<XmlSchemaSimpleTypeUnion>(type)?.BaseMemberTypes ?? new XmlSchemaSimpleType[0];
                foreach (XmlSchemaSimpleType member in members)
                    foreach (string c in Candidates(member, member.Datatype))
                        yield return c;
                yield break;
            }

            string Bound<TFacet>() where TFacet : XmlSchemaFacet => facets.OfType<TFacet>().FirstOrDefault()?.Value;
            switch (datatype.TypeCode)
            {
                case XmlTypeCode.Boolean:
                    yield return "false";
                    break;
                case XmlTypeCode.DateTime: yield return "2000-01-01T00:00:00"; break;
                case XmlTypeCode.Date: yield return "2000-01-01"; break;
                case XmlTypeCode.Time: yield return "00:00:00"; break;
                case XmlTypeCode.GYear: yield return "2000"; break;
                case XmlTypeCode.GYearMonth: yield return "2000-01"; break;
                case XmlTypeCode.GMonth: yield return "--01"; break;
                case XmlTypeCode.GDay: yield return "---01"; break;
                case XmlTypeCode.GMonthDay: yield return "--01-01"; break;
                case XmlTypeCode.Duration:
                case XmlTypeCode.DayTimeDuration: yield return "P1D"; break;
                case XmlTypeCode.YearMonthDuration: yield return "P1M"; break;
                case XmlTypeCode.Decimal: case XmlTypeCode.Integer: case XmlTypeCode.NonPositiveInteger:
                case XmlTypeCode.NegativeInteger: case XmlTypeCode.Long: case XmlTypeCode.Int: case XmlTypeCode.Short:
                case XmlTypeCode.Byte: case XmlTypeCode.NonNegativeInteger: case XmlTypeCode.UnsignedLong:
                case XmlTypeCode.UnsignedInt: case XmlTypeCode.UnsignedShort: case XmlTypeCode.UnsignedByte:
                case XmlTypeCode.PositiveInteger: case XmlTypeCode.Float: case XmlTypeCode.Double:
                    yield return "0";
                    yield return "1";
                    yield return "-1";
                    decimal? minInc = Number(Bound<XmlSchemaMinInclusiveFacet>()), maxInc = Number(Bound<XmlSchemaMaxInclusiveFacet>());
                    decimal? minExc = Number(Bound<XmlSchemaMinExclusiveFacet>()), maxExc = Number(Bound<XmlSchemaMaxExclusiveFacet>());
                    decimal? low = minInc ?? minExc, high = maxInc ?? maxExc;
                    foreach (decimal? n in new[] { minInc, maxInc, minExc + 1, maxExc - 1,
                        (low + high) / 2, Math.Floor((low + high) / 2 ?? 0) })
                        if (n.HasValue)
                            yield return n.Value.ToString(CultureInfo.InvariantCulture);
                    break;
                case XmlTypeCode.HexBinary:
                    yield return "";
                    yield return string.Concat(Enumerable.Repeat("00", Length(facets)));
                    break;
                default:
                    // string and its derived types, URIs, names, binary: empty first, then a filler
                    // as long as the length facets ask.
                    yield return "";
                    yield return new string('a', Length(facets));
                    yield return "hu";
                    break;
            }
            // Finally the bounds themselves, which are valid values of the type (dates, times).
            foreach (XmlSchemaFacet f in facets)
                if (f is XmlSchemaMinInclusiveFacet || f is XmlSchemaMaxInclusiveFacet)
                    yield return f.Value;
        }

        private static decimal? Number(string text)
        {
            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal n) ? n : (decimal?)null;
        }

        /// <summary>The length the facets ask for: length, else minLength, else 1 (capped by maxLength).</summary>
        private static int Length(List<XmlSchemaFacet> facets)
        {
            int? Value<TFacet>() where TFacet : XmlSchemaFacet
                => int.TryParse(facets.OfType<TFacet>().FirstOrDefault()?.Value, out int v) ? v : (int?)null;
            int length = Value<XmlSchemaLengthFacet>() ?? Math.Max(Value<XmlSchemaMinLengthFacet>() ?? 1, 1);
            return Math.Min(length, Value<XmlSchemaMaxLengthFacet>() ?? length);
        }
    }
}
