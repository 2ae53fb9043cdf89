// Stand-in for the VNEI mod's plug-in: its settings and its own window. Not VNEI's code.
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using VNEI.UI;

namespace VNEI
{
    [BepInPlugin("com.maxsch.valheim.vnei", "VNEI", "0.1.0")]
    public class Plugin : BaseUnityPlugin
    {
        public static ConfigEntry<bool> attachToCrafting;
        public static ConfigEntry<string> tabName;
        public static bool isUiOpen;
        private static GameObject window;

        private void Awake()
        {
            attachToCrafting = Config.Bind("General", "AttachToCrafting", true, "Shows the browser as a tab of the crafting window");
            tabName = Config.Bind("General", "TabName", "VNEI", "The name of the browser's tab");
            MainVneiHandler.Instance = new MainVneiHandler();
        }

        /// Opens VNEI's own window (when it is not attached to the crafting window).
        public static void OpenUI()
        {
            if (window == null)
            {
                window = new GameObject("VNEI window", typeof(RectTransform));
                window.AddComponent<Canvas>();
            }
            var ui = MainVneiHandler.Instance.Build();
            ui.transform.SetParent(window.transform, false);
            ui.gameObject.SetActive(true);
            isUiOpen = true;
        }
    }
}
