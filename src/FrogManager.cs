/*
 * Keeps one frog per eligible player during a run and sends the local player's key presses to that
 * player's frog. Each frame, Update returns early when there is no active round, or when there are
 * no extraction points and the cursor is unlocked. It destroys every frog when the level is the
 * main menu, and otherwise rescans players every 0.5 s and then reads input. The _frogs list is
 * shared by Scan, LocalFrog, HasFrog and ClearAll, and Instance lets the HUD reach the local frog.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace FrogCourier
{
    /// <summary>
    /// Находит игроков уже внутри забега и создаёт жабу всем, у кого её ещё нет.
    /// </summary>
    internal sealed class FrogManager : MonoBehaviour
    {
        internal static FrogManager Instance { get; private set; }

        /// <summary>
        /// Returns the first listed frog whose owner is the local player, or null. Entries whose
        /// frog or owner has been destroyed compare equal to null and are skipped.
        /// </summary>
        internal FrogPet LocalFrog
        {
            get
            {
                for (int i = 0; i < _frogs.Count; i++)
                {
                    FrogPet frog = _frogs[i];
                    if (frog == null || frog.Owner == null)
                    {
                        continue;
                    }

                    if (PlayerInfo.IsLocal(frog.Owner))
                    {
                        return frog;
                    }
                }

                return null;
            }
        }

        private readonly List<FrogPet> _frogs = new List<FrogPet>();
        /// <summary>
        /// Parsed keys are cached alongside the config strings they came from, so HandleInput
        /// reparses a key only when its setting's text changes.
        /// </summary>
        private Key _key = Key.R;
        private Key _rotateKey = Key.T;
        private float _nextScan;
        private float _nextDiag;
        private string _lastScene;
        private string _keyName;
        private string _rotateKeyName;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            RunManager runManager = RunManager.instance;
            string scene = SceneManager.GetActiveScene().name;
            if (scene != _lastScene)
            {
                _lastScene = scene;
                FrogCourierPlugin.Log.LogInfo("Frog scene: " + scene);
            }

            // The run counts as the menu either by scene name or when levelCurrent and
            // levelMainMenu, read through Ref.Get, are the same object. If either level is null,
            // the scene-name answer stands.
            bool inMenu = scene == "Main";
            if (!inMenu && runManager != null)
            {
                object current = Ref.Get<object>(runManager, "levelCurrent");
                object menu = Ref.Get<object>(runManager, "levelMainMenu");
                if (current != null && menu != null)
                {
                    inMenu = current == menu;
                }
            }

            List<ExtractionPoint> points = ExtractionPoints.All();
            int pointCount = points != null ? points.Count : 0;
            // With no extraction points and an unlocked cursor, the method returns before the menu
            // check, so existing frogs are left in place rather than cleared in that state.
            bool active = pointCount > 0 || Cursor.lockState == CursorLockMode.Locked;
            if (RoundDirector.instance == null || !active)
            {
                return;
            }

            // While no frog exists, a diagnostic line with the scene, point count and level names
            // is logged at most once every 5 s.
            if (_frogs.Count == 0 && Time.unscaledTime >= _nextDiag)
            {
                _nextDiag = Time.unscaledTime + 5f;
                string current = "null";
                string menu = "null";
                if (runManager != null)
                {
                    Object currentLevel = Ref.Get<object>(runManager, "levelCurrent") as Object;
                    Object menuLevel = Ref.Get<object>(runManager, "levelMainMenu") as Object;
                    if (currentLevel != null) current = currentLevel.name;
                    if (menuLevel != null) menu = menuLevel.name;
                }

                FrogCourierPlugin.Log.LogInfo("Frog diag: scene=" + scene +
                    " points=" + pointCount +
                    " inMenu=" + inMenu +
                    " current=" + current +
                    " menu=" + menu);
            }

            // In the main menu every frog is cleared, and nothing is scanned or handled.
            if (inMenu)
            {
                ClearAll();
                return;
            }

            if (Time.unscaledTime >= _nextScan)
            {
                _nextScan = Time.unscaledTime + 0.5f;
                Scan();
            }

            HandleInput();
        }

        private void Scan()
        {
            PlayerAvatar[] players;
            try
            {
                // If finding players throws, the whole scan is skipped and the list is left
                // untouched until the next attempt 0.5 s later.
                players = Object.FindObjectsByType<PlayerAvatar>(FindObjectsSortMode.None);
            }
            catch (System.Exception e)
            {
                FrogCourierPlugin.Log.LogWarning("Не удалось получить список игроков: " + e.Message);
                return;
            }

            // Walking backwards lets RemoveAt drop entries without skipping the next one. Entries
            // destroyed elsewhere are only removed from the list. Frogs whose owner vanished or is
            // no longer among the found players are also destroyed.
            for (int i = _frogs.Count - 1; i >= 0; i--)
            {
                FrogPet frog = _frogs[i];
                if (frog == null)
                {
                    _frogs.RemoveAt(i);
                    continue;
                }

                if (frog.Owner == null || !Contains(players, frog.Owner))
                {
                    Object.Destroy(frog.gameObject);
                    _frogs.RemoveAt(i);
                }
            }

            for (int i = 0; i < players.Length; i++)
            {
                PlayerAvatar player = players[i];
                if (player == null || player.playerTransform == null)
                {
                    continue;
                }

                // The local player gets a frog even when not yet spawned or when disabled. Other
                // players must be spawned, not disabled, and allowed by SpawnForOtherPlayers.
                bool local = PlayerInfo.IsLocal(player);
                if (!PlayerInfo.IsSpawned(player) && !local)
                {
                    continue;
                }

                if (PlayerInfo.IsDisabled(player) && !local)
                {
                    continue;
                }

                if (!local && !FrogConfig.SpawnForOtherPlayers.Value)
                {
                    continue;
                }

                // HasFrog stops later scans from making a second frog for the same owner.
                if (HasFrog(player))
                {
                    continue;
                }

                Spawn(player);
            }

        }

        private void Spawn(PlayerAvatar player)
        {
            GameObject go = new GameObject("FrogCourier_" + SafeName(PlayerInfo.Name(player)));
            Transform t = go.transform;
            // The frog starts 1.3 units ahead of the player and 0.15 up. A ray is cast from 2
            // units above that point, down 6 units, ignoring triggers, and a hit puts the frog
            // 0.02 above the surface. For a player on a flat floor at y = 0, the ray spans y 2.15
            // to −3.85 and the frog lands at y = 0.02.
            Vector3 pos = player.playerTransform.position + player.playerTransform.forward * 1.3f + Vector3.up * 0.15f;

            RaycastHit hit;
            if (Physics.Raycast(pos + Vector3.up * 2f, Vector3.down, out hit, 6f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                pos.y = hit.point.y + 0.02f;
            }

            t.position = pos;

            FrogPet pet = go.AddComponent<FrogPet>();
            // If Initialize throws, the object is destroyed and never added, so the player still
            // has no frog and the next scan tries again.
            try
            {
                pet.Initialize(player);
                _frogs.Add(pet);
                FrogCourierPlugin.Log.LogInfo("Жаба создана для " + PlayerInfo.Name(player) +
                    " (local=" + PlayerInfo.IsLocal(player) +
                    ", scene=" + SceneManager.GetActiveScene().name + ")");
            }
            catch (System.Exception e)
            {
                FrogCourierPlugin.Log.LogError("Не удалось создать жабу: " + e);
                Object.Destroy(go);
            }
        }

        private bool HasFrog(PlayerAvatar player)
        {
            for (int i = 0; i < _frogs.Count; i++)
            {
                FrogPet frog = _frogs[i];
                if (frog != null && frog.Owner == player)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool Contains(PlayerAvatar[] players, PlayerAvatar player)
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] == player)
                {
                    return true;
                }
            }

            return false;
        }

        private void HandleInput()
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard == null)
            {
                return;
            }

            if (GameDirector.instance != null && GameDirector.instance.DisableInput)
            {
                return;
            }

            // Commands are ignored while the cursor is unlocked and visible, and while a text
            // field was active on the previous frame.
            if (Cursor.lockState != CursorLockMode.Locked && Cursor.visible)
            {
                return;
            }

            InputManager im = InputManager.instance;
            if (im != null && im.textInputsActivePrevFrame)
            {
                return;
            }

            string keyName = FrogConfig.CommandKey.Value;
            if (_keyName != keyName)
            {
                _keyName = keyName;
                // Names are parsed case-insensitively as Key enum members. Text that fails to
                // parse falls back to R or T, while "None" parses and turns that key off.
                if (!System.Enum.TryParse(keyName, true, out _key))
                {
                    _key = Key.R;
                }
            }

            string rotateKeyName = FrogConfig.RotateKey.Value;
            if (_rotateKeyName != rotateKeyName)
            {
                _rotateKeyName = rotateKeyName;
                if (!System.Enum.TryParse(rotateKeyName, true, out _rotateKey))
                {
                    _rotateKey = Key.T;
                }
            }

            FrogPet frog = LocalFrog;
            if (frog == null)
            {
                return;
            }

            // The command key takes precedence: when it is pressed the method returns, so a rotate
            // press in the same frame is ignored.
            if (_key != Key.None)
            {
                KeyControl key = keyboard[_key];
                if (key != null && key.wasPressedThisFrame)
                {
                    frog.Command();
                    return;
                }
            }

            if (_rotateKey != Key.None)
            {
                KeyControl rotateKey = keyboard[_rotateKey];
                if (rotateKey != null && rotateKey.wasPressedThisFrame)
                {
                    frog.RotateCarried();
                }
            }
        }

        /// <summary>
        /// Destroys every live frog and empties the list. The next scan outside the menu builds the
        /// frogs again from scratch.
        /// </summary>
        private void ClearAll()
        {
            for (int i = 0; i < _frogs.Count; i++)
            {
                FrogPet frog = _frogs[i];
                if (frog != null)
                {
                    Object.Destroy(frog.gameObject);
                }
            }

            _frogs.Clear();
        }

        /// <summary>
        /// The result is used only in the GameObject name. A null or empty name becomes "player",
        /// and spaces become underscores, so "Big Frog" gives FrogCourier_Big_Frog.
        /// </summary>
        private static string SafeName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "player";
            }

            return name.Replace(" ", "_");
        }
    }
}
