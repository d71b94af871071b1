namespace Mp3Reviewer.Tests;

/// <summary>
/// A folder under the system temp path for one test, deleted with everything in it on Dispose.
/// </summary>
public sealed class TempFolder : IDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("mp3reviewer-").FullName;

    public string PathOf(params string[] parts) => Path.Combine(new[] { Root }.Concat(parts).ToArray());

    public string File(string relativePath, string content = "mp3")
    {
        var path = Path.GetFullPath(PathOf(relativePath));
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        System.IO.File.WriteAllText(path, content);
        return path;
    }

    public string Dir(string relativePath) => Directory.CreateDirectory(PathOf(relativePath)).FullName;

    public void Dispose() => Directory.Delete(Root, recursive: true);
}
