/*
 * Declares a one-method contract through which implementing classes supply a string to callers.
 */
namespace Narcotics
{
    public interface IBaseUrl
    {
        string Get();
    }
}
