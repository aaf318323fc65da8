/*
 * Custom exception type, built with or without a message, so these errors can be caught apart from
 * others.
 */
using System;

namespace belreren.M3U
{
    public class M3UException : Exception
    {
        public M3UException()
        { }

        public M3UException(string message)
            : base(message)
        { }
    }
}
