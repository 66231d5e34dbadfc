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

        public class ButtonClickedEvent : Events.UnityEvent { }
    }
}

namespace UnityEngine.Events
{
    /// <summary>The calls a scene wires to a button or trigger.</summary>
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() => listeners.ForEach(call => call());
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        GameObject selected;

        public GameObject currentSelectedGameObject => selected;

        /// <summary>A new selection fires its Select triggers.</summary>
        public void SetSelectedGameObject(GameObject selection)
        {
            if (selection == selected) return;
            selected = selection;
            Send(EventTriggerType.Select);
        }

        bool SelectionLive => selected != null && selected.activeInHierarchy;

        void Send(EventTriggerType type)
        {
            if (!SelectionLive) return;
            foreach (EventTrigger trigger in selected.GetComponents<EventTrigger>())
                trigger.triggers.FindAll(entry => entry.eventID == type).ForEach(entry => entry.callback.Invoke());
        }

        void Awake()
        {
            current = this;
        }

        /// <summary>Cancel fires the selected object's Cancel triggers; Submit clicks the selected button if its object is active and it is interactable.</summary>
        void Update()
        {
            if (Input.GetButtonDown("Cancel")) Send(EventTriggerType.Cancel);
            if (!Input.GetButtonDown("Submit") || !SelectionLive) return;
            UI.Button button = selected.GetComponent<UI.Button>();
            if (button != null && button.interactable) button.onClick.Invoke();
        }
    }

    public enum EventTriggerType { Select, Cancel }

    /// <summary>The calls a scene wires to a UI object's select and cancel events.</summary>
    public class EventTrigger : MonoBehaviour
    {
        public List<Entry> triggers = new List<Entry>();

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public class TriggerEvent : Events.UnityEvent { }
    }
}
