using System.Runtime.Serialization;

namespace EnergyCostRange.GbsApi.DataContracts
{
    /// <summary>
    /// The simulation service's status of one run.
    /// </summary>
    [DataContract]
    public class RunStatus
    {
        [DataMember]
        public string status { get; set; }

        [DataMember]
        public int currentStep { get; set; }

        [DataMember]
        public int totalSteps { get; set; }
    }

    /// <summary>
    /// The simulation service's reply naming a run; runId is 0 when there is none.
    /// </summary>
    [DataContract]
    public class RunIdResponse
    {
        [DataMember]
        public int runId { get; set; }
    }
}
