using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Example;
using QuavitorServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Starts the game as the example does, on a fresh backend and fresh PlayerPrefs, and drives it with typed commands.
    public static class Jogo
    {
        public static BackendServer Servidor => Backend.Server;

        public static void Novo()
        {
            Debug.Quiet = true;
            // A new temp file on each call, so keys saved by an earlier test, such as auth_token
            // or mission_pending_data, are not seen by the next.
            Environment.SetEnvironmentVariable("QUAVITOR_PLAYERPREFS", Path.Combine(Path.GetTempPath(), "quavitor-tests-" + Guid.NewGuid().ToString("N") + ".prefs"));
            // Tests share the static Backend.Server, so the previous one is disposed before a
            // fresh one takes its place.
            Backend.Server?.Dispose();
            Backend.Server = BackendServer.Start();
            Backend.BaseUrl = Backend.Server.BaseUrl;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            PremiosRuntimeStore.Clear();
            MissionSessionRuntime.Clear();
            MissionAnswerLog.Reset();
            Game.Start();
        }

        // Runs each command; returns what the last one printed.
        public static string Run(params string[] comandos)
        {
            // Starts empty, so a call with no commands returns "".
            string saida = "";
            foreach (var c in comandos)
                saida = Game.Run(c);
            return saida;
        }

        public static string Ecra() => Game.Show();

        // The line of the screen whose path ends with this object path.
        public static string Linha(string caminho) =>
            Ecra().Split('\n').FirstOrDefault(l => l.Split("  ")[0].EndsWith(caminho)) ?? "";

        public static void Entrar(string email = "ana@quavitor.test", string password = "ana123")
        {
            Run("type InputEmail " + email, "type InputPassword " + password, "click BtnEntrar", "wait 0.5");
        }

        static string respostaVazia;

        // The URL of a server on 127.0.0.1 that answers every request with 200 and an empty body (one for the whole run).
        public static string RespostaVazia()
        {
            // The listener and its thread live for the whole test run, so the URL is made once and
            // reused.
            if (respostaVazia != null)
                return respostaVazia;
            // Port 0 lets the system pick a free port, which is released again so that
            // HttpListener can bind it.
            var porta = new TcpListener(IPAddress.Loopback, 0);
            porta.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)porta.LocalEndpoint).Port + "/";
            porta.Stop();
            var servidor = new HttpListener();
            servidor.Prefixes.Add(url);
            servidor.Start();
            // Each response is closed without a body, which gives status 200 and empty content.
            // The thread is a background thread so it cannot keep the test process alive.
            new Thread(() => { while (true) servidor.GetContext().Response.Close(); }) { IsBackground = true }.Start();
            return respostaVazia = url;
        }
    }
}
