/*
 * Result of a menu value increment: no increment, a valid one, or an invalid one.
 */
namespace InsaneGame4.Menu
{
    public enum IncrementChange { NoIncrement, Valid, Invalid }
}
