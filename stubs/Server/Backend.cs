// Replacement for the app's backend, which is not here: serves the protocol that MainInit speaks over
// HTTP on 127.0.0.1 (POST api/<server> with the form fields guid and data), from the tables in
// seed.json, and the site's files from site/. Notes that are added stay while it runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using LitJson;

public static class Backend
{
    public static Dictionary<string, List<JsonData>> m_tables;
    static string m_site = Path.Combine(AppContext.BaseDirectory, "site") + Path.DirectorySeparatorChar;

    public static void Main(string[] __args)
    {
        Start(int.Parse(__args[0]));
        Console.WriteLine("serving on http://127.0.0.1:" + __args[0] + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int __port)
    {
        Load();
        var _listener = new HttpListener();
        _listener.Prefixes.Add("http://127.0.0.1:" + __port + "/");
        _listener.Start();
        new Thread(() => {
            while (_listener.IsListening)
            {
                try
                {
                    Serve(_listener.GetContext());
                }
                catch (Exception _e)
                {
                    Console.Error.WriteLine(_e.Message);
                }
            }
        }) { IsBackground = true }.Start();
        return _listener;
    }

    /// <summary>
    /// The tables as the seed file gives them.
    /// </summary>
    public static void Load()
    {
        JsonData _seed = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        m_tables = new Dictionary<string, List<JsonData>>();
        foreach (string _table in _seed.Keys) m_tables[_table] = Enumerable.Range(0, _seed[_table].Count).Select(i => _seed[_table][i]).ToList();
    }

    static void Serve(HttpListenerContext __context)
    {
        string _path = __context.Request.Url.AbsolutePath.TrimStart('/');
        byte[] _body;
        if (_path.StartsWith("api/"))
        {
            var _form = HttpUtility.ParseQueryString(new StreamReader(__context.Request.InputStream).ReadToEnd());
            JsonData _reply;
            try
            {
                lock (m_tables) _reply = Call(_path.Substring(4), _form["guid"], JsonMapper.ToObject(_form["data"]));
            }
            catch (Exception _e)
            {
                _reply = Fail(_e.Message);
            }
            _body = Encoding.UTF8.GetBytes(_reply.ToJson());
        }
        else
        {
            string _file = Path.GetFullPath(Path.Combine(m_site, Uri.UnescapeDataString(_path)));
            _body = _file.StartsWith(m_site) && File.Exists(_file) ? File.ReadAllBytes(_file) : null;
            if (_body == null) __context.Response.StatusCode = 404;
        }
        if (_body != null) __context.Response.OutputStream.Write(_body, 0, _body.Length);
        __context.Response.Close();
    }

    static JsonData Call(string __server, string __guid, JsonData __data)
    {
        if (!Rows("guid").Any(_row => Text(_row["id"]) == __guid)) return Fail("账号不存在，请重新登录");
        JsonData _reply = new JsonData();
        _reply["state"] = 1;
        switch (__server)
        {
            case "game_mixPost":
                JsonData _calls = __data["serverDatas"];
                _reply["datas"] = List();
                for (int i = 0; i < _calls.Count; ++i) _reply["datas"].Add(Call((string)_calls[i]["server"], __guid, _calls[i]["data"]));
                break;
            case "game_userListGet":
                _reply["list"] = UserList(__data);
                break;
            case "game_masterShopListGet":
                _reply["list"] = List(Page(Rows((string)__data["dbName"]).Where(_row => Match(_row, Get(__data, "where"))).OrderBy(_row => (int)_row["id"]), __data));
                break;
            case "game_masterShopNoteFastGet":
                _reply["list"] = NoteFast(__data);
                break;
            case "game_masterShopNoteAdd":
                AddNote(__guid, __data);
                break;
            case "game_fileGet":
                _reply["text"] = File.ReadAllText(SiteFile(Path.Combine("api", (string)__data["path"])));
                break;
            default:
                return Fail("未知的服务：" + __server);
        }
        return _reply;
    }

    /// <summary>
    /// Users matched by where, each with its account row as _g; with select, one row of counts as text.
    /// </summary>
    static JsonData UserList(JsonData __data)
    {
        List<JsonData> _users = Rows("user").Where(_row => Match(_row, Get(__data, "where"))).ToList();
        JsonData _select = Get(__data, "select");
        if (_select != null)
        {
            JsonData _counts = new JsonData();
            foreach (string _column in _select.Keys)
            {
                if ((int)_select[_column]["type"] != 2) throw new Exception("不支持的统计：" + _select[_column].ToJson());
                _counts[(string)_select[_column]["value"]] = _users.Count.ToString();
            }
            return List(new[] { _counts });
        }
        return List(Page(_users, __data).Select(_user => {
            JsonData _row = JsonMapper.ToObject(_user.ToJson());
            _row["_g"] = Rows("guid").First(_g => Text(_g["id"]) == Text(_user["guid_id"]));
            return _row;
        }));
    }

    /// <summary>
    /// Counts (caladdine, by calsgroup's values when given) and sums (calculate) of the matched notes.
    /// </summary>
    static JsonData NoteFast(JsonData __data)
    {
        List<JsonData> _notes = Rows((string)__data["dbName"]).Where(_row => Match(_row, __data["wheres"][0]["note"]["w"])).ToList();
        JsonData _list = new JsonData();
        _list.SetJsonType(JsonType.Object);
        JsonData _counts = Get(__data, "caladdine");
        JsonData _group = Get(__data, "calsgroup");
        foreach (string _field in _counts != null ? _counts.Keys : new string[0])
        {
            var _counted = _notes.Where(_row => _row.ContainsKey(_field));
            if (_group == null) _list[(string)_counts[_field]] = _counted.Count();
            else foreach (var _part in _counted.GroupBy(_row => Text(_row[(string)_group]))) _list[(string)_counts[_field] + "_" + _part.Key] = _part.Count();
        }
        JsonData _sums = Get(__data, "calculate");
        foreach (string _field in _sums != null ? _sums.Keys : new string[0])
        {
            _list[(string)_sums[_field]] = _notes.Where(_row => _row.ContainsKey(_field)).Sum(_row => double.Parse(Text(_row[_field]), CultureInfo.InvariantCulture));
        }
        return _list;
    }

    static void AddNote(string __guid, JsonData __data)
    {
        string _dbName = (string)__data["dbName"];
        JsonData _note = new JsonData();
        _note["id"] = Rows(_dbName).Count + 1;
        _note["guid_id"] = int.Parse(__guid);
        _note[_dbName + "_id"] = __data["id"];
        _note["o_state"] = "A";
        _note["create_time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        foreach (string _field in __data["dat"].Keys) _note[_field] = __data["dat"][_field];
        Rows(_dbName).Add(_note);
    }

    /// <summary>
    /// where: {column: {type, value}}; type 1 equals, 3 in a JSON list given as text, 5 an operator and a number.
    /// </summary>
    static bool Match(JsonData __row, JsonData __where)
    {
        if (__where == null) return true;
        foreach (string _column in __where.Keys)
        {
            string _value = __row.ContainsKey(_column) ? Text(__row[_column]) : "";
            string _want = Text(__where[_column]["value"]);
            bool _match;
            switch ((int)__where[_column]["type"])
            {
                case 1:
                    _match = _value == _want;
                    break;
                case 3:
                    JsonData _list = JsonMapper.ToObject(_want);
                    _match = Enumerable.Range(0, _list.Count).Any(i => Text(_list[i]) == _value);
                    break;
                case 5:
                    string _operator = new string(_want.TakeWhile(_c => "<>=".Contains(_c)).ToArray());
                    double _number = double.Parse(_want.Substring(_operator.Length), CultureInfo.InvariantCulture);
                    double _have = _value == "" ? double.NaN : double.Parse(_value, CultureInfo.InvariantCulture);
                    _match = _operator == ">" ? _have > _number : _operator == "<" ? _have < _number
                        : _operator == ">=" ? _have >= _number : _operator == "<=" ? _have <= _number : _have == _number;
                    break;
                default:
                    throw new Exception("不支持的条件：" + __where[_column].ToJson());
            }
            if (!_match) return false;
        }
        return true;
    }

    static IEnumerable<JsonData> Page(IEnumerable<JsonData> __rows, JsonData __data)
    {
        JsonData _count = Get(__data, "count");
        if (_count == null) return __rows;
        int _page = Get(__data, "page") != null ? (int)__data["page"] : 0;
        return __rows.Skip(_page * (int)_count).Take((int)_count);
    }

    static List<JsonData> Rows(string __table)
    {
        return m_tables.TryGetValue(__table, out List<JsonData> _rows) ? _rows : throw new Exception("没有这个表：" + __table);
    }

    static string SiteFile(string __path)
    {
        string _file = Path.GetFullPath(Path.Combine(m_site, __path));
        if (!_file.StartsWith(m_site) || !File.Exists(_file)) throw new Exception("没有这个文件：" + __path);
        return _file;
    }

    /// <summary>
    /// A value as text, numbers written shortest (0.5, 50).
    /// </summary>
    static string Text(JsonData __value)
    {
        if (__value == null) return "";
        if (__value.IsString) return (string)__value;
        if (__value.IsDouble) return ((double)__value).ToString(CultureInfo.InvariantCulture);
        return __value.ToJson();
    }

    static JsonData Get(JsonData __data, string __key)
    {
        return __data.ContainsKey(__key) ? __data[__key] : null;
    }

    static JsonData List(IEnumerable<JsonData> __rows = null)
    {
        JsonData _list = new JsonData();
        _list.SetJsonType(JsonType.Array);
        foreach (JsonData _row in __rows ?? new JsonData[0]) _list.Add(_row);
        return _list;
    }

    static JsonData Fail(string __msg)
    {
        JsonData _reply = new JsonData();
        _reply["state"] = 0;
        _reply["msg"] = __msg;
        return _reply;
    }
}
