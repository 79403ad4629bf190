// Stands in for Valheim's Hud (the ship HUD), MessageHud and GameCamera. The messages and camera
// shakes are printed instead of drawn.
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD on a screen-space overlay canvas. The ship HUD (a wind indicator with the boat icon
/// "Ship" and a wind flag turning round it) shows while the player steers a ship.
/// </summary>
public class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_shipHudRoot;
    public RectTransform m_shipWindIndicatorRoot;
    public RectTransform m_shipWindIconRoot;
    public Image m_shipWindIcon;
    public TMP_Text m_healthText;

    private void Awake()
    {
        instance = this;
        m_healthText = NewRect("HealthText", transform, new Vector3(120f, 60f, 0f)).gameObject.AddComponent<TextMeshProUGUI>();
        m_healthText.text = "100";
        RectTransform root = NewRect("ShipHud", transform, new Vector3(Screen.width * 0.5f, 200f, 0f));
        m_shipHudRoot = root.gameObject;
        m_shipWindIndicatorRoot = NewRect("WindIndicator", root, Vector3.zero);
        Image boat = NewRect("Ship", m_shipWindIndicatorRoot, Vector3.zero).gameObject.AddComponent<Image>();
        boat.color = new Color(0.8f, 0.7f, 0.5f);
        m_shipWindIconRoot = NewRect("WindIconRoot", m_shipWindIndicatorRoot, Vector3.zero);
        m_shipWindIcon = NewRect("WindIcon", m_shipWindIconRoot, new Vector3(0f, 60f, 0f)).gameObject.AddComponent<Image>();
        m_shipHudRoot.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private static RectTransform NewRect(string name, Transform parent, Vector3 localPosition)
    {
        RectTransform rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        rt.localPosition = localPosition;
        rt.sizeDelta = new Vector2(40f, 40f);
        return rt;
    }

    private void Update()
    {
        UpdateShipHud(Player.m_localPlayer, Time.deltaTime);
    }

    /// <summary>Shows the ship HUD while the player steers, with the wind flag at the wind's bearing off the bow.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateShipHud(Player player, float dt)
    {
        Ship ship = player != null ? player.GetControlledShip() : null;
        if (ship == null)
        {
            m_shipHudRoot.SetActive(false);
            return;
        }
        m_shipHudRoot.SetActive(true);
        if (EnvMan.instance != null)
        {
            Vector3 from = ship.transform.InverseTransformDirection(-EnvMan.instance.GetWindDir());
            m_shipWindIconRoot.localRotation = Quaternion.Euler(0f, 0f, -Utils.YawFromDirection(from));
        }
    }
}

/// <summary>On-screen messages, printed.</summary>
public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance;

    /// <summary>The last message shown, kept readable.</summary>
    public string m_lastMessage;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool fromServer = false, bool ignoreDuplicate = true)
    {
        m_lastMessage = text;
        Console.WriteLine("[Message " + type + "] " + text);
    }
}

/// <summary>The game camera: follows the local player and prints the shakes it is given.</summary>
public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public Camera m_camera;
    /// <summary>Strength of the last shake felt, kept readable.</summary>
    public float m_lastShake;

    private void Awake()
    {
        instance = this;
        m_camera = GetComponent<Camera>();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        Transform t = player.transform;
        transform.position = t.position + Vector3.up * 4f - t.forward * 8f;
        transform.rotation = t.rotation;
    }

    /// <summary>A shake at a point, fading to nothing at range metres from the camera.</summary>
    public void AddShake(Vector3 point, float range, float strength, bool continous)
    {
        float felt = strength * Mathf.Clamp01(1f - Vector3.Distance(point, transform.position) / range);
        if (felt <= 0f) return;
        m_lastShake = felt;
        Console.WriteLine("[Camera] shake " + felt.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
    }
}
