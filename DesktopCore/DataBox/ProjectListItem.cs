namespace DesktopCore.DataBox
{
    /// <summary>
    /// Проект сервера в списке проектов
    /// </summary>
    public class ProjectListItem
    {
        public int schema_id { get; set; }
        public string jndi { get; set; }
        public string address { get; set; }
        public string login { get; set; }
        public string password { get; set; }
        public string name { get; set; }
        public string sysname { get; set; }
        public string description { get; set; }
    }
}
