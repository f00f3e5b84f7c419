/*
 * Adapts an NLog logger to the add-in's ILogger interface, passing messages straight through and
 * turning exceptions into text. A BaseClientException is written through its AsString, any other
 * exception through ToString. EnterFunction returns a disposable tracer that writes to a separate
 * logger named "Tracer_" plus the wrapped logger's name. A using block around a call logs an
 * indented entry line, and disposal logs the matching exit line with an optional result.
 */
using ClientTypes;
using Outlook2016AddIn.Helpers;
using System;

namespace Outlook2016AddIn.Utils
{
    class LoggerWrap : ILogger
    {
        private NLog.ILogger logger;
        
        public LoggerWrap(NLog.ILogger logger)
        {
            this.logger = logger;
        }

        void ILogger.Error(string message, params object[] args)
        {
            logger.Error(message, args);
        }

        void ILogger.Error(Exception ex)
        {
            if (ex is BaseClientException)
                logger.Error("Exception:" + (ex as BaseClientException).AsString());
            else
                logger.Error("Exception:" + ex.ToString());
        }

        void ILogger.Error(Exception ex, string message)
        {
            // The caller's message goes in parentheses before the exception text, for example
            // "Exception(save):" followed by the details.
            if (ex is BaseClientException)
                logger.Error("Exception(" + message + "):" + (ex as BaseClientException).AsString());
            else
                logger.Error("Exception(" + message + "):" + ex.ToString());
        }

        void ILogger.Warn(string message, params object[] args)
        {
            logger.Warn(message, args);
        }

        void ILogger.Info(string message, params object[] args)
        {
            logger.Info(message, args);
        }

        void ILogger.Debug(string message, params object[] args)
        {
            logger.Debug(message, args);
        }

        void ILogger.Trace(string message, params object[] args)
        {
            logger.Trace(message, args);
        }

        IDisposable ILogger.EnterFunction(string name)
        {
            var traceLogger = new LoggerWrap(NLog.LogManager.GetLogger("Tracer_" + logger.Name));
            return new EnterFunctionTracer(traceLogger, name);
        }

        IDisposable ILogger.EnterFunction(string name, Func<string> getResult)
        {
            var traceLogger = new LoggerWrap(NLog.LogManager.GetLogger("Tracer_" + logger.Name));
            return new EnterFunctionTracer(traceLogger, name, getResult);
        }

        class EnterFunctionTracer : IDisposable
        {
            /// <summary>
            /// Nesting depth shared by all tracers; it sets the tab indent, and a value of zero
            /// marks the start of a new top-level operation.
            /// </summary>
            static int enterCount;

            private LoggerWrap logger;
            private string name;
            private Func<string> getResult;

            public EnterFunctionTracer(LoggerWrap logger, string name) : this(logger, name, null) { }

            public EnterFunctionTracer(LoggerWrap logger, string name, Func<string> getResult)
            {
                this.logger = logger;
                this.name = name;
                this.getResult = getResult;

                // Only the outermost call writes the banner, because nested calls see a nonzero
                // depth.
                if (enterCount == 0)
                    ((ILogger)logger).Info($"---------------- Start new operation ({DateTime.Now:s}) ------------");

                ((ILogger)logger).Trace(new string('\t', enterCount) + " >> " + name);
                // The depth is raised after the entry line, so a call at depth 2 is written with
                // two tabs and its children with three.
                enterCount++;
            }

            void IDisposable.Dispose()
            {
                string resultString = name;
                // getResult runs at disposal, so it reports the value at exit, for example "Load
                // => 3".
                if (getResult != null)
                    resultString += " => " + getResult();

                // Lowering the depth before writing gives the exit line the same indent as its
                // matching entry line.
                enterCount--;
                ((ILogger)logger).Trace(new string('\t', enterCount) + " << " + resultString);
            }
        }
    }
}
