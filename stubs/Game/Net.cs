// Stands in for Valheim's networking: ZNet, ZNetView, ZDO, ZDOID, ZDOVars and ZNetScene.
// One process plays every peer: a ZDO names its owner by peer id, and an RPC is delivered to the
// handler registered on the same view. Nothing goes over a wire.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The network manager: network time and the local peer's id.</summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    /// <summary>This machine's peer id; other peers are any other number.</summary>
    public long m_uid = 1;

    private uint m_nextZdo = 1;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>Network time in seconds; here it follows the game clock.</summary>
    public double GetTimeSeconds() => Time.time;

    public bool IsDedicated() => false;

    public long GetUID() => m_uid;

    public ZDO CreateZDO(ZNetView view) => new ZDO(new ZDOID(m_uid, m_nextZdo++), m_uid, view);
}

/// <summary>A ZDO's id: the creating peer and a running number.</summary>
public struct ZDOID : IEquatable<ZDOID>
{
    public long UserID;
    public uint ID;

    public ZDOID(long user, uint id)
    {
        UserID = user;
        ID = id;
    }

    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => unchecked((int)UserID * 486187739 + (int)ID);
    public override string ToString() => UserID + ":" + ID;
}

/// <summary>The synced data of one networked object: its owner and values keyed by hash.</summary>
public class ZDO
{
    public ZDOID m_uid;
    /// <summary>The view this ZDO belongs to, so a cloned view knows it needs its own.</summary>
    public ZNetView m_view;

    private long m_owner;
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

    public ZDO(ZDOID uid, long owner, ZNetView view)
    {
        m_uid = uid;
        m_owner = owner;
        m_view = view;
    }

    public long GetOwner() => m_owner;
    public void SetOwner(long owner) => m_owner = owner;
    public bool IsOwner() => ZNet.instance != null && m_owner == ZNet.instance.GetUID();

    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out int v) ? v : defaultValue;
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out float v) ? v : defaultValue;

    public void Set(int hash, int value, bool okForNotOwner = false) => m_ints[hash] = value;
    public void Set(int hash, float value) => m_floats[hash] = value;
}

/// <summary>Hashes of the game's own ZDO keys.</summary>
public static class ZDOVars
{
    public static readonly int s_health = "health".GetStableHashCode();
}

/// <summary>Ties a GameObject to its ZDO and carries its RPCs.</summary>
public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;
    private Dictionary<string, Delegate> m_rpcs = new Dictionary<string, Delegate>();

    private void Awake()
    {
        Init();
    }

    // A live object gets its own ZDO; prefabs (inactive) get none, as in the game. A clone's
    // copied fields still point at the original's, which m_view tells apart.
    private void Init()
    {
        if (m_zdo != null && m_zdo.m_view == this) return;
        m_zdo = null;
        m_rpcs = new Dictionary<string, Delegate>();
        if (ZNet.instance != null && gameObject.activeInHierarchy) m_zdo = ZNet.instance.CreateZDO(this);
    }

    public ZDO GetZDO()
    {
        Init();
        return m_zdo;
    }

    public bool IsValid() => GetZDO() != null;

    public bool IsOwner() => IsValid() && m_zdo.IsOwner();

    public void Register<T>(string name, Action<long, T> handler)
    {
        Init();
        m_rpcs[name] = handler;
    }

    /// <summary>Delivers the call to the handler registered under the name on this view, from the local peer.</summary>
    public void InvokeRPC(string name, params object[] parameters)
    {
        Init();
        if (!m_rpcs.TryGetValue(name, out Delegate handler)) return;
        object[] args = new object[parameters.Length + 1];
        args[0] = ZNet.instance != null ? ZNet.instance.GetUID() : 0L;
        parameters.CopyTo(args, 1);
        handler.DynamicInvoke(args);
    }
}

/// <summary>The prefab registry.</summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    /// <summary>Inactive parent of every prefab, so prefabs never run.</summary>
    public Transform m_prefabRoot;
    private readonly Dictionary<int, GameObject> m_named = new Dictionary<int, GameObject>();

    private void Awake()
    {
        instance = this;
        GameObject root = new GameObject("_Prefabs");
        root.SetActive(false);
        m_prefabRoot = root.transform;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
        if (m_prefabRoot != null) UnityEngine.Object.Destroy(m_prefabRoot.gameObject);
    }

    /// <summary>A new prefab object, parked under the inactive root before anything is added to it.</summary>
    public GameObject NewPrefab(string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(m_prefabRoot, false);
        m_named[name.GetStableHashCode()] = go;
        return go;
    }

    public GameObject GetPrefab(string name) => m_named.TryGetValue(name.GetStableHashCode(), out GameObject go) ? go : null;
}
