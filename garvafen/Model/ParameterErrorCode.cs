/*
 * Error codes that the command line writes to a receiver's .error file. The values are the ones
 * the program also writes as plain numbers: 0 no error, -3 locked by the moderator, -4 maximum
 * reached, -6 not connected; -8 is the code of its own for a receiver already connected.
 */
namespace garvafen.Model
{
    public enum ParameterErrorCode
    {
        NOERROR = 0,
        Locked = -3,
        CurrentlyConnectedToMaximumDevices = -4,
        NotConnectedToSpecifiedDevice = -6,
        YouAreAlreadyConnectedToTheSpecifiedDevice = -8
    }
}
