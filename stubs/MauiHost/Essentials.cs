// Stand-in for the Windows platform's Essentials: Preferences and SecureStorage in JSON files of the
// host's data folder, Clipboard in memory, Launcher/Browser print the address, FilePicker takes the
// paths given with `file PATH`. MAUI's Essentials start-up service plugs them in (Host.Start).
using System.Text.Json;

namespace MauiHost;

static class Essentials
{
    public static Dictionary<Type, object> Create(Host host)
    {
        Directory.CreateDirectory(host.DataDir);
        var links = new Links(host);
        return new()
        {
            [typeof(IPreferences)] = new FileStore(Path.Combine(host.DataDir, "preferences.json")),
            [typeof(ISecureStorage)] = new FileStore(Path.Combine(host.DataDir, "securestorage.json")),
            [typeof(IClipboard)] = new MemoryClipboard(),
            [typeof(ILauncher)] = links,
            [typeof(IBrowser)] = links,
            [typeof(IFilePicker)] = links,
        };
    }
}

sealed class FileStore(string file) : IPreferences, ISecureStorage
{
    readonly Dictionary<string, string> values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();
    static string K(string key, string shared) => (shared ?? "") + "/" + key;
    void Save() => File.WriteAllText(file, JsonSerializer.Serialize(values));
    public bool ContainsKey(string key, string sharedName = null) => values.ContainsKey(K(key, sharedName));
    public void Remove(string key, string sharedName = null) { values.Remove(K(key, sharedName)); Save(); }
    public void Clear(string sharedName = null) { foreach (var k in values.Keys.Where(k => k.StartsWith(K("", sharedName))).ToList()) values.Remove(k); Save(); }
    /// <summary>
    /// Any value System.Text.Json can serialize is kept, unlike MAUI's Preferences, which throws
    /// NotSupportedException for types outside its fixed set.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null) { values[K(key, sharedName)] = JsonSerializer.Serialize(value); Save(); }
    public T Get<T>(string key, T defaultValue, string sharedName = null) =>
        values.TryGetValue(K(key, sharedName), out var v) ? JsonSerializer.Deserialize<T>(v) : defaultValue;
    public Task<string> GetAsync(string key) => Task.FromResult(Get<string>(key, null));
    /// <summary>
    /// The value goes unencrypted into the JSON file, unlike MAUI's SecureStorage, which protects
    /// it with the platform's encryption.
    /// </summary>
    public Task SetAsync(string key, string value) { Set(key, value); return Task.CompletedTask; }
    public bool Remove(string key) { var had = ContainsKey(key); Remove(key, null); return had; }
    public void RemoveAll() => Clear();
}

sealed class MemoryClipboard : IClipboard
{
    string text;
    public bool HasText => !string.IsNullOrEmpty(text);
    public event EventHandler<EventArgs> ClipboardContentChanged;
    public Task SetTextAsync(string t) { text = t; ClipboardContentChanged?.Invoke(this, EventArgs.Empty); return Task.CompletedTask; }
    public Task<string> GetTextAsync() => Task.FromResult(text);
}

sealed class Links(Host host) : ILauncher, IBrowser, IFilePicker
{
    Task<bool> Open(string what) { host.Print("LAUNCH " + what); return Task.FromResult(true); }
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) => Open(uri.ToString());
    public Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File.FullPath);
    public Task<bool> TryOpenAsync(Uri uri) => Open(uri.ToString());
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Open(uri.ToString());
    /// <summary>
    /// PickOptions and its file types are ignored here, unlike MAUI's FilePicker, which limits the
    /// choice to them.
    /// </summary>
    public Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult(PickMultiple(1).FirstOrDefault());
    public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null) => Task.FromResult(PickMultiple(int.MaxValue));
    IEnumerable<FileResult> PickMultiple(int n)
    {
        var files = new List<FileResult>();
        while (files.Count < n && host.Files.Count > 0) files.Add(new FileResult(host.Files.Dequeue()));
        host.Print("FILEPICKER " + (files.Count == 0 ? "cancelled" : string.Join("; ", files.Select(f => f.FullPath))));
        return files;
    }
}
