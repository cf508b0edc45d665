/*
 * Exception raised when a named value cannot be found; the message names the value and, in the
 * second form, the provider, printing Null when there is none.
 */
namespace Elnozo.Library.Script
{
    using System;

    public class AvailableNotFoundInProviderException : ApplicationException
    {
        public AvailableNotFoundInProviderException(string name) : base("Logic processor failed to find the availabe [" + name + "]")
        {
        }

        public AvailableNotFoundInProviderException(IExternalValueProvider provider, string name) : base("Logic processor failed to find the availabe [" + name + "] in provider " + ((provider != null) ? provider.Name : "Null"))
        {
        }
    }
}
