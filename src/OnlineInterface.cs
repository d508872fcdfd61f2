namespace Network
{
    // An online service such as Xbox Live; XboxLive.Init starts it. The base does nothing.
    public class OnlineInterface
    {
        public virtual void Start()
        {
        }
    }
}
