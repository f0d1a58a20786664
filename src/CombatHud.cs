/*
 * Draws a fixed-size combat statistics panel from CombatLog on each repaint: current and peak DPS,
 * a 30-second per-second history graph, damage totals, the player/pet share and the top damage
 * sources. Every drawing helper goes through Fill and Label, which send output to the NativeHud
 * renderer or to IMGUI depending on the nativeDrawing flag set for the current Draw call. A small
 * state machine (Pending, Native, Fallback) tries the native renderer first and waits a grace
 * period for it. On an exception or timeout it pins IMGUI until ResetRenderer runs. The panel
 * position comes from two config entries, except in edit mode, where BeginEdit, UpdateDrag and
 * EndEdit move the panel and write it back.
 */
using BepInEx.Configuration;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace CombatStatistics
{
    internal sealed class CombatHud
    {
        /// <summary>
        /// Panel size in pixels. Every layout rectangle below is an absolute offset inside this
        /// 340x430 box, so changing the size means reworking those offsets.
        /// </summary>
        private const float Width = 340f, Height = 430f;
        /// <summary>
        /// Pending means no native frame has begun yet, Native is set after the first successful
        /// Begin, and Fallback pins IMGUI until ResetRenderer.
        /// </summary>
        private enum RendererMode { Pending, Native, Fallback }
        private readonly ConfigEntry<float> xConfig, yConfig;
        private readonly NativeHud native = new NativeHud();
        /// <summary>
        /// Real time at which native drawing first failed to begin; -1 means no grace wait is
        /// running.
        /// </summary>
        private float unavailableSince = -1f;
        /// <summary>
        /// Last useNative value seen by Draw, so a change in the setting triggers ResetRenderer
        /// exactly once.
        /// </summary>
        private bool previousNativeSetting = true;
        internal void HideNative() { native.Hide(); unavailableSince = -1f; }
        /// <summary>
        /// Going back to Pending lets the native renderer be tried again after a fallback.
        /// </summary>
        internal void ResetRenderer() { native.Reset(); rendererMode = RendererMode.Pending; unavailableSince = -1f; }
        /// <summary>
        /// Disposes the native renderer before pinning IMGUI, so no native output stays on screen
        /// alongside the IMGUI panel.
        /// </summary>
        private void SelectFallback(string reason)
        {
            native.Dispose();
            rendererMode = RendererMode.Fallback;
            Plugin.Log.LogWarning("HUD renderer: IMGUI for this HUD session (" + reason + "). Toggle HUD to retry NGUI.");
        }
        internal void Dispose() { native.Dispose(); }
        /// <summary>
        /// nativeDrawing is true only inside a Draw call whose native Begin succeeded; Fill and
        /// Label read it to choose the backend.
        /// </summary>
        private bool dragging, nativeDrawing;
        private RendererMode rendererMode = RendererMode.Pending;
        private const float NativeGraceSeconds = 3f;
        private Vector2 dragOffset;
        private Rect panel;
        private GUIStyle title, small, normal, value, large, largeRight;
        internal CombatHud(ConfigEntry<float> x, ConfigEntry<float> y)
        {
            xConfig = x; yConfig = y;
        }
        /// <summary>
        /// Copies the default label style and removes padding so text sits exactly in the given
        /// rect; Clip cuts text that overflows the rect.
        /// </summary>
        private static GUIStyle Style(int size, Color color, TextAnchor align, bool bold = false)
        {
            return new GUIStyle(GUI.skin.label) { fontSize = size, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal, alignment = align, padding = new RectOffset(0, 0, 0, 0), clipping = TextClipping.Clip, normal = { textColor = color } };
        }
        private void EnsureStyles()
        {
            // Checking title alone guards all six styles, because they are always assigned
            // together.
            if (title != null) return;
            title = Style(16, TextColor, TextAnchor.MiddleLeft, true);
            small = Style(11, Muted, TextAnchor.MiddleLeft);
            normal = Style(13, Muted, TextAnchor.MiddleLeft);
            value = Style(13, TextColor, TextAnchor.MiddleRight, true);
            large = Style(27, Green, TextAnchor.MiddleLeft, true);
            largeRight = Style(18, Gold, TextAnchor.MiddleRight, true);
        }
        private void Fill(Rect r, Color color)
        {
            // The native path receives rect and color unchanged. The IMGUI path tints the white
            // texture through GUI.color and restores the old color so later draws are unaffected.
            if (nativeDrawing) { native.Fill(r, color); return; }
            Color old = GUI.color; GUI.color = color;
            GUI.DrawTexture(r, Texture2D.whiteTexture); GUI.color = old;
        }
        /// <summary>
        /// Keeps the panel fully on screen; Mathf.Max pins it to 0 when the screen is smaller than
        /// the panel. Example: on a 1920-wide screen, x=1700 with width 340 clamps to 1580.
        /// </summary>
        private static Rect Clamp(Rect r)
        {
            r.x = Mathf.Clamp(r.x, 0f, Mathf.Max(0f, Screen.width - r.width));
            r.y = Mathf.Clamp(r.y, 0f, Mathf.Max(0f, Screen.height - r.height));
            return r;
        }
        private Rect ConfigPosition()
        {
            float x = xConfig.Value, y = yConfig.Value;
            // NaN or infinite config values are replaced: x by -1, which selects the
            // right-anchored default, and y by 28.
            if (float.IsNaN(x) || float.IsInfinity(x)) x = -1f;
            if (float.IsNaN(y) || float.IsInfinity(y)) y = 28f;
            // A negative x anchors the panel 24 pixels from the right edge; on a 1920-wide screen
            // x becomes 1920-340-24 = 1556.
            return Clamp(new Rect(x < 0f ? Screen.width - Width - 24f : x, y, Width, Height));
        }
        /// <summary>
        /// Edit mode starts from the configured position; Draw stops overwriting panel from config
        /// until editing ends.
        /// </summary>
        internal void BeginEdit() { dragging = false; panel = ConfigPosition(); }
        /// <summary>
        /// Writes the edited position back, so later non-edit draws read the new spot from config.
        /// </summary>
        internal void EndEdit() { dragging = false; xConfig.Value = panel.x; yConfig.Value = panel.y; }
        internal void UpdateDrag()
        {
            Vector3 mouse = Input.mousePosition;
            // Input.mousePosition has its origin at the bottom-left and GUI rects at the top-left,
            // so y is flipped.
            Vector2 point = new Vector2(mouse.x, Screen.height - mouse.y);
            Rect grip = new Rect(panel.x, panel.y, Width, 34f);
            // Only a press on the 34-pixel title bar starts a drag. dragOffset keeps the grab
            // point under the cursor instead of snapping the panel corner to it.
            if (Input.GetMouseButtonDown(0) && grip.Contains(point)) { dragging = true; dragOffset = point - panel.position; }
            if (dragging && Input.GetMouseButton(0)) panel.position = point - dragOffset;
            else if (!Input.GetMouseButton(0)) dragging = false;
            // Arrow keys move 420 pixels per second of unscaled time, so they still work while
            // game time is slowed or paused; at 60 fps each held frame moves about 7 pixels.
            float speed = 420f * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.LeftArrow)) panel.x -= speed;
            if (Input.GetKey(KeyCode.RightArrow)) panel.x += speed;
            if (Input.GetKey(KeyCode.UpArrow)) panel.y -= speed;
            if (Input.GetKey(KeyCode.DownArrow)) panel.y += speed;
            panel = Clamp(panel);
        }
        internal void Draw(string toggle, string reset, string edit, bool editing, bool useNative)
        {
            // Outside edit mode the position is re-read on every event, so config changes apply
            // immediately.
            if (!editing) panel = ConfigPosition();
            // Only Repaint events draw; layout and input events return after the position update.
            if (Event.current == null || Event.current.type != EventType.Repaint) return;
            EnsureStyles();
            nativeDrawing = false;
            // A changed native setting resets the renderer state, so the new choice is tried from
            // Pending.
            if (useNative != previousNativeSetting) { ResetRenderer(); previousNativeSetting = useNative; }
            if (useNative && rendererMode != RendererMode.Fallback)
            {
                // Begin's result says whether native drawing can happen this frame. An exception
                // is recorded through Fail and leaves nativeDrawing false.
                try { nativeDrawing = native.Begin(panel); }
                catch (Exception error) { native.Fail(error); }
                if (nativeDrawing)
                {
                    if (rendererMode != RendererMode.Native)
                        Plugin.Log.LogInfo("HUD renderer: native NGUI selected for this HUD session.");
                    // Success clears the grace timer; the info log fires only on the transition
                    // into Native.
                    rendererMode = RendererMode.Native; unavailableSince = -1f;
                }
                else
                {
                    native.Hide();
                    float now = Time.realtimeSinceStartup;
                    if (unavailableSince < 0f) unavailableSince = now;
                    // A recorded exception falls back at once; otherwise fallback comes after
                    // NativeGraceSeconds of continuous unavailability. Until then the frame draws
                    // nothing, neither native nor IMGUI.
                    if (native.HasFailed || now - unavailableSince >= NativeGraceSeconds)
                        SelectFallback(native.HasFailed ? "native renderer exception" : "NGUI unavailable for 3 seconds");
                    else
                        return;
                }
            }
            if (!nativeDrawing) native.Hide();
            // finally uses wasNative to choose End or EndGroup. After a drawing exception
            // rendererMode is Fallback, so End is skipped for the disposed renderer.
            bool wasNative = nativeDrawing;
            Color oldColor = GUI.color;
            int oldDepth = GUI.depth;
            // Depth -100 places the IMGUI panel in front of GUI drawn at higher depth values.
            GUI.color = Color.white; GUI.depth = -100;
            // BeginGroup makes all following IMGUI rects relative to the panel's corner; the
            // native path received the panel through Begin instead.
            if (!nativeDrawing) GUI.BeginGroup(panel);
            try
            {
            Fill(new Rect(0, 0, Width, Height), nativeDrawing ? new Color(.15f, .11f, .07f, .88f) : new Color(.065f, .085f, .115f, .94f));
            Fill(new Rect(0, 0, Width, 34), editing ? new Color(.28f, .23f, .12f) : (nativeDrawing ? new Color(.24f, .17f, .09f, .84f) : new Color(.13f, .17f, .22f)));
            Fill(new Rect(0, 0, 3, 34), editing ? Gold : Green);
            Label(new Rect(13, 0, 314, 34), editing ? "MOVE HUD / DRAG HERE" : "COMBAT STATISTICS", title);
            Label(new Rect(13, 42, 150, 16), "DPS / LAST 5 SEC", small);
            Label(new Rect(13, 58, 150, 34), CombatLog.Dps.ToString("N2"), large);
            Label(new Rect(190, 42, 135, 16), "PEAK DPS", small);
            Label(new Rect(175, 58, 150, 34), CombatLog.PeakDps.ToString("N2"), largeRight);
            Line(98); DrawGraph(); Line(205);
            Row(210, "Total damage", CombatLog.PlayerTotal + CombatLog.PetTotal, Green);
            Row(230, "Player damage", CombatLog.PlayerTotal, TextColor);
            Row(250, "Pet damage", CombatLog.PetTotal, Gold);
            Row(270, "Damage received", CombatLog.IncomingTotal, Red);
            DrawShare();
            Label(new Rect(13, 311, 190, 18), "Hits dealt / received", normal);
            // value is a shared style whose color Row and DrawSources change, so it is reset
            // before each use.
            value.normal.textColor = TextColor;
            Label(new Rect(200, 311, 125, 18), string.Format("{0} / {1}", CombatLog.OutgoingHits, CombatLog.IncomingHits), value);
            Line(333);
            Label(new Rect(13, 336, 312, 16), "TOP SOURCES / TOTAL DAMAGE", small);
            DrawSources(); Line(401);
            // The footer names come from the caller, so it shows whichever keys Draw was given.
            Label(new Rect(13, 403, 314, 16), editing ? edit + ": Save   |   Drag or arrow keys" : toggle + ": HUD   |   " + edit + ": Move   |   " + reset + ": Reset", small);
            }
            catch (Exception error) when (nativeDrawing)
            {
                // The filter catches only native drawing errors. IMGUI exceptions propagate after
                // finally has closed the group.
                native.Fail(error); SelectFallback("native drawing exception");
            }
            finally
            {
                if (wasNative)
                {
                    if (rendererMode == RendererMode.Native)
                    {
                        try { native.End(); }
                        catch (Exception error) { native.Fail(error); SelectFallback("native cleanup exception"); }
                    }
                }
                else GUI.EndGroup();
                nativeDrawing = false;
                // Restores global GUI color and depth even on an exception, so other GUI code is
                // unaffected.
                GUI.color = oldColor; GUI.depth = oldDepth;
            }
        }
        private void Label(Rect rect, string text, GUIStyle style)
        {
            if (nativeDrawing) native.Text(rect, text, style);
            else GUI.Label(rect, text, style);
        }
        private void DrawGraph()
        {
            // peak starts at 1, so an all-zero history never divides by zero and the axis reads 1,
            // 0.5 and 0.
            float now = Time.realtimeSinceStartup; double peak = 1;
            for (int index = 0; index < 30; index++) peak = Math.Max(peak, CombatLog.GetHistory(index, now));
            Label(new Rect(13, 102, 310, 18), "DAMAGE PER SECOND / 30 SEC", small);
            Rect area = new Rect(45, 122, 280, 62);
            for (int line = 0; line <= 2; line++)
            {
                // Three gridlines sit at the top, middle and bottom; their labels are peak, peak/2
                // and 0, e.g. 84, 42 and 0 for a peak of 84.
                float y = area.y + line * area.height / 2f;
                Fill(new Rect(area.x, y, area.width, 1), new Color(.25f, .3f, .37f, .8f));
                Label(new Rect(13, y - 7, 32, 14), (peak * (2 - line) / 2).ToString("0.#"), small);
            }
            // Each of the 30 bars gets 280/30 ≈ 9.33 pixels, drawn step-2 wide with a one-pixel
            // gap on each side.
            float step = area.width / 30f;
            for (int index = 0; index < 30; index++)
            {
                // History index 0 is drawn rightmost, in gold, under the "Now (partial)" label.
                // Heights scale to peak, so 42 against a peak of 84 fills 31 of 62 pixels.
                float height = (float)(CombatLog.GetHistory(29 - index, now) / peak) * area.height;
                if (height <= 0f) continue;
                Fill(new Rect(area.x + index * step + 1, area.yMax - height, step - 2, height), index == 29 ? Gold : Green);
            }
            Label(new Rect(45, 185, 140, 16), "-30s", small); Label(new Rect(238, 185, 90, 16), "Now (partial)", small);
        }
        private void DrawShare()
        {
            double total = CombatLog.PlayerTotal + CombatLog.PetTotal;
            // With player 300 and pets 100, fraction is 0.75: a 235.5-pixel green bar, a
            // 78.5-pixel gold bar and "Player 75% / Pets 25%". With no damage only the grey track
            // and 0% are shown.
            float fraction = total > 0 ? (float)(CombatLog.PlayerTotal / total) : 0f;
            float width = 314f;
            Fill(new Rect(13, 293, width, 5), new Color(.25f, .3f, .37f));
            if (total > 0) { Fill(new Rect(13, 293, width * fraction, 5), Green); Fill(new Rect(13 + width * fraction, 293, width * (1f - fraction), 5), Gold); }
            Label(new Rect(13, 298, 312, 13),
                string.Format("Player {0:0.#}%   /   Pets {1:0.#}%", fraction * 100, total > 0 ? (1f - fraction) * 100 : 0),
                small);
        }
        private void DrawSources()
        {
            IReadOnlyList<CombatLog.SourceStat> stats = CombatLog.GetSources();
            if (stats.Count == 0) { Label(new Rect(13, 352, 310, 18), "No outgoing damage yet", normal); return; }
            // Shows up to three sources in the order GetSources returns them.
            for (int index = 0; index < Math.Min(3, stats.Count); index++)
            {
                CombatLog.SourceStat stat = stats[index];
                float y = 351 + index * 16;
                Label(new Rect(13, y, 195, 16), stat.Name + " (" + stat.Hits + ")", normal);
                // Damage is green for the PLAYER category and gold for any other.
                value.normal.textColor = stat.Category == "PLAYER" ? Green : Gold;
                Label(new Rect(205, y, 120, 16), stat.Damage.ToString("N2"), value);
            }
        }
        private void Line(float y) { Fill(new Rect(13, y, 314, 1), new Color(.25f, .3f, .37f, .8f)); }
        private void Row(float y, string label, double amount, Color color)
        {
            Label(new Rect(13, y, 150, 21), label, normal);
            value.normal.textColor = color;
            Label(new Rect(170, y, 155, 21), amount.ToString("N2"), value);
        }
        private static readonly Color TextColor = Color.white, Muted = Color.white;
        private static readonly Color Green = new Color(.48f, .91f, .69f), Red = new Color(1f, .57f, .54f), Gold = new Color(.97f, .8f, .48f);
    }
}
