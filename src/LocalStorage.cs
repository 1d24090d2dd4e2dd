/*
 * Calls browser local storage through JS interop, using get, set and delete functions on a
 * blazorLocalStorage JavaScript object. Each method returns the interop task without awaiting it,
 * so callers must await it themselves.
 */
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace MapMyTime.Classes
{
    public static class LocalStorage
    {
        /// <summary>
        /// T is the type that the JavaScript result is deserialized into.
        /// </summary>
        public static ValueTask<T> GetAsync<T>(IJSRuntime jsRuntime, string key)
        {
            return jsRuntime.InvokeAsync<T>("blazorLocalStorage.get", key);
        }
        public static ValueTask<object> SetAsync(IJSRuntime jsRuntime, string key, object value)
        {
            return jsRuntime.InvokeAsync<object>("blazorLocalStorage.set", key, value);
        }
        public static ValueTask<object> DeleteAsync(IJSRuntime jsRuntime, string key)
        {
            return jsRuntime.InvokeAsync<object>("blazorLocalStorage.delete", key);
        }
    }
}
