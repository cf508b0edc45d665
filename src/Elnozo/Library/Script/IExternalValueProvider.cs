/*
 * Declares a named portal that checks, reads and writes values by name.
 */
namespace Elnozo.Library.Script
{
    public interface IExternalValueProvider : IRuntimePortal
    {
        bool Contains(string name);
        object GetAvailable(string name);
        void SetAvailable(string name, object value);
    }
}
