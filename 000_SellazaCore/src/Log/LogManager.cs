/*
 * GetLog makes a new logger on each call that keeps only the type's short name, so types with the
 * same name in different namespaces share a prefix; every level goes through one Write.
 */
using System;

namespace Sellaza.Log;

/// <summary>
/// Hands out loggers that write each entry, with its level and the owning type's name, to
/// System.Diagnostics.Trace.
/// </summary>
public static class LogManager
{
    public static ILog GetLog(Type type)
    {
        return new TraceLog(type.Name);
    }

    private class TraceLog : ILog
    {
        private readonly string _name;

        public TraceLog(string name)
        {
            _name = name;
        }

        public void Trace(string message) => Write("TRACE", message);
        public void Debug(string message) => Write("DEBUG", message);
        public void Info(string message) => Write("INFO", message);
        public void Error(string message) => Write("ERROR", message);
        public void Warn(string message) => Write("WARN", message);
        /// <summary>
        /// The exception's ToString, with its stack trace, follows a colon in the same entry.
        /// </summary>
        public void Warn(string message, Exception exception) => Write("WARN", $"{message}: {exception}");

        private void Write(string level, string message)
        {
            // For example, Info("up") on a logger for type Foo writes INFO Foo: up.
            System.Diagnostics.Trace.WriteLine($"{level} {_name}: {message}");
        }
    }
}
