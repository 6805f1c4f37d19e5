// Stands in for the browser's local storage as reached through IJSRuntime: localStorage.setItem,
// getItem and removeItem on a string dictionary, as a browser does. Compiled into the example and
// the tests, where no browser hands in an IJSRuntime.
using Microsoft.JSInterop;

namespace ModuleRepository.Stubs;

public class LocalStorageJSRuntime : IJSRuntime
{
    private readonly Dictionary<string, string> _items = new();

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args)
    {
        switch (identifier)
        {
            case "localStorage.setItem":
                _items[(string)args![0]!] = (string)args[1]!;
                return default;
            case "localStorage.getItem":
                return ValueTask.FromResult((TValue)(object?)_items.GetValueOrDefault((string)args![0]!)!);
            case "localStorage.removeItem":
                _items.Remove((string)args![0]!);
                return default;
            default:
                throw new JSException($"'{identifier}' is not a local storage function.");
        }
    }

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) =>
        InvokeAsync<TValue>(identifier, args);
}
