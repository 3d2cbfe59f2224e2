/*
 * Exception type carrying only a message, with no inner exception.
 */
using System;

namespace Ralbevel.Exceptions
{
    public class MissingComponentException : Exception
    {
        public MissingComponentException(string message)
            : base(message)
        {
        }
    }
}
