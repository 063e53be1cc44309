/*
 * An Exception type that only passes its message on to the base class.
 */
using System;
namespace NorneFen.Exceptions
{
    public class ClientErrorException : Exception
    {
        public ClientErrorException(string message) : base(message)
        {}
    }
}
