// Stand-in for Easy Save 3: keys kept as key=value lines in SaveFile.es3 in the working directory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

public static class ES3
{
    /// <summary>
    /// Relative to the working directory; Easy Save 3 keeps its default file under
    /// Application.persistentDataPath.
    /// </summary>
    const string path = "SaveFile.es3";

    static Dictionary<string, string> Read() =>
        File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();

    public static void Save<T>(string key, T value)
    {
        var keys = Read();
        keys[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        File.WriteAllLines(path, keys.Select(p => p.Key + "=" + p.Value));
    }

    public static T Load<T>(string key) => (T)Convert.ChangeType(Read()[key], typeof(T), CultureInfo.InvariantCulture);

    public static bool KeyExists(string key) => Read().ContainsKey(key);
}
