/*
 * BCReaderService throws this when starting or stopping the port fails, with the original error
 * kept as the inner exception.
 */
using System;

namespace BCReaderLib
{
    public class BCReaderException : Exception
    {
        public BCReaderException(string message)
            :base(message)
        {
        }

        public BCReaderException(string message, Exception innerExp)
            : base(message, innerExp)
        {

        }
    }
}
