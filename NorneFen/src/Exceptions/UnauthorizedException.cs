/*
 * Internal Exception type with only a parameterless constructor, so it carries the default
 * Exception message.
 */
using System;
namespace NorneFen.Exceptions
{
    class UnauthorizedException:Exception
    {
        public UnauthorizedException()
        { }
    }
}
