// Стенд-ин сервера Carabi: выполняет задачи AdminMonitor на состоянии в памяти (протокол - в Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace CarabiServer
{
    public class Server : IDisposable
    {
        private static readonly string[] projectColumns = { "schema_id", "jndi", "address", "login", "password", "name", "sysname", "description" };
        private static readonly string[] productColumns = { "product_version_id", "product_id", "version_number", "issue_date", "singularity", "download_url" };

        private readonly HttpListener listener = new HttpListener();
        private readonly JObject admin;
        private readonly JArray projects;
        private readonly JArray products;
        private JArray categories;
        private JArray queries;
        //База проекта по его системному имени
        private readonly Dictionary<string, SqliteConnection> databases = new Dictionary<string, SqliteConnection>();
        //Проект сессии по токену; у администратора - пустая строка
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

        public Server(string dataFile)
        {
            JObject data = JObject.Parse(File.ReadAllText(dataFile));
            admin = (JObject)data["admin"];
            projects = (JArray)data["projects"];
            products = (JArray)data["products"];
            categories = (JArray)data["categories"];
            queries = (JArray)data["queries"];
            foreach (JObject project in projects)
            {
                SqliteConnection db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                using SqliteCommand cmd = db.CreateCommand();
                cmd.CommandText = string.Join("\n", project["schema"]);
                cmd.ExecuteNonQuery();
                databases[(string)project["sysname"]] = db;
            }
        }

        public void Start(string url)
        {
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            listener.Close();
            foreach (SqliteConnection db in databases.Values)
                db.Dispose();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            JObject reply;
            try
            {
                JObject request = JObject.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                reply = Execute((string)request["task"], (string)request["token"], request["args"] as JObject ?? new JObject());
                context.Response.StatusCode = 200;
            }
            catch (Exception e)
            {
                reply = new JObject { ["error"] = e.Message };
                context.Response.StatusCode = 400;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString());
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static Exception Refuse(string message) => new InvalidOperationException(message);

        private JObject Execute(string task, string token, JObject args)
        {
            if (task == "ADMIN_LOGIN")
            {
                if ((string)args["login"] != (string)admin["login"] || (string)args["password"] != (string)admin["password"])
                    throw Refuse("Неверный логин или пароль");
                return NewSession("");
            }
            if (task == "LOGIN")
            {
                JToken project = projects.FirstOrDefault(p => (string)p["sysname"] == (string)args["project"])
                    ?? throw Refuse($"Проект {args["project"]} не найден");
                if ((string)args["login"] != (string)project["login"] || (string)args["password"] != (string)project["password"])
                    throw Refuse("Неверный логин или пароль");
                return NewSession((string)project["sysname"]);
            }
            if (token == null || !sessions.TryGetValue(token, out string sessionProject))
                throw Refuse("Сессия не найдена");
            if (task == "QUERY")
                return sessionProject == "" ? throw Refuse("Запросы выполняются в сессии пользователя проекта") : RunQuery(sessionProject, args);
            if (sessionProject != "")
                throw Refuse("Задача доступна только администратору");
            switch (task)
            {
                case "PROJECT_LIST":
                    return Reply(Cursor("result", projects, projectColumns));
                case "PRODUCT_LIST":
                    return Reply(Cursor("result", products, productColumns));
                case "SET_PRODUCT":
                    return SetProduct(args);
                case "DELETE_PRODUCT":
                    FindById(products, "product_version_id", (long)args["product_version_id"], "Версия продукта").Remove();
                    return Reply();
                case "QUERY_LIST_FULL":
                    JArray list = new JArray(queries.Select(q => new JObject
                    {
                        ["query_id"] = q["query_id"], ["category_id"] = q["category_id"], ["sysname"] = q["sysname"], ["name"] = q["name"]
                    }));
                    return Reply(Param("QUERY_LIST_FULL", new JObject { ["Queries"] = list }.ToString()));
                case "CATEGORY_LIST":
                    return Reply(Param("category", new JObject { ["Categories"] = CategoryTree(-1, false) }.ToString()));
                case "SET_CATEGORY":
                    return SetCategory(args);
                case "GET_QUERY":
                    return Reply(Param("QUERY", new JObject { ["Query"] = QueryInfo(FindQuery((string)args["name"])) }.ToString()));
                case "SET_QUERY":
                    return SetQuery(args);
                case "GET_QUERY_STRUCTURE":
                    JObject reply = Reply();
                    reply["body"] = new JObject { ["Data"] = CategoryTree(-1, true) }.ToString();
                    return reply;
                case "SET_QUERY_STRUCTURE":
                    JArray newCategories = new JArray(), newQueries = new JArray();
                    Import(JArray.Parse((string)args["structure"]), -1, newCategories, newQueries);
                    categories = newCategories;
                    queries = newQueries;
                    return Reply();
                default:
                    throw Refuse($"Неизвестная задача {task}");
            }
        }

        private JObject NewSession(string project)
        {
            string token = Guid.NewGuid().ToString("N");
            sessions[token] = project;
            JObject reply = Reply();
            reply["token"] = token;
            return reply;
        }

        private static JObject Reply(params JObject[] outParams) => new JObject { ["outParams"] = new JArray(outParams) };

        private static JObject Param(string name, string value, string type = "VARCHAR") =>
            new JObject { ["name"] = name, ["type"] = type, ["value"] = value };

        private static JObject Cursor(string name, IEnumerable<JToken> rows, string[] columns) =>
            Param(name, new JObject
            {
                ["columns"] = new JArray(columns),
                ["rows"] = new JArray(rows.Select(r => new JArray(columns.Select(c => r[c]))))
            }.ToString(), "CURSOR");

        private static JToken FindById(JArray table, string idName, long id, string what) =>
            table.FirstOrDefault(r => (long)r[idName] == id) ?? throw Refuse($"{what} {id} не найдена");

        private static long NewId(JArray table, string idName) => table.Select(r => (long)r[idName]).DefaultIfEmpty(0).Max() + 1;

        private JObject SetProduct(JObject args)
        {
            long id = (long)args["product_version_id"];
            JToken product;
            if (id <= 0)
            {
                id = NewId(products, "product_version_id");
                product = new JObject { ["product_version_id"] = id, ["issue_date"] = DateTime.Today.ToString("yyyy-MM-dd") };
                products.Add(product);
            }
            else
                product = FindById(products, "product_version_id", id, "Версия продукта");
            foreach (string column in new[] { "product_id", "version_number", "singularity", "download_url" })
                product[column] = args[column];
            return Reply(Param("product_version_id", id.ToString()));
        }

        private JObject SetCategory(JObject args)
        {
            long parent = (long)args["parent_id"];
            if (parent != -1)
                FindById(categories, "category_id", parent, "Категория");
            long id = NewId(categories, "category_id");
            categories.Add(new JObject { ["category_id"] = id, ["parent_id"] = parent, ["name"] = args["name"] });
            return Reply(Param("category_id", id.ToString()));
        }

        private JToken FindQuery(string name) =>
            queries.FirstOrDefault(q => (string)q["sysname"] == name) ?? throw Refuse($"Запрос {name} не найден");

        private static JObject QueryInfo(JToken query) => new JObject
        {
            ["query_id"] = query["query_id"],
            ["category_id"] = query["category_id"],
            ["query_name"] = query["sysname"],
            ["query_descr"] = query["name"],
            ["query_text"] = query["query_text"],
            ["query_params"] = query["query_params"]
        };

        private JObject SetQuery(JObject args)
        {
            long id = (long)args["query_id"];
            string name = (string)args["query_name"];
            FindById(categories, "category_id", (long)args["category_id"], "Категория");
            if (queries.Any(q => (string)q["sysname"] == name && (long)q["query_id"] != id))
                throw Refuse($"Запрос {name} уже есть");
            JToken query;
            if (id <= 0)
            {
                id = NewId(queries, "query_id");
                query = new JObject { ["query_id"] = id };
                queries.Add(query);
            }
            else
                query = FindById(queries, "query_id", id, "Запрос");
            query["category_id"] = args["category_id"];
            query["sysname"] = name;
            query["name"] = args["query_descr"];
            query["query_text"] = args["query_text"];
            query["query_params"] = args["query_params"];
            return Reply(Param("query_id", id.ToString()));
        }

        /// <summary>
        /// Категории под parent с подкатегориями; для выгрузки - с их запросами
        /// </summary>
        private JArray CategoryTree(long parent, bool withQueries)
        {
            JArray tree = new JArray();
            foreach (JToken category in categories.Where(c => (long)c["parent_id"] == parent))
            {
                long id = (long)category["category_id"];
                JObject node = new JObject { ["category_id"] = id, ["name"] = category["name"] };
                if (withQueries)
                    node["queries"] = new JArray(queries.Where(q => (long)q["category_id"] == id).Select(q => new JObject
                    {
                        ["sysname"] = q["sysname"], ["name"] = q["name"], ["query_text"] = q["query_text"], ["query_params"] = q["query_params"]
                    }));
                node["children"] = CategoryTree(id, withQueries);
                tree.Add(node);
            }
            return tree;
        }

        private static void Import(JArray nodes, long parent, JArray newCategories, JArray newQueries)
        {
            foreach (JToken node in nodes)
            {
                long id = newCategories.Count + 1;
                newCategories.Add(new JObject { ["category_id"] = id, ["parent_id"] = parent, ["name"] = node["name"] });
                foreach (JToken query in node["queries"] ?? new JArray())
                    newQueries.Add(new JObject
                    {
                        ["query_id"] = newQueries.Count + 1, ["category_id"] = id, ["sysname"] = query["sysname"], ["name"] = query["name"],
                        ["query_text"] = query["query_text"], ["query_params"] = query["query_params"] ?? new JArray()
                    });
                Import((JArray)node["children"] ?? new JArray(), id, newCategories, newQueries);
            }
        }

        /// <summary>
        /// Выполняет SQL запроса каталога в базе проекта; входные параметры связываются по имени
        /// </summary>
        private JObject RunQuery(string project, JObject args)
        {
            JToken query = FindQuery((string)args["query"]);
            JObject values = args["params"] as JObject ?? new JObject();
            using SqliteCommand cmd = databases[project].CreateCommand();
            cmd.CommandText = (string)query["query_text"];
            string cursorName = "result";
            foreach (JToken param in query["query_params"])
            {
                string name = (string)param["name"];
                if ((string)param["isInOrOut"] == "out")
                {
                    if ((string)param["type"] == "cursor")
                        cursorName = name;
                    continue;
                }
                cmd.Parameters.AddWithValue(":" + name, (object)(string)values[name] ?? DBNull.Value);
            }
            using SqliteDataReader reader = cmd.ExecuteReader();
            string[] columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            JArray rows = new JArray();
            int count = (int?)args["count"] ?? 100;
            while (rows.Count < count && reader.Read())
                rows.Add(new JObject(columns.Select((c, i) => new JProperty(c, reader.IsDBNull(i) ? null : JToken.FromObject(reader.GetValue(i))))));
            return Reply(Cursor(cursorName, rows, columns));
        }
    }
}
