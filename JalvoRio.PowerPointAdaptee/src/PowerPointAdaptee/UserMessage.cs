namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// A notice for the user: the error code picks the help text that the web app shows.
    /// </summary>
    public class UserMessage
    {
        public string errorCode { get; set; }
        public string message { get; set; }

        public UserMessage(string errorCode, string message = "")
        {
            this.errorCode = errorCode;
            this.message = message;
        }
    }
}
