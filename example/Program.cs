// The start: builds a stand-in game world, loads the plugin as BepInEx does and plays commands read
// from standard input, one a line, until the input ends or "quit". With --no-hud the world has no
// NGUI HUD, so the plugin falls back to IMGUI.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CombatStatistics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// Each input line is passed to Run; the loop stops at end of input or once Run returns
        /// false after "quit", and the using block then disposes the host, also when an exception
        /// other than those Run catches escapes.
        /// </summary>
        private static void Main(string[] args)
        {
            using (Host host = new Host(!args.Contains("--no-hud")))
            {
                string line;
                while ((line = Console.ReadLine()) != null && host.Run(line)) { }
            }
        }
    }

    /// <summary>
    /// The host's part: the game world that the plugin expects, the plugin loaded into it, and the
    /// commands. Output goes to standard output, beside the plugin's log.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Printed for an unknown or empty command, and when a command's arguments fail to parse or
        /// are missing.
        /// </summary>
        private const string Usage = "commands: wait S | key K | hold K S | mouse X Y [down|up] | hit ATTACKER ENEMY DAMAGE | pet NAME [OWNER] | hurt ENEMY DAMAGE | menu | scene | multiplayer ID | show | controls | rebind ROW SLOT KEY | close | quit";
        /// <summary>
        /// Unity's built-in UI layer; the HUD root, its children and the UI camera's culling mask
        /// (1 &lt;&lt; 5 = 32) all use it.
        /// </summary>
        private const int UiLayer = 5;
        /// <summary>
        /// Every object made through Make, so that Dispose can destroy the whole world.
        /// </summary>
        private readonly List<GameObject> world = new List<GameObject>();
        /// <summary>
        /// Objects named by commands, reused by name so that repeated hits land on the same enemy;
        /// "player" is never stored here.
        /// </summary>
        private readonly Dictionary<string, GameObject> actors = new Dictionary<string, GameObject>();
        private readonly UICustomCursor cursor;
        private readonly MouseLook look;
        private readonly GameObject plugin;
        private UICamera uiCamera;
        private GameObject player, menuObject;
        private LoadKeybindings menu;

        /// <summary>
        /// Everything the plugin reads is built before the plugin object is added, and one frame is
        /// run so its first frame has passed before any command.
        /// </summary>
        public Host(bool ngui = true)
        {
            // These static fields keep the values a "multiplayer" command gave them in an earlier
            // host, so they are reset first.
            MultiplayerSessionSettings.IsMultiplayer = false; MultiplayerSessionSettings.LocalPlayerId = 0;
            cursor = Make("Cursor").AddComponent<UICustomCursor>();
            look = Make("Main Camera").AddComponent<MouseLook>();
            if (ngui) BuildHud();
            SpawnPlayer();
            // Made without Make, so it is not in world; "quit" and Dispose destroy it directly.
            plugin = new GameObject("BepInEx_Manager");
            plugin.AddComponent<Plugin>();
            PlayerLoop.RunFrame();
        }

        private GameObject Make(string name) { GameObject o = new GameObject(name); world.Add(o); return o; }

        /// <summary>
        /// The game's NGUI HUD: a root scaled so that one local unit is one pixel, seen on the UI
        /// layer by an orthographic camera, with a label, its font and a window sprite.
        /// </summary>
        private void BuildHud()
        {
            // The orthographic camera below sees 2 world units of height, so this scale makes one
            // local unit one pixel: on a 1080-pixel screen the scale is about 0.00185 and the
            // label at (-900, 500) sits 900 pixels left of and 500 above the centre.
            GameObject root = Make("UI Root"); root.layer = UiLayer; root.transform.localScale = new Vector3(2f / Screen.height, 2f / Screen.height, 2f / Screen.height);
            root.AddComponent<UIRoot>(); root.AddComponent<HUDController>();
            // Ten units back, so the root at z 0 lies in front of the camera.
            GameObject eye = Make("UI Camera"); eye.layer = UiLayer; eye.transform.localPosition = new Vector3(0f, 0f, -10f);
            Camera camera = eye.AddComponent<Camera>(); camera.orthographicSize = 1f; camera.cullingMask = 1 << UiLayer;
            uiCamera = eye.AddComponent<UICamera>();
            UIFont font = NGUITools.AddChild(root).AddComponent<UIFont>(); font.name = "Game Font"; font.material = new Material(Shader.Find("Unlit/Transparent Colored"));
            UILabel label = NGUITools.AddWidget<UILabel>(root); label.font = font; label.text = "Health 100"; label.transform.localPosition = new Vector3(-900f, 500f, 0f);
            UISprite window = NGUITools.AddWidget<UISprite>(root); window.atlas = NGUITools.AddChild(root).AddComponent<UIAtlas>(); window.spriteName = "WindowBackground"; window.type = UISprite.Type.Sliced;
        }

        private void SpawnPlayer()
        {
            // The new player's PlayerHealth sets Instance in its Awake, so "hurt" always goes to
            // the newest player.
            if (player != null) Object.Destroy(player);
            player = Make("Player"); player.AddComponent<PlayerHealth>();
        }

        /// <summary>
        /// An entry that compares equal to null, as a destroyed object does, is replaced with a new
        /// object of the same name.
        /// </summary>
        private GameObject Actor(string name)
        {
            GameObject actor;
            if (name == "player") return player;
            if (!actors.TryGetValue(name, out actor) || actor == null) actors[name] = actor = Make(name);
            return actor;
        }

        /// <summary>
        /// At least one frame, the rest rounded: with a step of 0.02 s, "wait 0.5" runs 25 frames
        /// and "wait 0" or a negative time runs one.
        /// </summary>
        private static void Frames(float seconds) { for (int i = Math.Max(1, (int)Math.Round(seconds / PlayerLoop.Step)); i > 0; i--) PlayerLoop.RunFrame(); }
        /// <summary>
        /// Invariant culture, so "0.5" parses the same whatever the system locale.
        /// </summary>
        private static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }
        /// <summary>
        /// Case-insensitive, so "f6" and "F6" both work; an unknown name throws ArgumentException,
        /// which Run answers with the usage text.
        /// </summary>
        private static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

        /// <summary>Plays one command; false once the plugin has been destroyed by "quit".</summary>
        public bool Run(string line)
        {
            // Empty entries are dropped, so repeated spaces do not shift the arguments and a blank
            // line gives an empty array.
            string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (a.Length > 0 ? a[0] : "")
                {
                    case "wait": Frames(Number(a[1])); break;
                    // The press is followed by one frame so that code reading the key that frame
                    // sees it.
                    case "key": Input.Press(Key(a[1])); Frames(0f); break;
                    // The key stays held for every frame of the wait and is released after the
                    // last one; no frame runs after the release.
                    case "hold": Input.Hold(Key(a[1]), true); Frames(Number(a[2])); Input.Hold(Key(a[1]), false); break;
                    case "mouse":
                        Input.mousePosition = new Vector3(Number(a[1]), Number(a[2]), 0f);
                        // Any fourth word other than "down" releases the button.
                        if (a.Length > 3) Input.SetMouseButton(a[3] == "down");
                        Frames(0f); break;
                    case "hit":
                        {
                            // The Health component is added only on the first hit, so later hits
                            // go on from the enemy's remaining health.
                            GameObject enemy = Actor(a[2]); Health health = enemy.GetComponent<Health>() ?? enemy.AddComponent<Health>();
                            health.Attacked(Number(a[3]), Actor(a[1])); Console.WriteLine(a[2] + " health " + health.health); Frames(0f); break;
                        }
                    // Each "pet" adds another Pet component; without an owner argument the pet
                    // belongs to the current local player id.
                    case "pet": Actor(a[1]).AddComponent<Pet>().ownerId = a.Length > 2 ? ushort.Parse(a[2]) : MultiplayerSessionSettings.LocalPlayerId; Frames(0f); break;
                    // The named actor is passed as the attacker of the player.
                    case "hurt": PlayerHealth.Instance.Attacked(Number(a[2]), Actor(a[1])); Console.WriteLine("player health " + PlayerHealth.Instance.health); Frames(0f); break;
                    // An unlocked cursor is what the game's menus use, so the toggle stands for
                    // opening and closing a menu.
                    case "menu": cursor.Locked = !cursor.Locked; Console.WriteLine(cursor.Locked ? "menu closed" : "menu open"); Frames(0f); break;
                    // After the load, every named actor is destroyed and forgotten and a new
                    // player replaces the old one, so nothing carries over into the new scene.
                    case "scene":
                        SceneManager.LoadScene("Scene");
                        foreach (GameObject actor in actors.Values) Object.Destroy(actor);
                        actors.Clear(); SpawnPlayer(); Frames(0f); break;
                    // The id is set before the flag, so the session never reads as multiplayer
                    // with the old id.
                    case "multiplayer": MultiplayerSessionSettings.LocalPlayerId = ushort.Parse(a[1]); MultiplayerSessionSettings.IsMultiplayer = true; Frames(0f); break;
                    case "show": Show(); break;
                    case "controls": OpenControls(); break;
                    // ROW and SLOT are indexes as PrintRows numbers them; the key becomes a
                    // lowercase keyboard path such as "<Keyboard>/f6".
                    case "rebind": Rows()[int.Parse(a[1])].keys[int.Parse(a[2])].Rebind("<Keyboard>/" + Key(a[3]).ToString().ToLowerInvariant()); PrintRows(); break;
                    // As in Unity, hiding the menu disables its BindKey rows, whose OnDisable
                    // turns the game's actions back on after a rebind left one off.
                    case "close": if (menuObject != null) menuObject.SetActive(false); cursor.Locked = true; Frames(0f); break;
                    // Only the plugin goes here; the world is destroyed when the host is disposed.
                    case "quit": Object.Destroy(plugin); return false;
                    default: Console.WriteLine(Usage); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException) { Console.WriteLine(Usage); }
            return true;
        }

        /// <summary>
        /// Prints what was drawn in the last frame, in screen pixels counted from the top left: the
        /// plugin's NGUI widgets in depth order, or else the IMGUI calls in drawing order.
        /// </summary>
        private void Show()
        {
            // FindObjectsOfTypeAll also returns inactive objects, so activeInHierarchy keeps a
            // hidden HUD from being reported.
            GameObject native = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(o => o.name == "CombatStatistics.NativeHUD" && o.activeInHierarchy);
            List<string> lines = new List<string>();
            if (native != null)
                foreach (UIWidget w in native.GetComponentsInChildren<UIWidget>().OrderBy(w => w.depth))
                {
                    // a is the widget's origin and b the point one local unit right and one down;
                    // since the root makes one unit one pixel, a widget scaled 200 by 30 gives a
                    // 200x30 rect.
                    Vector3 a = ScreenPoint(w.transform.position), b = ScreenPoint(w.transform.TransformPoint(new Vector3(1f, -1f, 0f)));
                    UILabel label = w as UILabel; UISprite sprite = w as UISprite;
                    // Labels print their text at their origin; every other widget prints its
                    // filled rect and colour, plus the sprite name for sprites.
                    lines.Add(label != null ? Text(a.x, a.y, label.text) : Fill(new Rect(a.x, a.y, b.x - a.x, b.y - a.y), w.color) + (sprite != null ? " sprite " + sprite.spriteName : ""));
                }
            else foreach (GUI.Drawn d in GUI.drawn) lines.Add(d.text != null ? Text(d.rect.x, d.rect.y, d.text) : Fill(d.rect, d.color));
            // Nothing drawn by either path counts as a hidden HUD.
            Console.WriteLine(lines.Count == 0 ? "HUD hidden" : "HUD drawn by " + (native != null ? "NGUI" : "IMGUI") + ":");
            foreach (string line in lines) Console.WriteLine("  " + line);
            // The UI click count is 0 when the world was built without a HUD and so has no UI
            // camera.
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "mouse look turned {0:0}; UI clicks {1}", look.yaw, uiCamera != null ? uiCamera.presses : 0));
        }

        /// <summary>
        /// Unity screen y counts up from the bottom, so it is flipped: s.y 1000 on a 1080-pixel
        /// screen prints as 80.
        /// </summary>
        private Vector3 ScreenPoint(Vector3 world) { Vector3 s = uiCamera.cachedCamera.WorldToScreenPoint(world); return new Vector3(s.x, Screen.height - s.y, 0f); }
        private static string Text(float x, float y, string text) { return string.Format(CultureInfo.InvariantCulture, "text {0:0},{1:0} {2}", x, y, text); }
        private static string Fill(Rect r, Color c) { return string.Format(CultureInfo.InvariantCulture, "fill {0:0},{1:0} {2:0}x{3:0} {4}", r.x, r.y, r.width, r.height, c); }

        /// <summary>
        /// The game's Controls menu, holding one action of the game's own; opening it unlocks the
        /// cursor, as the game's menus do.
        /// </summary>
        private void OpenControls()
        {
            // The menu and its action are built once and reused by every later "controls".
            if (menuObject == null)
            {
                InputActionMap game = new InputActionMap("Player");
                // The second binding has an empty path, so the row shows an empty second slot
                // beside Space.
                InputAction jump = game.AddAction("Jump", InputActionType.Button, "<Keyboard>/space"); jump.AddBinding(new InputBinding { path = "" });
                // Enabled and registered as the game's map so that BindKey.OnDisable can turn it
                // back on.
                game.Enable(); LoadKeybindings.gameActions = game;
                menuObject = Make("Controls"); menuObject.AddComponent<UIDraggablePanel>(); menuObject.AddComponent<SettingsPageNavigation>();
                menu = menuObject.AddComponent<LoadKeybindings>(); menu.container = NGUITools.AddChild(menuObject); menu.actions = new[] { InputActionReference.Create(jump) };
            }
            menuObject.SetActive(true); cursor.Locked = false;
            // loadAllKeybinds destroys the old rows first, so each opening lists every action
            // once.
            menu.loadAllKeybinds(); PrintRows();
        }

        /// <summary>
        /// Only active rows, in hierarchy order, which is the order PrintRows numbers and "rebind"
        /// indexes.
        /// </summary>
        private KeybindingEntry[] Rows() { return menu.container.GetComponentsInChildren<KeybindingEntry>(); }
        private void PrintRows()
        {
            KeybindingEntry[] rows = Rows();
            // For the menu built above the output is "0. Jump: [Space] []".
            for (int i = 0; i < rows.Length; i++) Console.WriteLine(i + ". " + rows[i].label + ": [" + string.Join("] [", rows[i].keys.Select(k => k.text)) + "]");
        }

        /// <summary>Ends the plugin, if "quit" did not, and the world, so that another host can start.</summary>
        public void Dispose()
        {
            // The player is in world, being made through Make; the named actors are destroyed
            // separately.
            Object.Destroy(plugin);
            foreach (GameObject o in world) Object.Destroy(o);
            foreach (GameObject o in actors.Values) Object.Destroy(o);
        }
    }
}
