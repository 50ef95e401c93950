/*
 * Writes errors to standard error; the exception overload puts the exception's string form on a
 * new line after the message.
 */
using System;

namespace ALBELOR.Logging
{
    /// <summary>
    /// Writes errors to standard error.
    /// </summary>
    public static class Log
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine(message);
        }

        public static void Error(Exception exception, string message)
        {
            Error($"{message}{Environment.NewLine}{exception}");
        }
    }
}
