/*
 * Result base whose static factories create an instance of the derived type T and set only its
 * Error text from localized resource strings.
 */
using LandeRel.Resources;

namespace LandeRel.Common.Models
{
    public class BaseResult<T> where T : BaseResult<T>, new()
    {
        public string Error { get; private set; }

        internal static T GenericError()
        {
            return new T
            {
                Error = Strings.GenericErrorText
            };
        }

        internal static T ConnectionError()
        {
            return new T
            {
                Error = Strings.ConnectionError
            };
        }
    }
}
