/*
 * An Exception type with a parameterless constructor and one that passes a message to the base
 * class.
 */
using System;
namespace NorneFen.Exceptions
{
    public class ServerErrorException : Exception
    {
        public ServerErrorException()
        { }

        public ServerErrorException(string message) : base(message)
        {}
    }
}
