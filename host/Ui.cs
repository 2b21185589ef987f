using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// Builds scene objects the way the editor would have: named nodes, texts, images and wired buttons.
public static class Ui
{
    public static GameObject Node(Transform parent, string name, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        go.SetActive(active);
        return go;
    }

    // Unity's UI needs one in each scene: it keeps what is selected (the focused input field).
    public static void EventSystem()
    {
        Add<UnityEngine.EventSystems.EventSystem>(null, "EventSystem");
    }

    public static Text Label(Transform parent, string name, string text, bool active = true)
    {
        Text label = Node(parent, name, active).AddComponent<Text>();
        label.text = text;
        label.color = Color.white;
        return label;
    }

    public static Image Picture(Transform parent, string name, bool active = true)
    {
        return Node(parent, name, active).AddComponent<Image>();
    }

    // A button whose caption is a Text child named "Text".
    public static Button Button(Transform parent, string name, string caption, UnityAction onClick, bool active = true)
    {
        GameObject go = Node(parent, name, active);
        Button button = go.AddComponent<Button>();
        Label(go.transform, "Text", caption);
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    public static T Add<T>(Transform parent, string name, bool active = true) where T : Component
    {
        return Node(parent, name, active).AddComponent<T>();
    }
}
