namespace DeliveryReport.Services
{
    public class HioposAuthException : Exception
    {
        public HioposAuthException(string message) : base(message) { }
        public HioposAuthException(string message, Exception inner) : base(message, inner) { }
    }

    public class HioposNetworkException : Exception
    {
        /// <summary>
        /// With no cause given, InnerException stays null, which the base Exception constructor
        /// accepts.
        /// </summary>
        public HioposNetworkException(string message, Exception? inner = null) : base(message, inner) { }
    }
}
