/*
 * Declares running a command string in bash, returning an int and output text.
 */
namespace Unity.Licensing.Platform
{
    public interface ICmdService
    {
        int RunInBash(string cmd, out string output);
    }
}
