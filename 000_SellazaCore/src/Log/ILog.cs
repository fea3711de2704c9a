/*
 * Levelled logging contract; the loggers from LogManager implement it by writing to Trace.
 */
using System;

namespace Sellaza.Log;

public interface ILog
{
    void Trace(string message);
    void Debug(string message);
    void Info(string message);
    void Error(string message);
    void Warn(string message);
    void Warn(string message, Exception exception);
}
