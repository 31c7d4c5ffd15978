// The host's part, standing in for the phone that runs the app: takes the site and the signed-in
// account (sign-in is not rebuilt) from its arguments, builds the main scene, then reads one command a
// line (tap PATH, type PATH TEXT, open NAME TITLE, wait SECONDS) and prints the screen after each.
using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] __args)
    {
        MainScene.Build(__args[0], int.Parse(__args[1]));
        Host.Run();
        Console.Write(Host.Dump());
        string _line;
        while ((_line = Console.ReadLine()) != null)
        {
            string[] _words = _line.Split(' ', 3);
            Console.WriteLine("> " + _line);
            try
            {
                if (_words[0] == "tap") Host.Tap(_words[1]);
                else if (_words[0] == "type") Host.Type(_words[1], _words.Length > 2 ? _words[2] : "");
                else if (_words[0] == "open") MainInit.PushCanvas(_words[1], _words.Length > 2 ? _words[2] : "");
                else if (_words[0] == "wait") Host.Wait(float.Parse(_words[1]));
                else throw new ArgumentException("commands: tap PATH, type PATH TEXT, open NAME TITLE, wait SECONDS");
            }
            catch (Exception _e)
            {
                Console.WriteLine(_e.Message);
                continue;
            }
            Host.Run();
            Console.Write(Host.Dump());
        }
    }
}
