/*
 * Enumerates error kinds; None is zero, so an unset value means None.
 */
namespace UpgradeTasks
{
    public enum ErrorType
    {
        None = 0,

        // Errors
        ConfigFileError,
    }
}
