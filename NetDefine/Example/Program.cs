// The library's example: a caller of TalbeVo.NetEngine. It starts the server stand-in, signs in or sends one request, and prints the parsed reply.
using System;
using System.Collections;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;
using NetDefine;
using Server;
using TalbeVo;

namespace Example
{
    public static class Program
    {
        const string Usage = "usage: login USER PASSWORD | [save FILE | send FILE] SERVICE_TYPE [CmdClass] [field=value ...] [json]";

        /// <summary>
        /// Exit codes: 0 when the action succeeded; 1 when it failed or nothing came back; 2 for a
        /// command line that cannot be used (no arguments, an unknown service type, or an
        /// ArgumentException from Set).
        /// </summary>
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            if (args.Length == 0)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            PhoneRuntime.Install();
            // The server keeps what it is told beside this program's isolated store.
            string state = Path.Combine(Path.GetDirectoryName(IsolatedStoragePath.Root.TrimEnd('/')), "server-state.json");
            using (StandInServer server = StandInServer.Start(0, state))
            {
                server.UseAsProxy();
                ServiceData.AppKey = "example-app";
                ServiceData.AppSecret = "example-secret";
                ServiceData.RsaN = server.InnerKeyModulus;
                ServiceData.RsaE = server.InnerKeyExponent;
                try
                {
                    // Only exactly three arguments beginning with login sign in. Anything else,
                    // including login with the password missing, goes to Request, where its first
                    // word is read as a service type.
                    return args[0] == "login" && args.Length == 3 ? Login(args[1], args[2]) : Request(args);
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine(e.Message);
                    return 2;
                }
            }
        }

        static int Login(string user, string password)
        {
            bool ok = false;
            string code = "";
            // The callback only copies its arguments into locals. If it has not run by the time
            // Settle returns, ok stays false and the failure prints with an empty code.
            new NetEngine().XAuthLogin(user, password, true, (success, errCode, message) =>
            {
                ok = success;
                code = errCode + " " + message;
            });
            Settle();
            if (!ok)
            {
                Console.WriteLine("login failed: " + code);
                return 1;
            }
            // GetJsonUserInfo always returns an entry that has an OpenUser, so this never prints
            // null, even when no user is current.
            Print(DataMgr.getInstance().GetJsonUserInfo(DataMgr.getInstance().CurrentUsername).OpenUser, "");
            return 0;
        }

        /// <summary>[save FILE | send FILE] SERVICE_TYPE [CmdClass] [field=value ...] [json]</summary>
        static int Request(string[] args)
        {
            int at = 0;
            string save = null, send = null;
            // The save/send prefix needs at least one more argument; with only two words, save or
            // send itself is parsed as the service type.
            if ((args[0] == "save" || args[0] == "send") && args.Length > 2)
            {
                save = args[0] == "save" ? args[1] : null;
                send = args[0] == "send" ? args[1] : null;
                at = 2;
            }
            ServiceType type;
            if (!Enum.TryParse(args[at++], out type))
            {
                Console.WriteLine(Usage);
                return 2;
            }
            CmdBase cmd = new CmdBase();
            // A following word counts as a command class only if it has no '=' and is not json. In
            // "SERVICE_TYPE Foo a=1 json", Foo is created as NetDefine.Foo; "SERVICE_TYPE a=1"
            // keeps a plain CmdBase.
            if (at < args.Length && !args[at].Contains("=") && args[at] != "json")
            {
                // With throwOnError true, GetType throws for a name not found in NetDefine, and
                // the cast throws when the class is not a CmdBase.
                cmd = (CmdBase)Activator.CreateInstance(typeof(CmdBase).Assembly.GetType("NetDefine." + args[at++], true));
            }
            if (send != null)
            {
                // The command read from the file replaces the one just built, and the field=value
                // pairs below are still applied on top of it.
                cmd = cmd.Deserialize(send);
                if (cmd == null)
                {
                    Console.WriteLine("nothing kept in " + send);
                    return 1;
                }
            }
            DataType dataType = DataType.XML;
            for (; at < args.Length; at++)
            {
                int eq = args[at].IndexOf('=');
                if (eq < 0)
                {
                    // A word without '=' changes the format only when it is json; any other such
                    // word is skipped.
                    dataType = args[at] == "json" ? DataType.JSON : dataType;
                    continue;
                }
                // Splitting at the first '=' lets a value contain '=': text=a=b sets text to a=b.
                Set(cmd, args[at].Substring(0, eq), args[at].Substring(eq + 1));
            }
            if (save != null)
            {
                bool kept = cmd.Serialize(save);
                Console.WriteLine(kept ? "kept in " + save : "could not keep " + save);
                return kept ? 0 : 1;
            }
            bool done = false, ok = false;
            object parsed = null;
            NetEngine engine = new NetEngine();
            // done tells a reply that failed apart from no reply at all.
            engine.insideCallBack = (t, success, result, rs) =>
            {
                ok = success;
                parsed = result;
                done = true;
            };
            if (type == ServiceType.BATCH_DELETE_DIRECT_MESSAGE)
            {
                // GeniusRequest sends in batches and answers each through otherCallBack alone.
                engine.otherCallBack = (t, raw) => Console.WriteLine("batch: " + (raw._errCode == "0" ? "ok" : "failed " + raw._errCode + " " + raw._specificCode));
                bool batched = engine.GeniusRequest(type, cmd);
                Settle();
                return batched ? 0 : 1;
            }
            // A request reported as not sent still counts when its callback already ran: done is
            // then true and its outcome is printed.
            bool sent = engine.NetRequest(type, cmd, dataType);
            if (!sent && !done)
            {
                Console.WriteLine("not sent");
                return 1;
            }
            Settle();
            Console.WriteLine(ok ? "ok" : done ? "failed" : "no answer");
            // For GET_EMOTIONS in XML the engine hands back the reply text unparsed, so it is
            // stored and the rows read back are printed in its place. With json the result is not
            // a string, and this step is skipped.
            if (ok && type == ServiceType.GET_EMOTIONS && parsed is string)
            {
                parsed = KeepEmotions((string)parsed);
            }
            Print(parsed, "");
            return ok ? 0 : 1;
        }

