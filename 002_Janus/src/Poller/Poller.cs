namespace Janus.Poller
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class Poller
    {
        public const int PRIORITY_LOW = -1;
        public const int PRIORITY_HIGH = 1;
    }
}
