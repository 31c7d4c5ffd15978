using System.Net;
using System.Net.Sockets;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The app as the start joins it: the backend stand-in on a free loopback port, the main scene, frames.
/// </summary>
public static class Fixture
{
    public const string c_canvas = "MainInit/Canvas/";
    static HttpListener m_server;
    public static string m_site;

    public static void Start(int __guid = 1)
    {
        if (m_server == null)
        {
            var _probe = new TcpListener(IPAddress.Loopback, 0);
            _probe.Start();
            int _port = ((IPEndPoint)_probe.LocalEndpoint).Port;
            _probe.Stop();
            m_server = Backend.Start(_port);
            m_site = "http://127.0.0.1:" + _port + "/";
        }
        Host.Reset();
        Backend.Load();
        MainScene.Build(m_site, __guid);
        Host.Run();
    }

    public static string Text(string __path)
    {
        return Host.Find(__path).GetComponent<Text>().text;
    }

    public static bool Shown(string __path)
    {
        try
        {
            return Host.Find(__path) != null;
        }
        catch (System.ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Taps the path, runs frames, and gives the alert's text ("" when none), closing it unless told not to.
    /// </summary>
    public static string TapAlert(string __path, bool __close = true)
    {
        Host.Tap(__path);
        Host.Run();
        if (!Shown("MainInit/Alert")) return "";
        string _text = Text("MainInit/Alert/Value");
        if (__close) Host.Tap("MainInit/Alert/Ok");
        Host.Run();
        return _text;
    }

    public static void Set(string __table, int __index, string __column, string __value)
    {
        Backend.m_tables[__table][__index][__column] = __value;
    }

    public static void AddRows(string __table, int __count, string __json)
    {
        for (int i = 0; i < __count; ++i) Backend.m_tables[__table].Add(JsonMapper.ToObject(__json));
    }
}
