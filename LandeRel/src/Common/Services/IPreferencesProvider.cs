/*
 * Reads and writes string preferences by key with defaults, plus boolean reads.
 */
namespace LandeRel.Common.Services
{
    public interface IPreferencesProvider
    {
        string Get(string key, string defaultValue = "");
        void Set(string key, string value);
        bool GetBoolean(string key, bool defaultValue);
    }
}
