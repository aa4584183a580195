/*
 * Exception type with only a parameterless constructor, so it carries no message.
 */
using System;

namespace TelemetryViewer.Managers
{
    [Serializable]
    class CaptureTimeoutException : Exception
    {
        public CaptureTimeoutException() : base() { }
    }
}
