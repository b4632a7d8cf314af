/*
 * Debug tool for steering a navigation agent with the mouse. While left Shift is held, a left
 * click sends the agent to the clicked point and a right click warps it there. The chosen
 * destination is drawn as a red gizmo sphere.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;

public class PathDebugger : MonoBehaviour
{
    public NavMeshAgentHelper agentHelper;
    public Camera cam;
    public LayerMask layerMask;
    
    Vector3 destPosition;
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(destPosition, 1f);
    }
    void Update()
    {
        var keyb = Keyboard.current;
        var mouse = Mouse.current;
        
        if (keyb.leftShiftKey.isPressed)
        {
            // If both buttons go down on the same frame, the left click takes priority.
            if (mouse.leftButton.wasPressedThisFrame)
            {
                destPosition = GetMousePointedPosition();
                agentHelper.SetDestination(destPosition);
            }
            else if (mouse.rightButton.wasPressedThisFrame)
            {
                // Warp moves the agent directly, unlike SetDestination, and leaves destPosition
                // unchanged.
                agentHelper.agent.Warp(GetMousePointedPosition());
            }
        }
    }

    /// <summary>
    /// Casts a ray from the camera through the cursor, up to 100 units, against layerMask. On a
    /// miss it returns the world origin, so a click on empty space targets (0,0,0).
    /// </summary>
    public Vector3 GetMousePointedPosition()
    {
        Vector2 mousePos = Mouse.current.position.ReadValue();

        Ray ray = cam.ScreenPointToRay(new Vector3(mousePos.x, mousePos.y, 0));
        if (Physics.Raycast(ray, out RaycastHit hit, 100f, layerMask)) {
            return hit.point;
        }
        return Vector3.zero;
    }
}
