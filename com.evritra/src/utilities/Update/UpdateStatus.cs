/*
 * Pairs a Status with a message, and groups one such pair for application updates and one for
 * language updates.
 */
namespace com.evritra.utilities.Update
{
    public class UdpateStatusDetails
    {
        public Status Status { get; set; }
        public string Message { get; set; }
    }

    public class ApplicationUpdateStatus
    {
        public UdpateStatusDetails AutoUpdateDetails { get; set; }
        public UdpateStatusDetails LanguageUpdateDetails { get; set; }
    }
}
