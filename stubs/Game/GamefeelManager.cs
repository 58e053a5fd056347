// Stand-in for the host game (ROUNDS): its game feel — an impulse kicks the main camera, and the kick dies away.
using UnityEngine;

/// <summary>Made with the camera (not kept across resets, so a reset ends any kick).</summary>
public class GamefeelManager : MonoBehaviour
{
    private static GamefeelManager instance;
    private Vector2 offset, applied;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>Offsets the main camera by the impulse (world units).</summary>
    public static void GameFeel(Vector2 impulse)
    {
        if (instance != null) instance.offset += impulse;
    }

    private void LateUpdate()
    {
        var cam = Camera.main;
        cam.transform.position += (Vector3)(offset - applied);
        applied = offset;
        offset = Vector2.Lerp(offset, Vector2.zero, 10f * Time.deltaTime);
    }
}
