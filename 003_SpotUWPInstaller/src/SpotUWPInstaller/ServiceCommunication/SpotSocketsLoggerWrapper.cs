/*
 * Adapts the socket layer's structured logger onto IFileLogger. Only the Error overloads write
 * anything: they write the template text as an error entry, and the exception and property values
 * are not written. Debug, Information and Warning calls are discarded.
 */
using InstallersCommonClasses;
using Spot.Sockets;
using System;

namespace SpotUWPInstaller.ServiceCommunication
{
    public class SpotSocketsLoggerWrapper : ISpotSocketsLogger
    {
        private readonly IFileLogger _logger;
        /// <summary>
        /// Leaves _logger null. The Error overloads call it directly, so only the other constructor
        /// gives a wrapper that can record errors.
        /// </summary>
        public SpotSocketsLoggerWrapper() { }

        public SpotSocketsLoggerWrapper(IFileLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Debug output is dropped at every arity.
        /// </summary>
        public void Debug(string messageTemplate) { }

        public void Debug<T>(string messageTemplate, T propertyValue) { }

        public void Debug<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) { }

        public void Error(string messageTemplate)
        {
            _logger.WriteLog(messageTemplate, true);
        }

        /// <summary>
        /// The exception is not written. Error(ex, "Send failed") records just "Send failed" with
        /// the error flag.
        /// </summary>
        public void Error(Exception exception, string messageTemplate)
        {
            _logger.WriteLog(messageTemplate, true);
        }

        public void Error<T>(string messageTemplate, T propertyValue)
        {
            _logger.WriteLog(messageTemplate, true);
        }

        public void Error<T>(Exception exception, string messageTemplate, T propertyValue)
        {
            _logger.WriteLog(messageTemplate, true);
        }
        /// <summary>
        /// TSource is ignored. The result is a new wrapper that writes to the same file logger.
        /// </summary>
        public ISpotSocketsLogger ForContext<TSource>() => new SpotSocketsLoggerWrapper(_logger);

        /// <summary>
        /// Information and all Warning overloads are no-ops.
        /// </summary>
        public void Information(string messageTemplate) { }

        public void Warning(string messageTemplate) { }

        public void Warning<T>(string messageTemplate, T propertyValue) { }

        public void Warning<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2) { }

        public void Warning(Exception exception, string messageTemplate) { }

    }
}
