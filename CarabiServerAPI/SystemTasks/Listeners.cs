/*
 * Defines the callback objects that CoreService uses to report a login or a task. TaskStart runs
 * first on the caller's thread. Then exactly one of success or error runs, followed by
 * TaskFinished, both delivered through the captured synchronization context. Each internal trigger
 * invokes its public event only when someone has subscribed. QueryTaskListener extends success to
 * also pass the query name and output parameters, and LoginListener reports either the Session
 * with its new token or a failure reason.
 */
namespace CarabiServerAPI.SystemTasks
{
    public enum TaskErrorReason
    {
        /// <summary>
        /// CoreService uses ServerUnavailable only when the HTTP exchange itself fails. Refused
        /// covers every other error: a reply carrying an error field, a reply that is not valid
        /// JSON, or a missing session.
        /// </summary>
        ServerUnavailable = 0,
        Refused = 1
    }

    public enum LoginErrorReason
    {
        ServerUnavailable = 0,
        Refused = 1
    }

    /// <summary>
    /// Ответ сервера на задачу
    /// </summary>
    public class TaskResponse
    {
        public string requestBody;
    }

    /// <summary>
    /// Листенер задачи: начало, успех или ошибка, затем окончание
    /// </summary>
    public class TaskListener
    {
        public delegate void TaskContainer();
        public delegate void TaskSuccessContainer(TaskResponse taskResponse);
        public delegate void TaskErrorContainer(TaskErrorReason reason, string message);

        public event TaskContainer OnTaskStart;
        public event TaskContainer OnTaskFinished;
        public event TaskSuccessContainer OnTaskSuccess;
        public event TaskErrorContainer OnTaskError;

        internal void TaskStart() => OnTaskStart?.Invoke();
        internal void TaskFinished() => OnTaskFinished?.Invoke();
        internal void TaskError(TaskErrorReason reason, string message) => OnTaskError?.Invoke(reason, message);

        /// <summary>
        /// This is virtual so that QueryTaskListener can add its own event. The base version
        /// ignores queryName and outParams.
        /// </summary>
        internal virtual void TaskSuccess(string queryName, TaskResponse response, QueryParamList outParams)
        {
            OnTaskSuccess?.Invoke(response);
        }
    }

    /// <summary>
    /// Листенер задачи, которая возвращает выходные параметры
    /// </summary>
    public class QueryTaskListener : TaskListener
    {
        public delegate void QueryTaskSuccessed(string QueryName, QueryParamList OutParams);

        public event QueryTaskSuccessed OnQueryTaskSuccess;

        internal override void TaskSuccess(string queryName, TaskResponse response, QueryParamList outParams)
        {
            // The base call runs first, so OnTaskSuccess handlers run before OnQueryTaskSuccess
            // handlers.
            base.TaskSuccess(queryName, response, outParams);
            OnQueryTaskSuccess?.Invoke(queryName, outParams);
        }
    }

    /// <summary>
    /// Листенер входа на сервер
    /// </summary>
    public class LoginListener
    {
        public delegate void LoginContainer(Session session);
        public delegate void LoginErrorContainer(LoginErrorReason reason, string message);

        public event LoginContainer OnLogin;
        public event LoginErrorContainer OnLoginError;
        public event TaskListener.TaskContainer OnTaskStart;
        public event TaskListener.TaskContainer OnTaskFinished;

        /// <summary>
        /// CoreService calls this after it has stored the token in the session and registered the
        /// session.
        /// </summary>
        internal void Login(Session session) => OnLogin?.Invoke(session);
        internal void LoginError(LoginErrorReason reason, string message) => OnLoginError?.Invoke(reason, message);
        internal void TaskStart() => OnTaskStart?.Invoke();
        internal void TaskFinished() => OnTaskFinished?.Invoke();
    }
}
