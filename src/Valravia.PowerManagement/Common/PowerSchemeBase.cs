/*
 * Load reads the Type attribute and the shared child elements, then lets the derived class read
 * its settings through LoadSettings. Save writes the same values back in the same order and then
 * calls SaveSettings. Neither method creates elements; CreateXmlElement must first give a new
 * element its empty children, and the node must already carry a Type attribute. The Windows-side
 * operations are left wholly to the derived classes.
 */
using System;
using System.Xml;

namespace Valravia.PowerManagement.Common
{
    /// <summary>
    /// What the Windows 7 and XP schemes share: the plan, its name, its draw in watts, that draw
    /// as a percentage of the Game plan's, whether the user may edit it, and their XML element,
    /// whose children are named after the values. Times are stored in minutes.
    /// </summary>
    public abstract class PowerSchemeBase : IPowerScheme
    {
        /// <summary>
        /// These must match the names Load and Save look up, because Save fills only children that
        /// CreateXmlElement made from this list.
        /// </summary>
        private static readonly string[] commonElementNames =
            { "Name", "SchemeId", "PowerConsumption", "PowerConsumptionRatio", "EnableEdit" };

        protected PowerPlan schemeType;
        protected string name;
        protected int powerConsumption;
        protected int powerConsumptionRatio;
        protected bool enableEdit;

        public PowerPlan SchemeType
        {
            get { return schemeType; }
        }

        public int PowerConsumption
        {
            get { return powerConsumption; }
        }

        public int PowerConsumptionRatio
        {
            get { return powerConsumptionRatio; }
        }

        public bool EnableEdit
        {
            get { return enableEdit; }
        }

        /// <summary>The names of the elements that hold the plan settings.</summary>
        protected abstract string[] SettingElementNames { get; }
        /// <summary>
        /// Load sets it from the SchemeId element's trimmed text, and Save writes its text back
        /// there.
        /// </summary>
        protected abstract string SchemeIdText { get; set; }
        protected abstract void LoadSettings(XmlNode node);
        protected abstract void SaveSettings(XmlNode node);

        public bool Load(XmlNode node)
        {
            try
            {
                // The attribute holds the enum's integer value. A non-numeric value throws
                // FormatException, and a missing attribute or element throws
                // NullReferenceException; both are SystemExceptions, so Load returns false. Fields
                // read before the failure keep their new values.
                schemeType = (PowerPlan)int.Parse(node.Attributes["Type"].Value);
                name = GetValue(node, "Name");
                SchemeIdText = GetValue(node, "SchemeId");
                powerConsumption = int.Parse(GetValue(node, "PowerConsumption"));
                powerConsumptionRatio = int.Parse(GetValue(node, "PowerConsumptionRatio"));
                // bool.Parse ignores case, so it accepts the "True" or "False" that Save writes.
                enableEdit = bool.Parse(GetValue(node, "EnableEdit"));
                LoadSettings(node);
            }
            catch (SystemException)
            {
                DebugLogger.WriteLine("[ERROR]Failed to load power scheme!");
                return false;
            }
            return true;
        }

        public void Save(XmlNode node)
        {
            // Nothing is caught here: a missing Type attribute or child element throws to the
            // caller.
            node.Attributes["Type"].Value = ((int)schemeType).ToString();
            SetValue(node, "Name", name);
            SetValue(node, "SchemeId", SchemeIdText);
            SetValue(node, "PowerConsumption", powerConsumption);
            SetValue(node, "PowerConsumptionRatio", powerConsumptionRatio);
            SetValue(node, "EnableEdit", enableEdit);
            SaveSettings(node);
        }

        public void CreateXmlElement(ref XmlDocument xmlDoc, ref XmlElement element)
        {
            foreach (string elementName in commonElementNames)
            {
                // The children are left empty, and no Type attribute is added.
                element.AppendChild(xmlDoc.CreateElement(elementName));
            }
            foreach (string elementName in SettingElementNames)
            {
                element.AppendChild(xmlDoc.CreateElement(elementName));
            }
        }

        public abstract bool Exists();
        public abstract bool Create();
        public abstract bool Write();
        public abstract bool Apply();
        public abstract bool Delete();
        public abstract bool ReadRequirePassword();

        protected static string GetValue(XmlNode node, string elementName)
        {
            // A bare name selects the first direct child of that name; Trim drops the whitespace
            // around its text.
            return node.SelectSingleNode(elementName).InnerText.Trim();
        }

        protected static TimeSpan GetMinutes(XmlNode node, string elementName)
        {
            // Whole minutes only: "15" gives a 15-minute span, while "1.5" throws.
            return TimeSpan.FromMinutes(int.Parse(GetValue(node, elementName)));
        }

        protected static void SetValue(XmlNode node, string elementName, object value)
        {
            node.SelectSingleNode(elementName).InnerText = value.ToString();
        }

        protected static void SetMinutes(XmlNode node, string elementName, TimeSpan value)
        {
            // The cast truncates toward zero, so 90 seconds (1.5 minutes) is stored as 1.
            SetValue(node, elementName, (int)value.TotalMinutes);
        }
    }
}
