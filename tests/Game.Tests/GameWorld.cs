using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Belvatix.Global;
using Belvatix.Network;
using UnityEngine;
using UnityEngine.UI;
using ValbeZo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Serves one entry point document (or any body) until disposed.</summary>
    internal sealed class EntryPoint : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public readonly int port = GameWorld.FreePort();

        public EntryPoint(string xml) : this(Encoding.UTF8.GetBytes(xml)) { }

        public EntryPoint(byte[] body)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            // Every request gets the same body, whatever its path.
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext c;
                    // GetContextAsync throws once Stop is called, which ends this loop.
                    try { c = await _listener.GetContextAsync(); } catch (Exception) { return; }
                    c.Response.OutputStream.Write(body, 0, body.Length);
                    c.Response.Close();
                }
            });
        }

        public string address { get { return "127.0.0.1:" + port + "/PS_EntryPoint.xml"; } }

        public void Dispose() { _listener.Stop(); }
    }

    /// <summary>The servers' stand-in, on free ports of this machine, for the whole test run.</summary>
    static class TestServer
    {
        static GameServer.Options _options;

        public static GameServer.World world { get; private set; }

        public static string entryPoint
        {
            get
            {
                // The servers start on first use and then serve every test in the run; world stays
                // null until then.
                if (_options == null)
                {
                    _options = new GameServer.Options { Http = GameWorld.FreePort(), Fe = GameWorld.FreePort(), Gs = GameWorld.FreePort() };
                    world = GameServer.Program.Start(_options);
                }
                return "127.0.0.1:" + _options.Http + "/PS_EntryPoint.xml";
            }
        }
    }

    /// <summary>Runs the game as the start does: a device, the start object, frames.</summary>
    static class GameWorld
    {
        /// <summary>A new device: empty storage.</summary>
        public static void NewDevice(string language = "en")
        {
            PlayerLoop.Reset();
            // A new folder for every device, so storage always starts empty.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "starcrush-tests", Guid.NewGuid().ToString("N"));
            Application.systemLanguage = language == "ru" ? SystemLanguage.Russian : SystemLanguage.English;
            Application.openedUrls.Clear();
        }

        /// <summary>The start on this device: no objects, no singletons, the start object from its prefab, then frames.</summary>
        public static void Boot(string entryPoint = null)
        {
            if (PsSessionController.hasInstance)
            {
                // The previous session's connections are closed before its objects are cleared.
                PsSessionController.sharedInstance.DisconnectAll();
            }
            PlayerLoop.Reset();
            foreach (string store in new[] { "_storeController", "_storeExtensionProvider" })
            {
                // These statics outlive PlayerLoop.Reset, so they are cleared by hand for the
                // store to be set up again.
                typeof(Belvatix.Platform.SpPmMobile).GetField(store, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            }
            // Fresh singletons are registered before the start objects are made.
            SpScriptSingleton<SpEventDispatcher>.Register(new SpEventDispatcher());
            SpScriptSingleton<PsUsersLibrary>.Register(new PsUsersLibrary());
            // The IPv6 probe goes to localhost, so it needs no outside network.
            SpConnection.ipv6ProbeHost = "localhost";
            // Set on the loaded prefab, so every login screen made afterwards gets it. With no
            // entry point given, a free port with nothing listening is used.
            SetField(Resources.Load<GameObject>("prefabs/screens/Login").GetComponent<PsScreenStarCrushLogin>(), "_remoteHostEntryPoint", entryPoint ?? "127.0.0.1:" + FreePort() + "/PS_EntryPoint.xml");
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("prefabs/scene/SetupScreenPlaces"));
            Run(0.1f);
        }

        /// <summary>The start on a new device.</summary>
        public static void Start(string entryPoint = null)
        {
            NewDevice();
            Boot(entryPoint);
        }

        /// <summary>The start on a new device against the servers' stand-in, on to the name's screen.</summary>
        public static void StartOnline()
        {
            Start(TestServer.entryPoint);
            RunUntil(() => Top.type == PsUiScreen.Type.EnterName);
            Run(0.1f);
        }

        /// <summary>A new player: named, through the configuration, on the main menu.</summary>
        public static void LogInNew(string name = "Nemo")
        {
            StartOnline();
            Find<InputField>("Name").Type(name);
            Find<Button>("BtnOk").Press();
            ToMainMenu();
        }

        /// <summary>Through the configuration (and its help pages, shown to players of few battles) to the main menu.</summary>
        public static void ToMainMenu()
        {
            RunUntil(() => Top.type == PsUiScreen.Type.ReceiveGameConfiguration && Shown("BtnNext"));
            Find<Button>("BtnNext").Press();
            RunUntil(() => Top.type == PsUiScreen.Type.MainMenu);
            Run(0.5f);
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Runs frames for this much game time (the clock is the frames').</summary>
        public static void Run(float seconds, float dt = 1f / 30f)
        {
            // Frames are seconds/dt rounded up: 0.5 s with dt 0.5 is one frame.
            for (float t = 0f; t < seconds; t += dt) PlayerLoop.RunFrame(dt);
        }

        /// <summary>Runs frames (in real time too, for the network) until the condition holds.</summary>
        public static void RunUntil(Func<bool> condition, float realSeconds = 10f, float dt = 1f / 30f)
        {
            // The deadline is in real time because network replies come on other threads; the 5 ms
            // sleep gives them that time.
            DateTime end = DateTime.UtcNow.AddSeconds(realSeconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                PlayerLoop.RunFrame(dt);
                Thread.Sleep(5);
            }
        }

        public static PsUiScreen[] Screens
        {
            // A stack's ToArray puts the top first, which Top relies on.
            get { return ((Stack<PsUiScreen>)GetField(PsUiController.sharedInstance, "_screenStack")).ToArray(); }
        }

        public static PsUiScreen Top { get { return Screens.FirstOrDefault(); } }

        /// <summary>The active object of that name on the top screen, or anywhere; the one drawn last of several.</summary>
        public static GameObject Find(string name)
        {
            // A path is looked up only under the top screen, and only while it is active in the
            // hierarchy.
            if (name.Contains("/"))
            {
                Transform t = Top.transform.Find(name);
                return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
            }
            // Of several matches, the last in hierarchy order wins. With no match on the top
            // screen, every object is searched.
            Transform onTop = Top == null ? null : Top.GetComponentsInChildren<Transform>().LastOrDefault(t => t.name == name);
            return onTop != null ? onTop.gameObject : PlayerLoop.AllObjects().LastOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static T Find<T>(string name) { return Find(name).GetComponent<T>(); }

        public static bool Shown(string name) { return Find(name) != null; }

        public static object GetField(object obj, string name)
        {
            // DeclaredOnly finds only the fields each type declares, so base types are walked to
            // reach their private fields.
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(obj);
            }
            throw new MissingFieldException(obj.GetType().Name, name);
        }

        public static void SetField(object obj, string name, object value)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(obj, value);
                    return;
                }
            }
            throw new MissingFieldException(obj.GetType().Name, name);
        }
    }
}
