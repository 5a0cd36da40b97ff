/*
 * Tracks how many hours are spent in each of five power plans over a rolling window of twelve
 * calendar months, and stores those figures in an XML file. Each of the twelve slots holds one
 * year and month plus five hour totals. CreateNewStatistics labels the slots from the current
 * month onward. UpdateStatistics credits the time since startTime to the plan passed in, and moves
 * the window forward when the current month falls past it. CreateStatisticFile writes an empty
 * skeleton file that SaveStatisticFile fills in and LoadStatisticFile reads back, so a file must
 * be created before it can be saved.
 */
using System;
using System.IO;
using System.Xml;
using Valravia.PowerManagement.Common;
namespace Valravia.PowerManagement
{
    /// <summary>
    /// Statistic for average power comsumption in recent 12 conutinuous months
    /// </summary>
    public class APCStatistics
    {
        /// <summary>
        /// The path is built from the user's Personal folder plus fixed subfolders joined with
        /// backslashes. The field is public and writable, and all three file methods read it on
        /// each call.
        /// </summary>
        public string logFileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\" + "Evritra" + "\\" + "Energy Saver Assistant" + "\\" + "User" + "\\" + "PowerConsumptionStatistics.xml";

        /// <summary>
        /// Always twelve slots, with slot 0 as the earliest month. CreateNewStatistics and the
        /// shift in UpdateStatistics keep the slots in consecutive ascending months, but
        /// LoadStatisticFile takes whatever months the file holds.
        /// </summary>
        private AvgPowerConsumption[] apcArray;
        public AvgPowerConsumption[] APCArray
        {
            get { return apcArray; }
        }

        /// <summary>
        /// The plan given to the last create or update call, or the plan read from the file. It is
        /// written out as its integer value.
        /// </summary>
        private PowerPlan lastPlan;

        /// <summary>
        /// The moment up to which usage has already been counted. UpdateStatistics counts from it
        /// and then moves it to the current time.
        /// </summary>
        private DateTime startTime;
        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        /// <summary>
        /// Every slot is built from the same five consumption values. Months and hours stay unset
        /// until CreateNewStatistics or LoadStatisticFile runs.
        /// </summary>
        public APCStatistics(int consumptionGame, int consumptionWeb, int consumptionMedia, int consumptionOffice, int consumptionUserDefined)
        {
            apcArray = new AvgPowerConsumption[12];
            for (int i = 0; i < apcArray.Length; i++)
                apcArray[i] = new AvgPowerConsumption(consumptionGame, consumptionWeb, consumptionMedia, consumptionOffice, consumptionUserDefined);
        }

        public void CreateNewStatistics(PowerPlan currentPlan)
        {
            DateTime CurrentDateTime = DateTime.Now;
            for (int i = 0; i < apcArray.Length; i++)
            {
                int Year = CurrentDateTime.Year;
                // Slot i is i months after the current month. For example, if the current month is
                // November, slot 2 gets month 13, which becomes January of the next year.
                int Month = CurrentDateTime.Month + i;
                if (Month > 12)
                {
                    Year += 1;
                    Month -= 12;
                }
                apcArray[i].Init(Year, Month, 0, 0, 0, 0, 0);
            }
            lastPlan = currentPlan;
            startTime = CurrentDateTime;
        }

