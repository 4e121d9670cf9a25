/*
 * A plain name-and-address pair. Its constructor parameter names let Json.NET rebuild it from
 * connections.json.
 */
namespace DesktopCore.Config
{
    /// <summary>
    /// Соединение с сервером: название и адрес
    /// </summary>
    public class ServerConnection
    {
        public ServerConnection(string connectionName, string connectionAddress)
        {
            ConnectionName = connectionName;
            ConnectionAddress = connectionAddress;
        }

        public string ConnectionName { get; set; }
        public string ConnectionAddress { get; set; }
    }
}
