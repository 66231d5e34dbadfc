/*
 * Keeps one UI element selected in the current EventSystem and moves a cursor image onto it. A
 * scene calls InitSelectedInterface with its first element and its cursor, which turns on
 * per-frame tracking in this component's Update. ResetSelectInterface clears the static state and
 * turns tracking off before the scene is left. All state is static, but an active instance of this
 * component must exist for tracking to run.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectedInterfaceController : MonoBehaviour
{
    public static SelectedInterfaceController instance;
    public static EventSystem currentES;
    
    public static GameObject firstSelectedObject;
    public static RectTransform cursorRectTransform;

    public static bool isNewUpdated;
    public static GameObject previousSelected;

    void Update()
    {
        if (isNewUpdated)
        {
            UpdateSelectedUIElement();
            UpdateCursorIcon();
        }
    }

    void UpdateSelectedUIElement()
    {
        // When selection is lost, the last selected element is restored, or the first element if
        // none has been seen since init.
        if (currentES.currentSelectedGameObject == null) // No Interface Selected
        {
            if (previousSelected == null)
            {
                currentES.SetSelectedGameObject(firstSelectedObject);
            }
            else
            {
                currentES.SetSelectedGameObject(previousSelected);
            }
        }
    }

    void UpdateCursorIcon()
    {
        if (previousSelected != currentES.currentSelectedGameObject)
        {
            previousSelected = currentES.currentSelectedGameObject;
            // The anchoredPosition is copied as is, so the cursor lines up only when it shares the
            // button's parent space.
            cursorRectTransform.anchoredPosition = currentES.currentSelectedGameObject.GetComponent<RectTransform>().anchoredPosition;
        }
    }

    public static void InitSelectedInterface(GameObject newFirstSelectedObject, RectTransform newCursorRectTransform)
    {
        currentES = EventSystem.current;
        firstSelectedObject = newFirstSelectedObject;
        currentES.SetSelectedGameObject(firstSelectedObject);
        cursorRectTransform = newCursorRectTransform;
        // Places the cursor at once, before the first Update.
        cursorRectTransform.anchoredPosition = currentES.currentSelectedGameObject.GetComponent<RectTransform>().anchoredPosition;

        isNewUpdated = true; //Ativate Update
        // Cleared so the next Update treats the current selection as new.
        previousSelected = null;
    }

    public static void ResetSelectInterface()
    {
        currentES = null;
        firstSelectedObject = null;
        cursorRectTransform = null;
        
        isNewUpdated = false; //Desativate Update
        previousSelected = null;
    }
}
