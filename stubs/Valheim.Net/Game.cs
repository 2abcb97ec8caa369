// Stand-in for Valheim's Game (global namespace): the running game session's world level.
using UnityEngine;

public class Game : MonoBehaviour
{
    public static int m_worldLevel;
}
