/*
 * Declares the name shared by value providers and function executors.
 */
namespace Elnozo.Library.Script
{
    public interface IRuntimePortal
    {
        string Name { get; }

    }
}
