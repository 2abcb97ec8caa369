// Stand-in for Valheim's PlayerController (global namespace): each frame, while the game takes
// input (no console or chat typing), reads the movement and attack buttons through ZInput and
// hands them to the local player as its controls.
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    private Player m_character;

    private void Awake()
    {
        m_character = GetComponent<Player>();
    }

    private void Update()
    {
        if (m_character == null || m_character != Player.m_localPlayer) return;
        if (!TakeInput())
        {
            m_character.SetControls(Vector3.zero, false, false, false, false, false);
            return;
        }
        Vector3 move = Vector3.zero;
        if (ZInput.GetButton("Forward")) move.z += 1f;
        if (ZInput.GetButton("Backward")) move.z -= 1f;
        if (ZInput.GetButton("Left")) move.x -= 1f;
        if (ZInput.GetButton("Right")) move.x += 1f;
        move = m_character.transform.rotation * move;
        m_character.SetControls(move, ZInput.GetButtonDown("Attack"), ZInput.GetButton("Attack"),
            ZInput.GetButtonDown("SecondaryAttack"), ZInput.GetButton("SecondaryAttack"), ZInput.GetButton("Run"));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        return !Console.IsVisible() && (Chat.instance == null || !Chat.instance.HasFocus());
    }
}
