/*
 * Product name and version part of a crash report, serialised with StackTraceInfo.
 */
using System;

namespace Logging {
    public class ProductBuild {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
