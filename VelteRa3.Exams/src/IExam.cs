using System.Collections.Generic;
using EldaTo.Xml;

namespace VelteRa3.Exams
{
    /// <summary>
    /// One measurement the worksheet can start: its name, the access level it needs, its data
    /// sheet tabs, the checks before starting, and the measurement itself, which returns the
    /// result worksheet or null.
    /// </summary>
    public interface IExam
    {
        string MeasureName();
        int RequiredAccessLevel();
        Dictionary<string, UserControlWithXml> DataSheet();
        string DataIsValid(XmlExtendedDocument workSheet);
        string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config);
        XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar);
    }
}
