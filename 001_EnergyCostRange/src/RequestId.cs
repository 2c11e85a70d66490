
namespace EnergyCostRange
{
    /// <summary>
    /// The kinds of request a Request slot can hold; zero means none is pending.
    /// </summary>
    public enum RequestId : int
    {
        None = 0
    }
}
