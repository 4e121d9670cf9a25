/*
 * Sends login and task requests to Carabi servers as HTTP POSTs and remembers the resulting
 * sessions: one admin session and a list of project-user sessions keyed by SessionAlias. Each
 * start method calls the listener's TaskStart on the caller's thread and runs Send on the thread
 * pool. The outcome and TaskFinished are then handed to Raise. Send turns transport failures and
 * unparsable replies into a Reply with Error set, so both cases reach the listener's error event.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CarabiServerAPI;
using CarabiServerAPI.SystemTasks;
using DesktopCore.Config;
using Newtonsoft.Json.Linq;

namespace DesktopCore
{
    /// <summary>
    /// Ядро клиента: вход на сервер, сессии и выполнение задач.
    /// Задачи уходят на сервер сессии по HTTP (протокол описан в stubs/CarabiServer/Program.cs) не в вызывающем потоке,
    /// а события листенеров приходят через SynchronizationContext, текущий при запуске задачи
    /// </summary>
    public static class CoreService
    {
        /// <summary>
        /// Reading the config here happens when CoreService is first used, so a malformed
        /// connections.json fails at that point.
        /// </summary>
        public static ConnectionConfig aConfig = new ConnectionConfig();

        /// <summary>
        /// One client serves every request. A request slower than 30 seconds ends in an exception,
        /// which Send reports as an unavailable server.
        /// </summary>
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private static Session adminSession;
        private static readonly List<Session> sessions = new List<Session>();
        private static Session currentSession;

        /// <summary>
        /// A non-null Error means failure. Unavailable is set only when no reply was received. Body
        /// can be set alongside Error when the server answered {"error": ...}.
        /// </summary>
        private class Reply
        {
            public JObject Body;
            public string Error;
            public bool Unavailable;
        }

        /// <summary>
        /// Вход администратора: его сессию использует StartAdminTask
        /// </summary>
        public static void AdminLogin(Session session, LoginListener listener)
        {
            // adminSession changes only after a successful login, so a failed attempt keeps the
            // previous admin session.
            Login("ADMIN_LOGIN", session, listener, () => adminSession = session);
        }

        /// <summary>
        /// Вход пользователя проекта: сессия становится доступной для StartTask под своим SessionAlias
        /// </summary>
        public static void Login(Session session, LoginListener listener)
        {
            Login("LOGIN", session, listener, () =>
            {
                // For example, login "user1" in project "demo" gets the alias "user1@demo", and a
                // null project gives "user1@".
                if (string.IsNullOrEmpty(session.SessionAlias))
                    session.SessionAlias = $"{session.login}@{session.project}";
                // A new login under an existing alias replaces the old session, and the newest
                // login becomes the current session.
                sessions.RemoveAll(s => s.SessionAlias == session.SessionAlias);
                sessions.Add(session);
                currentSession = session;
            });
        }

        public static void StartAdminTask(ServerTask task)
        {
            // Without an admin login, the listener gets a Refused error and no request is sent.
            Run(adminSession, task, "Вход администратора не выполнен");
        }

        public static void StartTask(QueryTask task, string sessionAlias)
        {
            // The alias must match exactly. With no match, the task fails as Refused without a
            // request being sent.
            Run(sessions.Find(s => s.SessionAlias == sessionAlias), task, $"Сессия {sessionAlias} не найдена");
        }

        public static List<Session> GetAvailableSessions()
        {
            return sessions;
        }

        public static Session GetCurrentSession()
        {
            return currentSession;
        }

        public static void SetActiveSession(Session session)
        {
            currentSession = session;
        }

        private static void Login(string taskName, Session session, LoginListener listener, Action logedIn)
        {
            // The context is captured before any work leaves this thread. On a thread without one,
            // the result callbacks run on a thread-pool thread.
            SynchronizationContext context = SynchronizationContext.Current;
            listener.TaskStart();
            // For an admin session the project is usually empty and is sent as given, including as
            // JSON null.
            JObject args = JObject.FromObject(new { login = session.login, password = session.passwordEncoded, project = session.project });
            // The continuation runs on the default scheduler and only then posts to the captured
            // context, so listeners never run on the HTTP thread when a context exists.
            Task.Run(() => Send(session.address, null, taskName, args)).ContinueWith(t => Raise(context, () =>
            {
                try
                {
                    if (t.Result.Error != null)
                    {
                        listener.LoginError(t.Result.Unavailable ? LoginErrorReason.ServerUnavailable : LoginErrorReason.Refused, t.Result.Error);
                        return;
                    }
                    // The token is written into the same Session object the caller passed in.
                    session.token = (string)t.Result.Body["token"];
                    // The session is registered before OnLogin handlers run, so they can already
                    // find it through GetAvailableSessions.
                    logedIn();
                    listener.Login(session);
                }
                finally
                {
                    // TaskFinished runs after success or error, and also when a handler throws.
                    listener.TaskFinished();
                }
            }), TaskScheduler.Default);
        }

        private static void Run(Session session, ServerTask task, string noSession)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            TaskListener listener = task.Listener;
            listener.TaskStart();
            // A missing session becomes an already completed failed Reply, so it goes through the
            // same reporting path as a server refusal.
            Task<Reply> reply = session == null
                ? Task.FromResult(new Reply { Error = noSession })
                : Task.Run(() => Send(session.address, session.token, task.TaskName, task.Args));
            reply.ContinueWith(t => Raise(context, () =>
            {
                try
                {
                    if (t.Result.Error != null)
                    {
                        listener.TaskError(t.Result.Unavailable ? TaskErrorReason.ServerUnavailable : TaskErrorReason.Refused, t.Result.Error);
                        return;
                    }
                    QueryParamList outParams = new QueryParamList();
                    // outParams is optional. Each element needs name, value and type, and value
                    // must be a JSON string, since the string cast rejects objects and arrays.
                    foreach (JToken param in t.Result.Body["outParams"] ?? new JArray())
                        outParams.Add(new QueryParam((string)param["name"], (string)param["value"]) { ParamType = (string)param["type"] });
                    // For QueryTask, task.QueryName is the catalog query name. For other tasks it
                    // is the task name.
                    listener.TaskSuccess(task.QueryName, new TaskResponse { requestBody = (string)t.Result.Body["body"] }, outParams);
                }
                finally
                {
                    listener.TaskFinished();
                }
            }), TaskScheduler.Default);
        }

        /// <summary>
        /// Запрос к серверу: POST {"task", "token", "args"}; ответ - JSON, отказ - {"error": "..."}
        /// </summary>
        private static async Task<Reply> Send(string address, string token, string taskName, JObject args)
        {
            string text;
            try
            {
                // The token is null for login requests. TrimEnd leaves exactly one trailing slash,
                // however many the address had.
                JObject request = new JObject { ["task"] = taskName, ["token"] = token, ["args"] = args };
                using HttpResponseMessage response = await http.PostAsync(address.TrimEnd('/') + "/",
                    new StringContent(request.ToString(), Encoding.UTF8, "application/json"));
                // The body is read whatever the HTTP status, so a JSON error returned with a
                // failure status is still reported as a refusal.
                text = await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                // Covers DNS, connection and timeout failures.
                return new Reply { Unavailable = true, Error = $"Сервер {address} не отвечает: {e.Message}" };
            }
            try
            {
                JObject body = JObject.Parse(text);
                // A reply without an error field counts as success.
                return new Reply { Body = body, Error = (string)body["error"] };
            }
            catch (Exception)
            {
                // This catches text that is not a JSON object, such as HTML or a JSON array, and
                // the task is reported as Refused.
                return new Reply { Error = $"Сервер {address} прислал не ответ Carabi" };
            }
        }

        private static void Raise(SynchronizationContext context, Action action)
        {
            // Without a context, the action runs synchronously on the continuation's pool thread.
            // Post queues it asynchronously.
            if (context == null)
                action();
            else
                context.Post(_ => action(), null);
        }
    }
}