        /// <summary>
        /// Runs in phases. An out-of-range startTime causes a full reset. A startTime more than
        /// eleven months back rebuilds all slots. Otherwise the window is shifted if needed, and
        /// the hours since startTime are added month by month.
        /// </summary>
        public void UpdateStatistics(PowerPlan currentPlan)
        {
            DateTime ServiceStartTime = DateTime.Now;
            DateTime CurrentFirstDDateTime = new DateTime(ServiceStartTime.Year, ServiceStartTime.Month, 1, 0, 0, 0);
            DateTime ArrayFirstDateTime = new DateTime(apcArray[0].Year, apcArray[0].Month, 1, 0, 0, 0);
            DateTime ArrayLastDateTime = new DateTime(apcArray[11].Year, apcArray[11].Month, 1, 0, 0, 0);

            // A startTime before slot 0's month, or later than now, cannot be placed in the
            // window, so all statistics start over from now.
            if (startTime < ArrayFirstDateTime || startTime > ServiceStartTime)
            {
                CreateNewStatistics(currentPlan);
                return;
            }

            // The last count is so old that no current slot can be kept. Every slot is rebuilt,
            // and all the elapsed time in the new window goes to the current plan.
            if (startTime.AddMonths(11) < CurrentFirstDDateTime)
            {
                // startTime keeps its day and time of day. For example, take a start on January 10
                // with the current month being March of the next year. The loop stops at April 10,
                // whose month plus 11 is March 10. The slots then run from April to March, and the
                // first slot counts from April 10.
                while (startTime.AddMonths(11) < CurrentFirstDDateTime)
                    startTime = startTime.AddMonths(1);

                for (int i = 0; i < apcArray.Length; i++)
                {
                    DateTime endTime;
                    // Each slot covers startTime up to the first of the next month. The slot for
                    // the current month is cut short at now.
                    if (startTime.AddMonths(1) > ServiceStartTime)
                        endTime = ServiceStartTime;
                    else
                    {
                        endTime = startTime.AddMonths(1);
                        endTime = new DateTime(endTime.Year, endTime.Month, 1, 0, 0, 0);
                    }
                    TimeSpan ts = endTime - startTime;
                    // All the elapsed hours go to the field of currentPlan. The None case keeps
                    // the slot at zero hours.
                    switch (currentPlan)
                    {
                        case PowerPlan.Game:
                            apcArray[i].Init(startTime.Year, startTime.Month, ts.TotalHours, 0, 0, 0, 0);
                            break;
                        case PowerPlan.Web:
                            apcArray[i].Init(startTime.Year, startTime.Month, 0, ts.TotalHours, 0, 0, 0);
                            break;
                        case PowerPlan.Media:
                            apcArray[i].Init(startTime.Year, startTime.Month, 0, 0, ts.TotalHours, 0, 0);
                            break;
                        case PowerPlan.Office:
                            apcArray[i].Init(startTime.Year, startTime.Month, 0, 0, 0, ts.TotalHours, 0);
                            break;
                        case PowerPlan.UserDefine:
                            apcArray[i].Init(startTime.Year, startTime.Month, 0, 0, 0, 0, ts.TotalHours);
                            break;
                        default: //None
                            apcArray[i].Init(startTime.Year, startTime.Month, 0, 0, 0, 0, 0);
                            break;
                    }
                    startTime = endTime;
                }

                lastPlan = currentPlan;
                startTime = ServiceStartTime;

                return;
            }

            // Slot 0's month plus eleven months no longer reaches the current month. n counts how
            // many months the window must move forward.
            if (ArrayFirstDateTime.AddMonths(11) < CurrentFirstDDateTime)
            {
                int n = 0;
                while (ArrayFirstDateTime.AddMonths(11) < CurrentFirstDDateTime)
                {
                    ArrayFirstDateTime = ArrayFirstDateTime.AddMonths(1);
                    n++;
                }

                // With n = 2, slots 0 to 9 take the old slots 2 to 11. The loop below then gives
                // slots 10 and 11 the two months after slot 9, with zero hours.
                for (int i = 0; i < apcArray.Length - n; i++)
                    apcArray[i] = new AvgPowerConsumption(apcArray[i + n]);

                // The freed tail slots take the months after the last kept slot. They run in
                // ascending order, so each one reads its predecessor's month after that month has
                // already been set. When no slot is kept, slot 0 takes the new first month.
                if (n >= apcArray.Length)
                    apcArray[0].Init(ArrayFirstDateTime.Year, ArrayFirstDateTime.Month, 0, 0, 0, 0, 0);
                for (int i = Math.Max(apcArray.Length - n, 1); i < apcArray.Length; i++)
                {
                    int Year = apcArray[i - 1].Year;
                    int Month = apcArray[i - 1].Month + 1;
                    if (Month > 12)
                    {
                        Year += 1;
                        Month -= 12;
                    }
                    apcArray[i].Init(Year, Month, 0, 0, 0, 0, 0);
                }

            }

            // The gap is counted in calendar months from year and month only, ignoring the day.
            // For example, with startTime on the 20th of month M and now in month M+2, the loop
            // runs twice. The first pass adds the hours from the 20th to the first of M+1, and the
            // second adds all of M+1.
            while ((ServiceStartTime.Year - startTime.Year) * 12 + ServiceStartTime.Month - startTime.Month > 0)
            {
                DateTime tempTime = startTime.AddMonths(1);
                tempTime = new DateTime(tempTime.Year, tempTime.Month, 1, 0, 0, 0);
                TimeSpan ts = tempTime - startTime;
                for (int i = 0; i < apcArray.Length; i++)
                {
                    // Only the first slot with the matching month gets the hours. If no slot
                    // matches, the span is dropped, but startTime still moves forward.
                    if (apcArray[i].Year == startTime.Year && apcArray[i].Month == startTime.Month)
                    {
                        switch (currentPlan)
                        {
                            case PowerPlan.Game:
                                apcArray[i].HoursGame += ts.TotalHours;
                                break;
                            case PowerPlan.Web:
                                apcArray[i].HoursWeb += ts.TotalHours;
                                break;
                            case PowerPlan.Media:
                                apcArray[i].HoursMedia += ts.TotalHours;
                                break;
                            case PowerPlan.Office:
                                apcArray[i].HoursOffice += ts.TotalHours;
                                break;
                            case PowerPlan.UserDefine:
                                apcArray[i].HoursUserDefined += ts.TotalHours;
                                break;
                            default: //None
                                break;
                        }
                        break;
                    }
                }
                startTime = tempTime;
            }
            // startTime now lies in the current month. Its slot gets the hours from startTime up
            // to the clock reading taken here.
            for (int i = 0; i < apcArray.Length; i++)
            {
                if (apcArray[i].Year == startTime.Year && apcArray[i].Month == startTime.Month)
                {
                    TimeSpan ts = DateTime.Now - startTime;
                    switch (currentPlan)
                    {
                        case PowerPlan.Game:
                            apcArray[i].HoursGame += ts.TotalHours;
                            break;
                        case PowerPlan.Web:
                            apcArray[i].HoursWeb += ts.TotalHours;
                            break;
                        case PowerPlan.Media:
                            apcArray[i].HoursMedia += ts.TotalHours;
                            break;
                        case PowerPlan.Office:
                            apcArray[i].HoursOffice += ts.TotalHours;
                            break;
                        case PowerPlan.UserDefine:
                            apcArray[i].HoursUserDefined += ts.TotalHours;
                            break;
                        default: //None
                            break;
                    }
                    break;
                }
            }
            lastPlan = currentPlan;
            // Later updates count only from this moment, so each span is credited once.
            startTime = ServiceStartTime;
        }

