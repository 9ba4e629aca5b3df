/*
 * One queued email: subject, HTML body and recipient addresses.
 */
namespace WelvaZa.EnviroCom.Common {
    public class EmailMessage {
        public string Subject { get; set; }
        public string Message { get; set; }
        public string[] EmailTo { get; set; }
    }
}
