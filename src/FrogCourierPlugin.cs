/*
 * BepInEx entry point. In Awake it publishes itself and its logger through static fields, binds
 * the config, then creates one persistent host object that carries the frog manager and HUD
 * components.
 */
using BepInEx;
using UnityEngine;

namespace FrogCourier
{
    [BepInPlugin(Guid, "Frog Courier", "1.2.1")]
    public sealed class FrogCourierPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.qwerty.frogcourier";

        internal static FrogCourierPlugin Instance;
        internal static BepInEx.Logging.ManualLogSource Log;

        private FrogManager _manager;
        private FrogHud _hud;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            // Runs before the components are added, because Unity calls a new component's Awake
            // inside AddComponent and the FrogConfig fields stay null until Init.
            FrogConfig.Init(Config);

            var host = new GameObject("FrogCourier");
            // Keeps the host, and with it both components, alive across scene loads.
            DontDestroyOnLoad(host);
            _manager = host.AddComponent<FrogManager>();
            _hud = host.AddComponent<FrogHud>();

            Log.LogInfo("Frog Courier v1.2.1 loaded. " + FrogConfig.CommandKey.Value + " = отправить/вернуть жабу.");
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
