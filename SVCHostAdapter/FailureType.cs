/*
 * Classifies error replies: Dispatcher uses DataCenter for service refusals and HostAdapter for
 * exceptions.
 */
namespace SVCHostAdapter
{
    public enum FailureType
    {
        DataCenter = 0,
        HostAdapter = 1,
        ExternalHost = 2,
    }
}
