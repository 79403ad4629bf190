// Stands in for Valheim's Ship (the game's own sailing) and ShipEffects (the sail's sound).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// A boat. On the machine that owns her ZDO, CustomFixedUpdate floats her at the water line,
/// drives her by sail or paddle, steers her by the rudder and damps her in the water. Elsewhere
/// she coasts as last synced, without gravity, since no owner's updates arrive here.
/// </summary>
public class Ship : MonoBehaviour
{
    public enum Speed
    {
        Stop,
        Back,
        Slow,
        Half,
        Full
    }

    private static readonly List<Ship> s_ships = new List<Ship>();

    public ZNetView m_nview;
    public Rigidbody m_body;
    public BoxCollider m_floatCollider;
    public GameObject m_mastObject;
    public GameObject m_sailObject;
    public Cloth m_sailCloth;
    public List<Player> m_players = new List<Player>();

    public Speed m_speed = Speed.Stop;
    /// <summary>-1 (port) .. 1 (starboard).</summary>
    public float m_rudderValue;
    public float m_rudderSpeed = 0.5f;

    // Accelerations in m/s², except the damping, which is the share of speed² lost per step.
    public float m_sailForceFactor = 1.5f;
    public float m_backwardForce = 0.15f;
    public float m_stearForce = 0.5f;
    public float m_stearVelForceFactor = 0.15f;
    /// <summary>Where the rudder pushes, along the bow from her origin; negative is astern.</summary>
    public float m_stearForceOffset = -9f;
    public float m_dampingForward = 0.0008f;
    public float m_dampingSideway = 0.05f;
    public float m_angularDamping = 0.01f;

    /// <summary>Buoyancy at full immersion; gravity is held at 9.81 / m_force of it.</summary>
    public float m_force = 14f;
    public float m_forceDistance = 1.5f;
    /// <summary>Vertical damping per second at each float point.</summary>
    public float m_damping = 2f;
    public float m_waterLevelOffset = 0.5f;
    /// <summary>Above this far over the water line she feels no water.</summary>
    public float m_disableLevel = 2f;

