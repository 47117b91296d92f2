/*
 * Exception whose constructors forward the message and inner exception to Exception unchanged;
 * only ToString differs.
 */
using System;

namespace com.evritra.writeanywhere
{
    internal class MissingAppConfigException : Exception
    {
        public MissingAppConfigException()
        {
        }

        public MissingAppConfigException(string message)
            : base(message)
        {
        }

        public MissingAppConfigException(string message, Exception ex)
            : base(message, ex)
        {
        }

        public override string ToString()
        {
            // Puts a fixed notice before the base text, which still carries the type, message and
            // stack trace.
            return "---> There is no Application Configuration for the key provided. \r\n --->" + base.ToString();
        }
    }
}
