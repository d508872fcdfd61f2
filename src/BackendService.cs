// BackendCaller queues calls per service; nothing calls it yet, so no service is named.
public enum BackendService
{
}
