namespace CADImport.Security.Exceptions
{
    using System;

    /// <summary>
    /// The floating licence server cannot be reached, or it answered outside the protocol.
    /// </summary>
    public class FloatingLicenseException : Exception
    {
        public FloatingLicenseException(string message)
            : base(message)
        {
        }

        public FloatingLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
