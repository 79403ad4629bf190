using System;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using Seamanship.Example;
using UnityEngine;
using Xunit;

// The plug-in's patches and statics are process-wide: it is loaded once and the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seamanship.Tests
{
    /// <summary>Runs voyages the way the example does, and captures what the plug-in and the host print.</summary>
    public static class Host
    {
        private static readonly StringBuilder s_log = new StringBuilder();
        private static readonly TextWriter s_console = Console.Out;

        /// <summary>A new world and ship, with the example's options, e.g. "--angle 45 --sail Half".</summary>
        public static Voyage NewVoyage(string args = "")
        {
            s_log.Clear();
            return new Voyage(Options.Parse(args.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
        }

        /// <summary>
        /// Loads the plug-in before any test runs, from the defaults: a config file left by an earlier
        /// run is removed.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Load()
        {
            Console.SetOut(new Tee());
            string file = Path.Combine(BepInEx.Paths.ConfigPath, Plugin.Guid + ".cfg");
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            Example.Voyage.LoadPlugin();
        }

        /// <summary>Game seconds of the voyage at the example's 50 Hz step.</summary>
        public static Voyage Sail(this Voyage voyage, float seconds)
        {
            for (int i = 0, n = Mathf.RoundToInt(seconds / Time.fixedDeltaTime); i < n; i++)
            {
                voyage.Frame(Time.fixedDeltaTime);
            }
            return voyage;
        }

        /// <summary>Everything printed since the voyage began.</summary>
        public static string Log => s_log.ToString();

        /// <summary>
        /// Sets a setting until disposed, then puts its old value back. The file is saved at once each
        /// time, so a reload (the watcher's notice may come late: game time runs far ahead of the
        /// wall clock here) reads what is set.
        /// </summary>
        public static IDisposable Set<T>(ConfigEntry<T> entry, T value)
        {
            T old = entry.Value;
            entry.Value = value;
            entry.ConfigFile.Save();
            return new Restore(() =>
            {
                entry.Value = old;
                entry.ConfigFile.Save();
            });
        }

        private sealed class Restore : IDisposable
        {
            private readonly Action m_undo;
            public Restore(Action undo) => m_undo = undo;
            public void Dispose() => m_undo();
        }

        private sealed class Tee : StringWriter
        {
            public override void Write(char value)
            {
                lock (s_log) s_log.Append(value);
            }

            public override void Write(string value)
            {
                lock (s_log) s_log.Append(value);
            }

            public override void WriteLine(string value) => Write(value + Environment.NewLine);
        }
    }
}
