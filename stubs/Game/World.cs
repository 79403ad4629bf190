// Stands in for Valheim's world pieces: WorldGenerator, Heightmap.Biome, ZoneSystem, Floating,
// WaterVolume, WearNTear, HitData, GlobalWind, CraftingStation, the sound-effect prefabs, Utils and
// StringExtensionMethods. The sea is flat at the zone system's water level.
using UnityEngine;

/// <summary>The world's seed and biomes.</summary>
public class WorldGenerator
{
    public static WorldGenerator instance;

    public int m_seed;
    /// <summary>The biome everywhere; settable, since the stand-in has no terrain.</summary>
    public Heightmap.Biome m_biome;

    public WorldGenerator(int seed, Heightmap.Biome biome)
    {
        m_seed = seed;
        m_biome = biome;
    }

    public int GetSeed() => m_seed;

    public Heightmap.Biome GetBiome(Vector3 point) => m_biome;
}

public class Heightmap
{
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512
    }
}

/// <summary>Holds the sea level.</summary>
public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    public float m_waterLevel = 30f;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

/// <summary>A body of water with its own surface; the open sea needs none.</summary>
public class WaterVolume : MonoBehaviour
{
    public float m_surface = 30f;

    public float GetWaterSurface(Vector3 point) => m_surface;
}

public class Floating : MonoBehaviour
{
    /// <summary>The water surface under the point: the given volume's, else the sea level.</summary>
    public static float GetWaterLevel(Vector3 point, ref WaterVolume previousAndOut)
    {
        if (previousAndOut != null) return previousAndOut.GetWaterSurface(point);
        return ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;
    }
}

public struct DamageTypes
{
    public float m_damage;

    public float GetTotalDamage() => m_damage;
}

public class HitData
{
    public DamageTypes m_damage;
    public Vector3 m_point;
    public Vector3 m_dir;
}

/// <summary>Building health: the maximum here, the current value in the ZDO.</summary>
public class WearNTear : MonoBehaviour
{
    public float m_health = 1000f;
    public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public float GetHealth()
    {
        ZDO zdo = m_nview != null ? m_nview.GetZDO() : null;
        return zdo != null ? zdo.GetFloat(ZDOVars.s_health, m_health) : m_health;
    }

    public float GetHealthPercentage() => m_health > 0f ? Mathf.Clamp01(GetHealth() / m_health) : 0f;

    public void Damage(HitData hit)
    {
        ZDO zdo = m_nview != null ? m_nview.GetZDO() : null;
        if (zdo == null) return;
        float health = GetHealth() - hit.m_damage.GetTotalDamage();
        zdo.Set(ZDOVars.s_health, health);
        if (health <= 0f)
        {
            System.Console.WriteLine("[Game] " + Utils.GetPrefabName(gameObject) + " broke apart.");
            Object.Destroy(gameObject);
        }
    }
}

/// <summary>Weather particles carried by the wind.</summary>
public class GlobalWind : MonoBehaviour
{
    public ParticleSystem m_ps;
    public float m_multiplier = 1f;
    /// <summary>The velocity last given to the particles, kept readable.</summary>
    public Vector3 m_appliedVelocity;

    private void Awake()
    {
        m_ps = GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        UpdateWind();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateWind()
    {
        if (EnvMan.instance == null || m_ps == null) return;
        m_appliedVelocity = EnvMan.instance.GetWindDir() * (EnvMan.instance.GetWindIntensity() * m_multiplier);
    }
}

/// <summary>A crafting station a player can stand at.</summary>
public class CraftingStation : MonoBehaviour
{
    public float m_useDistance = 2f;
}

/// <summary>A sound-effect prefab: says what it plays when spawned, then goes.</summary>
public class SoundEffect : MonoBehaviour
{
    private void Awake()
    {
        if (gameObject.activeInHierarchy)
            System.Console.WriteLine("[Sound] " + Utils.GetPrefabName(gameObject) + " at " + transform.position);
    }

    private void Update()
    {
        Object.Destroy(gameObject);
    }
}

public static class Utils
{
    public static float LengthXZ(Vector3 v) => Mathf.Sqrt(v.x * v.x + v.z * v.z);

    /// <summary>Degrees from +Z toward +X.</summary>
    public static float YawFromDirection(Vector3 dir) => Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;

    public static string GetPrefabName(GameObject go)
    {
        string name = go.name;
        int clone = name.IndexOf("(Clone)", System.StringComparison.Ordinal);
        return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
    }

    public static Camera GetMainCamera() => Camera.main;
}

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same in every process (FNV-1a over the characters).</summary>
    public static int GetStableHashCode(this string str)
    {
        uint h = 2166136261u;
        foreach (char c in str)
        {
            h = (h ^ c) * 16777619u;
        }
        return unchecked((int)h);
    }
}
