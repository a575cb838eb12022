/*
 * Provides a logger factory whose loggers write each message as one timestamped line to the
 * console and to debug output. The factory is a singleton, adding providers is not supported and
 * disposing it does nothing.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;

namespace Garretor.Logging
{
    /// <summary>
    /// 日志工厂：日志写到控制台和调试输出。
    /// </summary>
    public class LoggerFactory : ILoggerFactory
    {
        public static LoggerFactory Instance { get; } = new LoggerFactory();

        public ILogger CreateLogger(string categoryName)
        {
            return new Logger(categoryName);
        }

        public void AddProvider(ILoggerProvider provider)
        {
            // Any caller that tries to add a provider gets an exception, so output always goes to
            // the console and debug output only.
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }

        private class Logger : ILogger
        {
            private readonly string _category;

            public Logger(string category)
            {
                _category = category;
            }

            public IDisposable? BeginScope<TState>(TState state)
            {
                // Scopes are not supported, and a using block over the returned null is harmless.
                return null;
            }

            public bool IsEnabled(LogLevel logLevel)
            {
                // Every level except None counts as enabled. Log itself does not filter, so
                // callers that skip the IsEnabled check are written out too.
                return logLevel != LogLevel.None;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
            {
                // The time is local, with milliseconds, for example "2024-… 08:30:01.250 [Error]
                // Category: message". The text comes from the caller's formatter.
                var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {_category}: {formatter(state, exception)}";
                if (exception != null)
                {
                    // The full exception text, including its stack trace, follows on new lines.
                    line += Environment.NewLine + exception;
                }
                Console.WriteLine(line);
                Debug.WriteLine(line);
            }
        }
    }
}
