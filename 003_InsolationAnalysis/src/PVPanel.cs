/*
 * Holds one solar panel's name, efficiency, area and cost per watt, and derives per-watt,
 * per-square-meter and per-panel costs from them; each per-area figure scales efficiency by 1000
 * and each per-panel figure multiplies that by the area.
 */
namespace InsolationAnalysis
{
    public class PVPanel
    {
        private string m_Name;
        private double m_PercentEfficiency;
        private double m_Area;
        private double m_CostPerWatt;
        /// <summary>
        /// Fixed installation cost added to every panel's own cost per watt.
        /// </summary>
        private const double InstallationCostPerWatt = 2.1;

        public PVPanel(string name, double percEff, double area, double cost)
        {
            m_Name = name;
            m_PercentEfficiency = percEff;
            m_Area = area;
            m_CostPerWatt = cost;
        }
        public string Name { get { return m_Name; } }

        public double PercentEfficiency { get { return m_PercentEfficiency; } }

        public double Area { get { return m_Area; } }

        public double CostPerWatt { get { return m_CostPerWatt; } }

        public double InstalledCostPerWatt { get { return m_CostPerWatt + InstallationCostPerWatt; } }


        public double PanelCostPerSquareMeter
        {
            // For efficiency 0.15 and cost 3.0: 0.15 * 3.0 * 1000 = 450.
            get { return m_PercentEfficiency * m_CostPerWatt * 1000; }
        }
        public double PanelCostPerPanel
        {
            get { return m_Area * PanelCostPerSquareMeter; }
        }
        public double InstalledCostPerSquareMeter
        {
            // Installation share only: 0.15 * 2.1 * 1000 = 315.
            get { return m_PercentEfficiency * InstallationCostPerWatt * 1000; }
        }

        public double InstalledCostPerAreaSquareMeter
        {
            // Panel plus installation: (3.0 + 2.1) * 0.15 * 1000 = 765.
            get { return InstalledCostPerWatt * m_PercentEfficiency * 1000; }
        }

        public double InstalledCostPerPanel
        {
            // With area 1.6: 765 * 1.6 = 1224.
            get { return InstalledCostPerAreaSquareMeter * m_Area; }
        }
    }
}
