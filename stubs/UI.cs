// Stand-in for Unity's UI and EventSystems modules, so the game's scripts can run outside Unity.
// Written from the scripts' calls, not from Unity's code; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>The calls a scene wires to the button.</summary>
        public class ButtonClickedEvent
        {
            readonly List<Action> listeners = new List<Action>();
            public void AddListener(Action call) => listeners.Add(call);
            public void Invoke() => listeners.ForEach(call => call());
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        GameObject selected;

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selection) => selected = selection;

        void Awake()
        {
            current = this;
        }

        /// <summary>Submit clicks the selected button if its object is active and it is interactable.</summary>
        void Update()
        {
            if (!Input.GetButtonDown("Submit") || selected == null || !selected.activeInHierarchy) return;
            UI.Button button = selected.GetComponent<UI.Button>();
            if (button != null && button.interactable) button.onClick.Invoke();
        }
    }
}