        /// <summary>
        /// Writes a skeleton file with an empty plan attribute, an empty StartTime, and twelve
        /// UsageHour entries whose fields are all empty. This replaces any existing file. Returns
        /// false if building or saving the XML throws.
        /// </summary>
        public bool CreateStatisticFile()
        {
            // The folder check and creation sit outside the try block, so a failure here is thrown
            // to the caller rather than returning false.
            if (!Directory.Exists(Path.GetDirectoryName(logFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logFileName));
            }
            try
            {
                XmlDocument doc = new XmlDocument(); // Create a new XML document

                XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "utf-8", String.Empty);  // Create xml  declaration
                doc.AppendChild(declaration);

                XmlElement root = doc.CreateElement("root");
                doc.AppendChild(root);

                XmlElement lastPlan = doc.CreateElement("LastPlan");
                lastPlan.SetAttribute("Type", String.Empty);
                root.AppendChild(lastPlan);

                // StartTime sits inside LastPlan, and both SaveStatisticFile and LoadStatisticFile
                // look for it there.
                XmlElement startTime = doc.CreateElement("StartTime");
                lastPlan.AppendChild(startTime);

                for (int i = 0; i < 12; i++)
                {
                    XmlElement usageHour = doc.CreateElement("UsageHour");
                    root.AppendChild(usageHour);

                    XmlElement Year = doc.CreateElement("Year");
                    usageHour.AppendChild(Year);

                    XmlElement Month = doc.CreateElement("Month");
                    usageHour.AppendChild(Month);

                    XmlElement GamePlan = doc.CreateElement("GamePlan");
                    usageHour.AppendChild(GamePlan);

                    XmlElement WebPlan = doc.CreateElement("WebPlan");
                    usageHour.AppendChild(WebPlan);

                    XmlElement MediaPlan = doc.CreateElement("MediaPlan");
                    usageHour.AppendChild(MediaPlan);

                    XmlElement OfficePlan = doc.CreateElement("OfficePlan");
                    usageHour.AppendChild(OfficePlan);

                    XmlElement UserDefinedPlan = doc.CreateElement("UserDefinedPlan");
                    usageHour.AppendChild(UserDefinedPlan);

                }

                doc.Save(logFileName);
            }
            catch
            {
                DebugLogger.WriteLine("[ERROR]Failed to create log file!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills an existing file in place and does not create one. Any missing node or parse error
        /// is caught and reported as false.
        /// </summary>
        public bool SaveStatisticFile()
        {
            if (!File.Exists(logFileName))
            {
                DebugLogger.WriteLine("[ERROR]The file is not existed!");
                return false;
            }

            try
            {
                XmlDocument doc = new XmlDocument(); // Create a new XML document
                // With no resolver, the file cannot pull in external DTDs or entities while it is
                // loaded.
                doc.XmlResolver = null;
                doc.Load(logFileName);

                XmlElement root = doc.DocumentElement;
                XmlNode lastPlan = root.SelectSingleNode("LastPlan");
                lastPlan.Attributes["Type"].Value = ((int)this.lastPlan).ToString();

                XmlNode startTime = lastPlan.SelectSingleNode("StartTime");
                // Stores the current time rather than the startTime field. It is written as
                // culture-dependent text that LoadStatisticFile reads back with
                // Convert.ToDateTime.
                startTime.InnerText = DateTime.Now.ToString();

                int i = 0;
                // UsageHour nodes are matched to slots in document order. More than twelve of them
                // overrun the array, and that exception is caught as a failed save.
                foreach (XmlNode usageHour in root.ChildNodes)
                {
                    if (usageHour.Name == "UsageHour")
                    {
                        XmlNode Year = usageHour.SelectSingleNode("Year");
                        Year.InnerText = apcArray[i].Year.ToString();

                        XmlNode Month = usageHour.SelectSingleNode("Month");
                        Month.InnerText = apcArray[i].Month.ToString();

                        XmlNode GamePlan = usageHour.SelectSingleNode("GamePlan");
                        GamePlan.InnerText = apcArray[i].HoursGame.ToString();

                        XmlNode WebPlan = usageHour.SelectSingleNode("WebPlan");
                        WebPlan.InnerText = apcArray[i].HoursWeb.ToString();

                        XmlNode MediaPlan = usageHour.SelectSingleNode("MediaPlan");
                        MediaPlan.InnerText = apcArray[i].HoursMedia.ToString();

                        XmlNode OfficePlan = usageHour.SelectSingleNode("OfficePlan");
                        OfficePlan.InnerText = apcArray[i].HoursOffice.ToString();

                        XmlNode UserDefinedPlan = usageHour.SelectSingleNode("UserDefinedPlan");
                        UserDefinedPlan.InnerText = apcArray[i].HoursUserDefined.ToString();

                        i++;
                    }
                }

                doc.Save(logFileName);
            }
            catch
            {
                DebugLogger.WriteLine("[ERROR]Failed to save log file!");
                return false;
            }
            return true;

        }

        /// <summary>
        /// Restores lastPlan, startTime and the slots from the file. A skeleton that was never
        /// saved has an empty Type, so Int32.Parse fails and the method returns false.
        /// </summary>
        public bool LoadStatisticFile()
        {
            if (!File.Exists(logFileName))
            {
                DebugLogger.WriteLine("[ERROR]The file is not existed!");
                return false;
            }
            try
            {
                XmlDocument doc = new XmlDocument(); // Create a new XML document
                doc.XmlResolver = null;
                doc.Load(logFileName);

                XmlElement root = doc.DocumentElement;
                XmlNode lastPlan = root.SelectSingleNode("LastPlan");
                this.lastPlan = (PowerPlan)(Int32.Parse(lastPlan.Attributes["Type"].Value));

                XmlNode startTime = lastPlan.SelectSingleNode("StartTime");
                this.startTime = Convert.ToDateTime(startTime.InnerText);

                int j = 0;
                foreach (XmlNode usageHour in root.ChildNodes)
                {
                    if (usageHour.Name == "UsageHour")
                    {
                        int year = Int32.Parse(usageHour.SelectSingleNode("Year").InnerText.Trim());

                        int month = Int32.Parse(usageHour.SelectSingleNode("Month").InnerText.Trim());

                        double gameHour = double.Parse(usageHour.SelectSingleNode("GamePlan").InnerText.Trim());

                        double WebHour = double.Parse(usageHour.SelectSingleNode("WebPlan").InnerText.Trim());

                        double MediaHour = double.Parse(usageHour.SelectSingleNode("MediaPlan").InnerText.Trim());

                        double OfficeHour = double.Parse(usageHour.SelectSingleNode("OfficePlan").InnerText.Trim());

                        double UserDefinedHour = double.Parse(usageHour.SelectSingleNode("UserDefinedPlan").InnerText.Trim());

                        // The fields and slots are set one by one, so a parse failure partway
                        // through leaves the earlier values already changed.
                        apcArray[j++].Init(year, month, gameHour, WebHour, MediaHour, OfficeHour, UserDefinedHour);
                    }
                }
            }
            catch
            {
                DebugLogger.WriteLine("[ERROR]Failed to load log file!");
                return false;
            }
            return true;
        }
    }
}
