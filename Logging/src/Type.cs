/*
 * Holds the exception type name for a crash report; inside the Logging namespace it is used in
 * place of System.Type.
 */
using System;

namespace Logging {
    public class Type {
        public string Name { get; set; }
    }
} 