        /// <summary>Keeps the emotions of an XML reply in an EmotionDataContext in the isolated store (in place of those kept before); what it reads back.</summary>
        static Emotion[] KeepEmotions(string xml)
        {
            // The whole reply is deserialized before the database is touched, so malformed XML
            // throws without changing the stored emotions.
            Emotions got = (Emotions)new XmlSerializer(typeof(Emotions)).Deserialize(new StringReader(xml));
            using (EmotionDataContext db = new EmotionDataContext("isostore:/Emotions.sdf"))
            {
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                }
                // Old rows are deleted and submitted before the new ones are inserted. A reply
                // with no emotions leaves the table empty.
                db.Emotions.DeleteAllOnSubmit(db.Emotions.ToList());
                db.SubmitChanges();
                db.Emotions.InsertAllOnSubmit(got._Emotions ?? new Emotion[0]);
                db.SubmitChanges();
                return db.Emotions.ToArray();
            }
        }

        /// <summary>Sets a public field or property of the cmd by name: text, number, flag, enum, a list by commas, or a stream from a file.</summary>
        static void Set(object cmd, string name, string value)
        {
            Type t = cmd.GetType();
            // A public field with the given name is used in preference to a property of the same
            // name.
            FieldInfo f = t.GetField(name);
            PropertyInfo p = f == null ? t.GetProperty(name) : null;
            Type to = f != null ? f.FieldType : p != null ? p.PropertyType : null;
            if (to == null)
            {
                throw new ArgumentException(t.Name + " has no field " + name);
            }
            // Conversion by target type: string[] splits on commas (a,b,c gives three items); any
            // Stream type opens the named file for reading; an enum parses by member name;
            // everything else goes through Convert.ChangeType, so 5 becomes the int 5. A value
            // that fails to convert throws an exception that Main does not catch.
            object v = to == typeof(string[]) ? value.Split(',') : typeof(Stream).IsAssignableFrom(to) ? File.OpenRead(value)
                : to.IsEnum ? Enum.Parse(to, value) : Convert.ChangeType(value, to);
            if (f != null)
            {
                f.SetValue(cmd, v);
            }
            else
            {
                p.SetValue(cmd, v);
            }
        }

        /// <summary>Runs the UI queue (where the replies' models notify) until no request is in flight and it is idle, 30 s at most.</summary>
        static void Settle()
        {
            PhoneRuntime.PumpUntilIdle(TimeSpan.FromMilliseconds(20), TimeSpan.FromSeconds(30));
        }

        /// <summary>A reply's public properties and fields, a list item by item, its own objects one level down.</summary>
        static void Print(object o, string indent)
        {
            // Strings and primitives print as they are, and null prints as (nothing). Strings must
            // be handled here because they are also IEnumerable.
            if (o == null || o is string || o.GetType().IsPrimitive)
            {
                Console.WriteLine(indent + (o ?? "(nothing)"));
                return;
            }
            if (o is IEnumerable)
            {
                int i = 0;
                foreach (object item in (IEnumerable)o)
                {
                    Console.WriteLine(indent + "[" + i++ + "]");
                    Print(item, indent + "  ");
                }
                return;
            }
            // Indexed properties are left out because they cannot be read without an index. Fields
            // are listed after the properties.
            foreach (MemberInfo p in o.GetType().GetProperties().Where(x => x.GetIndexParameters().Length == 0).Concat<MemberInfo>(o.GetType().GetFields()))
            {
                object v;
                try
                {
                    v = p is PropertyInfo ? ((PropertyInfo)p).GetValue(o) : ((FieldInfo)p).GetValue(o);
                }
                catch (Exception)
                {
                    continue;
                }
                if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
                {
                    Console.WriteLine(indent + p.Name + ": " + v);
                }
                else if (indent.Length < 8 && v.GetType().Namespace != null && (v.GetType().Namespace.StartsWith("NetDefine")
                    || v.GetType().Namespace.StartsWith("TalbeVo") || (v is IEnumerable && v.GetType().IsGenericType)))
                {
                    Console.WriteLine(indent + p.Name + ":");
                    Print(v, indent + "  ");
                }
            }
        }
    }
}
