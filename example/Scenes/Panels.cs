using uGUIPanelManager;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The panels of the canvases: each a uGUIManagedPanel named as the code asks for it, under a root
/// that carries the tag the code finds it by.
/// </summary>
public static class Panels
{
    /// <summary>A panel holding a component of type T under a tagged root (the root stays active so the tag finds it).</summary>
    public static T Tagged<T>(Transform parent, string tag, string panelName, bool shown = false) where T : Component
    {
        var root = SceneKit.Obj(tag + "Root", parent, tag, typeof(RectTransform));
        return Panel<T>(root.transform, panelName, shown);
    }

    /// <summary>
    /// A panel named panelName holding a component of type T. A hidden one starts inactive, and once
    /// hidden again its Hide state's event turns it off, unless offWhenHidden is false: the manager
    /// only moves a hidden panel away.
    /// </summary>
    public static T Panel<T>(Transform parent, string panelName, bool shown = false, bool offWhenHidden = true) where T : Component
    {
        var go = SceneKit.Obj(panelName, parent, null, typeof(RectTransform), typeof(uGUIManagedPanel));
        var panel = go.GetComponent<uGUIManagedPanel>();
        panel.panelState = shown ? PanelState.Show : PanelState.Hide;
        if (offWhenHidden) panel.stateTransform[1].callAfterEnterState.AddPersistentListener(() => go.SetActive(false));
        go.SetActive(shown);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>The message modal: the panel "Modal" with its ModalView, under the "Modal"-tagged root; its confirm and close buttons hide the panel.</summary>
    public static ModalView Modal(Transform parent)
    {
        var modal = Tagged<ModalView>(parent, "Modal", "Modal");
        foreach (var field in new[] { "confirmBtn", "closeBtn" })
        {
            var button = SceneKit.Make<Button>(field, modal.transform);
            button.onClick.AddPersistentListener(() => uGUIManager.instance.SetPanelStateInst("Modal", PanelState.Hide));
            SceneKit.Set(modal, field, button);
        }
        return modal;
    }
}
