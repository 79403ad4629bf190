// Stands in for Valheim's EnvMan (weather and the game's own wind) with its EnvSetup environments,
// and the cloth wind zone it feeds.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>One kind of weather and the range its wind blows in.</summary>
public class EnvSetup
{
    public string m_name;
    public float m_windMin;
    public float m_windMax;

    public EnvSetup(string name, float windMin, float windMax)
    {
        m_name = name;
        m_windMin = windMin;
        m_windMax = windMax;
    }
}

/// <summary>The wind the sail cloth is blown by.</summary>
public class ClothWindZone
{
    public Vector3 m_direction;
    public float main;

    public void SetWindDirection(Vector3 dir, bool instant) => m_direction = dir;
}

/// <summary>
/// The weather and the game's wind. Each fixed step the period's target is rolled from Unity's
/// random generator seeded by the period at the scales 1, 2, 4 and 8, mapped into the current
/// weather's wind range and handed to SetTargetWind; UpdateWindTransition then cross-fades m_wind
/// from the previous target over m_windTransitionDuration.
/// </summary>
public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public static int s_globalWindForce = "_GlobalWindForce".GetStableHashCode();

    public List<EnvSetup> m_environments = new List<EnvSetup>();
    public long m_windPeriodDuration = 125;
    public float m_windTransitionDuration = 15f;
    /// <summary>Seconds into the running cross-fade; -1 when none runs.</summary>
    public float m_windTransitionTimer = -1f;
    /// <summary>Direction the wind blows toward (xyz) and its intensity (w).</summary>
    public Vector4 m_wind = new Vector4(0f, 0f, 1f, 0.5f);
    public Vector4 m_windDir1 = new Vector4(0f, 0f, 1f, 0.5f);
    public Vector4 m_windDir2 = new Vector4(0f, 0f, 1f, 0.5f);
    public bool m_debugWind;
    public float m_debugWindAngle;
    public float m_debugWindIntensity = 1f;
    public float m_edgeOfWorldWidth = 500f;
    public ClothWindZone m_clothWindZone = new ClothWindZone();

    private EnvSetup m_currentEnv;
    private bool m_windStarted;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        if (m_environments.Count == 0)
        {
            m_environments.Add(new EnvSetup("Clear", 0.1f, 0.45f));
            m_environments.Add(new EnvSetup("Misty", 0.05f, 0.2f));
            m_environments.Add(new EnvSetup("Rain", 0.3f, 0.6f));
            m_environments.Add(new EnvSetup("ThunderStorm", 0.6f, 1f));
            m_environments.Add(new EnvSetup("SnowStorm", 0.5f, 1f));
            m_environments.Add(new EnvSetup("Twilight_SnowStorm", 0.5f, 1f));
        }
        m_currentEnv = m_environments[0];
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public EnvSetup GetCurrentEnvironment() => m_currentEnv;

    /// <summary>Changes the weather; false for an unknown name.</summary>
    public bool SetEnvironment(string name)
    {
        EnvSetup env = m_environments.Find(e => e.m_name == name);
        if (env == null) return false;
        m_currentEnv = env;
        return true;
    }

    private void FixedUpdate()
    {
        double now = ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : Time.time;
        UpdateWind((long)now, Time.fixedDeltaTime);
    }

    private void UpdateWind(long time, float dt)
    {
        float angle, intensity;
        if (m_debugWind)
        {
            angle = m_debugWindAngle;
            intensity = m_debugWindIntensity;
        }
        else
        {
            UnityEngine.Random.State saved = UnityEngine.Random.state;
            angle = 0f;
            float r = 0.5f;
            for (int n = 1; n <= 8; n *= 2)
            {
                long duration = System.Math.Max(1L, m_windPeriodDuration / n);
                UnityEngine.Random.InitState((int)(time / duration));
                // The first roll of the whole period is the direction; the other scales skip theirs.
                float first = UnityEngine.Random.value;
                if (n == 1) angle = first * 360f;
                r += -0.5f / n + UnityEngine.Random.value / n;
            }
            UnityEngine.Random.state = saved;
            EnvSetup env = m_currentEnv ?? new EnvSetup("", 0f, 1f);
            intensity = Mathf.Lerp(env.m_windMin, env.m_windMax, Mathf.Clamp01(r));
        }

        float rad = angle * Mathf.Deg2Rad;
        Vector3 dir = new Vector3(Mathf.Sin(rad), 0f, Mathf.Cos(rad));
        if (!m_windStarted)
        {
            // A world starts with its wind already blowing, not fading in.
            m_windStarted = true;
            m_wind = m_windDir1 = m_windDir2 = new Vector4(dir.x, dir.y, dir.z, Mathf.Clamp(intensity, 0.05f, 1f));
        }
        SetTargetWind(dir, intensity);
        UpdateWindTransition(dt);
    }

    /// <summary>A new target starts a cross-fade from the wind as it is now.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetTargetWind(Vector3 dir, float intensity)
    {
        intensity = Mathf.Clamp(intensity, 0.05f, 1f);
        Vector4 target = new Vector4(dir.x, dir.y, dir.z, intensity);
        if (target == m_windDir2) return;
        m_windDir1 = m_wind;
        m_windDir2 = target;
        m_windTransitionTimer = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateWindTransition(float dt)
    {
        if (m_windTransitionTimer >= 0f)
        {
            m_windTransitionTimer += dt;
            float fade = Mathf.Clamp01(m_windTransitionTimer / Mathf.Max(0.01f, m_windTransitionDuration));
            Vector3 to = new Vector3(m_windDir2.x, m_windDir2.y, m_windDir2.z);
            Vector3 dir = Vector3.Lerp(new Vector3(m_windDir1.x, m_windDir1.y, m_windDir1.z), to, fade);
            dir = dir.sqrMagnitude > 1e-6f ? dir.normalized : to;
            m_wind = new Vector4(dir.x, dir.y, dir.z, Mathf.Lerp(m_windDir1.w, m_windDir2.w, fade));
            if (fade >= 1f) m_windTransitionTimer = -1f;
        }
        else
        {
            m_wind = m_windDir2;
        }

        m_clothWindZone.SetWindDirection(GetWindDir(), false);
        m_clothWindZone.main = GetWindIntensity() * GetWindIntensity() * 100f;
        Shader.SetGlobalVector(s_globalWindForce, GetWindForce());
    }

    /// <summary>Where the wind blows toward: sin of its bearing on X, cos on Z.</summary>
    public Vector3 GetWindDir() => new Vector3(m_wind.x, m_wind.y, m_wind.z);

    public float GetWindIntensity() => m_wind.w;

    public Vector4 GetWindForce() => new Vector4(m_wind.x * m_wind.w, m_wind.y * m_wind.w, m_wind.z * m_wind.w, 0f);

    /// <summary>The cross-fade in progress: from, to and how far along; fade 0 with both at the target when idle.</summary>
    public void GetWindData(out Vector4 wind1, out Vector4 wind2, out float fade)
    {
        if (m_windTransitionTimer < 0f)
        {
            wind1 = wind2 = m_windDir2;
            fade = 0f;
            return;
        }
        wind1 = m_windDir1;
        wind2 = m_windDir2;
        fade = Mathf.Clamp01(m_windTransitionTimer / Mathf.Max(0.01f, m_windTransitionDuration));
    }
}
