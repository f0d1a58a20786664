/*
 * Registers three mod actions (toggle HUD, move HUD, reset) as Input System actions and inserts
 * them into the game's LoadKeybindings controls menu so they appear as rebindable rows.
 * TryInitWhenReady builds the actions lazily when the menu loads. If that throws, it sets a failed
 * flag and tears down, and Pressed and Display then use the config KeyCodes. Harmony patches
 * append the actions during menu loading, load and relabel their rows, and re-enable the action
 * map when a bind key is disabled. Shutdown removes the references from every menu, destroys their
 * rows, and releases the asset and references.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

namespace CombatStatistics
{
    internal static class NativeBindings
    {
        internal static InputActionAsset Asset;
        internal static InputActionMap Map;
        internal static InputAction Toggle;
        internal static InputAction Move;
        internal static InputAction Reset;
        /// <summary>
        /// Holds the Toggle, Move and Reset references in that order; Ready requires all three.
        /// </summary>
        private static InputActionReference[] refs;
        /// <summary>
        /// Once set, TryInitWhenReady never retries for the rest of the session.
        /// </summary>
        private static bool failed;

        internal static bool Ready { get { return refs != null && refs[0] != null && refs[1] != null && refs[2] != null; } }

        internal static bool TryInitWhenReady()
        {
            // Returns without touching state when the plugin is not operational, the setting is
            // off or an earlier attempt failed.
            if (!Plugin.Operational || Plugin.UseNativeBindings == null || !Plugin.UseNativeBindings.Value || failed) return false;
            if (Ready) return true;
            try
            {
                Init();
                Plugin.Log.LogInfo("Native Controls initialized after game input became available.");
                return true;
            }
            catch (Exception e)
            {
                // failed is set before cleanup, so a cleanup error still blocks retries. Shutdown
                // releases whatever Init had created.
                failed = true;
                try { Shutdown(); }
                catch (Exception cleanupError) { Plugin.Warn("Native Controls cleanup", cleanupError); }
                Plugin.Warn("Native Controls initialization failed; using config keys", e);
                return false;
            }
        }

        private static void Init()
        {
            // A runtime asset owned here and destroyed in Shutdown.
            Asset = ScriptableObject.CreateInstance<InputActionAsset>();
            Map = new InputActionMap("CombatStatistics");
            Toggle = Add("Combat Statistics: HUD", "f6");
            Move = Add("Combat Statistics: Move HUD", "f7");
            Reset = Add("Combat Statistics: Reset", "f8");
            Asset.AddActionMap(Map);
            refs = new InputActionReference[] { InputActionReference.Create(Toggle), InputActionReference.Create(Move), InputActionReference.Create(Reset) };
            foreach (InputActionReference reference in refs)
                for (int index = 0; index < 2; index++)
                {
                    // Restores saved overrides for binding slots 0 and 1 from PlayerPrefs keys of
                    // the form Rebind_<action name>_<index>.
                    string overridePath = PlayerPrefs.GetString(string.Format("Rebind_{0}_{1}", reference.action.name, index), "");
                    // Empty values, and values longer than 512 characters, are ignored, leaving
                    // the default binding.
                    if (!string.IsNullOrEmpty(overridePath) && overridePath.Length <= 512)
                        reference.action.ApplyBindingOverride(index, overridePath);
                }
            Map.Enable();
        }

        private static InputAction Add(string name, string key)
        {
            // Slot 0 holds the default keyboard key. The empty second binding gives each action
            // the slot 1 that Init and Display read.
            InputAction action = Map.AddAction(name, InputActionType.Button, "<Keyboard>/" + key);
            action.AddBinding(new InputBinding { path = "" });
            return action;
        }

        /// <summary>
        /// Matches references whose action belongs to this map; returns false before init and after
        /// Shutdown.
        /// </summary>
        internal static bool Own(InputActionReference reference)
        {
            return Ready && reference != null && reference.action != null && reference.action.actionMap == Map;
        }

        /// <summary>
        /// Returns the fallback key's name before init. Otherwise it returns the first non-empty
        /// display string from slot 0, then slot 1, and "-" when both are unbound.
        /// </summary>
        internal static string Display(InputAction action, KeyCode fallback)
        {
            if (!Ready || action == null) return fallback.ToString();
            string keyboard = action.GetBindingDisplayString(0);
            string gamepad = action.GetBindingDisplayString(1);
            if (!string.IsNullOrEmpty(keyboard)) return keyboard;
            if (!string.IsNullOrEmpty(gamepad)) return gamepad;
            return "-";
        }

        internal static bool Pressed(InputAction action, KeyCode fallback)
        {
            // Before init, the config KeyCode is polled through legacy Input, and KeyCode.None
            // never fires; afterwards only an enabled action counts.
            if (!Ready) return fallback != KeyCode.None && Input.GetKeyDown(fallback);
            return action != null && action.enabled && action.WasPressedThisFrame();
        }

        internal static void Append(LoadKeybindings menu)
        {
            if (!Ready || menu == null || menu.actions == null) return;
            List<InputActionReference> list = new List<InputActionReference>(menu.actions);
            // The Contains check means repeated menu loads add each reference once.
            foreach (InputActionReference reference in refs)
                if (!list.Contains(reference)) list.Add(reference);
            menu.actions = list.ToArray();
            Plugin.Log.LogInfo(string.Format("Native Controls: {0} mod actions in menu; total {1}.", refs.Length, menu.actions.Length));
        }

        internal static void Shutdown()
        {
            try
            {
                // FindObjectsOfTypeAll also finds inactive menus, so the references are removed
                // from every loaded menu.
                if (Ready)
                    foreach (LoadKeybindings menu in Resources.FindObjectsOfTypeAll<LoadKeybindings>())
                    {
                        if (menu == null || menu.actions == null) continue;
                        List<InputActionReference> list = new List<InputActionReference>(menu.actions);
                        int removed = list.RemoveAll(delegate (InputActionReference reference)
                        { return reference != null && Array.IndexOf(refs, reference) >= 0; });
                        if (removed == 0) continue;
                        menu.actions = list.ToArray();
                        if (menu.container == null) continue;
                        // Rows whose binder points at one of these actions are deactivated at
                        // once, because Destroy only takes effect later in the frame.
                        foreach (BindKey binder in menu.container.GetComponentsInChildren<BindKey>(true))
                            if (binder != null && Own(binder.actionReference))
                            {
                                KeybindingEntry root = binder.GetComponentInParent<KeybindingEntry>();
                                GameObject row = root != null ? root.gameObject : binder.gameObject;
                                row.SetActive(false);
                                UnityEngine.Object.Destroy(row);
                            }
                    }
            }
            finally
            {
                // Nested finally blocks make sure the references and asset are destroyed and all
                // fields are nulled even if Disable throws. Nulling refs makes Ready false.
                try { if (Map != null) Map.Disable(); }
                finally
                {
                    if (refs != null) foreach (InputActionReference reference in refs)
                        if (reference != null) UnityEngine.Object.Destroy(reference);
                    if (Asset != null) UnityEngine.Object.Destroy(Asset);
                    refs = null; Asset = null; Map = null; Reset = null; Move = null; Toggle = null;
                }
            }
        }
    }

    [HarmonyPatch(typeof(LoadKeybindings), "loadAllKeybinds")]
    internal static class NativeMenuPatch
    {
        /// <summary>
        /// The patch is applied only if native bindings are enabled when patching runs.
        /// </summary>
        [HarmonyPrepare]
        static bool Prepare() { return Plugin.UseNativeBindings != null && Plugin.UseNativeBindings.Value; }

        [HarmonyPrefix]
        static void Prefix(LoadKeybindings __instance)
        {
            try
            {
                if (__instance.actions == null || __instance.actions.Length == 0) return;
                // The first load of a non-empty menu triggers init; the references are appended
                // only if init succeeded.
                if (NativeBindings.TryInitWhenReady()) NativeBindings.Append(__instance);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Controls integration: " + e); }
        }

        [HarmonyPostfix]
        static void Postfix(LoadKeybindings __instance)
        {
            try
            {
                // Loads each owned row's binding; six is three actions times two slots. Then the
                // scrollbars and page navigation are refreshed so the new rows are included.
                if (!Plugin.Operational || !NativeBindings.Ready || __instance.container == null) return;
                int count = 0;
                foreach (BindKey binder in __instance.container.GetComponentsInChildren<BindKey>(true))
                    if (NativeBindings.Own(binder.actionReference))
                    {
                        binder.LoadBinding();
                        count++;
                    }
                Plugin.Log.LogInfo(string.Format("Native Controls: {0} binding slots created (expected 6).", count));
                UIDraggablePanel panel = __instance.container.GetComponentInParent<UIDraggablePanel>();
                if (panel != null) panel.UpdateScrollbars(true);
                SettingsPageNavigation nav = __instance.container.GetComponentInParent<SettingsPageNavigation>();
                if (nav != null) nav.Rebuild();
            }
            catch (Exception e) { Plugin.Log.LogWarning("Controls rows: " + e); }
        }
    }

    [HarmonyPatch(typeof(KeybindingEntry), "SetParams")]
    internal static class NativeBindingLabelPatch
    {
        [HarmonyPrepare]
        static bool Prepare() { return Plugin.UseNativeBindings != null && Plugin.UseNativeBindings.Value; }

        [HarmonyPrefix]
        static void Prefix(ref string __0, InputActionReference __3)
        {
            if (!NativeBindings.Own(__3)) return;
            if (__3.action == NativeBindings.Toggle) __0 = "Toggle HUD";
            else if (__3.action == NativeBindings.Move) __0 = "Move HUD";
            else if (__3.action == NativeBindings.Reset) __0 = "Reset Statistics";
        }
    }

    [HarmonyPatch(typeof(BindKey), "OnDisable")]
    internal static class NativeRebindCleanupPatch
    {
        [HarmonyPrepare]
        static bool Prepare() { return Plugin.UseNativeBindings != null && Plugin.UseNativeBindings.Value; }

        [HarmonyPostfix]
        static void Postfix(BindKey __instance)
        {
            // Enables this map again whenever a bind key for one of these actions is disabled.
            if (NativeBindings.Own(__instance.actionReference) && NativeBindings.Map != null) NativeBindings.Map.Enable();
        }
    }
}
