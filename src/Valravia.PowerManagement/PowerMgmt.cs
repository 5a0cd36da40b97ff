/*
 * Keeps a set of power schemes for Windows XP or Windows 7 in XML files, applies the selected one
 * to the system, and on Windows 7 dims the primary monitor after a period of idle time. The
 * constructor chooses the platform-specific scheme type and file paths. Callers then load the
 * predefined and user-defined XML into the two arrays, and the apply, set and verify methods write
 * the in-memory schemes to Windows and save them back to the user file. Saving a whole list maps
 * XML child nodes to array entries by position, so the file and the arrays must keep the same
 * order. A separate config file holds the current plan and the power-button choice, and a
 * one-second timer switches brightness between the saved level and the idle level.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;

using System.Diagnostics;
using System.Timers;
using Valravia.PowerManagement.Common;
using Valravia.PowerManagement.Common.Win32;
using Valravia.PowerManagement.PowerSchemeForWin7;
using Valravia.PowerManagement.PowerSchemeForWin7.Win32;
using Valravia.PowerManagement.PowerSchemeForWinXP;
using Valravia.PowerManagement.PowerSchemeForWinXP.Win32;
namespace Valravia.PowerManagement
{
    public class PowerMgmt
    {
        #region Member
        /// <summary>
        /// Path of the predefined scheme XML in the Resource folder next to the executable; the
        /// constructor sets it only for XP or Win7, so it stays null on any other system.
        /// </summary>
        private string predefinedSchemeFileName;
        /// <summary>
        /// Per-user copy of the schemes under the documents folder. CreateUserDefinedSchemeFile
        /// builds it from the predefined list, and every save method fails with false if the file
        /// does not exist yet.
        /// </summary>
        public string userDefinedSchemeFileName;  //user-defined power scheme file 
        /// <summary>
        /// Holds the CurrentPlan and PowerButtonAction elements; CreateConfigFile must create it
        /// before SaveConfigFile or LoadConfigFile can succeed.
        /// </summary>
        public string configFileName;            //config file
       
        /// <summary>
        /// The plan that ApplyScheme activates and whose settings the brightness timer reads;
        /// LoadConfigFile replaces it, and RestoreDefaultPlan sets it to Undefined.
        /// </summary>
        private PowerPlan currentPlan;           //current power plan

        //short brightness.
        private int minBrightness;
        /// <summary>
        /// Both limits are filled only by a successful ReadMonitorBrightness, from the first
        /// physical monitor of the primary display, and stay 0 until then.
        /// </summary>
        private int maxBrightness;

        /// <summary>
        /// True when the power button is set to hibernate; SetPowerButtonAction changes it, and
        /// SaveConfigFile writes it as "True" or "False".
        /// </summary>
        private bool powerButtonAction;          //power button action    

        /// <summary>
        /// Always five entries, created in the constructor as XP or Win7 PowerScheme objects; on
        /// any other OS the entries stay null.
        /// </summary>
        public IPowerScheme[] predefinedSchemeList;  //predefined power scheme list
        /// <summary>
        /// Filled from and saved to the user file by position, so entry i corresponds to the i-th
        /// child node of the XML root.
        /// </summary>
        public IPowerScheme[] userDefinedSchemeList; //user-defined power scheme list


        /// <summary>
        /// Directory of the running executable, resolved once per process when the class is first
        /// used.
        /// </summary>
        private static string rootPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        /// <summary>
        /// Environment.SpecialFolder.Personal is the current user's documents folder.
        /// </summary>
        private static string userFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// Brightness read just before dimming and restored when input resumes; it is -1 until the
        /// first dim. Because it is static, all instances and all timer ticks share it.
        /// </summary>
        private static int noIdleBrightness = -1;
        /// <summary>
        /// Set between a dim and its restore, so each transition happens once rather than on every
        /// one-second tick.
        /// </summary>
        private static bool isIdle = false;

        #endregion

        #region Attribute
        public PowerPlan CurrentPlan
        {
            get { return this.currentPlan; }
            set
            {
                // Accepts any PowerPlan value, including Undefined, without checking it. The
                // change reaches the system only on the next ApplyScheme, and the timer uses it on
                // its next tick.
                currentPlan = value;
            }
        }
        public int MinBrightness
        {
            get { return minBrightness; }
        }
        /// <summary>
        /// Returns the value stored by the last successful ReadMonitorBrightness, or 0 before one
        /// has succeeded.
        /// </summary>
        public int MaxBirghtness
        {
            get { return maxBrightness; }
        }
        public bool PowerButtonAction
        {
            get
            {
                return powerButtonAction;
            }

            // Only changes the field; neither the system setting nor the config file is touched,
            // unlike SetPowerButtonAction.
            set
            {
                this.powerButtonAction = value;
            }
        }
        #endregion

        #region Constructor
        public PowerMgmt()
        {
            // The config file lives beside the user scheme file in the documents folder, whatever
            // the OS.
            configFileName = userFolderPath + @"\Lenovo\Energy Saver Assistant\User\Config.xml";
            currentPlan = PowerPlan.HighPerformance;

            // The array length is fixed at five regardless of the file contents; loading a file
            // with more child nodes than that fails.
            predefinedSchemeList = new IPowerScheme[5];
            userDefinedSchemeList = new IPowerScheme[5];



            // The concrete scheme type chosen here is the one the later casts in
            // GetPowerPlanSettings, SetPowerPlanSettings and SetPowerButtonAction expect.
            if (CommonInfo.OSVersion.Equals(WinVersion.WinXP))
            {
                //initalize
                for (int i = 0; i < predefinedSchemeList.Length; i++)
                {
                    predefinedSchemeList[i] = new Valravia.PowerManagement.PowerSchemeForWinXP.PowerScheme();

                }
                for (int j = 0; j < userDefinedSchemeList.Length; j++)
                {
                    userDefinedSchemeList[j] = new Valravia.PowerManagement.PowerSchemeForWinXP.PowerScheme();

                }

                predefinedSchemeFileName = rootPath + @"\Resource\PredefinedPowerSchemeForWinXP.xml";
                userDefinedSchemeFileName = userFolderPath + @"\Lenovo\Energy Saver Assistant\User\UserDefinedPowerSchemeForWinXP.xml";
               
            }
            else if (CommonInfo.OSVersion.Equals(WinVersion.Win7))
            {
                //initalize
                for (int i = 0; i < predefinedSchemeList.Length; i++)
                {
                    predefinedSchemeList[i] = new Valravia.PowerManagement.PowerSchemeForWin7.PowerScheme();

                }
                for (int j = 0; j < userDefinedSchemeList.Length; j++)
                {
                    userDefinedSchemeList[j] = new Valravia.PowerManagement.PowerSchemeForWin7.PowerScheme();

                }
                
                predefinedSchemeFileName = rootPath + @"\Resource\PredefinedPowerSchemeForWin7.xml";
                userDefinedSchemeFileName = userFolderPath + @"\Lenovo\Energy Saver Assistant\User\UserDefinedPowerSchemeForWin7.xml";
                //monitor bright
                int curBrightness = -1;
                // This first read only stores the min and max brightness in the fields; the
                // current value is discarded.
                ReadMonitorBrightness(ref curBrightness);

                // The timer is created only on Win7; on XP brightnessMonitor stays null and no
                // dimming happens.
                brightnessMonitor = new System.Timers.Timer();
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so
                // OnBrightnessMonitor can run alongside calls on this instance.
                brightnessMonitor.Elapsed += new ElapsedEventHandler(OnBrightnessMonitor);
                brightnessMonitor.Interval = 1000; //milliseconds
                brightnessMonitor.Enabled = true;
            }

        }
        #endregion
        #region power consumption ratio
        /// <summary>
        /// Returns the ratio of the first user-defined scheme whose type matches plan, or 0 if none
        /// matches. It reads only the in-memory list, so the user file must be loaded first for the
        /// value to reflect it.
        /// </summary>
        public int GetPowerConsumptionRatio(PowerPlan plan)
        {
            int ratio = 0;
            foreach (IPowerScheme scheme in userDefinedSchemeList)
            {
                if (plan == scheme.SchemeType)
                {
                    ratio = scheme.PowerConsumptionRatio;
                    break;
                }
            }
            return ratio;
        }
        #endregion
        #region monitor
        System.Timers.Timer brightnessMonitor;
        /// <summary>
        /// Runs on every one-second tick and drives a two-state cycle using isIdle. It dims once
        /// the idle time reaches the current plan's monitorIdleTime, and restores the saved
        /// brightness on the first tick that reports zero idle time.
        /// </summary>
        private void OnBrightnessMonitor(object sender, EventArgs e)
        {
            //win7
            if (CommonInfo.OSVersion != WinVersion.Win7)
            {
                DebugLogger.WriteLine("[ERROR]This function does not support the current OS!");
                return;
            }
            PowerSchemeForWin7.PowerPlanSettings settings = new PowerSchemeForWin7.PowerPlanSettings();

            //获取xml中的Brightness 
            GetPowerPlanSettings(currentPlan, ref settings);
            // A zero idle time switches dimming off for this plan, so the tick does nothing.
            if (settings.monitorIdleTime == TimeSpan.Zero)
                return;
            // An idle time of 0 or less means input has just happened, and this branch acts only
            // if the screen was dimmed. The saved level is restored only if the brightness still
            // equals the idle level, so a level the user set while idle is kept; isIdle is cleared
            // in both cases.
            if (SystemProf.GetIdleTime() <= 0 && isIdle)
            {
                int curBrightness = -1;
                if (ReadMonitorBrightness(ref curBrightness))
                {
                    if (curBrightness == settings.idleBrightness)
                    {
                        AdjustMonitorBrightness(noIdleBrightness);
                    }

                }

                isIdle = false;

                return;
            }

            // Example: a monitorIdleTime of 2 minutes gives 120 seconds. At 90 seconds idle,
            // remainTime is 30 and nothing happens; at 120 seconds it is 0, so the screen dims
            // once.
            int remainTime = (int)settings.monitorIdleTime.TotalSeconds - SystemProf.GetIdleTime();
            if (remainTime <= 0 && !isIdle)
            {
                // The current level is saved before dimming so that it can be restored. If the
                // read fails, noIdleBrightness keeps its earlier value.
                ReadMonitorBrightness(ref noIdleBrightness);
                AdjustMonitorBrightness(settings.idleBrightness);
                isIdle = true;
            }

        }

       
       
        /// <summary>
        /// Reads the brightness of the first physical monitor behind the primary display, stores
        /// min and max in the fields, and returns the current value through curBrightness. It
        /// returns false on any failed call or exception.
        /// </summary>
        private bool ReadMonitorBrightness(ref int curBrightness)
        {





            IntPtr hmonitor;
            uint physical_monitor_count =0;
            IntPtr ptrPhysical_monitor_array = IntPtr.Zero;
            bool succeeded = false;
            try
            {
                // With a zero window handle, flag 1 (MONITOR_DEFAULTTOPRIMARY in Win32) returns
                // the primary display.
                hmonitor = MonitorProf.MonitorFromWindow(IntPtr.Zero, 1);
                succeeded = MonitorProf.GetNumberOfPhysicalMonitorsFromHMONITOR(hmonitor, ref physical_monitor_count);
                if (!succeeded)
                {
                    return false;
                }
                // Room is allocated for at least one PHYSICAL_MONITOR, so the read below stays
                // inside the buffer. Example: a count of 2 allocates two structs, and a count of 0
                // allocates one.
                ptrPhysical_monitor_array = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(PHYSICAL_MONITOR)) * (int)Math.Max(physical_monitor_count, 1u));
                succeeded = MonitorProf.GetPhysicalMonitorsFromHMONITOR(hmonitor, physical_monitor_count, ptrPhysical_monitor_array);
                if (!succeeded)
                {
                    return false;
                }
                uint maxBright = 0, minBright = 0, currentBright = 0;
                // Only the first physical monitor in the array is used, even when there are
                // several.
                PHYSICAL_MONITOR physicalMonitor = (PHYSICAL_MONITOR)Marshal.PtrToStructure(ptrPhysical_monitor_array, typeof(PHYSICAL_MONITOR));
                //short_brightness  
                succeeded = MonitorProf.GetMonitorBrightness(physicalMonitor.hPhysicalMonitor, ref minBright, ref currentBright, ref maxBright);
                // The physical monitor handles are released before the brightness result is
                // checked, so they are closed whether or not that call succeeded.
                MonitorProf.DestroyPhysicalMonitors(physical_monitor_count, ptrPhysical_monitor_array);
                if (!succeeded)
                {
                    return false;
                }
                this.maxBrightness = (int)maxBright; //存储
                this.minBrightness = (int)minBright; //存储
                curBrightness = (int)currentBright;

                return true;
            }
            catch
            {
                DebugLogger.WriteLine("[ERROR]Failed to read monitor brightness!");
                return false;
            }
            finally
            {
                // This runs on every path, including the early returns. FreeCoTaskMem with
                // IntPtr.Zero does nothing, which covers a failure before the allocation.
                Marshal.FreeCoTaskMem(ptrPhysical_monitor_array);
            }
        }
        #endregion
        #region load&save working file
        /// <summary>
        /// Loads the predefined XML into predefinedSchemeList by position.
        /// </summary>
        public bool LoadPredefinedScheme()
        {
            return LoadPowerScheme(predefinedSchemeFileName, ref predefinedSchemeList);
        }


        /// <summary>
        /// Loads the user XML into userDefinedSchemeList by position; the file must exist, for
        /// example after CreateUserDefinedSchemeFile.
        /// </summary>
        public bool LoadUserDefinedScheme()
        {

            return LoadPowerScheme(userDefinedSchemeFileName, ref userDefinedSchemeList);
        }

        /// <summary>
        /// load specified power scheme from specified xml file
        /// </summary>
        /// <param name="fileName">xml file name</param>
        /// <param name="plan">specified power plan</param>
        /// <param name="scheme">power scheme</param>
        /// <returns>succeed or failed</returns>
        /// 
        private bool LoadPowerScheme(string fileName, PowerPlan plan, ref IPowerScheme scheme)
        {
            // Loads only the first child node whose Type equals plan into scheme. It returns true
            // even when no node matches, leaving scheme unchanged, and returns false if any
            // earlier node has a type that PowerPlan does not define.
            if (!File.Exists(fileName))
            {
                DebugLogger.WriteLine("[ERROR]The file is not existed!");
                return false;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With a null resolver, external DTDs or entities that the file refers to are not
                // fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileName);
                XmlElement root = xmlDoc.DocumentElement;
                // A root element with no children counts as a failure.
                if (root.FirstChild == null)
                {
                    DebugLogger.WriteLine("[ERROR]There is no child node in XmlNode!");
                    return false;
                }
                foreach (XmlNode node in root.ChildNodes)
                {
                    // A missing Type attribute throws NullReferenceException and a non-numeric
                    // value throws FormatException; both are SystemExceptions, so the catch below
                    // turns them into false.
                    int type = int.Parse(node.Attributes["Type"].Value);
                    if (!Enum.IsDefined(typeof(PowerPlan), type))
                    {
                        DebugLogger.WriteLine("[ERROR]This scheme type is undefined!");
                        return false;
                    }

                    PowerPlan schemeType = (PowerPlan)type;
                    if (schemeType.Equals(plan))
                    {
                        if (scheme.Load(node) == false)
                        {
                            return false;
                        }
                        break;
                    }
                }
            }
            catch (SystemException)
            {
                DebugLogger.WriteLine("[ERROR]Failed to load power scheme list!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// load all power scheme from specified xml file
        /// </summary>
        /// <param name="fileName">xml file name</param>
        /// <param name="schemeList">power scheme list</param>
        /// <returns>succeed or failed</returns>
        /// 
        private bool LoadPowerScheme(string fileName, ref IPowerScheme[] schemeList)
        {
            // Loads each child node, in document order, into the next array slot, so the first
            // node goes to [0]. Example: six nodes into the five-slot array throw
            // IndexOutOfRangeException on the sixth, which the catch turns into false, and slots
            // already loaded keep their new data.
            if (!File.Exists(fileName))
            {
                DebugLogger.WriteLine("[ERROR]The file is not existed!");
                return false;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileName);
                XmlElement root = xmlDoc.DocumentElement;
                if (root.FirstChild == null)
                {
                    DebugLogger.WriteLine("[ERROR]There is no child node in XmlNode!");
                    return false;
                }
                int index = 0;
                foreach (XmlNode node in root.ChildNodes)
                {
                    int type = int.Parse(node.Attributes["Type"].Value);
                    if (!Enum.IsDefined(typeof(PowerPlan), type))
                    {
                        return false;
                    }

                    PowerPlan schemeType = (PowerPlan)type;
                    // Undefined is a defined enum value, but it is still rejected as a scheme
                    // type.
                    if (schemeType.Equals(PowerPlan.Undefined))
                    {
                        return false;
                    }
                    // A false result from Load stops the loop and leaves the remaining slots as
                    // they were.
                    if (schemeList[index++].Load(node) == false)
                    {
                        return false;
                    }

                }
            }
            catch (SystemException)
            {
                DebugLogger.WriteLine("[ERROR]Failed to load power scheme list!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// save all power scheme to specified xml file
        /// </summary>
        /// <returns>succeed or failed</returns>
        /// 
        public bool SaveUserDefinedScheme()
        {
            // Writes each in-memory user scheme into the matching child node by position and saves
            // the file.
            return SavePowerScheme(this.userDefinedSchemeFileName, this.userDefinedSchemeList);
        }
        public bool CreateUserDefinedSchemeFile()
        {
            // Writes a skeleton with one PowerScheme element per predefined entry, then fills it
            // from the same list. The skeleton must come first because SavePowerScheme requires
            // the file to exist.
            if (!this.CreateSchemeFile(this.userDefinedSchemeFileName, this.predefinedSchemeList))
            {
                return false;
            }
            //save predefined scheme                            
            if (!this.SavePowerScheme(this.userDefinedSchemeFileName, this.predefinedSchemeList))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// save specified power scheme to specified xml file
        /// </summary>
        /// <param name="fileName">xml file name</param>
        /// <param name="scheme">power scheme</param>
        /// <returns>succeed or failed</returns>
        /// 
        private bool SavePowerScheme(string fileName, IPowerScheme scheme)
        {
            // Saves scheme into the first child node whose Type matches it. If none matches, the
            // file is rewritten unchanged and the method still returns true.
            if (!File.Exists(fileName))
            {
                DebugLogger.WriteLine("[ERROR]The file is not existed!");
                return false;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileName);
                XmlElement root = xmlDoc.DocumentElement;
                if (root.FirstChild == null)
                {
                    DebugLogger.WriteLine("[ERROR]There is no child node in XmlNode!");
                    return false;
                }
                foreach (XmlNode node in root.ChildNodes)
                {
                    // Unlike loading, the Type is not checked with Enum.IsDefined; a parse failure
                    // or missing attribute is caught below.
                    if (scheme.SchemeType.Equals((PowerPlan)int.Parse(node.Attributes["Type"].Value)))
                    {
                        scheme.Save(node);
                        break;
                    }
                }
                // The whole document is saved, so nodes for other schemes keep what was read from
                // the file.
                xmlDoc.Save(fileName);
            }
            catch (SystemException)
            {
                DebugLogger.WriteLine("[ERROR]Failed to save power scheme list!");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Entry i is saved into child node i. If the file has more nodes than the array, an
        /// IndexOutOfRangeException is caught before the save, leaving the file unchanged. If it
        /// has fewer, the extra entries are not written.
        /// </summary>
        private bool SavePowerScheme(string fileName, IPowerScheme[] schemeList)
        {
            if (!File.Exists(fileName))
            {
                DebugLogger.WriteLine("[ERROR]The file is not existed!");
                return false;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileName);
                XmlElement root = xmlDoc.DocumentElement;
                if (root.FirstChild == null)
                {
                    // Unlike the other checks, this one returns without logging.
                    return false;
                }
                int index = 0;
                foreach (XmlNode node in root.ChildNodes)
                {
                    schemeList[index++].Save(node);
                }
                xmlDoc.Save(fileName);
            }
            catch (SystemException)
            {
                DebugLogger.WriteLine("[ERROR]Failed to save power scheme list!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// create power scheme file
        /// </summary>
        /// <param name="fileName">xml file name</param>
        /// <param name="schemeList"></param>
        /// <returns>succeed or failed</returns>
        ///
        private bool CreateSchemeFile(string fileName, IPowerScheme[] schemeList)
        {
            // The directory is created outside the try, so an exception from creating it reaches
            // the caller.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration declaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
                xmlDoc.AppendChild(declaration);
                XmlElement root = xmlDoc.CreateElement("root");
                xmlDoc.AppendChild(root);
                foreach (IPowerScheme scheme in schemeList)
                {
                    XmlElement tmpNode = xmlDoc.CreateElement("PowerScheme");
                    // Each element starts with an empty Type attribute, and the scheme is handed
                    // the document and the element to fill in.
                    tmpNode.SetAttribute("Type", string.Empty);
                    root.AppendChild(tmpNode);
                    scheme.CreateXmlElement(ref xmlDoc, ref tmpNode);
                }
                // Save overwrites any existing file of that name.
                xmlDoc.Save(fileName);
            }
            catch (SystemException)
            {
                DebugLogger.WriteLine("[ERROR]Failed to create scheme file!");
                return false;
            }
            return true;
        }
        #region configfile
        /// <summary>
        /// load the config file
        /// </summary>
        /// <returns>succeed or failed</returns>
        /// 
        public bool LoadConfigFile()
        {
            if (!File.Exists(configFileName))
            {
                DebugLogger.WriteLine("[ERROR]The file is not existed!");
                return false;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(configFileName);
                XmlElement root = xmlDoc.DocumentElement;
                // A root element with no children counts as a failure, as in the scheme loaders.
                if (root.FirstChild == null)
                {
                    return false;
                }
                //load current power scheme
                currentPlan = (PowerPlan)int.Parse(root.SelectSingleNode("CurrentPlan").InnerText.Trim());

                //load power button action
                bool hibernateOnPowerButton = bool.Parse(root.SelectSingleNode("PowerButtonAction").InnerText);
                // CurrentPlan is parsed and cast without a range check, and it is already assigned
                // if the next parse fails. bool.Parse accepts the "True" or "False" written by
                // SaveConfigFile in any case; the empty element from CreateConfigFile throws
                // FormatException, which is caught and returns false.
                if (hibernateOnPowerButton)
                {
                    // A stored hibernate choice is pushed back to the system. SetPowerButtonAction
                    // also rewrites the config with the plan just loaded, and ApplyScheme then
                    // activates that plan. A stored false leaves the system and the field as they
                    // are.
                    if (!SetPowerButtonAction(true))
                    {
                        DebugLogger.WriteLine("[ERROR]Failed to load config file!");
                        return false;
                    }
                    if (!ApplyScheme())
                    {
                        DebugLogger.WriteLine("[ERROR]Failed to load config file!");
                        return false;
                    }
                    powerButtonAction = true;
                }
            }
            catch (SystemException)
            {
                DebugLogger.WriteLine("[ERROR]Failed to load config file!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// save the config file
        /// </summary>
        /// <returns>succeed or failed</returns>
        public bool SaveConfigFile()
        {
            // The file must already exist, for example from CreateConfigFile.
            if (!File.Exists(configFileName))
            {
                DebugLogger.WriteLine("[ERROR]The file is not existed!");
                return false;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(configFileName);
                XmlElement root = xmlDoc.DocumentElement;
                if (root.FirstChild == null)
                {
                    return false;
                }
                // The plan is written as its integer value and the button choice as bool.ToString,
                // which matches what LoadConfigFile parses.
                root.SelectSingleNode("CurrentPlan").InnerText = ((int)currentPlan).ToString();
                root.SelectSingleNode("PowerButtonAction").InnerText = PowerButtonAction.ToString();
                xmlDoc.Save(configFileName);
            }
            catch (SystemException)
            {
                DebugLogger.WriteLine("[ERROR]Failed to save config file!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// create config file
        /// </summary>
        /// <returns>succeed or failed</returns>
        /// 
        public bool CreateConfigFile()
        {
            // Writes a config file whose two elements are empty; LoadConfigFile fails on it until
            // SaveConfigFile has filled them.
            if (!Directory.Exists(Path.GetDirectoryName(configFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(configFileName));
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc = new XmlDocument();
                XmlDeclaration declaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", String.Empty);
                xmlDoc.AppendChild(declaration);
                XmlElement root = xmlDoc.CreateElement("root");
                xmlDoc.AppendChild(root);
                XmlElement tmpNode = xmlDoc.CreateElement("CurrentPlan");
                root.AppendChild(tmpNode);
                tmpNode = xmlDoc.CreateElement("PowerButtonAction");
                root.AppendChild(tmpNode);
                xmlDoc.Save(configFileName);
            }
            catch (SystemException)
            {
                DebugLogger.WriteLine("[ERROR]Failed to create config file!");
                return false;
            }
            return true;
        }
        #endregion
        #endregion
        #region apply
        /// <summary>
        /// apply the user defined power scheme
        /// </summary>
        /// <returns>succeed or failed</returns>
        /// 
        public bool ApplyScheme()
        {

            // Applies only the first user scheme whose type equals currentPlan and returns its
            // result; it returns false when no scheme matches.
            foreach (IPowerScheme scheme in userDefinedSchemeList)
            {
                if (scheme.SchemeType.Equals(currentPlan))
                {
                    if (scheme.Apply())
                    {

                        return true;
                    }
                    else
                    {

                        return false;
                    }
                }
            }

            return false;
        }
        #endregion
        #region verify
        /// <summary>
        /// For each user scheme, creates it in the system if it is missing, runs
        /// ReadRequirePassword, then writes it. It stops at the first failure, and schemes already
        /// handled stay written.
        /// </summary>
        private bool CreatePowerSchemes()
        {
            foreach (IPowerScheme scheme in userDefinedSchemeList)
            {
                if (!scheme.Exists())
                {
                    if (!scheme.Create())
                    {
                        return false;
                    }
                }
                scheme.ReadRequirePassword();
                if (!scheme.Write())
                {
                    return false;
                }
            }
            return true;
        }
        /// write all power scheme to the system
        /// <returns>succeed or failed</returns>
        private bool WritePowerSchemes()
        {
            // Writes every user scheme to the system in array order and stops at the first
            // failure; earlier schemes remain written.
            foreach (IPowerScheme scheme in userDefinedSchemeList)
            {
                if (!scheme.Write())
                {
                    return false;
                }
            }
            return true;
        }
        /// check the power schemes

        public bool VerifyPowerSchemes()
        {
            //create power scheme
            if (!CreatePowerSchemes())
            {
                // If any scheme fails to be created or written, the XML file is not saved.
                return false;
            }
            //save power scheme
            if (!SavePowerScheme(this.userDefinedSchemeFileName, this.userDefinedSchemeList))
            {
                return false;
            }
            return true;
        }
        #endregion
        #region get & set PowerPlanSetting
        /// <summary>
        /// The cast requires the XP scheme type; on Win7 it throws InvalidCastException, which the
        /// catch turns into false. When no scheme matches, settings is left unchanged and the
        /// method returns false.
        /// </summary>
        public bool GetPowerPlanSettings(PowerPlan plan, ref PowerSchemeForWinXP.PowerPlanSettings settings)
        {
            try
            {
                foreach (IPowerScheme scheme in userDefinedSchemeList)
                {
                    if (plan.Equals(scheme.SchemeType))
                    {
                        settings = ((PowerSchemeForWinXP.PowerScheme)scheme).PlanSettings;
                        return true;
                    }
                }
            }
            catch (SystemException)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// The brightness timer uses this overload for currentPlan; on XP the cast fails and the
        /// method returns false.
        /// </summary>
        public bool GetPowerPlanSettings(PowerPlan plan, ref PowerSchemeForWin7.PowerPlanSettings settings)
        {
            try
            {
                foreach (IPowerScheme scheme in userDefinedSchemeList)
                {
                    if (plan.Equals(scheme.SchemeType))
                    {
                        settings = ((PowerSchemeForWin7.PowerScheme)scheme).PlanSettings;
                        return true;
                    }
                }
            }
            catch (SystemException)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Changes only a matching scheme whose EnableEdit is true; otherwise it returns false
        /// without changing anything. The steps run in order: in-memory update, then system write,
        /// then XML save. A failed Write leaves the memory changed but the file untouched.
        /// </summary>
        public bool SetPowerPlanSettings(PowerPlan plan, PowerSchemeForWinXP.PowerPlanSettings settings)
        {
            try
            {
                foreach (IPowerScheme scheme in userDefinedSchemeList)
                {
                    if ((plan.Equals(scheme.SchemeType)) && (scheme.EnableEdit))
                    {
                        //重新设定PlanSetting
                        ((PowerSchemeForWinXP.PowerScheme)scheme).PlanSettings = settings;
                        //api设置power scheme
                        if (!scheme.Write())
                        {
                            return false;
                        }
                        //save xml 
                        if (!SavePowerScheme(this.userDefinedSchemeFileName, scheme))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            catch (SystemException)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Unlike the XP overload, this one does not check EnableEdit. It updates memory, writes to
        /// the system, reapplies if the plan is the current one, then saves the XML.
        /// </summary>
        public bool SetPowerPlanSettings(PowerPlan plan, PowerSchemeForWin7.PowerPlanSettings settings)
        {
            try
            {
                foreach (IPowerScheme scheme in userDefinedSchemeList)
                {
                    if (plan.Equals(scheme.SchemeType))
                    {
                        //重新设定PlanSetting
                        ((PowerSchemeForWin7.PowerScheme)scheme).PlanSettings = settings;
                        //api设置power scheme
                        if (!scheme.Write())
                        {
                            return false;
                        }
                        // Windows puts new settings of the active scheme into effect only when the
                        // scheme is made active again.
                        if (plan.Equals(currentPlan) && !scheme.Apply())
                        {
                            return false;
                        }
                        //save xml 
                        if (!SavePowerScheme(this.userDefinedSchemeFileName, scheme))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            catch (SystemException)
            {
                return false;
            }
            return false;
        }
        #endregion
        #region hibernate
        /// <summary>
        /// get system supportness of hibernate
        /// </summary>
        /// <returns>true or false</returns>
        public bool HibernateEnabled()
        {
            // On any OS other than XP or Win7, hibernate is reported as unavailable.
            switch (CommonInfo.OSVersion)
            {
                case WinVersion.Win7:
                    return PowerSchemeForWin7.PwrMgmtFunc.HibernateEnabled();
                case WinVersion.WinXP:
                    return PowerSchemeForWinXP.PwrMgmtFunc.HibernateEnabled();
                default:
                    return false;
            }
        }

        /// <summary>
        /// enable hibernate
        /// </summary>
        /// <param name="isHibernate">true or false</param>
        /// <returns>succeed or failed</returns>
        /// 
        public bool SetPowerButtonAction(bool isHibernate)
        {
            // On XP a single global power-button action is set. On Win7 the action is set
            // separately for each user scheme by its GUID.
            if (CommonInfo.OSVersion.Equals(WinVersion.WinXP))
            {
                PowerSchemeForWinXP.Win32.POWER_ACTION pwrButtonAction = PowerSchemeForWinXP.Win32.POWER_ACTION.PowerActionShutdownOff;
                if (isHibernate)
                {
                    pwrButtonAction = PowerSchemeForWinXP.Win32.POWER_ACTION.PowerActionHibernate;
                }
                if (!PowerSchemeForWinXP.PwrMgmtFunc.SetPowerButtonAction(pwrButtonAction))
                {
                    return false;
                }
            }
            else if (CommonInfo.OSVersion.Equals(WinVersion.Win7))
            {
                PowerSchemeForWin7.Win32.POWER_BUTTON_ACTION pwrButtonAction = PowerSchemeForWin7.Win32.POWER_BUTTON_ACTION.PowerButtonActionShutdown;
                if (isHibernate)
                {
                    pwrButtonAction = PowerSchemeForWin7.Win32.POWER_BUTTON_ACTION.PowerButtonActionHibernate;
                }
                // Every user scheme gets the same action. The first failure returns false, leaving
                // the schemes already changed as they are and the field and config untouched.
                foreach (IPowerScheme scheme in userDefinedSchemeList)
                {
                    Guid guid = ((Valravia.PowerManagement.PowerSchemeForWin7.PowerScheme)scheme).SchemeId;
                    if (!PowerSchemeForWin7.PwrMgmtFunc.SetPowerButtonAction(guid, pwrButtonAction))
                    {
                        return false;
                    }
                }
            }
            else
            {
                DebugLogger.WriteLine("[ERROR]Failed to set power button action!");
                return false;
            }
            // The field changes only after the system calls succeed. Saving needs an existing
            // config file, and if saving fails the field keeps the new value while the method
            // returns false.
            powerButtonAction = isHibernate;
            if (!SaveConfigFile())
            {
                DebugLogger.WriteLine("[ERROR]Failed to set power button action!");
                return false;
            }
            return true;
        }
        public bool GetPowerPolices()
        {
            // Reads the XP global and per-scheme policies into local structures; the method
            // returns true whatever that call reports.
            PowerSchemeForWinXP.Win32.GLOBAL_POWER_POLICY globalPowerPolicy = default(PowerSchemeForWinXP.Win32.GLOBAL_POWER_POLICY);
            PowerSchemeForWinXP.Win32.POWER_POLICY powerPolicy = default(PowerSchemeForWinXP.Win32.POWER_POLICY);
            PowerSchemeForWinXP.Win32.PowrProf.GetCurrentPowerPolicies(ref globalPowerPolicy, ref powerPolicy);
            return true;
        }

        #endregion

        #region brightness

        /// <summary>
        /// Sets the first physical monitor of the primary display, using the same handle steps as
        /// ReadMonitorBrightness. The value is cast to uint in the default unchecked context, so -1
        /// becomes 4294967295; the usable range is the one reported as MinBrightness to
        /// MaxBirghtness.
        /// </summary>
        public bool AdjustMonitorBrightness(int brightness)
        {



            IntPtr hmonitor;
            uint physical_monitor_count = 0;
            IntPtr ptrPhysical_monitor_array = IntPtr.Zero;  //指向PHYSICAL_MONITOR[]的指针
            try
            {
                hmonitor = MonitorProf.MonitorFromWindow(IntPtr.Zero, 1);
                bool succeeded1 = MonitorProf.GetNumberOfPhysicalMonitorsFromHMONITOR(hmonitor, ref physical_monitor_count);
                if (!succeeded1)
                {
                    return false;
                }
                // At least one struct is allocated even when the reported count is 0, so the read
                // below stays inside the buffer.
                ptrPhysical_monitor_array = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(PHYSICAL_MONITOR)) * (int)Math.Max(physical_monitor_count, 1u));
                bool succeeded2 = MonitorProf.GetPhysicalMonitorsFromHMONITOR(hmonitor, physical_monitor_count, ptrPhysical_monitor_array);
                if (!succeeded2)
                {
                    return false;
                }
                PHYSICAL_MONITOR pm = (PHYSICAL_MONITOR)Marshal.PtrToStructure(ptrPhysical_monitor_array, typeof(PHYSICAL_MONITOR));
                bool succeeded3 = MonitorProf.SetMonitorBrightness(pm.hPhysicalMonitor, (uint)brightness);
                // The handles are released before the brightness result is checked, so they are
                // closed on both outcomes.
                MonitorProf.DestroyPhysicalMonitors(physical_monitor_count, ptrPhysical_monitor_array);
                if (!succeeded3)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                DebugLogger.WriteLine("[ERROR]Failed to set monitor brightness!");
                return false;
            }
            finally
            {
                // Frees the buffer on every path; a zero pointer left by an early failure is a
                // no-op.
                Marshal.FreeCoTaskMem(ptrPhysical_monitor_array);
            }

        }
        #endregion

        #region restore
        /// <summary>
        /// restore the default power scheme
        /// </summary>
        /// 
        public void RestoreDefaultPlan()
        {
            // The system default is activated first: scheme index 0 on XP and the balanced scheme
            // GUID on Win7. On any other OS the method logs and returns without touching
            // currentPlan or the list.
            switch(CommonInfo.OSVersion)
            {
                case WinVersion.WinXP:
                    PowerSchemeForWinXP.PwrMgmtFunc.SetCurrentScheme(0);
                    break;
                case WinVersion.Win7:
                    PowerSchemeForWin7.PwrMgmtFunc.SetCurrentScheme(PowerSchemeForWin7.Win32.PowrProf.SCHEME_BALANCED);
                    break;
                default:
                    DebugLogger.WriteLine("[ERROR]This function does not support the current OS!");
                    return;
            }
            //将涉及到的power scheme删掉
            currentPlan = PowerPlan.Undefined;
            // Deletes each scheme whose type differs from currentPlan, which is now Undefined. The
            // objects stay in the array; only Delete is called on them.
            for (int i = 0; i < userDefinedSchemeList.Length; i++)
            {
                if(userDefinedSchemeList[i].SchemeType != currentPlan)
                {
                    userDefinedSchemeList[i].Delete();
                }
            }
            
        }

        #endregion
    }//class
}//namespace
