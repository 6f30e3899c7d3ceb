/*
 * Contract for rewriting an XmlDocument for a provider, and mapping edits back into the config.
 */
using System.Xml;

namespace VelteRa3.Config
{
    public interface IConfigConverter
    {
        void ConvertForProvider(XmlDocument Converted);

        void Reconvert(XmlDocument Converted, XmlDocument Config, ConfigProvider.PairOfNodeList pairOfNodeList);
    }
}
