/*
 * Contract for removing nodes from a converted XmlDocument in place.
 */
using System.Xml;

namespace VelteRa3.Config
{
    public interface IConfigFilter
    {
        void RemoveNodes(XmlDocument Converted);
    }
}
