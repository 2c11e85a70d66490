using System.Collections.Generic;

namespace ThresholdResults
{
   /// <summary>
   /// Utilities to handle analysis source string and enum definitions
   /// </summary>
   public class AnalysisUtil
   {
      /// <summary>
      /// Dictionary used to display AnalysisType values
      /// </summary>
      public static readonly Dictionary<AnalysisType, string> AnalysisTypeDisplayNameMap;

      /// <summary>
      /// Initializes the static member AnalysisTypeDisplayNameMap 
      /// </summary>
      static AnalysisUtil()
      {
         // Keys are distinct enum values, so Add does not throw here. A duplicate key would throw
         // inside this static constructor and make the class unusable through
         // TypeInitializationException.
         AnalysisTypeDisplayNameMap = new Dictionary<AnalysisType, string>();
         AnalysisTypeDisplayNameMap.Add(AnalysisType.Custom, Properties.Resources.AnalysisTypeForDisplayCustom);
         AnalysisTypeDisplayNameMap.Add(AnalysisType.DaylightFactor, Properties.Resources.AnalysisTypeForDisplayDaylightFactor);
         AnalysisTypeDisplayNameMap.Add(AnalysisType.sDAinsight, Properties.Resources.AnalysisTypeForDisplaySDAforInsight);
         AnalysisTypeDisplayNameMap.Add(AnalysisType.LEED2009, Properties.Resources.AnalysisTypeForDisplayLEED2009);
         AnalysisTypeDisplayNameMap.Add(AnalysisType.sDA, Properties.Resources.AnalysisTypeForDisplayLEEDv40o1);
         AnalysisTypeDisplayNameMap.Add(AnalysisType.LEEDv40, Properties.Resources.AnalysisTypeForDisplayLEEDv40o2);
         AnalysisTypeDisplayNameMap.Add(AnalysisType.SolarAccess, Properties.Resources.AnalysisTypeForDisplaySolarAccess);
      }

      /// <summary>
      /// Gets the list of displayable strings for AnalysisType
      /// </summary>
      /// <returns>The list of displayable strings for AnalysisType</returns>
      public static List<string> GetAnalysisTypeStringsForDisplay()
      {
         List<string> retVal = new List<string>();
         // List order follows the dictionary's enumeration, not the order of the enum values.
         foreach (KeyValuePair<AnalysisType, string> pair in AnalysisTypeDisplayNameMap)
         {
            retVal.Add(pair.Value);
         }
         return retVal;
      }

      /// <summary>
      /// Gets the list of displayable strings for AnalysisType (student version)
      /// </summary>
      /// <returns>The list of displayable strings for AnalysisType</returns>
      public static List<string> GetAnalysisTypeStringsForDisplayStudent()
      {
         List<string> retVal = new List<string>();
         foreach (KeyValuePair<AnalysisType, string> pair in AnalysisTypeDisplayNameMap)
         {
            // Don't show the SDA with CIE Overcast for student version
            if (pair.Key != AnalysisType.sDA)
            {
               retVal.Add(pair.Value);
            }
         }
         return retVal;
      }

      /// <summary>
      /// Gets the AnalysisType enum value corresponding to the input display string
      /// </summary>
      /// <param name="analysisTypeDisplayString">Display string representation of an AnalysisType entry</param>
      /// <returns>AnalysisType enum value corresponding to the input display string. 
      /// AnalysisType.Custom is returned if analysisTypeDisplayString is not a valid display value.</returns>
      public static AnalysisType GetAnalysisTypeForString(string analysisTypeDisplayString) 
      {
         // Text that matches no entry falls back to Custom, so a failed lookup looks the same as a
         // real Custom choice.
         AnalysisType retVal = AnalysisType.Custom;
         if (AnalysisTypeDisplayNameMap.ContainsValue(analysisTypeDisplayString))
         {
            foreach (KeyValuePair<AnalysisType, string> pair in AnalysisTypeDisplayNameMap)
            {
               // CompareTo is culture-sensitive while ContainsValue is ordinal. The first entry
               // that compares equal wins, so two types sharing one display text resolve to the
               // earlier entry.
               if (pair.Value.CompareTo(analysisTypeDisplayString) == 0)
               {
                  retVal = pair.Key;
                  break;
               }
            }
         }
         return retVal;
      }
   }

}
