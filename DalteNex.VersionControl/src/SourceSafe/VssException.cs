/*
 * An exception that carries an inner cause but prints only its message.
 */
using System;

namespace DalteNex.VersionControl.SourceSafe
{
	public class VssException : Exception
    {
        public VssException(string message, Exception inner) : base(message, inner)
        {
            
        }

        public override string ToString()
        {
            // Omits the type name, stack trace and inner exception that the base ToString adds.
            return Message;
        }
	}
}
