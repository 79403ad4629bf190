using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Utils;
using Seamanship.Skill;
using Seamanship.UI;
using System;
using System.IO;
using UnityEngine;

namespace Seamanship
{
    /// <summary>
    /// The mod must be installed on every peer, and peers must agree on the major and minor parts
    /// of Version.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.elvobex.seamanship";
        public const string Name = "Seamanship";
        public const string Version = "0.6.0";

        internal static BepInEx.Logging.ManualLogSource Log;
        internal static Harmony Harmony { get; private set; }

        // File watching is immediate, but people change several settings per file save and the
        // seas would otherwise change on every one. Edits inside the window are taken together.
        private const float ConfigDebounce = 1f;

        private FileSystemWatcher m_configWatcher;
        /// <summary>
        /// Set by the watcher's events on another thread and read and cleared in Update on the main
        /// thread, hence volatile.
        /// </summary>
        private volatile bool m_configTouched;
        /// <summary>
        /// A negative value means no reload is pending; m_saveAt uses the same rule for saves.
        /// </summary>
        private float m_reloadAt = -1f;
        // Saving a change from the settings menu also touches the file; those must not echo back.
        private float m_saveAt = -1f;
        private float m_ownWriteUntil = -1f;
        /// <summary>
        /// Counts failed reloads since the last touch; a new touch resets it.
        /// </summary>
        private int m_reloadTries;

        private void Awake()
        {
            Log = Logger;

            ModConfig.Bind(Config);
            // Changes made in a configuration manager's window are kept after a short quiet spell.
            Config.SettingChanged += delegate { m_saveAt = Time.unscaledTime + ConfigDebounce; };
            SeamanshipSkill.Register();

            Harmony = new Harmony(Guid);
            Harmony.PatchAll(typeof(Plugin).Assembly);

            gameObject.AddComponent<StressFeedback>();
            // Called last, so a watcher that fails to start leaves everything else set up.
            WatchConfigFile();
        }

        // Editing the file by hand (and anything else that rewrites it) should not need a restart.
        private void WatchConfigFile()
        {
            try
            {
                m_configWatcher = new FileSystemWatcher(
                    Path.GetDirectoryName(Config.ConfigFilePath),
                    Path.GetFileName(Config.ConfigFilePath))
                {
                    NotifyFilter = NotifyFilters.CreationTime | NotifyFilters.FileName
                                   | NotifyFilters.LastWrite | NotifyFilters.Size,
                };
                // Editors that save through a temporary file raise Created or Renamed rather than
                // Changed. The handlers only set a flag, since they do not run on the main thread.
                m_configWatcher.Changed += delegate { m_configTouched = true; };
                m_configWatcher.Created += delegate { m_configTouched = true; };
                m_configWatcher.Renamed += delegate { m_configTouched = true; };
                m_configWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                Log.LogWarning("Not watching the config file for edits: " + ex.Message);
            }
        }

        private void Update()
        {
            // The save runs before the reload check, so a due save opens its own-write window
            // before the watcher's echo is looked at.
            HelmTracker.Update(Time.deltaTime);
            SaveConfigIfChanged();
            ReloadConfigIfEdited();
            Diagnostics.Update();
        }

        private void SaveConfigIfChanged()
        {
            // Unscaled time keeps the wait running while the game is paused.
            if (m_saveAt < 0f || Time.unscaledTime < m_saveAt)
            {
                return;
            }

            m_saveAt = -1f;
            SaveConfig();
        }

        private void SaveConfig()
        {
            try
            {
                // The watcher will report this write too; remember that it was ours.
                m_ownWriteUntil = Time.unscaledTime + 2 * ConfigDebounce;
                Config.Save();
            }
            catch (Exception ex)
            {
                Log.LogWarning("Could not save the config file: " + ex.Message);
            }
        }

        private void ReloadConfigIfEdited()
        {
            if (m_configTouched)
            {
                // Cleared before the own-write check, so echoes of our own save are dropped, not
                // deferred.
                m_configTouched = false;
                // Several events arrive per save, and an editor's temporary file can vanish while
                // it is being read; reload once, a little after things have gone quiet.
                if (Time.unscaledTime >= m_ownWriteUntil)
                {
                    // Each touch pushes the reload another second out, so a burst of events gives
                    // one reload.
                    m_reloadAt = Time.unscaledTime + ConfigDebounce;
                    m_reloadTries = 0;
                }
            }

            if (m_reloadAt < 0f || Time.unscaledTime < m_reloadAt)
            {
                return;
            }

            m_reloadAt = -1f;

            try
            {
                Config.Reload();
                Diagnostics.Note("reloaded the config file");
                Log.LogInfo("Config file changed on disk; reloaded.");
            }
            catch (Exception ex)
            {
                // At most five attempts a second apart; after the fifth failure it logs and waits
                // for the next touch.
                if (++m_reloadTries < 5)
                {
                    m_reloadAt = Time.unscaledTime + ConfigDebounce;
                }
                else
                {
                    Log.LogWarning("Could not reload the config file: " + ex.Message);
                }
            }
        }

        private void OnDestroy()
        {
            // A save still waiting for its quiet spell is written now rather than lost.
            if (m_saveAt >= 0f)
            {
                SaveConfig();
            }

            if (m_configWatcher != null)
            {
                m_configWatcher.Dispose();
            }

            if (Harmony != null)
            {
                Harmony.UnpatchAll(Harmony.Id);
            }
        }
    }
}
