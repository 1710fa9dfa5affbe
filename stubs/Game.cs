// Stand-in for the game's own Hud and Player classes, which the plug-in patches.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
}

public class Hud : MonoBehaviour
{
    public Image m_crosshair;

    private void Awake()
    {
    }

    private void Update()
    {
        UpdateCrosshair(Player.m_localPlayer, 0f);
    }

    // Not inlined into Update, so the patched method is the one that runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCrosshair(Player player, float bowDrawPercentage)
    {
        // The game resets the crosshair's colour each frame.
        m_crosshair.color = new Color(1f, 1f, 1f);
    }
}
