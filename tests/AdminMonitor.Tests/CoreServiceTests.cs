using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CarabiServer;
using CarabiServerAPI;
using CarabiServerAPI.SystemTasks;
using CarabiServerAPI.SystemTasks.AdminTasks;
using CarabiServerAPI.SystemTasks.AdminTasks.Products;
using DesktopCore;
using DesktopCore.Config;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AdminMonitor.Tests
{
    /// <summary>
    /// Задачи AdminMonitor через CoreService против стенд-ина сервера, запущенного на свободном порту loopback
    /// </summary>
    public class CoreServiceTests : IDisposable
    {
        private class Failed : Exception
        {
            public readonly object Reason;
            public Failed(object reason, string message) : base(message) { Reason = reason; }
        }

        private readonly string address = $"http://127.0.0.1:{FreePort()}/";
        private readonly Server server;

        public CoreServiceTests()
        {
            server = new Server(Path.Combine(AppContext.BaseDirectory, "data.json"));
            server.Start(address);
        }

        public void Dispose() => server.Dispose();

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static async Task<Session> Login(Action<Session, LoginListener> login, Session session)
        {
            LoginListener listener = new LoginListener();
            TaskCompletionSource<Session> done = new TaskCompletionSource<Session>(TaskCreationOptions.RunContinuationsAsynchronously);
            Session logedIn = null;
            listener.OnLogin += s => logedIn = s;
            listener.OnLoginError += (reason, message) => done.TrySetException(new Failed(reason, message));
            listener.OnTaskFinished += () => done.TrySetResult(logedIn);
            login(session, listener);
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        private Task<Session> AdminLogin(string password = "admin", string server = null) =>
            Login(CoreService.AdminLogin, new Session { login = "admin", passwordEncoded = password, address = server ?? address });

        private static async Task<(QueryParamList Out, TaskResponse Response)> Run(Func<QueryTaskListener, ServerTask> makeTask, string sessionAlias = null)
        {
            QueryTaskListener listener = new QueryTaskListener();
            TaskCompletionSource<(QueryParamList, TaskResponse)> done =
                new TaskCompletionSource<(QueryParamList, TaskResponse)>(TaskCreationOptions.RunContinuationsAsynchronously);
            QueryParamList outParams = null;
            TaskResponse response = null;
            listener.OnTaskSuccess += r => response = r;
            listener.OnQueryTaskSuccess += (name, p) => outParams = p;
            listener.OnTaskError += (reason, message) => done.TrySetException(new Failed(reason, message));
            listener.OnTaskFinished += () => done.TrySetResult((outParams, response));
            ServerTask task = makeTask(listener);
            if (sessionAlias == null)
                CoreService.StartAdminTask(task);
            else
                CoreService.StartTask((QueryTask)task, sessionAlias);
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        private static async Task<DataTable> Products() =>
            (await Run(l => new ProductListTask(l))).Out.GetParamByName("result").GetDataTable();

        private static async Task<JObject> OutJson(Func<QueryTaskListener, ServerTask> makeTask, string name) =>
            JObject.Parse((await Run(makeTask)).Out.GetParamByName(name).ParamValue);

        [Fact]
        public void ConnectionsAndActiveOneSurviveAFreshLoad()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "connections.json");
            ConnectionConfig config = new ConnectionConfig(file);
            config.Add(new ServerConnection("Тест", "http://127.0.0.1:1/"));
            config.Add(new ServerConnection("Второй", "http://127.0.0.1:2/"));
            config.Add(new ServerConnection("Третий", "http://127.0.0.1:3/"));
            config.SetActive(config.GetConnectionList()[2]);
            config.Edit(1, new ServerConnection("Боевой", "http://127.0.0.1:4/"));
            config.Remove(0);

            ConnectionConfig loaded = new ConnectionConfig(file);
            Assert.Equal(new[] { "Боевой", "Третий" }, loaded.GetConnectionList().Select(c => c.ConnectionName));
            Assert.Equal("http://127.0.0.1:4/", loaded.GetConnectionList()[0].ConnectionAddress);
            Assert.Same(loaded.GetConnectionList()[1], loaded.GetActive());
        }

        [Fact]
        public async Task AdminLogsInAndListsProjects()
        {
            Session session = await AdminLogin();
            Assert.NotEmpty(session.token);

            DataTable projects = (await Run(l => new ProjectListTask(l))).Out.GetParamByName("result").GetDataTable();
            Assert.Equal(new[] { "shop", "stock" }, projects.AsEnumerable().Select(r => r["sysname"].ToString()));
            foreach (string column in new[] { "schema_id", "jndi", "address", "login", "password", "name", "description" })
                Assert.True(projects.Columns.Contains(column), column);
        }

        [Fact]
        public async Task ProductVersionIsAddedEditedAndDeleted()
        {
            await AdminLogin();
            await Run(l => new SetProductTask(0, 3, "9.0", "Новая версия", "http://127.0.0.1/9.zip", l));
            DataRow added = (await Products()).AsEnumerable().Single(r => r["version_number"].ToString() == "9.0");
            Assert.Equal(DateTime.Today, DateTime.Parse(added["issue_date"].ToString()));
            long id = Convert.ToInt64(added["product_version_id"]);

            await Run(l => new SetProductTask(id, 3, "9.0.1", "Исправления", "http://127.0.0.1/9.0.1.zip", l));
            DataRow edited = (await Products()).AsEnumerable().Single(r => Convert.ToInt64(r["product_version_id"]) == id);
            Assert.Equal(("9.0.1", "Исправления", "3"), (edited["version_number"], edited["singularity"], edited["product_id"].ToString()));

            await Run(l => new DeleteProductTask(id, l));
            Assert.Equal(2, (await Products()).Rows.Count);
        }

        [Fact]
        public async Task SavedCategoryAndQueryAreReadBack()
        {
            await AdminLogin();
            int categoryId = int.Parse((await Run(l => new AdminSetCategory(2, "Продажи", l))).Out.GetParamByName("category_id").ParamValue);
            List<EditorQueryParam> queryParams = new List<EditorQueryParam> { new EditorQueryParam("total", "number", "in") };
            int queryId = int.Parse((await Run(l => new AdminSetQuery(-1, categoryId, "BIG_ORDERS", "Крупные заказы",
                "select id from orders where total > :total", queryParams, l))).Out.GetParamByName("query_id").ParamValue);

            JObject list = await OutJson(l => new QueryListFull(l), "QUERY_LIST_FULL");
            JToken listed = list["Queries"].Single(q => (string)q["sysname"] == "BIG_ORDERS");
            Assert.Equal((queryId, categoryId, "Крупные заказы"), ((int)listed["query_id"], (int)listed["category_id"], (string)listed["name"]));

            JObject tree = await OutJson(l => new QueryCategoryTask(l), "category");
            JToken reports = tree["Categories"].Single(c => (int)c["category_id"] == 2);
            Assert.Contains(reports["children"], c => (int)c["category_id"] == categoryId && (string)c["name"] == "Продажи");

            JToken query = (await OutJson(l => new AdminGetQuery("BIG_ORDERS", l), "QUERY"))["Query"];
            Assert.Equal("select id from orders where total > :total", (string)query["query_text"]);
            Assert.Equal(("total", "number", "in"), ((string)query["query_params"][0]["name"], (string)query["query_params"][0]["type"], (string)query["query_params"][0]["isInOrOut"]));
        }

        [Fact]
        public async Task ImportOfAnExportReplacesTheCatalogue()
        {
            await AdminLogin();
            JObject exported = JObject.Parse((await Run(l => new AdminGetQueryStructure(l))).Response.requestBody);
            JObject file = new JObject(new JProperty("children", exported["Data"]));
            await Run(l => new AdminSetCategory(-1, "Лишняя", l));

            await Run(l => new AdminSetQueryStructure(file["children"].ToString(), l));

            JObject tree = await OutJson(l => new QueryCategoryTask(l), "category");
            Assert.Equal(new[] { "Клиенты", "Отчёты" }, tree["Categories"].Select(c => (string)c["name"]));
            Assert.Equal("Склад", (string)tree["Categories"][1]["children"][0]["name"]);
            JToken query = (await OutJson(l => new AdminGetQuery("EMPTY_ITEMS", l), "QUERY"))["Query"];
            Assert.Equal((int)tree["Categories"][1]["children"][0]["category_id"], (int)query["category_id"]);
        }

        [Fact]
        public async Task ProjectUserRunsAQueryWithAParameter()
        {
            Session user = await Login(CoreService.Login, new Session { login = "seller", passwordEncoded = "seller", project = "shop", address = address });
            Assert.Contains(user, CoreService.GetAvailableSessions());

            QueryParamList inParams = new QueryParamList();
            inParams.Add(new QueryParam("city", "Москва"));
            QueryParamList outParams = (await Run(l => new QueryTask("CUSTOMERS_BY_CITY", inParams, 100, l), user.SessionAlias)).Out;

            QueryParam cursor = outParams.GetParamByName("customers");
            Assert.Equal("CURSOR", cursor.ParamType);
            Assert.Equal(new[] { "Иванов", "Сидоров" }, cursor.GetDataTable().AsEnumerable().Select(r => r["name"].ToString()));
        }

        [Fact]
        public async Task RefusalsAndASilentServerReachTheListeners()
        {
            Failed wrong = await Assert.ThrowsAsync<Failed>(() => AdminLogin("wrong"));
            Assert.Equal((LoginErrorReason.Refused, "Неверный логин или пароль"), (wrong.Reason, wrong.Message));

            Failed silent = await Assert.ThrowsAsync<Failed>(() => AdminLogin(server: $"http://127.0.0.1:{FreePort()}/"));
            Assert.Equal(LoginErrorReason.ServerUnavailable, silent.Reason);
            Assert.Contains("не отвечает", silent.Message);

            await AdminLogin();
            Failed unknown = await Assert.ThrowsAsync<Failed>(() => Run(l => new AdminGetQuery("NO_SUCH_QUERY", l)));
            Assert.Equal((TaskErrorReason.Refused, "Запрос NO_SUCH_QUERY не найден"), (unknown.Reason, unknown.Message));

            Failed noSession = await Assert.ThrowsAsync<Failed>(() => Run(l => new QueryTask("EMPTY_ITEMS", new QueryParamList(), 100, l), "nobody@stock"));
            Assert.Equal(TaskErrorReason.Refused, noSession.Reason);
        }

        private class QueueContext : SynchronizationContext
        {
            public readonly BlockingCollection<Action> Posted = new BlockingCollection<Action>();
            public override void Post(SendOrPostCallback d, object state) => Posted.Add(() => d(state));
        }

        [Fact]
        public async Task ListenerEventsComeThroughTheStartingContext()
        {
            await AdminLogin();
            SynchronizationContext previous = SynchronizationContext.Current;
            QueueContext context = new QueueContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                List<string> events = new List<string>();
                QueryTaskListener listener = new QueryTaskListener();
                listener.OnTaskStart += () => events.Add("start " + Environment.CurrentManagedThreadId);
                listener.OnQueryTaskSuccess += (name, p) => events.Add("success " + Environment.CurrentManagedThreadId);
                listener.OnTaskFinished += () => events.Add("finished " + Environment.CurrentManagedThreadId);
                CoreService.StartAdminTask(new ProjectListTask(listener));
                Assert.Single(events);

                Assert.True(context.Posted.TryTake(out Action posted, TimeSpan.FromSeconds(30)));
                posted();
                int me = Environment.CurrentManagedThreadId;
                Assert.Equal(new[] { $"start {me}", $"success {me}", $"finished {me}" }, events);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
