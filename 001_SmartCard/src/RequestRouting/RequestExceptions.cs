using System;

namespace RequestRouting
{
    /// <summary>
    /// The origin of a request is neither known nor allowed; HttpServer answers 403.
    /// </summary>
    public class DisallowedOriginException : Exception
    {
        /// <summary>
        /// The raw origin is echoed in the message.
        /// </summary>
        public DisallowedOriginException(string origin)
            : base("Origin not allowed: " + origin)
        {
        }
    }

    /// <summary>
    /// A request whose shape the router refuses; HttpServer answers 400.
    /// </summary>
    public class BadRequestException : Exception
    {
        public BadRequestException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A body that does not parse; HttpServer answers 400.
    /// </summary>
    public class InvalidInputException : Exception
    {
        /// <summary>
        /// innerException must not be null: its Message is read while the base message is built.
        /// </summary>
        public InvalidInputException(Exception innerException)
            : base("The request body could not be read: " + innerException.Message, innerException)
        {
        }
    }

    /// <summary>
    /// A catch for any of these subclasses must come before a catch for BadRequestException, or it
    /// never runs.
    /// </summary>
    public class MissingUrlException : BadRequestException
    {
        public MissingUrlException() : base("The request has no URL") { }
    }

    public class NonLocalRequestException : BadRequestException
    {
        public NonLocalRequestException() : base("Only secure connections are allowed") { }
    }

    public class InvalidRequestException : BadRequestException
    {
        public InvalidRequestException() : base("The request is not from the local host") { }
    }

    public class MalformedPathException : BadRequestException
    {
        public MalformedPathException() : base("The request path has too few segments") { }
    }

    public class UnsupportedVersionException : BadRequestException
    {
        /// <summary>
        /// The rejected segment is echoed back in the message.
        /// </summary>
        public UnsupportedVersionException(string segment) : base("Unsupported path segment: " + segment) { }
    }

    public class UnknownEndpointException : BadRequestException
    {
        public UnknownEndpointException(string segment) : base("Unknown route: " + segment) { }
    }

    public class MethodNotAllowedException : BadRequestException
    {
        public MethodNotAllowedException(string method) : base("Method not allowed: " + method) { }
    }

    public class AuthenticationRequiredException : BadRequestException
    {
        public AuthenticationRequiredException() : base("The route needs a request body") { }
    }
}
