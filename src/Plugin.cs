/*
 * Tracks combat through Harmony patches and shows a statistics HUD with hotkeys and a drag-to-move
 * mode, running as a BepInEx plugin. Awake binds the config entries, creates the CombatHud and
 * applies every patch in the assembly. Each Update first calls SyncWorld, which resets the combat
 * log and bumps SessionEpoch whenever the player, scene or multiplayer identity changes; it then
 * handles hotkeys through NativeBindings and manages edit mode, and OnGUI draws the HUD. NativeHud
 * keeps pooled NGUI widgets under a vanilla UIRoot and is driven once per frame by Begin, then
 * Fill/Text calls, then End. Two prefixes suppress NGUI input and mouse look while BlockUiInput is
 * true.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Threading;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CombatStatistics
{
    // NGUI HUD uses vanilla UIRoot/camera/font; render-depth conversion happens only in NativeHud.
    internal sealed class NativeHud
    {
        /// <summary>
        /// Parent object carrying the UIPanel; every widget is its child, so destroying it in
        /// Dispose removes the whole HUD.
        /// </summary>
        private GameObject holder;
        private UIRoot uiRoot;
        private Camera camera;
        private UIFont font;
        /// <summary>
        /// Screen-space z of the sample label; ScreenToWorldPoint uses it in Begin so widgets sit
        /// on the same plane as the vanilla HUD.
        /// </summary>
        private float renderDepth;
        private string lastStatus;
        private UISprite background;
        private Material solid;
        private readonly List<UILabel> labels = new List<UILabel>();
        private readonly List<UITexture> rects = new List<UITexture>();
        /// <summary>
        /// Counts of widgets consumed this frame; Begin sets them to zero and End hides every
        /// pooled widget past them.
        /// </summary>
        private int labelIndex;
        private int rectIndex;
        /// <summary>
        /// Real time before which Begin will not rebuild again, limiting Build attempts to one per
        /// second.
        /// </summary>
        private float nextTry;
        /// <summary>
        /// Set by Fail and cleared only by Reset; while set, Begin always returns false.
        /// </summary>
        private bool failed;

        internal bool Begin(Rect panel)
        {
            if (failed) return false;
            // Any missing or inactive piece, or a camera that no longer renders the holder's
            // layer, forces a hide and a throttled rebuild.
            if (holder == null || uiRoot == null || !uiRoot.gameObject.activeInHierarchy || camera == null || !camera.isActiveAndEnabled || font == null || font.material == null || (camera.cullingMask & (1 << holder.layer)) == 0)
            {
                Hide();
                if (Time.realtimeSinceStartup < nextTry) return false;
                nextTry = Time.realtimeSinceStartup + 1f;
                Dispose();
                if (!Build()) return false;
            }
            holder.SetActive(true);
            Transform root = uiRoot.transform;
            float z = renderDepth;
            // GUI rects have y growing downward while screen coordinates grow upward, so y is
            // flipped; with panel.y = 28 on a 1080-pixel screen the screen y is 1052. The point is
            // then taken into the root's local space.
            Vector3 position = root.InverseTransformPoint(camera.ScreenToWorldPoint(new Vector3(panel.x, Screen.height - panel.y, z)));
            Vector3 right = root.InverseTransformPoint(camera.ScreenToWorldPoint(new Vector3(panel.x + 100f, Screen.height - panel.y, z)));
            Vector3 down = root.InverseTransformPoint(camera.ScreenToWorldPoint(new Vector3(panel.x, Screen.height - panel.y - 100f, z)));
            // Measures how many root-local units span 100 screen pixels on each axis, so Fill and
            // Text can pass pixel sizes unchanged; if 100 pixels cover 200 units, sx = 2.
            float sx = (right - position).magnitude / 100f, sy = (down - position).magnitude / 100f;
            // A degenerate scale or a plane outside the clip range means widgets could not be
            // seen, so everything is torn down and rebuilt on a later frame.
            if (float.IsNaN(sx) || float.IsNaN(sy) || float.IsInfinity(sx) || float.IsInfinity(sy) || sx <= 0f || sy <= 0f || z <= camera.nearClipPlane || z >= camera.farClipPlane) { Status("Native HUD waiting: widget plane outside camera clipping range."); Dispose(); return false; }
            holder.transform.localPosition = position; holder.transform.localScale = new Vector3(sx, sy, Mathf.Max(sx, sy));
            // Restarts pool use so this frame's Fill/Text calls reuse widgets from index zero.
            labelIndex = rectIndex = 0;
            return true;
        }

        /// <summary>
        /// Logs only when the message changes, so a retry that fails every second does not repeat
        /// the same line.
        /// </summary>
        private void Status(string message)
        {
            if (lastStatus == message) return;
            lastStatus = message;
            Plugin.Log.LogInfo(message);
        }

        /// <summary>
        /// Prefers NGUI's own camera for the label's layer; otherwise picks the valid camera with
        /// the highest depth.
        /// </summary>
        private Camera FindCamera(UILabel sample)
        {
            UICamera selected = UICamera.FindCameraForLayer(sample.gameObject.layer);
            if (selected != null && ValidCamera(selected.cachedCamera, sample)) return selected.cachedCamera;
            Camera best = null;
            foreach (Camera c in Camera.allCameras)
                if (ValidCamera(c, sample) && (best == null || c.depth > best.depth)) best = c;
            return best;
        }

        private static bool ValidCamera(Camera c, UILabel sample)
        {
            if (c == null || !c.isActiveAndEnabled || !c.orthographic || (c.cullingMask & (1 << sample.gameObject.layer)) == 0) return false;
            // The z from WorldToScreenPoint is the distance in front of the camera, so the label
            // is visible only between the clip planes.
            float z = c.WorldToScreenPoint(sample.transform.position).z;
            return z > c.nearClipPlane && z < c.farClipPlane;
        }

        private bool Build()
        {
            // Pass 0 accepts only roots holding one of the game's HUD components; pass 1 accepts
            // any active root, so the first pass takes priority.
            for (int pass = 0; pass < 2; pass++) foreach (UIRoot root in UIRoot.list)
            {
                if (root == null || !root.gameObject.activeInHierarchy) continue;
                HUDController game = root.GetComponentInChildren<HUDController>(true); HUDQuickAccess quick = root.GetComponentInChildren<HUDQuickAccess>(true); HUDFPS fps = root.GetComponentInChildren<HUDFPS>(true);
                if (pass == 0 && game == null && quick == null && fps == null) continue;
                UILabel sample = null; Camera usableCamera = null;
                // The first visible label with a font material and a usable camera becomes the
                // sample that supplies font, layer, camera and depth.
                foreach (UILabel label in root.GetComponentsInChildren<UILabel>(false))
                {
                    if (label == null || !label.isActiveAndEnabled || label.font == null || label.font.material == null || label.alpha <= 0f) continue;
                    Camera c = FindCamera(label); if (c == null) continue;
                    sample = label; usableCamera = c; break;
                }
                if (sample == null) continue;
                uiRoot = root; camera = usableCamera; font = sample.font;
                renderDepth = usableCamera.WorldToScreenPoint(sample.transform.position).z;
                Shader shader = Shader.Find("Unlit/Transparent Colored");
                // Falls back to the sampled font's shader when the named NGUI shader is missing or
                // unsupported; if neither works this root is skipped.
                if (shader == null || !shader.isSupported) shader = font.material.shader;
                if (shader == null || !shader.isSupported) { Status("Native HUD waiting: no supported NGUI shader."); continue; }
                // A white texture lets each UITexture's color alone set the fill color.
                solid = new Material(shader) { hideFlags = HideFlags.DontSave, mainTexture = Texture2D.whiteTexture };
                holder = NGUITools.AddChild(root.gameObject); holder.name = "CombatStatistics.NativeHUD"; holder.layer = sample.gameObject.layer; holder.AddComponent<UIPanel>();
                UISprite best = null; int score = -1;
                foreach (UISprite s in root.GetComponentsInChildren<UISprite>(true))
                {
                    if (s == null || s.atlas == null || s.type != UISprite.Type.Sliced || string.IsNullOrEmpty(s.spriteName)) continue;
                    // Scores sliced sprites by keywords in the sprite and object names: 3 for
                    // background, window or panel, 2 for frame or box, else 0. Because the
                    // comparison is strict, the first sprite with the top score wins, and a best
                    // score of 0 means no background sprite.
                    string text = (s.spriteName + " " + s.gameObject.name).ToLowerInvariant(); int candidate = text.Contains("background") || text.Contains("window") || text.Contains("panel") ? 3 : text.Contains("frame") || text.Contains("box") ? 2 : 0;
                    if (candidate > score) { best = s; score = candidate; }
                }
                if (best != null && score > 0)
                {
                    // Depth 0 keeps the background under solid fills (depth 1 and up) and labels
                    // (depth 100).
                    background = NGUITools.AddWidget<UISprite>(holder); background.atlas = best.atlas; background.spriteName = best.spriteName; background.type = best.type; background.pivot = UIWidget.Pivot.TopLeft; background.depth = 0;
                }
                Status("Native HUD attached: root=" + root.name + "; camera=" + camera.name + "; font=" + font.name + "; background=" + (background != null ? background.spriteName : "solid fallback"));
                return true;
            }
            Status("Native HUD waiting: no active NGUI label/font with a matching orthographic camera.");
            return false;
        }

        /// <summary>
        /// Reuses labels from the pool by call order and creates one only when the pool is used up,
        /// so callers must issue the same sequence of Text calls each frame to avoid churn.
        /// </summary>
        internal void Text(Rect r, string text, GUIStyle style)
        {
            UILabel label;
            if (labelIndex == labels.Count)
            {
                label = NGUITools.AddWidget<UILabel>(holder); label.font = font; label.translate = false; label.supportEncoding = false; label.multiLine = false; label.effectStyle = UILabel.Effect.Outline; label.effectColor = new Color(0f, 0f, 0f, .9f); label.effectDistance = Vector2.one; label.depth = 100; labels.Add(label);
            }
            else label = labels[labelIndex];
            labelIndex++;
            if (!label.gameObject.activeSelf) label.gameObject.SetActive(true);
            // Only MiddleRight is treated as right-aligned; every other alignment anchors at the
            // left edge.
            bool right = style.alignment == TextAnchor.MiddleRight;
            label.pivot = right ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;
            // Y is negated because local y points up while rect y points down; the label sits at
            // the rect's vertical center and is scaled by the style's font size.
            label.transform.localPosition = new Vector3(right ? r.xMax : r.x, -r.center.y, 0f); label.transform.localScale = new Vector3(style.fontSize, style.fontSize, 1f);
            label.lineWidth = Mathf.Max(1, Mathf.RoundToInt(r.width)); label.color = style.normal.textColor; label.text = text;
        }

        /// <summary>
        /// The first Fill of a frame reuses the background sprite when one exists; later fills use
        /// pooled solid textures.
        /// </summary>
        internal void Fill(Rect r, Color color)
        {
            if (rectIndex == 0 && background != null) { background.transform.localPosition = new Vector3(r.x, -r.y, 0f); background.transform.localScale = new Vector3(r.width, r.height, 1f); background.color = Color.white; rectIndex++; return; }
            // Maps the fill count to a pool slot that skips the background; with a background, the
            // third Fill has rectIndex 2 and uses solidIndex 1.
            int solidIndex = rectIndex++ - (background != null ? 1 : 0);
            UITexture texture;
            if (solidIndex == rects.Count) { texture = NGUITools.AddWidget<UITexture>(holder); texture.material = solid; texture.pivot = UIWidget.Pivot.TopLeft; rects.Add(texture); }
            else texture = rects[solidIndex];
            if (!texture.gameObject.activeSelf) texture.gameObject.SetActive(true);
            // Later fills get higher depth so they draw over earlier ones while staying below
            // labels.
            texture.depth = 1 + solidIndex; texture.transform.localPosition = new Vector3(r.x, -r.y, 0f); texture.transform.localScale = new Vector3(r.width, r.height, 1f); texture.color = color;
        }

        /// <summary>
        /// Must follow the frame's Fill/Text calls; hides pooled widgets that were not used this
        /// frame.
        /// </summary>
        internal void End()
        {
            for (int i = labelIndex; i < labels.Count; i++) labels[i].gameObject.SetActive(false);
            // With a background and no fills, first is -1, so Max(0) still hides every solid
            // texture.
            int first = rectIndex - (background != null ? 1 : 0);
            for (int i = Mathf.Max(0, first); i < rects.Count; i++) rects[i].gameObject.SetActive(false);
        }

        internal void Hide() { if (holder != null && holder.activeSelf) holder.SetActive(false); }
        internal bool HasFailed { get { return failed; } }
        /// <summary>
        /// Clears the failure latch and retry timer so the next Begin tries to build immediately.
        /// </summary>
        internal void Reset() { Dispose(); failed = false; nextTry = 0f; lastStatus = null; }
        internal void Fail(Exception ex) { failed = true; Dispose(); Plugin.Log.LogWarning("Native HUD fallback: " + ex); }
        /// <summary>
        /// Destroys the holder and material and forgets all cached references, so only Build can
        /// bring the HUD back.
        /// </summary>
        internal void Dispose()
        {
            if (holder != null) { holder.SetActive(false); UnityEngine.Object.Destroy(holder); }
            if (solid != null) UnityEngine.Object.Destroy(solid);
            holder = null; uiRoot = null; camera = null; font = null; renderDepth = 0f; background = null; solid = null; labels.Clear(); rects.Clear();
        }
    }

    [BepInPlugin(Guid, "Combat Statistics", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id, so UnpatchSelf removes only this plugin's patches.
        /// </summary>
        public const string Guid = "blockstory.combatstatistics";
        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> LogHits;
        internal static ConfigEntry<bool> TrackPets;
        internal static ConfigEntry<bool> UseNativeBindings;
        private Harmony harmony;
        private CombatHud hud;
        private bool patched;
        /// <summary>
        /// Static handle read by the static properties; OnDestroy clears it only if it still points
        /// at this object.
        /// </summary>
        private static Plugin instance;
        /// <summary>
        /// Thread id captured in Awake; PrepareCapture and SameSession refuse work from any other
        /// thread.
        /// </summary>
        private static int mainThread;
        private static float nextWarning;
        private ConfigEntry<KeyCode> toggleKey;
        private ConfigEntry<KeyCode> resetKey;
        private ConfigEntry<KeyCode> editKey;
        private ConfigEntry<bool> nativeHud;
        private UICustomCursor editCursor;
        private bool savedLocked;
        private bool savedVisible;
        private bool savedOsVisible;
        private CursorLockMode savedLockMode;
        private bool hudVisible;
        private PlayerHealth observedPlayer;
        private bool wasPlayerPresent;
        /// <summary>
        /// Incremented on every world change in SyncWorld; a caller keeps the value and later
        /// checks it with SameSession.
        /// </summary>
        internal static long SessionEpoch { get; private set; }
        internal static bool Operational { get { return instance != null && instance.patched && instance.isActiveAndEnabled; } }
        /// <summary>
        /// True only while editing with focus, a live player and the same game cursor still
        /// unlocked; the two prefixes below skip game input while it holds.
        /// </summary>
        internal static bool BlockUiInput { get { return Operational && Editing && instance.focused && instance.WorldActive && instance.editCursor != null && UICustomCursor.current == instance.editCursor && !instance.editCursor.Locked; } }
        private bool observedMultiplayer; private ushort observedLocalId; private SceneHandle observedScene;
        /// <summary>
        /// Emits at most one warning every five seconds and swallows its own exceptions so it can
        /// be called from catch blocks.
        /// </summary>
        internal static void Warn(string context, Exception ex) { try { float t = Time.realtimeSinceStartup; if (t < nextWarning) return; nextWarning = t + 5f; Log?.LogWarning(context + ": " + ex.GetType().Name + ": " + CombatLog.SafeName(ex.Message, 200)); } catch { } }
        /// <summary>
        /// Syncs world state before answering so a capture never lands in a session that has just
        /// ended.
        /// </summary>
        internal static bool PrepareCapture()
        {
            if (Thread.CurrentThread.ManagedThreadId != mainThread || !Operational) return false;
            instance.SyncWorld(); return instance.WorldActive;
        }
        internal static bool SameSession(long epoch)
        {
            if (Thread.CurrentThread.ManagedThreadId != mainThread || !Operational) return false;
            instance.SyncWorld(); return epoch == SessionEpoch;
        }
        internal static bool Editing { get; private set; }
        private bool WorldActive { get { return PlayerHealth.Instance != null && PlayerHealth.Instance.gameObject.activeInHierarchy && !PlayerHealth.Instance.IsDead(); } }
        /// <summary>
        /// Outside edit mode the HUD shows only with no game cursor or a locked one.
        /// </summary>
        private bool HudAllowed { get { return WorldActive && (Editing || UICustomCursor.current == null || UICustomCursor.current.Locked); } }

        private void Awake()
        {
            Log = Logger;
            instance = this;
            mainThread = Thread.CurrentThread.ManagedThreadId;
            Enabled = Config.Bind("General", "Enabled", true, "Enable combat tracking.");
            LogHits = Config.Bind("General", "DetailedHitLogging", false, "Opt-in diagnostic hit logs (rate limited). Older LogHits setting is no longer used.");
            TrackPets = Config.Bind("General", "TrackPets", true, "Track pets; multiplayer requires a confirmed local owner.");
            UseNativeBindings = Config.Bind("Controls", "UseNativeBindings", true, "Add mod actions to the vanilla Controls menu after game initialization. Restart required.");
            nativeHud = Config.Bind("HUD", "UseNativeHud", true, "Use vanilla NGUI font and HUD rendering; false = classic IMGUI fallback.");
            toggleKey = Config.Bind("HUD", "ToggleKey", KeyCode.F6, "Toggle HUD visibility.");
            resetKey = Config.Bind("HUD", "ResetKey", KeyCode.F8, "Reset accumulated combat statistics.");
            editKey = Config.Bind("HUD", "EditKey", KeyCode.F7, "Unlock cursor and move HUD; press again to save and exit.");
            hud = new CombatHud(Config.Bind("HUD", "X", -1f, "HUD left position in pixels. Negative = align right."), Config.Bind("HUD", "Y", 28f, "HUD top position in pixels."));
            harmony = new Harmony(Guid);
            try
            {
                // On failure, any partial patches are removed and patched stays false, so Update
                // and OnGUI do nothing.
                harmony.PatchAll(typeof(Plugin).Assembly);
                patched = true;
                Logger.LogInfo("Native HUD configured: " + nativeHud.Value);
                Logger.LogInfo("Native Controls integration: " + (UseNativeBindings.Value ? "enabled, deferred until game input is ready" : "disabled; using config keys"));
                Logger.LogInfo("Combat Statistics 1.0.0 loaded; Health.Attacked and PlayerHealth.Attacked patched.");
            }
            catch (Exception ex)
            {
                patched = false;
                try { harmony.UnpatchSelf(); } catch (Exception e) { Warn("Unpatch failed initialization", e); }
                try { NativeBindings.Shutdown(); } catch (Exception e) { Warn("Bindings failed initialization", e); }
                Logger.LogError(ex);
            }
        }

        private void SyncWorld()
        {
            PlayerHealth player = PlayerHealth.Instance;
            bool present = player != null && player.gameObject.activeInHierarchy;
            bool multiplayer = MultiplayerSessionSettings.IsMultiplayer;
            ushort localId = MultiplayerSessionSettings.LocalPlayerId;
            SceneHandle scene = SceneManager.GetActiveScene().handle;
            // Any change of player object, presence, multiplayer mode, local id or scene counts as
            // a new session.
            if (present != wasPlayerPresent || (present && !ReferenceEquals(player, observedPlayer)) || multiplayer != observedMultiplayer || localId != observedLocalId || scene != observedScene)
            {
                // Ends editing, hides the HUD and clears stats so data from the previous session
                // never carries over.
                EndEdit(); hudVisible = false; CombatLog.Reset();
                observedPlayer = present ? player : null; wasPlayerPresent = present;
                observedMultiplayer = multiplayer; observedLocalId = localId; observedScene = scene;
                SessionEpoch++; hud.ResetRenderer();
            }
        }

        private void Update()
        {
            if (!patched) return;
            try { UpdateCore(); }
            catch (Exception ex) { EndEdit(); Warn("HUD update", ex); }
        }
        private void UpdateCore()
        {
            SyncWorld();
            CombatLog.Prune(Time.realtimeSinceStartup);
            // Binding setup is retried here until the game cursor exists during gameplay.
            if (UseNativeBindings.Value && WorldActive && UICustomCursor.current != null) NativeBindings.TryInitWhenReady();
            // Hotkeys are accepted only with focus, and either in edit mode or in gameplay with
            // the cursor locked and no NGUI text field focused.
            bool controlsReady = focused && (Editing || (WorldActive && UICustomCursor.current != null && UICustomCursor.current.Locked && !UICamera.inputHasFocus));
            if (controlsReady && NativeBindings.Pressed(NativeBindings.Toggle, toggleKey.Value)) { hudVisible = !hudVisible; if (!hudVisible) { EndEdit(); hud.ResetRenderer(); } }
            if (controlsReady && NativeBindings.Pressed(NativeBindings.Reset, resetKey.Value)) { CombatLog.Reset(); Logger.LogInfo("Combat statistics reset."); }
            // Leaves edit mode once any condition for it stops holding, before the move key is
            // read, so that key can start a fresh edit.
            if (Editing && (!focused || !WorldActive || !Enabled.Value || !hudVisible || editCursor == null || UICustomCursor.current != editCursor || editCursor.Locked)) EndEdit();
            if (controlsReady && NativeBindings.Pressed(NativeBindings.Move, editKey.Value)) { if (Editing) EndEdit(); else if (focused && WorldActive && Enabled.Value) BeginEdit(); }
            if (Editing && (Input.GetKeyDown(KeyCode.Escape) || !focused)) EndEdit();
            if (Editing) hud.UpdateDrag();
            if (!hudVisible || !Enabled.Value || !HudAllowed || !nativeHud.Value) hud.HideNative();
        }

        private void BeginEdit()
        {
            UICustomCursor cursor = UICustomCursor.current;
            if (cursor == null) { Logger.LogWarning("Game cursor not available."); return; }
            // Saves the game and OS cursor state before unlocking; EndEdit restores these values.
            editCursor = cursor; savedLocked = cursor.Locked; savedVisible = cursor.Visible; savedOsVisible = Cursor.visible; savedLockMode = Cursor.lockState; hudVisible = true; Editing = true;
            try { hud.BeginEdit(); cursor.Locked = false; cursor.Visible = true; Cursor.visible = true; }
            catch (Exception ex) { EndEdit(); Warn("Begin HUD edit", ex); }
        }
        private void LateUpdate()
        {
            if (!Editing) return;
            // Re-asserts OS cursor visibility after other scripts' Update runs, and exits editing
            // once input blocking no longer holds.
            try { if (!BlockUiInput) EndEdit(); else Cursor.visible = true; }
            catch (Exception ex) { EndEdit(); Warn("HUD cursor", ex); }
        }
        private void EndEdit()
        {
            // Editing is cleared first, so a nested call from a catch block returns at once.
            if (!Editing) return;
            Editing = false; UICustomCursor cursor = editCursor; editCursor = null;
            try { hud?.EndEdit(); }
            catch (Exception ex) { Warn("Save HUD position", ex); }
            finally
            {
                try
                {
                    // Restores only if our edit cursor is still current and unlocked; the nested
                    // finally blocks attempt every restore step even if an earlier one throws.
                    if (cursor != null && UICustomCursor.current == cursor && !cursor.Locked)
                    {
                        try { cursor.Locked = savedLocked; }
                        finally { try { cursor.Visible = savedVisible; } finally { try { Cursor.lockState = savedLockMode; } finally { Cursor.visible = savedOsVisible; } } }
                    }
                }
                catch (Exception ex) { Warn("Restore game cursor", ex); }
                // Saving the config persists the HUD position changed while dragging.
                try { Config.Save(); } catch (Exception ex) { Warn("Save settings", ex); }
            }
        }
        private bool focused = true;
        /// <summary>
        /// Losing focus ends editing so the cursor is not left unlocked.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus) { focused = hasFocus; if (!focused) EndEdit(); }
        private void OnGUI()
        {
            if (!patched) return;
            // A drawing failure ends editing, hides the HUD and resets the renderer so it is
            // rebuilt on a later show.
            try { if (!hudVisible || !Enabled.Value || !HudAllowed) hud?.HideNative(); else hud.Draw(NativeBindings.Display(NativeBindings.Toggle, toggleKey.Value), NativeBindings.Display(NativeBindings.Reset, resetKey.Value), NativeBindings.Display(NativeBindings.Move, editKey.Value), Editing, nativeHud.Value); }
            catch (Exception ex) { EndEdit(); hudVisible = false; try { hud?.ResetRenderer(); } catch (Exception e) { Warn("HUD cleanup", e); } Warn("HUD drawing", ex); }
        }
        private void OnDisable() { EndEdit(); hudVisible = false; try { hud?.ResetRenderer(); } catch (Exception e) { Warn("HUD disable", e); } }
        private void OnDestroy()
        {
            // Cleared first so Update and OnGUI stop during teardown.
            patched = false;
            try { EndEdit(); }
            finally
            {
                try { hud?.Dispose(); } catch (Exception e) { Warn("HUD disposal", e); }
                try { harmony?.UnpatchSelf(); } catch (Exception e) { Warn("Unpatch", e); }
                try { NativeBindings.Shutdown(); } catch (Exception e) { Warn("Bindings disposal", e); }
                CombatLog.Reset();
                if (ReferenceEquals(instance, this)) instance = null;
            }
        }
    }

    /// <summary>
    /// Returning false skips UICamera.Update while input is blocked; any exception falls back to
    /// true so the game's own method still runs.
    /// </summary>
    [HarmonyPatch(typeof(UICamera), "Update")] internal static class HudUiInputPatch { [HarmonyPrefix] private static bool Prefix() { try { return !Plugin.BlockUiInput; } catch { return true; } } }
    [HarmonyPatch(typeof(MouseLook), "LateUpdate")] internal static class HudLookPatch { [HarmonyPrefix] private static bool Prefix() { try { return !Plugin.BlockUiInput; } catch { return true; } } }
}
