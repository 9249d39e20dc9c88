using System;

namespace TELVINIA.Utils
{
    /// <summary>
    /// Thrown by ExpressionEvaluator for an expression it cannot parse, e.g. a ')' without its '('.
    /// </summary>
    [Serializable]
    public class ExpressionException : Exception
    {
        public ExpressionException(string message) : base(message)
        {
        }

        public ExpressionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
