/*
 * Holds one battery reading prepared for the battery view: charge percentage, cycle count, design
 * and full-charge capacity, and a default cycle budget that ParseDefaultBatteryCycles derives from
 * the manufacturer text.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery.UI
{
    public class BatteryCapacity
    {
        public int Percentage
        {
            get;
            set;
        }

        public int Time
        {
            get;
            set;
        }

        public string TimePeriod
        {
            get;
            set;
        }

        public int CycleCount
        {
            get;
            set;
        }

        public int OriginalCapacity
        {
            get;
            set;
        }

        public int CurrentCapacity
        {
            get;
            set;
        }

        public int DefaultBatteryCycles
        {
            get;
            set;
        }

        public override string ToString()
        {
            return "{Percentage:" + Percentage + "; Time:" + Time + "; TimePeriod:" + TimePeriod + "; CycleCount:" + CycleCount +
                    "; OriginalCapacity:" + OriginalCapacity + "; CurrentCapacity:" + CurrentCapacity + ";}";
        }

        public static int ParseDefaultBatteryCycles(string manufacturer)
        {
            // Returns 1000 only when the trimmed text is exactly six characters long and the first
            // untrimmed character is "3" or "8". For example, "312345" gives 1000, while "A12345"
            // or "38" give 300. A null manufacturer throws.
            if (manufacturer.Trim().Length == 6)
            {
                if (manufacturer.Substring(0, 1).Equals("3") || manufacturer.Substring(0, 1).Equals("8"))
                {
                    return 1000;
                }
            }

            return 300;
        }
    }
}
