/*
 * Turns three Input System actions (submit, cancel and start) into plain C# events through a
 * single scene instance. Awake claims the static instance, subscribes to each action's performed
 * callback and optionally enables the actions. Each callback only raises its matching event, and
 * OnDestroy removes the subscriptions.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class GeneralInputDetector : MonoBehaviour
{
    static GeneralInputDetector instance;

    public static GeneralInputDetector Instance
    {
        get
        {
            // Under Unity's overloaded equality, a destroyed instance also counts as null, so
            // access after teardown logs the error and returns null.
            if(instance == null)
            {
                Debug.LogError("GeneralInputDetector must exist in the scene");
                return null;
            }
            return instance;
        }
    }

    public event Action onSubmit = null;
    public event Action onCancel = null;
    public event Action onStart = null;

    [SerializeField]
    private InputActionReference submitInputActionReference;

    [SerializeField]
    private InputActionReference cancelInputActionReference;
    [SerializeField]
    private InputActionReference startInputActionReference;

    public bool enableActionsOnAwake = true;

    private void Awake()
    {

        // A later copy destroys its whole GameObject and skips subscribing, leaving the first
        // instance in charge.
        if(instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        submitInputActionReference.action.performed += OnSubmit;
        cancelInputActionReference.action.performed += OnCancel;
        startInputActionReference.action.performed += OnStart;

        // When false, the actions are left as they are, and performed only fires once something
        // else enables them.
        if (enableActionsOnAwake)
        {
            submitInputActionReference.action.Enable();
            cancelInputActionReference.action.Enable();
            startInputActionReference.action.Enable();
        }
    }

    private void OnDestroy()
    {
        submitInputActionReference.action.performed -= OnSubmit;
        cancelInputActionReference.action.performed -= OnCancel;
        startInputActionReference.action.performed -= OnStart;
    }

    private void OnSubmit(InputAction.CallbackContext ctx)
    {
        onSubmit?.Invoke();
    }

    private void OnCancel(InputAction.CallbackContext ctx)
    {
        onCancel?.Invoke();
    }

    private void OnStart(InputAction.CallbackContext ctx)
    {
        onStart?.Invoke();
    }
}
