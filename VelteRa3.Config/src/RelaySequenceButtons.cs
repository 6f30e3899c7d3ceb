/*
 * Appends or removes SOR lines on the element that ConfigProvider pairs with the given node, doing
 * nothing when no pair exists.
 */
using EldaTo.Xml;

namespace VelteRa3.Config
{
    public static class RelaySequenceButtons
    {
        public static XmlExtendedElement AddLine(XmlExtendedElement node)
        {
            XmlExtendedElement node2 = ConfigProvider.Instance.PairOf(node) as XmlExtendedElement;
            if (node2 == null)
                return null;

            XmlExtendedElement sor = (XmlExtendedElement)node2.OwnerDocument.CreateElement("SOR");
            node2.AppendChild(sor);
            // The INTERVALLUM attribute is set right after AddPossibleNodes, which it relies on to
            // create that attribute.
            sor.AddPossibleNodes(true, true, false);
            sor.Attributes["INTERVALLUM"].Value = "1000";
            return sor;
        }


        public static void RemoveLastLine(XmlExtendedElement node)
        {
            XmlExtendedElement node2 = ConfigProvider.Instance.PairOf(node) as XmlExtendedElement;
            if (node2 == null)
                return;
            // Removing from an empty pair is a no-op.
            if (node2.ChildNodes.Count > 0)
                node2.RemoveChild(node2.LastChild);
        }
    }
}
