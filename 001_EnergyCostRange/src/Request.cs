/*
 * Stores one pending request id atomically: Make overwrites it, and Take returns it and resets it
 * to zero.
 */
namespace EnergyCostRange
{
    public class Request
    {
        private int m_request;

        public RequestId Take()
        {
            return (RequestId) System.Threading.Interlocked.Exchange(ref m_request, 0);
        }

        public void Make(RequestId request)
        {
            System.Threading.Interlocked.Exchange(ref m_request, (int) request);
        }
    }
}
