namespace CarabiServerAPI.SysObjects
{
    /// <summary>
    /// Сессия, в которой можно выполнить запрос
    /// </summary>
    public class SessionItem
    {
    }
}
