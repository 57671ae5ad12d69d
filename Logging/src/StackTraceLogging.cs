/*
 * Builds a StackTraceInfo crash report, from an exception or from loose strings, and posts it
 * through an IStackTraceSendLog. The static SendStackTrace overloads set Exception and
 * CustomProperties, then call CreateStackTraceInfo and PostStackTrace. Report details come from an
 * IStackTraceLoggingData, and both helpers are passed into the constructor so they can be
 * replaced. Inner exceptions are flattened into numbered custom properties.
 */
using System;
using System.Collections.Generic;

namespace Logging
{
    public class StackTraceLogging : IStackTraceLogging
    {

        /// <summary>
        /// First number used in inner-exception keys, so the first inner exception is stored as
        /// InnerException-Message1.
        /// </summary>
        private const int INTERNALEXCEPTIONSTARTCOUNT = 1;

        private Exception _exception;
        private StackTraceInfo _stacktraceInfo;
        private IStackTraceLoggingData _dataObject;
        private IStackTraceSendLog _comObject;

        /// <summary>
        /// Starts empty, so a report without custom properties still carries a dictionary for
        /// CreateCustomProperties to add to.
        /// </summary>
        private Dictionary<string, string> _customProperties = new Dictionary<string, string>();

        public static bool SendStackTrace(Exception e)
        {
            return SendStackTrace(e, new StackTraceLogging(new StackTraceLoggingData(), new StackTraceSendLog()));
        }

        public static bool SendStackTrace(Exception e, IStackTraceLogging logger)
        {
            // Passing e lets its inner exceptions be added. No custom properties are given. The
            // three-string overload passes a null exception, so its reports carry no
            // inner-exception keys.
            return SendStackTrace(e.GetType().ToString(), e.Message, e.StackTrace, null, e, logger);
        }

        public static bool SendStackTrace(string type, string errorMessage, string stackTrace, Dictionary<string, string> customProperties)
        {
            return SendStackTrace(type, errorMessage, stackTrace, customProperties, null, new StackTraceLogging(new StackTraceLoggingData(), new StackTraceSendLog()));
        }

        public static bool SendStackTrace(string type, string errorMessage, string stackTrace, Dictionary<string, string> customProperties, Exception e, IStackTraceLogging logger)
        {
            // Order matters: Exception and CustomProperties must be set before
            // CreateStackTraceInfo reads them, and the report must exist before it is posted.
            logger.Exception = e;
            logger.CustomProperties = customProperties;
            logger.CreateStackTraceInfo(errorMessage, stackTrace, type);
            return logger.PostStackTrace();
        }

        public StackTraceLogging(IStackTraceLoggingData data, IStackTraceSendLog comObject) {
            _dataObject = data;
            _comObject = comObject;
        }

        /// <summary>
        /// Each call replaces the previous report, and its custom properties are the same
        /// dictionary instance that was set, with inner-exception entries added.
        /// </summary>
        public void CreateStackTraceInfo(string errorMessage, string stackTrace, string type)
        {
            _stacktraceInfo = new StackTraceInfo();
            _stacktraceInfo.Customer = CreateCustomer();
            _stacktraceInfo.ProductBuild = CreateProductBuild();
            _stacktraceInfo.Type = CreateType(type);
            _stacktraceInfo.Modules = CreateModuleList();
            _stacktraceInfo.ErrorMessage = errorMessage;
            _stacktraceInfo.Stacktrace = stackTrace;
            _stacktraceInfo.CustomProperties = CreateCustomProperties();
            _stacktraceInfo.User = _dataObject.GetUser();
        }

        private List<string> CreateModuleList()
        {
            return _dataObject.GetModuleList();
        }

        private ProductBuild CreateProductBuild()
        {
            return new ProductBuild()
            {
                Name = "PosHardware",
                Version = _dataObject.GetProductVersion()
            };
        }

        private Customer CreateCustomer()
        {
            return new Customer()
            {
                LicenseNumber = _dataObject.GetLicenseNumber(),
                Name = _dataObject.GetCustomerName()
            };
        }

        private Type CreateType(string type)
        {
            return new Type() { Name = type };
        }

        public Dictionary<string, string> CustomProperties
        {
            get
            {
                return _customProperties;
            }
            set
            {
                // Null starts a new, empty dictionary, so nothing from an earlier report is sent
                // again. A non-null dictionary is kept by reference, so the caller's own dictionary
                // receives the inner-exception entries.
                _customProperties = value ?? new Dictionary<string, string>();
            }
        }

        private Dictionary<string, string> CreateCustomProperties()
        {
            AddInnerExceptionToCustomProperties(_exception, INTERNALEXCEPTIONSTARTCOUNT);
            return _customProperties;
        }

        /// <summary>
        /// Walks down the InnerException chain. For example, A wrapping B wrapping C adds Message1
        /// and StackTrace1 for B, then Message2 and StackTrace2 for C. A key that is already present
        /// is overwritten.
        /// </summary>
        private void AddInnerExceptionToCustomProperties(Exception e, int count)
        {
            if (e != null && e.InnerException != null)
            {
                _customProperties["InnerException-StackTrace" + count] = e.InnerException.StackTrace;
                _customProperties["InnerException-Message" + count] = e.InnerException.Message;
                AddInnerExceptionToCustomProperties(e.InnerException, count + 1);
            }
        }

        public Exception Exception
        {
            get
            {
              return _exception;
            }
            set
            {
                _exception = value;
            }
        }

        public bool PostStackTrace()
        {
            // Sends the report built by the last CreateStackTraceInfo; before any such call it
            // passes null.
            return _comObject.PostStackTrace(_stacktraceInfo);
        }
    }
}
