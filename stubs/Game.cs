// Stand-in for the game's own classes that the plugin reads and patches: health of the player and
// of enemies, pets, the multiplayer session, the game cursor, mouse look, the HUD parts and the
// Controls menu. Methods that Harmony patches are kept from inlining, or their patches are skipped.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;

public class Health : MonoBehaviour
{
    public float health = 100f;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Attacked(float damage, GameObject attacker) { health = Mathf.Max(0f, health - damage); }
}

public class PlayerHealth : MonoBehaviour
{
    public static PlayerHealth Instance;
    public float health = 100f;
    private void Awake() { Instance = this; }
    public bool IsDead() { return health <= 0f; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Attacked(float damage, GameObject attacker) { health = Mathf.Max(0f, health - damage); }
}

/// <summary>A pet, and the player id of its owner.</summary>
public class Pet : MonoBehaviour { public ushort ownerId; }

public static class MultiplayerSessionSettings
{
    public static bool IsMultiplayer;
    public static ushort LocalPlayerId;
}

public class UICustomCursor : MonoBehaviour
{
    public static UICustomCursor current;
    /// <summary>Locked while playing; a menu unlocks it.</summary>
    public bool Locked = true, Visible;
    private void Awake() { current = this; }
}

public class MouseLook : MonoBehaviour
{
    public float yaw;
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate() { yaw += Input.GetAxis("Mouse X"); }
}

public class HUDController : MonoBehaviour { }
public class HUDQuickAccess : MonoBehaviour { }
public class HUDFPS : MonoBehaviour { }

public class SettingsPageNavigation : MonoBehaviour
{
    public int rebuilds;
    public void Rebuild() { rebuilds++; }
}

/// <summary>The Controls menu: a row in the container for each action.</summary>
public class LoadKeybindings : MonoBehaviour
{
    /// <summary>The game's own actions, which it turns on again when a binding row closes.</summary>
    public static InputActionMap gameActions;
    public InputActionReference[] actions;
    public GameObject container;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void loadAllKeybinds()
    {
        foreach (KeybindingEntry old in container.GetComponentsInChildren<KeybindingEntry>(true)) Destroy(old.gameObject);
        for (int index = 0; index < actions.Length; index++)
            NGUITools.AddChild(container).AddComponent<KeybindingEntry>().SetParams(actions[index].action.name, this, index, actions[index]);
    }
}

/// <summary>A row of the Controls menu: its label and a BindKey per binding slot.</summary>
public class KeybindingEntry : MonoBehaviour
{
    public string label;
    public BindKey[] keys;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetParams(string label, LoadKeybindings menu, int index, InputActionReference reference)
    {
        this.label = label; keys = new BindKey[2];
        for (int slot = 0; slot < keys.Length; slot++)
        {
            keys[slot] = NGUITools.AddChild(gameObject).AddComponent<BindKey>();
            keys[slot].actionReference = reference; keys[slot].bindingIndex = slot; keys[slot].LoadBinding();
        }
    }
}

/// <summary>One binding slot of a row: shows its binding and rebinds it.</summary>
public class BindKey : MonoBehaviour
{
    public InputActionReference actionReference;
    public int bindingIndex;
    public string text = "";
    public void LoadBinding() { text = actionReference.action.GetBindingDisplayString(bindingIndex); }
    /// <summary>The input system takes overrides only on a disabled action, so it stays off afterwards.</summary>
    public void Rebind(string path)
    {
        InputAction action = actionReference.action;
        action.Disable(); action.ApplyBindingOverride(bindingIndex, path);
        PlayerPrefs.SetString(string.Format("Rebind_{0}_{1}", action.name, bindingIndex), path); PlayerPrefs.Save();
        LoadBinding();
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDisable() { if (LoadKeybindings.gameActions != null) LoadKeybindings.gameActions.Enable(); }
}
