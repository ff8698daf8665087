namespace ELBELIA.Devices.HM800
{
    /// <summary>Raised when the named pipe of the CAN-IO service cannot be read.</summary>
    public class NamedPipeReadFailureException : HM800MessageProviderException
    {
        public NamedPipeReadFailureException(string message)
            : base(message)
        {
        }
    }
}
