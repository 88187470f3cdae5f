// Stand-in for Z.ExtensionMethods (not served by NuGet): the string extensions this program calls, in the
// global namespace.
using System;

public static class ZStringExtensions
{
    public static string[] Split(this string value, string separator, StringSplitOptions options = StringSplitOptions.None)
        => value.Split(new[] { separator }, options);

    public static string ReplaceByEmpty(this string value, params string[] values)
    {
        foreach (var item in values)
            value = value.Replace(item, "");
        return value;
    }

    public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
}
