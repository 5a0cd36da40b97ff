using System.Xml;

namespace Valravia.PowerManagement.Common
{
    /// <summary>
    /// One of the program's power schemes, as PowerMgmt keeps it in its lists: its XML element
    /// in the scheme file, and the scheme of the same plan in Windows.
    /// </summary>
    public interface IPowerScheme
    {
        PowerPlan SchemeType { get; }
        int PowerConsumption { get; }
        int PowerConsumptionRatio { get; }
        bool EnableEdit { get; }

        bool Load(XmlNode node);
        void Save(XmlNode node);
        void CreateXmlElement(ref XmlDocument xmlDoc, ref XmlElement element);

        bool Exists();
        bool Create();
        bool Write();
        bool Apply();
        bool Delete();
        bool ReadRequirePassword();
    }
}
