// Stand-in for Easy Save 2's web part (ES2Web): the save server is a folder under the persistent data path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Uploads, downloads and deletes tagged data in a file on the save server named by the URL's `webfilename`.
/// The server is the folder &lt;host and path&gt; under ServerFolder, one JSON file (tag -> value) per
/// webfilename. Each operation finishes at once.
/// </summary>
public class ES2Web
{
    /// <summary>
    /// The save server's folder, which devices (save folders) may share; when unset, es2web under
    /// EngineHost.PersistentDataPath.
    /// </summary>
    public static string ServerFolder;

    private readonly string url;
    private readonly ES2Settings settings;
    private Dictionary<string, JToken> downloaded;
    private string[] filenames;

    /// <summary>
    /// Whether the last operation failed.
    /// </summary>
    public bool isError { get; private set; }
    /// <summary>
    /// Message of the last failure.
    /// </summary>
    public string error { get; private set; }
    /// <summary>
    /// Code of the last failure ("05": the file or tag is not on the server).
    /// </summary>
    public string errorCode { get; private set; }

    public ES2Web(string url, ES2Settings settings)
    {
        this.url = url;
        this.settings = settings;
    }

    /// <summary>
    /// Stores the data under the URL's tag in the URL's webfilename.
    /// </summary>
    public IEnumerator Upload<T>(T data)
    {
        var file = Open(true);
        if (file != null)
        {
            var tags = file.Read() ?? new Dictionary<string, JToken>();
            tags[file.Tag ?? string.Empty] = data == null ? JValue.CreateNull() : JToken.FromObject(data);
            file.Write(tags);
        }
        yield break;
    }

    /// <summary>
    /// Fetches the URL's webfilename: only the URL's tag when it names one, else every tag.
    /// </summary>
    public IEnumerator Download()
    {
        var file = Open(true);
        var tags = file != null ? file.Read() : null;
        if (file != null && tags == null)
            Fail("05", "File " + file.WebFilename + " does not exist on the server.");
        else if (file != null && !string.IsNullOrEmpty(file.Tag) && !tags.ContainsKey(file.Tag))
            Fail("05", "Tag " + file.Tag + " does not exist in " + file.WebFilename + ".");
        else if (file != null)
            downloaded = string.IsNullOrEmpty(file.Tag) ? tags : new Dictionary<string, JToken> { { file.Tag, tags[file.Tag] } };
        yield break;
    }

    /// <summary>
    /// The downloaded value of the tag.
    /// </summary>
    public T Load<T>(string tag)
    {
        JToken value;
        if (downloaded == null)
            throw new InvalidOperationException("ES2Web.Load: nothing downloaded from " + url);
        if (!downloaded.TryGetValue(tag ?? string.Empty, out value))
            throw new KeyNotFoundException("ES2Web.Load: tag " + tag + " not in the data downloaded from " + url);
        return value.ToObject<T>();
    }

    /// <summary>
    /// Deletes the URL's tag, or the whole webfilename when the URL names no tag.
    /// </summary>
    public IEnumerator Delete()
    {
        var file = Open(true);
        var tags = file != null ? file.Read() : null;
        if (file != null && (tags == null || (!string.IsNullOrEmpty(file.Tag) && !tags.Remove(file.Tag))))
            Fail("05", (string.IsNullOrEmpty(file.Tag) ? "File " : "Tag " + file.Tag + " in ") + file.WebFilename + " does not exist on the server.");
        else if (file != null && (string.IsNullOrEmpty(file.Tag) || tags.Count == 0))
            File.Delete(file.Path);
        else if (file != null)
            file.Write(tags);
        yield break;
    }

    /// <summary>
    /// Fetches the names of the files on the server.
    /// </summary>
    public IEnumerator DownloadFilenames()
    {
        var file = Open(false);
        if (file != null)
        {
            filenames = Directory.Exists(file.Folder) ? Directory.GetFiles(file.Folder) : new string[0];
            for (int i = 0; i < filenames.Length; i++)
                filenames[i] = Path.GetFileName(filenames[i]);
            Array.Sort(filenames, StringComparer.Ordinal);
        }
        yield break;
    }

    /// <summary>
    /// The names fetched by DownloadFilenames.
    /// </summary>
    public string[] GetFilenames()
    {
        if (filenames == null)
            throw new InvalidOperationException("ES2Web.GetFilenames: DownloadFilenames has not run for " + url);
        return filenames;
    }

    private ES2.ServerFile Open(bool needsFile)
    {
        isError = false;
        error = errorCode = string.Empty;
        string problem;
        var file = ES2.ServerFile.Parse(url, needsFile, out problem);
        if (file == null)
            Fail("00", problem); // the stand-in's own code for a URL that names no server file
        return file;
    }

    private void Fail(string code, string message)
    {
        isError = true;
        errorCode = code;
        error = message;
    }
}

namespace ES2
{
    /// <summary>
    /// A file on the stand-in save server, from an ES2Web URL (`...?webfilename=NAME&amp;tag=TAG`).
    /// </summary>
    internal class ServerFile
    {
        public string Folder;
        public string WebFilename;
        public string Tag;
        public string Path;

        public static ServerFile Parse(string url, bool needsFile, out string problem)
        {
            Uri uri;
            problem = null;
            if (!Uri.TryCreate(url ?? string.Empty, UriKind.Absolute, out uri))
            {
                problem = "Invalid URL: " + url;
                return null;
            }
            var file = new ServerFile();
            file.Folder = System.IO.Path.Combine(ES2Web.ServerFolder ?? System.IO.Path.Combine(UnityEngine.EngineHost.PersistentDataPath, "es2web"),
                Clean(uri.Authority + uri.AbsolutePath));
            foreach (var part in uri.Query.TrimStart('?').Split('&'))
            {
                int eq = part.IndexOf('=');
                string key = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? string.Empty : Uri.UnescapeDataString(part.Substring(eq + 1));
                if (key == "webfilename")
                    file.WebFilename = value;
                else if (key == "tag")
                    file.Tag = value;
            }
            if (needsFile && string.IsNullOrEmpty(file.WebFilename))
            {
                problem = "No webfilename in URL: " + url;
                return null;
            }
            if (needsFile)
                file.Path = System.IO.Path.Combine(file.Folder, Clean(file.WebFilename));
            return file;
        }

        /// <summary>
        /// The stored tags, or null when the file is not on the server. A file the save folder's server lacks is
        /// read from the stand-in's own data, ES2/&lt;server&gt;/&lt;file&gt; in the program's folder, when it is there.
        /// </summary>
        public Dictionary<string, JToken> Read()
        {
            string path = File.Exists(Path) ? Path
                : System.IO.Path.Combine(AppContext.BaseDirectory, "ES2", System.IO.Path.GetFileName(Folder), System.IO.Path.GetFileName(Path));
            if (!File.Exists(path))
                return null;
            var text = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<Dictionary<string, JToken>>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                ?? new Dictionary<string, JToken>();
        }

        public void Write(Dictionary<string, JToken> tags)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path, JsonConvert.SerializeObject(tags, Formatting.Indented));
        }

        private static string Clean(string name)
        {
            var chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                if ("\\/:*?\"<>|".IndexOf(chars[i]) >= 0 || char.IsControl(chars[i]))
                    chars[i] = '_';
            string clean = new string(chars).Trim('_');
            return clean.Length == 0 || clean == "." || clean == ".." ? "_" + clean : clean;
        }
    }
}
