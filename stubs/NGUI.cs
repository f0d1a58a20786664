// Stand-in for NGUI, the game's user interface library: roots, the UI camera, widgets and the
// helpers that add them. Widgets keep the values set on them; nothing is rendered.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public static readonly List<UIRoot> list = new List<UIRoot>();
    private void OnEnable() { list.Add(this); }
    private void OnDisable() { list.Remove(this); }
}

public class UICamera : MonoBehaviour
{
    public static bool inputHasFocus;
    /// <summary>Mouse presses handed to the game's UI.</summary>
    public int presses;
    public Camera cachedCamera { get { return GetComponent<Camera>(); } }
    public static UICamera FindCameraForLayer(int layer)
    {
        foreach (UICamera c in Resources.FindObjectsOfTypeAll<UICamera>())
            if (c.isActiveAndEnabled && c.cachedCamera != null && (c.cachedCamera.cullingMask & (1 << layer)) != 0) return c;
        return null;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { if (Input.GetMouseButtonDown(0)) presses++; }
}

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public Pivot pivot = Pivot.Center;
    public int depth;
    public Color color = Color.white;
}

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline }
    public UIFont font;
    public float alpha = 1f;
    public bool translate = true, supportEncoding = true, multiLine = true;
    public Effect effectStyle;
    public Color effectColor;
    public Vector2 effectDistance;
    public int lineWidth;
    public string text = "";
}

public class UISprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled }
    public UIAtlas atlas;
    public string spriteName;
    public Type type;
}

public class UITexture : UIWidget { public Material material; }
public class UIFont : MonoBehaviour { public Material material; }
public class UIAtlas : MonoBehaviour { }
public class UIPanel : MonoBehaviour { }

public class UIDraggablePanel : MonoBehaviour
{
    public int scrollbarUpdates;
    public void UpdateScrollbars(bool recalculateBounds) { scrollbarUpdates++; }
}

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent)
    {
        GameObject child = new GameObject("GameObject") { layer = parent.layer };
        // NGUI's AddChild also resets the child's local position, rotation and scale; this one
        // only parents it.
        child.transform.SetParent(parent.transform);
        return child;
    }
    public static T AddWidget<T>(GameObject parent) where T : UIWidget, new()
    {
        GameObject child = AddChild(parent); child.name = typeof(T).Name;
        return child.AddComponent<T>();
    }
}