    private WaterVolume m_previousWater;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        m_players = new List<Player>();
        s_ships.Add(this);
    }

    private void OnDestroy()
    {
        s_ships.Remove(this);
    }

    private void FixedUpdate()
    {
        if (m_nview == null || !m_nview.IsValid() || m_body == null) return;
        UpdatePlayers();
        bool owner = m_nview.IsOwner();
        m_body.useGravity = owner;
        if (owner) CustomFixedUpdate(Time.fixedDeltaTime);
    }

    private void Update()
    {
        UpdateSail(Time.deltaTime);
    }

    /// <summary>Players whose feet are inside her float collider's deck box.</summary>
    private void UpdatePlayers()
    {
        m_players.Clear();
        if (m_floatCollider == null) return;
        Transform t = m_floatCollider.transform;
        Vector3 half = m_floatCollider.size * 0.5f;
        foreach (Player player in Player.s_players)
        {
            if (player == null || !player.gameObject.activeInHierarchy) continue;
            Vector3 p = t.InverseTransformPoint(player.transform.position) - m_floatCollider.center;
            if (Mathf.Abs(p.x) <= half.x && Mathf.Abs(p.z) <= half.z && p.y >= -half.y && p.y <= half.y + 3f)
                m_players.Add(player);
        }
    }

    /// <summary>The game's sailing for one fixed step.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        float dt = fixedDeltaTime;
        Rigidbody body = m_body;
        Vector3 com = body.worldCenterOfMass;
        float water = Floating.GetWaterLevel(com, ref m_previousWater);
        float depth = com.y - water - m_waterLevelOffset;
        if (depth > m_disableLevel) return;
        float immersed = Mathf.Clamp01(Mathf.Abs(depth) / Mathf.Max(0.01f, m_forceDistance));

        // Buoyancy and heave damping at the four corners of the float box keep her level.
        Transform box = m_floatCollider != null ? m_floatCollider.transform : transform;
        Vector3 half = m_floatCollider != null ? m_floatCollider.size * 0.5f : Vector3.one;
        Vector3 centre = m_floatCollider != null ? m_floatCollider.center : Vector3.zero;
        for (int i = 0; i < 4; i++)
        {
            Vector3 corner = box.TransformPoint(centre + new Vector3((i & 1) == 0 ? -half.x : half.x, 0f,
                (i & 2) == 0 ? -half.z : half.z));
            float below = Mathf.Clamp01((water + m_waterLevelOffset - corner.y) / m_forceDistance);
            if (below <= 0f) continue;
            float heave = body.GetPointVelocity(corner).y;
            body.AddForceAtPosition(Vector3.up * (body.mass * 0.25f * (m_force * below - m_damping * heave)),
                corner, ForceMode.Force);
        }

        Vector3 fwd = transform.forward;
        Vector3 right = transform.right;
        float surge = Vector3.Dot(body.linearVelocity, fwd);
        float sway = Vector3.Dot(body.linearVelocity, right);

        // Drive: the sail along the bow, else the paddles.
        if (IsSailUp())
        {
            float sail = m_speed == Speed.Full ? 1f : 0.5f;
            float wind = EnvMan.instance != null ? EnvMan.instance.GetWindIntensity() : 0f;
            body.AddForce(fwd * (m_sailForceFactor * sail * GetWindAngleFactor() * wind * dt), ForceMode.VelocityChange);
        }
        else if (m_speed == Speed.Slow || m_speed == Speed.Back)
        {
            float sign = m_speed == Speed.Slow ? 1f : -1f;
            body.AddForce(fwd * (sign * m_backwardForce * dt), ForceMode.VelocityChange);
        }

        // Steering: a push across the stern, stronger with way on.
        float steer = (m_stearForce * (m_speed == Speed.Back ? -1f : 1f) + surge * m_stearVelForceFactor) * -m_rudderValue;
        if (steer != 0f)
        {
            body.AddForceAtPosition(right * (steer * body.mass * dt),
                transform.position + fwd * m_stearForceOffset, ForceMode.Impulse);
        }

        // Water resistance ahead and sideways (quadratic), and against turning.
        float ahead = Mathf.Min(Mathf.Abs(surge), surge * surge * m_dampingForward * immersed);
        float aside = Mathf.Min(Mathf.Abs(sway), sway * sway * m_dampingSideway * immersed);
        body.AddForce(-fwd * (Mathf.Sign(surge) * ahead) - right * (Mathf.Sign(sway) * aside), ForceMode.VelocityChange);
        float yawRate = Vector3.Dot(body.angularVelocity, Vector3.up);
        body.AddTorque(Vector3.up * (-yawRate * Mathf.Min(1f, m_angularDamping * immersed)), ForceMode.VelocityChange);
    }

    /// <summary>Nothing within about 41° of the wind, rising to full drive on a beam reach and beyond.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetWindAngleFactor()
    {
        if (EnvMan.instance == null) return 0f;
        // -1 head to wind, 0 on the beam, 1 dead before it; cos 41.4° = 0.75.
        float along = Vector3.Dot(EnvMan.instance.GetWindDir(), transform.forward);
        return Mathf.Clamp01((along + 0.75f) / 0.75f);
    }

    /// <summary>Turns the mast so the sail faces halfway between the bow and where the wind blows.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSail(float dt)
    {
        if (m_mastObject == null || EnvMan.instance == null) return;
        Vector3 wind = transform.InverseTransformDirection(EnvMan.instance.GetWindDir());
        if (wind.x * wind.x + wind.z * wind.z < 1e-6f) return;
        float yaw = 0.5f * Mathf.Atan2(wind.x, wind.z) * Mathf.Rad2Deg;
        Transform mast = m_mastObject.transform;
        mast.localRotation = Quaternion.Slerp(mast.localRotation, Quaternion.Euler(0f, yaw, 0f), Mathf.Clamp01(dt * 4f));
    }

    /// <summary>The helm's input: the rudder follows dir.x at m_rudderSpeed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyControlls(Vector3 dir)
    {
        m_rudderValue = Mathf.MoveTowards(m_rudderValue, Mathf.Clamp(dir.x, -1f, 1f), m_rudderSpeed * Time.deltaTime);
    }

    /// <summary>Sets the sail or paddle setting, as the helm's forward and back keys do.</summary>
    public void SetSpeedSetting(Speed speed) => m_speed = speed;

    public Speed GetSpeedSetting() => m_speed;

    public bool IsSailUp() => m_speed == Speed.Half || m_speed == Speed.Full;

    /// <summary>Speed along the bow, m/s.</summary>
    public float GetSpeed() => m_body != null ? Vector3.Dot(m_body.linearVelocity, transform.forward) : 0f;

    public bool IsPlayerInBoat(Player player) => m_players.Contains(player);

    /// <summary>Whether someone aboard holds her helm.</summary>
    public bool HaveControllingPlayer()
    {
        foreach (Player player in m_players)
        {
            if (player != null && player.GetControlledShip() == this) return true;
        }
        return false;
    }

    /// <summary>Whether someone aboard has the wind-control power active.</summary>
    public bool IsWindControllActive()
    {
        foreach (Player player in m_players)
        {
            if (player != null && player.m_windControl) return true;
        }
        return false;
    }

    /// <summary>The ship the local player is aboard.</summary>
    public static Ship GetLocalShip()
    {
        Player local = Player.m_localPlayer;
        if (local == null) return null;
        foreach (Ship ship in s_ships)
        {
            if (ship != null && ship.IsPlayerInBoat(local)) return ship;
        }
        return null;
    }
}

/// <summary>The ship's sounds: the sail's volume follows whether it is set.</summary>
public class ShipEffects : MonoBehaviour
{
    public Ship m_ship;
    public AudioSource m_sailSound;
    public float m_sailBaseVol = 0.5f;
    /// <summary>Volume change per second while the sail is set or struck.</summary>
    public float m_sailFadeSpeed = 2f;

    private void Awake()
    {
        m_ship = GetComponentInParent<Ship>();
    }

    private void LateUpdate()
    {
        CustomLateUpdate(Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomLateUpdate(float dt)
    {
        if (m_ship == null || m_sailSound == null) return;
        float target = m_ship.IsSailUp() ? m_sailBaseVol : 0f;
        m_sailSound.volume = Mathf.MoveTowards(m_sailSound.volume, target, m_sailFadeSpeed * dt);
    }
}
