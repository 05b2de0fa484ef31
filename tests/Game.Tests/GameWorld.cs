using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Belvatix.Global;
using Belvatix.Network;
using UnityEngine;
using ValbeZo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Runs the game as the start does: a fresh device, the start object, frames.</summary>
    static class GameWorld
    {
        /// <summary>A new device: no objects, no singletons, empty storage.</summary>
        public static void NewDevice(string language = "en")
        {
            PlayerLoop.Reset();
            SpScriptSingleton<SpEventDispatcher>.Register(new SpEventDispatcher());
            SpScriptSingleton<PsUsersLibrary>.Register(new PsUsersLibrary());
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "starcrush-tests", Guid.NewGuid().ToString("N"));
            Application.systemLanguage = language == "ru" ? SystemLanguage.Russian : SystemLanguage.English;
            Application.openedUrls.Clear();
            SpConnection.ipv6ProbeHost = "localhost";
            foreach (string store in new[] { "_storeController", "_storeExtensionProvider" })
            {
                typeof(Belvatix.Platform.SpPmMobile).GetField(store, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            }
        }

        /// <summary>The start: the start object from its prefab, then frames.</summary>
        public static void Start(string entryPoint = null)
        {
            NewDevice();
            if (entryPoint != null) SetField(Resources.Load<GameObject>("prefabs/screens/Login").GetComponent<PsScreenStarCrushLogin>(), "_remoteHostEntryPoint", entryPoint);
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("prefabs/scene/SetupScreenPlaces"));
            Run(0.1f);
        }

        /// <summary>Runs frames for this much game time (the clock is the frames').</summary>
        public static void Run(float seconds, float dt = 1f / 30f)
        {
            for (float t = 0f; t < seconds; t += dt) PlayerLoop.RunFrame(dt);
        }

        /// <summary>Runs frames (in real time too, for the network) until the condition holds.</summary>
        public static void RunUntil(Func<bool> condition, float realSeconds = 10f, float dt = 1f / 30f)
        {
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
            get { return ((Stack<PsUiScreen>)GetField(PsUiController.sharedInstance, "_screenStack")).ToArray(); }
        }

        public static PsUiScreen Top { get { return Screens.FirstOrDefault(); } }

        /// <summary>The active object of that name on the top screen, or anywhere.</summary>
        public static GameObject Find(string name)
        {
            return PlayerLoop.AllObjects().First(g => g.name == name && g.activeInHierarchy);
        }

        public static T Find<T>(string name) { return Find(name).GetComponent<T>(); }

        public static object GetField(object obj, string name)
        {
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
