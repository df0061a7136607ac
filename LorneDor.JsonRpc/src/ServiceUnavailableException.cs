/*
 * Exception subtype adding no members; its constructors pass message and inner exception straight
 * to Exception.
 */
using System;

namespace LorneDor.JsonRpc
{
	public class ServiceUnavailableException : Exception
	{
		public ServiceUnavailableException() { }
		public ServiceUnavailableException(string message) : base(message) { }
		public ServiceUnavailableException(string message, Exception inner) : base(message, inner) { }
	}
}
