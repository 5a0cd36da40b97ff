namespace Valravia.PowerManagement
{
    /// <summary>
    /// One month of the statistics: the hours spent on each plan and what they mean in carbon.
    /// The plans' draws in watts are given at construction, in the order Game, Web, Media,
    /// Office, UserDefine.
    /// </summary>
    public class AvgPowerConsumption
    {
        /// <summary>Kilograms of CO2 emitted for each kWh drawn.</summary>
        public const double CarbonEmissionFactor = 0.785;

        /// <summary>Kilograms of CO2 that one tree takes up.</summary>
        public const double CarbonPerTree = 18.3;

        private int consumptionGame;
        private int consumptionWeb;
        private int consumptionMedia;
        private int consumptionOffice;
        private int consumptionUserDefined;

        public int Year { get; set; }
        public int Month { get; set; }
        public double HoursGame { get; set; }
        public double HoursWeb { get; set; }
        public double HoursMedia { get; set; }
        public double HoursOffice { get; set; }
        public double HoursUserDefined { get; set; }

        public AvgPowerConsumption(int consumptionGame, int consumptionWeb, int consumptionMedia, int consumptionOffice, int consumptionUserDefined)
        {
            this.consumptionGame = consumptionGame;
            this.consumptionWeb = consumptionWeb;
            this.consumptionMedia = consumptionMedia;
            this.consumptionOffice = consumptionOffice;
            this.consumptionUserDefined = consumptionUserDefined;
        }

        public AvgPowerConsumption(AvgPowerConsumption other)
            : this(other.consumptionGame, other.consumptionWeb, other.consumptionMedia, other.consumptionOffice, other.consumptionUserDefined)
        {
            Init(other.Year, other.Month, other.HoursGame, other.HoursWeb, other.HoursMedia, other.HoursOffice, other.HoursUserDefined);
        }

        public void Init(int year, int month, double hoursGame, double hoursWeb, double hoursMedia, double hoursOffice, double hoursUserDefined)
        {
            Year = year;
            Month = month;
            HoursGame = hoursGame;
            HoursWeb = hoursWeb;
            HoursMedia = hoursMedia;
            HoursOffice = hoursOffice;
            HoursUserDefined = hoursUserDefined;
        }

        private double TotalHours
        {
            get { return HoursGame + HoursWeb + HoursMedia + HoursOffice + HoursUserDefined; }
        }

        /// <summary>kWh drawn in the month.</summary>
        private double EnergyUsed
        {
            get
            {
                return (HoursGame * consumptionGame + HoursWeb * consumptionWeb + HoursMedia * consumptionMedia
                    + HoursOffice * consumptionOffice + HoursUserDefined * consumptionUserDefined) / 1000;
            }
        }

        /// <summary>Kilograms of CO2 for the energy drawn in the month.</summary>
        public double CarbonEmissions
        {
            get { return EnergyUsed * CarbonEmissionFactor; }
        }

        /// <summary>Kilograms of CO2 saved against the same hours on the Game plan.</summary>
        public double CarbonEmissionsReduced
        {
            get { return (TotalHours * consumptionGame / 1000 - EnergyUsed) * CarbonEmissionFactor; }
        }

        public int TreeCount
        {
            get { return (int)(CarbonEmissionsReduced / CarbonPerTree); }
        }

        public double gamePlanRatio { get { return Ratio(HoursGame); } }
        public double webPlanRatio { get { return Ratio(HoursWeb); } }
        public double mediaPlanRatio { get { return Ratio(HoursMedia); } }
        public double officePlanRatio { get { return Ratio(HoursOffice); } }
        public double userDefinedPlanRatio { get { return Ratio(HoursUserDefined); } }

        private double Ratio(double hours)
        {
            double total = TotalHours;
            return total > 0 ? hours / total * 100 : 0;
        }
    }
}
