/*
 * Copies each writable public property value from source to target by reflection on the static
 * type T. Only properties typed exactly ICommand are skipped, and reference values are shared, not
 * cloned.
 */
using System.Windows.Input;
namespace telbevo.Helpers;

public static class ModelHelper
{
    public static void CopyProperties<T>(T source, T target) where T : class
    {
        var commonProperties = typeof(T).GetProperties().Where(x => x.PropertyType != typeof(ICommand));
        foreach (var pi in commonProperties)
        {
            if(pi.CanWrite)
                pi.SetValue(target, pi.GetValue(source));
        }
    }
}
