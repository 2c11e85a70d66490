namespace ThresholdResults.Properties
{
    /// <summary>
    /// Part of the code names the resource class Properties.Resources; the strings live in
    /// ThresholdResults.Resources, whose static members this name reaches.
    /// </summary>
    class Resources : ThresholdResults.Resources { }
}
