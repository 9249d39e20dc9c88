using System;

namespace TELVINIA.Utils.Web
{
    /// <summary>
    /// Thrown by HeurekaOvereno.Send when the order report cannot be sent or the service refuses it.
    /// </summary>
    [Serializable]
    public class HeurekaOverenoException : Exception
    {
        public HeurekaOverenoException(string message)
            : base(message)
        {
        }

        public HeurekaOverenoException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
