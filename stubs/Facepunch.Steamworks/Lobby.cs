// Stand-in for Steam's lobby service (Facepunch.Steamworks.dll): a lobby's key/value data, kept in
// an in-memory table that plays Steam's lobby server and is shared by every copy of the same lobby.
using System.Collections.Generic;

namespace Steamworks.Data;

public struct Lobby
{
    private static readonly Dictionary<ulong, Dictionary<string, string>> Server =
        new Dictionary<ulong, Dictionary<string, string>>();

    public Lobby(ulong id) { Id = id; }

    public ulong Id { get; }

    /// <summary>The value stored under the key, or "" when it is unset.</summary>
    public string GetData(string key)
    {
        lock (Server)
        {
            return Server.TryGetValue(Id, out var data) && data.TryGetValue(key, out var value) ? value : "";
        }
    }

    public bool SetData(string key, string value)
    {
        lock (Server)
        {
            if (!Server.TryGetValue(Id, out var data)) Server[Id] = data = new Dictionary<string, string>();
            data[key] = value;
            return true;
        }
    }
}
