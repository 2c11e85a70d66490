using System.Collections.Generic;
using System.Linq;

namespace ThresholdResults
{
    /// <summary>
    /// Utilities to handle RaaS source strings and simulation inputs
    /// </summary>
    public class RaaSUtil
    {
        /// <summary>
        /// Dictionary to display SkyModel values as well as mapping 
        /// </summary>
        public static readonly Dictionary<string, string> SkyModelMap;

        /// <summary>
        /// Initializes the static member SkyModelMap 
        /// </summary>
        static RaaSUtil()
        {
            // Keys are resource strings. If two of them resolve to the same text, Add throws and
            // the class fails to initialize with TypeInitializationException.
            SkyModelMap = new Dictionary<string, string>(6);
            SkyModelMap.Add(Properties.Resources.SkyModelPerez, Properties.Resources.SkyModelPerezDisplay);
            SkyModelMap.Add(Properties.Resources.SkyModelCIEIntermediate, Properties.Resources.SkyModelCIEIntermediateDisplay);
            SkyModelMap.Add(Properties.Resources.SkyModelCIEClear, Properties.Resources.SkyModelCIEClearDisplay);
            SkyModelMap.Add(Properties.Resources.SkyModelCIEUniform, Properties.Resources.SkyModelCIEUniformDisplay);
            SkyModelMap.Add(Properties.Resources.SkyModelDaylightFactor, Properties.Resources.SkyModelDaylightFactorDisplay);
        }

        /// <summary>
        /// Gets the list of displayable strings for SkyModel
        /// </summary>
        /// <returns>The list of displayable strings for SkyModel</returns>
        public static List<string> GetSkyModelStringsForDisplay()
        {
            // The set drops repeated display texts, so two sky models sharing one text appear
            // once. ToList order is not guaranteed to follow insertion.
            HashSet<string> skyModels = new HashSet<string>();
            foreach (KeyValuePair<string, string> pair in SkyModelMap)
            {
                skyModels.Add(pair.Value);
            }
            return skyModels.ToList();
        }

        /// <summary>
        /// Gets the SkyModel enum string value corresponding to the input display string
        /// </summary>
        /// <param name="skyModelDisplayString">Display string representation of an SkyModel entry</param>
        /// <returns>SkyModel enum string value corresponding to the input display string. 
        /// SkyModel.Perez is returned if skyModelDisplayString is not a valid display value.</returns>
        public static string GetSkyModelForRaaS(string skyModelDisplayString)
        {
            // Text that matches no entry yields the Perez RaaS value.
            string retVal = Properties.Resources.SkyModelPerez;
            if (SkyModelMap.ContainsValue(skyModelDisplayString))
            {
                foreach (KeyValuePair<string, string> pair in SkyModelMap)
                {
                    // CompareTo is culture-sensitive; the first key whose display text compares
                    // equal is returned.
                    if (pair.Value.CompareTo(skyModelDisplayString) == 0)
                    {
                        retVal = pair.Key;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets the displayable SkyModel string corresponding to the input RaaS string
        /// </summary>
        /// <param name="skyModelRaaSString">RaaS string representation of an SkyModel entry</param>
        /// <returns>SkyModel display string value corresponding to the input RaaS string. 
        /// SkyModel Perez is returned if skyModelRaaSString is not a valid display value.</returns>
        public static string GetSkyModelForDisplay(string skyModelRaaSString)
        {
            string retVal = Properties.Resources.SkyModelPerezDisplay;
            // ContainsKey throws ArgumentNullException on null, so callers must pass a string.
            // Unknown keys give the Perez display text.
            if (SkyModelMap.ContainsKey(skyModelRaaSString))
            {
                retVal = SkyModelMap[skyModelRaaSString];
            }
            return retVal;
        }
    }
}
