// Stand-in for Valheim's GameCamera (global namespace): the gameplay camera, which captures the
// mouse (locked, hidden cursor) while the player plays; Alt+F1 toggles the capture.
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    private static GameCamera s_instance;
    public bool m_mouseCapture = true;

    public static GameCamera instance => s_instance;

    private void Awake()
    {
        s_instance = this;
    }

    private void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
    }

    private void LateUpdate()
    {
        UpdateMouseCapture();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMouseCapture()
    {
        if (ZInput.GetKey(KeyCode.LeftAlt) && ZInput.GetKeyDown(KeyCode.F1)) m_mouseCapture = !m_mouseCapture;
        if (m_mouseCapture && !Console.IsVisible())
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
