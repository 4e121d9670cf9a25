using System.Linq;
using Newtonsoft.Json.Linq;

namespace CarabiServerAPI.SystemTasks
{
    /// <summary>
    /// Задача сервера: её имя в протоколе, аргументы и листенер
    /// </summary>
    public class ServerTask
    {
        public ServerTask(string taskName, object args, TaskListener listener, string queryName = null)
        {
            TaskName = taskName;
            Args = args == null ? new JObject() : JObject.FromObject(args);
            Listener = listener;
            QueryName = queryName ?? taskName;
        }

        public string TaskName { get; }
        public JObject Args { get; }
        public TaskListener Listener { get; }
        //Имя, с которым листенер получает выходные параметры
        public string QueryName { get; }
    }

    /// <summary>
    /// Выполнение запроса из каталога в сессии пользователя проекта
    /// </summary>
    public class QueryTask : ServerTask
    {
        public QueryTask(string QueryName, QueryParamList InParams, int Count, QueryTaskListener listener)
            : base("QUERY",
                   new { query = QueryName, count = Count, @params = InParams.Params.ToDictionary(p => p.ParamName, p => p.ParamValue) },
                   listener, QueryName)
        {
        }
    }
}
