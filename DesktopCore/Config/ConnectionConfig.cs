/*
 * Keeps the saved list of server connections and the index of the active one. Both are loaded once
 * from a JSON file shaped {"Connections": [...], "Active": n}, and the whole file is rewritten
 * after every change. Because the active connection is stored as an index, Remove shifts it so it
 * still points at the same connection, and -1 means none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace DesktopCore.Config
{
    /// <summary>
    /// Список соединений и активное соединение. Хранится в файле в папке данных приложений пользователя
    /// </summary>
    public class ConnectionConfig
    {
        private readonly string file;
        private readonly List<ServerConnection> connections = new List<ServerConnection>();
        /// <summary>
        /// A value of -1 means no active connection, and GetActive also returns null for any
        /// out-of-range index.
        /// </summary>
        private int active = -1;

        public ConnectionConfig()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Carabi", "AdminMonitor", "connections.json"))
        {
        }

        public ConnectionConfig(string file)
        {
            this.file = file;
            // When the file is missing, the list is empty and nothing is written until the first
            // change.
            if (!File.Exists(file))
                return;
            JObject config = JObject.Parse(File.ReadAllText(file));
            // Json.NET rebuilds each ServerConnection through its constructor by matching
            // parameter names to the JSON property names.
            connections = config["Connections"].ToObject<List<ServerConnection>>();
            active = (int)config["Active"];
        }

        public List<ServerConnection> GetConnectionList()
        {
            // This returns the live list, so changes made through it are written only when a later
            // Add, Edit, Remove or SetActive saves.
            return connections;
        }

        public ServerConnection GetActive()
        {
            return active >= 0 && active < connections.Count ? connections[active] : null;
        }

        public void SetActive(ServerConnection connection)
        {
            // IndexOf compares references, so a connection object that is not in the list sets
            // active to -1.
            active = connections.IndexOf(connection);
            Save();
        }

        public void Add(ServerConnection connection)
        {
            connections.Add(connection);
            Save();
        }

        public void Edit(int index, ServerConnection connection)
        {
            connections[index] = connection;
            Save();
        }

        public void Remove(int index)
        {
            connections.RemoveAt(index);
            // For example, with active 3, Remove(1) makes active 2, while Remove(3) clears it to
            // -1.
            if (active == index)
                active = -1;
            else if (active > index)
                active--;
            Save();
        }

        private void Save()
        {
            // Creates the folder on the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            JObject config = new JObject { ["Connections"] = JArray.FromObject(connections), ["Active"] = active };
            File.WriteAllText(file, config.ToString());
        }
    }
}
