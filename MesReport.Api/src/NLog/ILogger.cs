/*
 * Declares a minimal internal logging contract with one method that takes error text.
 */
namespace NLog
{
    [System.Obsolete]
    internal interface ILogger
    {
        [System.Obsolete]
        void Error(string text);
    }
}
