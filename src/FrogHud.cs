/*
 * Draws the local frog's status panel in the bottom-left corner on each GUI pass and, above it, a
 * fading message posted through the static Notify. Notify only stores text and an expiry time in
 * static fields, so it can be called from anywhere, even before a HUD exists. OnGUI reads those
 * fields while the message is live. The panel text comes from FrogManager.Instance.LocalFrog, and
 * nothing is drawn while ShowHud is off or there is no local frog.
 */
using UnityEngine;

namespace FrogCourier
{
    /// <summary>
    /// Простой HUD жабы: текущее поручение и короткие сообщения.
    /// </summary>
    internal sealed class FrogHud : MonoBehaviour
    {
        private static FrogHud _instance;
        private static string _message;
        private static float _messageUntil;

        private GUIStyle _label;
        private GUIStyle _title;
        private GUIStyle _messageStyle;
        private Texture2D _panel;
        private Texture2D _messagePanel;

        private void Awake()
        {
            _instance = this;
            _panel = Solid(new Color(0.04f, 0.06f, 0.05f, 0.72f));
            _messagePanel = Solid(new Color(0.04f, 0.06f, 0.05f, 0.82f));
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
            // The panels are kept from unloading with the scene, so they go with the HUD.
            Destroy(_panel);
            Destroy(_messagePanel);
        }

        /// <summary>
        /// Показывает временное сообщение над HUD.
        /// </summary>
        internal static void Notify(string text)
        {
            // With the HUD off, the text is dropped rather than kept for later.
            if (!FrogConfig.ShowHud.Value)
            {
                return;
            }

            _message = text;
            // A new message replaces any current one and restarts the 4.5 s window. Unscaled time
            // keeps pauses or slow motion from stretching it.
            _messageUntil = Time.unscaledTime + 4.5f;
        }

        private void OnGUI()
        {
            if (!FrogConfig.ShowHud.Value)
            {
                return;
            }

            if (FrogManager.Instance == null)
            {
                return;
            }

            FrogPet frog = FrogManager.Instance.LocalFrog;
            if (frog == null)
            {
                return;
            }

            EnsureStyles();

            // The panel is 430 by 88 with a 16 px margin from the bottom-left corner. On a 1080 px
            // tall screen its top sits at y = 976.
            Rect box = new Rect(16f, Screen.height - 88f - 16f, 430f, 88f);
            GUI.DrawTexture(box, _panel);

            GUI.Label(new Rect(box.x + 12f, box.y + 8f, box.width - 24f, 22f), "ЖАБА-КУРЬЕР", _title);
            GUI.Label(new Rect(box.x + 12f, box.y + 30f, box.width - 24f, 22f), frog.StatusText, _label);
            GUI.Label(new Rect(box.x + 12f, box.y + 52f, box.width - 24f, 22f), frog.HintText, _label);

            if (!string.IsNullOrEmpty(_message) && Time.unscaledTime < _messageUntil)
            {
                // Alpha falls linearly over the last 1.2 s. A message expiring at 14.5 s and drawn
                // at 14.0 s gets 0.5 / 1.2 ≈ 0.42, and any message more than 1.2 s from expiry
                // clamps to fully opaque.
                float alpha = Mathf.Clamp01((_messageUntil - Time.unscaledTime) / 1.2f);
                Rect msgBox = new Rect(Screen.width * 0.5f - 280f, Screen.height - 150f, 560f, 30f);
                // GUI.color is global IMGUI state, so it is restored after the faded draw to leave
                // later GUI code unaffected.
                Color oldColor = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, Mathf.Min(1f, alpha));
                GUI.DrawTexture(msgBox, _messagePanel);
                GUI.Label(new Rect(msgBox.x + 8f, msgBox.y + 5f, msgBox.width - 16f, 24f), _message, _messageStyle);
                GUI.color = oldColor;
            }
        }

        /// <summary>
        /// Styles are built lazily here because GUI.skin can only be used inside OnGUI. All three
        /// styles are created together, so _label serves as the flag for all of them.
        /// </summary>
        private void EnsureStyles()
        {
            if (_label != null)
            {
                return;
            }

            _label = new GUIStyle(GUI.skin.label)
            {
                fontSize = 13,
                wordWrap = false,
                alignment = TextAnchor.MiddleLeft
            };
            _label.normal.textColor = new Color(0.86f, 0.93f, 0.82f);

            _title = new GUIStyle(GUI.skin.label)
            {
                fontSize = 11,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleLeft
            };
            _title.normal.textColor = new Color(0.55f, 0.85f, 0.35f);

            _messageStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 13,
                alignment = TextAnchor.MiddleCenter,
                wordWrap = true
            };
            _messageStyle.normal.textColor = new Color(1f, 0.95f, 0.7f);
        }

        /// <summary>
        /// Builds a 1×1 texture of one color, which GUI.DrawTexture stretches over any rect to give
        /// a translucent fill.
        /// </summary>
        private static Texture2D Solid(Color color)
        {
            Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            texture.SetPixel(0, 0, color);
            texture.Apply();
            texture.hideFlags = HideFlags.HideAndDontSave;
            return texture;
        }
    }
}
