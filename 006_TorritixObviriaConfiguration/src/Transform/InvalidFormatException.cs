/*
 * Thrown when imported data does not match the handler tree, such as an unknown scope or property
 * name.
 */
using System;

namespace Torritix.Obviria.Configuration.Transform
{
	public sealed class InvalidFormatException : ConfigurationException
	{
		public InvalidFormatException() { }
		public InvalidFormatException(string message) : base(message) { }
		public InvalidFormatException(string message, Exception innerException) : base(message, innerException) { }
	}
}
