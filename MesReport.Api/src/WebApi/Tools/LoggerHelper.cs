/*
 * Sends error entries to Apewer's default logger, tagged with a sender name fixed at construction.
 */
using Apewer;

namespace Warehouse.WebApi.Tools
{
    public class LoggerHelper
    {
        private string _sender;
        private Logger _logger;

        public LoggerHelper(string name)
        {
            _sender = name;
            _logger = Logger.Default;
        }

        public void AddTraceLog(string message)
        {
        }

        public void AddErrorLog(System.Exception ex, string message)
        {
            // The stored sender name, the message and the exception all go to the logger's Error
            // call.
            _logger.Error(_sender, message, ex);
        }
    }
}
