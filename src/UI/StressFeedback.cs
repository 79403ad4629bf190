using Seamanship.Ships;
using UnityEngine;

namespace Seamanship.UI;

/// <summary>
/// Warns the helm when the ship's hull stress runs high: a centre message once on
/// crossing the danger point, and, while stress is past the warning point with the
/// sail up, a camera shake that grows the further past it goes.
/// </summary>
public class StressFeedback : MonoBehaviour
{
    private float m_shakeTimer;
    private bool m_dangerShown;

    /// <summary>
    /// The ship being helmed, or else the ship the local player is on.
    /// </summary>
    private static Ship CurrentShip()
    {
        var player = Player.m_localPlayer;
        if (player == null) return null;
        var controlled = player.GetControlledShip();
        // Falls back to the ship the player stands on without steering.
        return controlled != null ? controlled : Ship.GetLocalShip();
    }

    private void Update()
    {
        if (!ModConfig.Enabled.Value || !ModConfig.StressEnabled.Value) return;

        var ship = CurrentShip();
        if (ship == null)
        {
            // Re-arms the message for the next ship.
            m_dangerShown = false;
            return;
        }

        var stress = ShipState.ReadStress(ship);
        float warn = ModConfig.StressWarnAt.Value;
        var danger = stress >= ModConfig.StressDangerAt.Value;

        // Once per crossing into danger.
        if (danger && !m_dangerShown && ModConfig.ShowRiggingWarning.Value && MessageHud.instance != null)
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "The rigging groans. Reef the sail!", 0, null, false, true);
        // Set every frame, so dropping below danger re-arms the message.
        m_dangerShown = danger;

        if (stress < warn || !ship.IsSailUp() || !ModConfig.CameraShake.Value || GameCamera.instance == null) return;

        // The timer starts at zero, so the first shake comes at once. After that, one shake every
        // 0.6 s.
        m_shakeTimer -= Time.deltaTime;
        if (m_shakeTimer > 0f) return;
        m_shakeTimer = 0.6f;
        // Deeper over the line = harder shake.
        var intensity = 0.08f + 0.35f * Mathf.InverseLerp(warn, 1f, stress);
        GameCamera.instance.AddShake(ship.transform.position, 60f, intensity, false);
    }
}
