// Stand-in for the VM portal's server (http://vm-portal.example/api and its files), which cannot be
// had here. It keeps its records in memory, loaded from a JSON data file, and answers the REST
// calls that MachineManager.RestWrapper.Client makes: the path is the model's type name in dash
// case, then the action. Outside /api it serves the files of a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Portal
{
    public class PortalServer : IDisposable
    {
        private static readonly string[] BaseTables =
        {
            "browsers", "countries", "fonts", "languages", "machine-images", "resolutions",
            "scale-factors", "timezones", "wallpaper-packs", "wallpapers"
        };

        // A foreign key column, the table it points into and the property that carries that record.
        private static readonly string[][] References =
        {
            new[] { "language_id", "languages", "Language" },
            new[] { "timezone_id", "timezones", "Timezone" },
            new[] { "country_id", "countries", "Country" },
            new[] { "machine_image_id", "machine-images", "MachineImage" },
            new[] { "resolution_id", "resolutions", "Resolution" },
            new[] { "scale_factor_id", "scale-factors", "ScaleFactor" },
            new[] { "browser_id", "browsers", "Browser" },
            new[] { "wallpaper_id", "wallpapers", "Wallpaper" },
            new[] { "wallpaper_pack_id", "wallpaper-packs", "WallpaperPack" }
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly JObject data;
        private readonly string filesFolder;
        private readonly Dictionary<string, JObject> tokens = new Dictionary<string, JObject>();
        private readonly Random random = new Random();

        public PortalServer(string dataFile, string filesFolder, params string[] prefixes)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
            this.filesFolder = Path.GetFullPath(filesFolder);
            foreach (string prefix in prefixes)
                listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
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
                    Task.Run(() => Handle(context));
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path.StartsWith("/api/"))
                {
                    object body;
                    int status;
                    lock (data)
                        status = Api(context.Request, path.Substring("/api/".Length).Trim('/').Split('/'), out body);
                    Reply(response, status, body);
                }
                else
                {
                    ServeFile(response, path);
                }
            }
            catch (Exception e)
            {
                Reply(response, 500, e.Message);
            }
            finally
            {
                response.Close();
            }
        }

        private int Api(HttpListenerRequest request, string[] segments, out object body)
        {
            string type = segments[0];
            string action = segments.Length > 1 ? segments[1] : string.Empty;
            string method = request.HttpMethod;
            body = null;

            if (type == "users" && action == "login" && method == "POST")
            {
                var form = HttpUtility.ParseQueryString(ReadBody(request));
                JObject match = Table("users").OfType<JObject>().FirstOrDefault(u =>
                    (string)u["name"] == form["name"] && (string)u["password"] == form["password"]);
                if (match == null)
                    return 401;
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = match;
                body = token;
                return 200;
            }

            JObject user;
            string given = request.Headers["access-token"];
            if (given == null || !tokens.TryGetValue(given, out user))
                return 401;

            if (type == "users" && action == "me" && method == "GET")
            {
                var me = Fill(user);
                me.Remove("password");
                body = me;
                return 200;
            }
            if (type == "machines")
                return Machines(request, user, action, out body);
            if (!BaseTables.Contains(type) || method != "GET")
                return 404;

            if (action == "index")
            {
                bool showArchived = request.QueryString["show_archived"] == "1";
                body = new JArray(Table(type).OfType<JObject>()
                    .Where(row => showArchived || (int?)row["archived"] != 1)
                    .Select(Fill));
                return 200;
            }
            JObject record = Find(type, action);
            if (record == null)
                return 404;
            body = Fill(record);
            return 200;
        }

        /// <summary>
        /// The user's own machines; an id that is not theirs is not found.
        /// </summary>
        private int Machines(HttpListenerRequest request, JObject user, string action, out object body)
        {
            JArray machines = Table("machines");
            int userId = (int)user["id"];
            body = null;

            if (request.HttpMethod == "GET" && action == "index")
            {
                body = new JArray(machines.OfType<JObject>().Where(m => (int)m["user_id"] == userId).Select(Fill));
                return 200;
            }
            if (request.HttpMethod == "GET" && action == "random")
            {
                body = Fill(RandomMachine(user));
                return 200;
            }
            if (request.HttpMethod == "POST" && action == string.Empty)
            {
                JObject created = Columns(JObject.Parse(ReadBody(request)));
                created["id"] = machines.OfType<JObject>().Select(m => (int)m["id"]).DefaultIfEmpty(0).Max() + 1;
                created["user_id"] = userId;
                machines.Add(created);
                body = Fill(created);
                return 200;
            }

            JObject machine = Find("machines", action);
            if (machine == null || (int)machine["user_id"] != userId)
                return 404;
            switch (request.HttpMethod)
            {
                case "GET":
                    body = Fill(machine);
                    return 200;
                case "PUT":
                    JObject updated = Columns(JObject.Parse(ReadBody(request)));
                    updated["id"] = machine["id"];
                    updated["user_id"] = userId;
                    machine.Replace(updated);
                    body = Fill(updated);
                    return 200;
                case "DELETE":
                    machine.Remove();
                    return 204;
                default:
                    return 404;
            }
        }

        /// <summary>
        /// A new machine, not saved: a made-up name, a wallpaper of the user's pack and the other
        /// base records picked at random among those not archived.
        /// </summary>
        private JObject RandomMachine(JObject user)
        {
            var machine = new JObject
            {
                ["id"] = 0,
                ["user_id"] = user["id"],
                ["name"] = "Machine " + random.Next(1000, 10000),
                ["use_encryption"] = 0
            };
            // Country, machine image, resolution, scale factor and browser.
            foreach (string[] reference in References.Skip(2).Take(5))
                machine[reference[0]] = Pick(Table(reference[1]).OfType<JObject>().Where(r => (int?)r["archived"] != 1));
            machine["wallpaper_id"] = Pick(Table("wallpapers").OfType<JObject>()
                .Where(w => (int)w["wallpaper_pack_id"] == (int)user["wallpaper_pack_id"]));
            return machine;
        }

        private int Pick(IEnumerable<JObject> rows)
        {
            JObject[] list = rows.ToArray();
            return list.Length == 0 ? 0 : (int)list[random.Next(list.Length)]["id"];
        }

        /// <summary>
        /// A copy of the record with the record of each foreign key it holds, filled in the same way.
        /// </summary>
        private JObject Fill(JObject record)
        {
            var filled = (JObject)record.DeepClone();
            foreach (string[] reference in References)
            {
                JToken key = record[reference[0]];
                JObject target = key == null ? null : Find(reference[1], (string)key);
                if (target != null)
                    filled[reference[2]] = Fill(target);
            }
            return filled;
        }

        /// <summary>
        /// Only the columns of a posted record: its linked records and lists are dropped.
        /// </summary>
        private static JObject Columns(JObject posted)
        {
            return new JObject(posted.Properties().Where(p => p.Value is JValue));
        }

        private JArray Table(string name)
        {
            var table = data[name] as JArray;
            if (table == null)
                data[name] = table = new JArray();
            return table;
        }

        private JObject Find(string table, string id)
        {
            return Table(table).OfType<JObject>().FirstOrDefault(r => (string)r["id"] == id);
        }

        private void ServeFile(HttpListenerResponse response, string urlPath)
        {
            string path = Path.GetFullPath(Path.Combine(filesFolder, Uri.UnescapeDataString(urlPath).TrimStart('/')));
            if (!path.StartsWith(filesFolder + Path.DirectorySeparatorChar) || !File.Exists(path))
            {
                Reply(response, 404, "Not found");
                return;
            }
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = new FileInfo(path).Length;
            using (var file = File.OpenRead(path))
                file.CopyTo(response.OutputStream);
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static void Reply(HttpListenerResponse response, int status, object body)
        {
            response.StatusCode = status;
            if (body == null)
                return;
            response.ContentType = body is JToken ? "application/json" : "text/plain";
            byte[] bytes = Encoding.UTF8.GetBytes(body is JToken ? ((JToken)body).ToString() : body.ToString());
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
