namespace CarabiServerAPI
{
    /// <summary>
    /// Сессия на сервере Carabi: адрес сервера, учётные данные и токен, выданный сервером при входе
    /// </summary>
    public class Session
    {
        public string login;
        public string passwordEncoded;
        public string address;
        //Проект, в который входит пользователь проекта (у администратора пусто)
        public string project;
        public string token;

        public string SessionAlias { get; set; }
    }
}
