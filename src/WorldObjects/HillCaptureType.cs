/*
 * Three hill capture states; NotBeingCaptured is zero and so the default.
 */
namespace InsaneGame4.WorldObjects
{
    public enum HillCaptureType { NotBeingCaptured, BeingCaptured, TooManyPlayers }
}
