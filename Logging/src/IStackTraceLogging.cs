/*
 * Contract that the static SendStackTrace methods drive: set Exception and CustomProperties, build
 * the report with CreateStackTraceInfo, then send it with PostStackTrace.
 */
using System;
using System.Collections.Generic;

namespace Logging
{
    public interface IStackTraceLogging
    {
        void CreateStackTraceInfo(string errorMessage, string stackTrace, string type);
        bool PostStackTrace();
        Exception Exception
        {
            get;
            set;
        }
        Dictionary<string, string> CustomProperties
        {
            get;
            set;
        }
    }
}
