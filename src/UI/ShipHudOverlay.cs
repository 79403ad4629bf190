using Seamanship.Core;
using Seamanship.Ships;
using Seamanship.Wind;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Seamanship.UI;

/// <summary>
/// Instruments on the ship HUD: a speed plate with a trend arrow, a course arrow
/// built from stacked heads, a wind level plate beside the wind flag, a wind shift
/// chevron, and a hull stress tint on the stock boat icon. Runs after Valheim's own
/// ship HUD update and hangs its pieces on the wind indicator root.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(Hud), "UpdateShipHud")]
internal static class ShipHudOverlay
{
    /// <summary>
    /// One metre per second is about 1.94 knots, so 5 m/s reads as 9.7 kt.
    /// </summary>
    private const float MetresPerSecondToKnots = 1.94f;

    /// <summary>
    /// Longest arrow: one head lights per step of ship speed, up to this many.
    /// </summary>
    private const int MaxHeads = 5;

    /// <summary>
    /// Arrow sizes are in the pivot's local units. Five heads of 10 fill 50 of the 52 between the
    /// base and the tip, so at five heads no shaft is left.
    /// </summary>
    private const float ArrowTip = 52f;
    private const float ArrowBase = 2f;
    private const float HeadHeight = 10f;
    private const float HeadWidth = 17f;

    private const float ShaftWidth = 7f;

    /// <summary>Darker rim on both arrow textures.</summary>
    private const float ArrowEdge = 1.5f;
    private const float PlateHeight = 19f;
    private const float PlatePadding = 7f;
    private const float TrendSize = 8f;
    private const float TrendGap = 3f;

    private static RectTransform shipHudRoot;
    private static RectTransform windIcon;
    private static Vector2 boardIconLocal;
    private static bool overlay;
    private static Image boatIcon;
    private static Color boatColor;
    private static RectTransform coursePivot;
    private static Image courseShaft;
    private static RectTransform speedPlate;
    private static TMP_Text speedText;
    private static Image trend;
    private static RectTransform windPlate;
    private static TMP_Text windName;
    private static Image shift;
    private static Sprite triangleSprite;
    private static Sprite pillSprite;
    private static Sprite arrowHeadSprite;
    private static Sprite arrowShaftSprite;
    private static bool shownTrend;
    private static int shownCrew;
    private static float trendLastSpeed;
    private static float trendValue;
    private static Ship trendShip;

    /// <summary>
    /// This is indexed by wind level minus one, so it holds one colour per level starting at level
    /// 1.
    /// </summary>
    private static readonly Color[] levelColors =
    {
        new Color(0.62f, 0.83f, 1f),
        new Color(0.72f, 0.91f, 0.53f),
        new Color(1f, 0.89f, 0.48f),
        new Color(1f, 0.66f, 0.3f),
        new Color(1f, 0.36f, 0.36f)
    };
    private static readonly Color faster = new Color(0.45f, 0.9f, 0.4f);
    private static readonly Color slower = new Color(1f, 0.36f, 0.36f);
    private static readonly Color boatStressed = new Color(1f, 0.22f, 0.18f);
    private static readonly Color textColor = new Color(0.96f, 0.92f, 0.82f);
    private static readonly Color plateColor = new Color(0.07f, 0.09f, 0.13f, 0.78f);
    private static readonly Color32 arrowFill = new Color32(255, 255, 255, 255);
    private static readonly Color32 arrowEdge = new Color32(38, 66, 104, 255);
    private static readonly Image[] courseHeads = new Image[MaxHeads];
    /// <summary>
    /// -1 never equals a real reading, so the first update always writes the text and sizes the
    /// plate.
    /// </summary>
    private static int shownSpeed = -1;
    private static int shownWind = -1;

    [HarmonyLib.HarmonyPostfix]
    private static void Postfix(Hud __instance, Player player, float dt)
    {
        var ship = player != null ? player.GetControlledShip() : null;
        if (ship == null || !__instance.m_shipHudRoot.activeSelf) return;

        // With the mod on and the ship HUD switched off, the whole ship HUD is hidden.
        if (ModConfig.Enabled.Value && !ModConfig.ShowShipHud.Value)
        {
            // This returns before any overlay piece is built or updated.
            __instance.m_shipHudRoot.SetActive(false);
            return;
        }
        // If the stock HUD pieces are missing, nothing is built and this frame is skipped.
        if (!Ensure(__instance)) return;

        var instruments = ModConfig.Enabled.Value && ModConfig.ShowInstruments.Value;
        var speedShown = instruments && ModConfig.ShowSpeed.Value;
        var courseShown = instruments && ModConfig.ShowCourseArrow.Value;
        var windShown = instruments && ModConfig.ShowWindLevel.Value;
        var shiftShown = instruments && ModConfig.ShowWindShift.Value;

        // Each reading carries its own switch.
        speedPlate.gameObject.SetActive(speedShown);
        coursePivot.gameObject.SetActive(courseShown);
        windPlate.gameObject.SetActive(windShown);
        // When shown, UpdateWindShift decides the chevron's visibility every frame.
        if (!shiftShown) shift.gameObject.SetActive(false);

        // Fixed offsets like 40, 26 and 30 are local units. They are multiplied by this scale
        // before being added to world positions.
        var scale = shipHudRoot.lossyScale.x;
        // Unscaled time keeps the blink going when the time scale is zero. Its period is a third
        // of a second, lit for the first 60%, which is 0.2 s.
        var blink = Mathf.Repeat(Time.unscaledTime * 3f, 1f) < 0.6f;
        var velocity = ship.m_body != null ? ship.m_body.linearVelocity : Vector3.zero;
        // Horizontal speed only, so vertical motion does not count.
        var speed = Utils.LengthXZ(velocity);

        if (speedShown) UpdateSpeed(ship, speed, scale, dt);
        if (courseShown) UpdateCourse(ship, velocity, speed);
        if (windShown) UpdateWindLevel(scale, blink);
        if (shiftShown) UpdateWindShift(blink);
        // This is called even when the instruments are off, so the boat icon goes back to its
        // stock colour.
        UpdateHull(ship, blink, instruments && ModConfig.ShowHullStress.Value);
    }

    /// <summary>
    /// Number of people rowing, with the mod's crew handling on. Zero otherwise.
    /// </summary>
    private static int PaddlingCrew(Ship ship)
    {
        if (!KeelHandling.Active || !ModConfig.HandlingCrew.Value) return 0;
        // Only at the rowing speeds.
        var setting = ship.GetSpeedSetting();
        if (setting != Ship.Speed.Slow && setting != Ship.Speed.Back) return 0;
        return Rowing.Crew(ship, ShipState.Get(ship));
    }

    private static void UpdateSpeed(Ship ship, float speed, float scale, float dt)
    {
        // The speed plate sits below the HUD root.
        speedPlate.rotation = Quaternion.identity;
        speedPlate.position = shipHudRoot.position + Vector3.down * 40f * scale;

        var showTrend = ModConfig.ShowSpeedTrend.Value;
        // Kept as tenths of a knot so the text is rebuilt only when the shown digits change. For
        // example, 3.2 m/s gives 62, shown as "6.2 kt".
        var knots = Mathf.RoundToInt(speed * MetresPerSecondToKnots * 10f);
        var crew = PaddlingCrew(ship);
        if (knots != shownSpeed || showTrend != shownTrend || crew != shownCrew)
        {
            shownSpeed = knots;
            shownTrend = showTrend;
            shownCrew = crew;
            // Invariant culture always prints a decimal point. The crew count is added only for
            // two or more rowers.
            speedText.text = (knots / 10f).ToString("0.0", CultureInfo.InvariantCulture)
                + " kt" + (crew > 1 ? " x" + crew : "");

            // The plate fits text and trend arrow, and the pair is centred on it.
            var w = speedText.preferredWidth;
            // Example: with text width 40, the group is 51 wide. The text centre goes to -5.5 and
            // the trend arrow to 21.5, a gap of 3 between them.
            var groupW = showTrend ? w + TrendGap + TrendSize : w;
            speedPlate.sizeDelta = new Vector2(groupW + PlatePadding * 2f, PlateHeight);
            speedText.rectTransform.anchoredPosition = new Vector2((w - groupW) * 0.5f, 0f);
            trend.rectTransform.anchoredPosition = new Vector2((groupW - TrendSize) * 0.5f, 0f);
        }

        // Smoothed acceleration, reset whenever the ship changes.
        if (ship != trendShip)
        {
            // Without this reset, the first acceleration would compare against another ship's last
            // speed.
            trendShip = ship;
            trendLastSpeed = speed;
            trendValue = 0f;
        }
        // A zero dt would divide by zero.
        if (dt > 0f)
        {
            // Exponential smoothing with weight 2·dt: about 0.033 at 60 fps. At a dt of 0.5 s or
            // more it takes the raw value.
            trendValue = Mathf.Lerp(trendValue, (speed - trendLastSpeed) / dt, Mathf.Clamp01(dt * 2f));
            trendLastSpeed = speed;
        }
        // Changes under 0.04 m/s² count as steady and hide the arrow.
        var trendOn = showTrend && Mathf.Abs(trendValue) > 0.04f;
        trend.gameObject.SetActive(trendOn);
        if (trendOn)
        {
            // Up and green when gaining, down and red when losing speed.
            var gaining = trendValue > 0f;
            trend.color = gaining ? faster : slower;
            // The triangle sprite points up, so a 180° turn makes it point down.
            trend.rectTransform.localRotation = Quaternion.Euler(0f, 0f, gaining ? 0f : 180f);
        }
    }

    private static void UpdateCourse(Ship ship, Vector3 velocity, float speed)
    {
        // Below half a metre a second the arrow is hidden. The heading is taken
        // relative to the ship.
        var moving = speed > 0.5f;
        courseShaft.gameObject.SetActive(moving);
        if (!moving)
        {
            for (var i = 0; i < MaxHeads; i++) courseHeads[i].gameObject.SetActive(false);
            return;
        }
        // Taken in the ship's local space, so 0 means straight over the bow.
        var heading = Utils.YawFromDirection(ship.transform.InverseTransformDirection(velocity));
        // A positive UI z rotation turns counterclockwise, hence the negated yaw.
        coursePivot.localRotation = Quaternion.Euler(0f, 0f, -heading);

        // The 0.5 floor keeps the division away from zero or tiny settings.
        var perHead = Mathf.Max(0.5f, ModConfig.CourseArrowKnots.Value);
        // Example: at 2 knots per head and 3 m/s (5.82 kt), floor(2.91) is 2, so 3 heads light. At
        // least one always shows.
        var shown = Mathf.Clamp(1 + Mathf.FloorToInt(speed * MetresPerSecondToKnots / perHead), 1, MaxHeads);

        // One colour over the whole arrow.
        var color = new Color(1f, 1f, 1f, Mathf.Clamp01(ModConfig.CourseArrowOpacity.Value));
        for (var i = 0; i < MaxHeads; i++)
        {
            // Head 0 sits at the tip, so lit heads stack from the tip toward the base.
            courseHeads[i].gameObject.SetActive(i < shown);
            courseHeads[i].color = color;
        }

        // The shaft fills what the lit heads leave between the base and the tip.
        var stemLength = ArrowTip - HeadHeight * shown - ArrowBase;
        courseShaft.gameObject.SetActive(stemLength > 0.5f);
        courseShaft.color = color;
        // Clamped so a hidden shaft never gets a negative height.
        courseShaft.rectTransform.sizeDelta = new Vector2(ShaftWidth, Mathf.Max(0f, stemLength));
        courseShaft.rectTransform.anchoredPosition = new Vector2(0f, ArrowBase + stemLength * 0.5f);
    }

    private static void UpdateWindLevel(float scale, bool blink)
    {
        var probe = WindSystem.Local;
        var level = (int)probe.Level;
        if (level != shownWind)
        {
            shownWind = level;
            windName.text = WindLevels.Name(probe.Level);
            windPlate.sizeDelta = new Vector2(windName.preferredWidth + PlatePadding * 2f, PlateHeight);
        }
        // Non-short-circuit AND: white on the lit beat during a gust, the level colour otherwise.
        windName.color = probe.Gust.Active & blink ? Color.white : levelColors[level - 1];

        // The plate sits outward from the flag, along the line from the dial's centre.
        var radial = ((Vector2)(windIcon.position - shipHudRoot.position)).normalized;
        // Half the plate width is added in proportion to the sideways part of the direction. This
        // keeps a wide plate beside the flag from covering it.
        var offset = 26f + Mathf.Abs(radial.x) * windPlate.sizeDelta.x * 0.5f;
        var target = windIcon.position + (Vector3)(radial * (offset * scale));

        // On a screen space overlay canvas the plate is kept on screen: if it
        // would leave it, it goes under the flag instead.
        if (overlay)
        {
            var halfW = windPlate.sizeDelta.x * 0.5f * scale;
            var margin = 4f * scale;
            // On an overlay canvas, world positions are screen pixels, so comparing against
            // Screen.width holds only there.
            if (target.x + halfW > Screen.width - margin || target.x - halfW < margin)
                target = windIcon.position + Vector3.down * 30f * scale;
            // The clamp also applies after the move under the flag.
            target.x = Mathf.Clamp(target.x, halfW + margin, Screen.width - halfW - margin);
        }
        // Kept level whatever rotation its parents have.
        windPlate.rotation = Quaternion.identity;
        windPlate.position = target;
    }

    private static void UpdateWindShift(bool blink)
    {
        var step = WindSystem.CurrentStepDeg;
        // Shifts under 3° show no chevron.
        var standing = Mathf.Abs(step) >= 3f;
        var eventActive = WindSystem.ShiftEventActive;

        // Steady outside a shift event, flashing during one.
        shift.gameObject.SetActive(standing && (!eventActive | blink));
        if (!standing) return;

        // The chevron sits beside the flag's spot, along the tangent in the
        // direction of the shift.
        var outward = boardIconLocal.normalized;
        // The outward direction turned 90° clockwise, flipped for negative shifts. For example,
        // outward (0,1) with a positive shift gives (1,0).
        var tangent = new Vector2(outward.y, -outward.x) * (step > 0f ? 1f : -1f);
        var rt = shift.rectTransform;
        // Measured in boardedRoot's local space, the same space as boardIconLocal.
        rt.anchoredPosition = boardIconLocal + tangent * 30f;
        // The triangle points up at zero rotation, so 90° comes off the tangent angle to aim its
        // apex along it.
        rt.localRotation = Quaternion.Euler(0f, 0f,
            Mathf.Atan2(tangent.y, tangent.x) * Mathf.Rad2Deg - 90f);

        // Red while a shift event is on.
        shift.color = eventActive ? levelColors[4] : textColor;
    }

    /// <summary>
    /// Tints Valheim's own boat icon red as hull stress builds, from half the warning
    /// point up to full red at 1. At the danger point it also darkens on the off beat
    /// of the blink.
    /// </summary>
    private static void UpdateHull(Ship ship, bool blink, bool shown)
    {
        if (boatIcon == null) return;

        // Hidden or disabled: back to the icon's stock colour.
        if (!shown || !ModConfig.StressEnabled.Value)
        {
            boatIcon.color = boatColor;
            return;
        }

        var stress = ShipState.ReadStress(ship);
        // Example: with the warning at 0.6, the tint starts at 0.3. Stress 0.65 then gives t =
        // 0.5. InverseLerp clamps t to 0..1.
        var t = Mathf.InverseLerp(ModConfig.StressWarnAt.Value * 0.5f, 1f, stress);
        var tint = Color.Lerp(boatColor, boatStressed, t);

        if (stress >= ModConfig.StressDangerAt.Value && !blink) tint = Color.Lerp(tint, Color.black, 0.45f);

        boatIcon.color = tint;
    }

    /// <summary>
    /// Builds the overlay pieces once per wind indicator root.
    /// </summary>
    private static bool Ensure(Hud hud)
    {
        // Rebuilds when the HUD's root changes or the text object has been destroyed, since a
        // destroyed Unity object compares equal to null.
        if (shipHudRoot != null
            && shipHudRoot == hud.m_shipWindIndicatorRoot
            && speedText != null) return true;

        var root = hud.m_shipWindIndicatorRoot;
        var boardedRoot = hud.m_shipWindIconRoot;
        var flag = hud.m_shipWindIcon;
        if (root == null || boardedRoot == null || flag == null) return false;

        shipHudRoot = root;
        windIcon = flag.rectTransform;
        // Captured once per build. The shift chevron is placed relative to this point.
        boardIconLocal = boardedRoot.InverseTransformPoint(windIcon.position);
        // Forces new pieces to get their text and size on the next update.
        shownSpeed = shownWind = -1;

        var canvas = root.GetComponentInParent<Canvas>();
        // The root canvas's mode decides whether positions are screen pixels, which
        // UpdateWindLevel relies on.
        overlay = canvas != null && canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay;

        // Valheim's own boat icon, a child of the root named "Ship". Its stock
        // colour is kept to return to.
        var stockIcon = root.Find("Ship");
        boatIcon = stockIcon != null ? stockIcon.GetComponent<Image>() : null;
        if (boatIcon != null) boatColor = boatIcon.color;
        else Plugin.Log.LogWarning("Ship HUD: boat icon not found, hull stress will not tint it.");

        // Sprites outlive rebuilds and are made only once.
        if (triangleSprite == null) triangleSprite = MakeTriangle();
        if (pillSprite == null) pillSprite = MakePill();
        if (arrowHeadSprite == null) arrowHeadSprite = MakeArrowHead();
        if (arrowShaftSprite == null) arrowShaftSprite = MakeArrowShaft();
        var template = hud.m_healthText;

        // The course arrow turns on a pivot at the root: a shaft and a stack of heads.
        coursePivot = NewRect("Seamanship_Course", root, Vector2.zero);
        courseShaft = NewImage("Shaft", coursePivot, new Vector2(ShaftWidth, 1f), arrowShaftSprite);
        for (var i = 0; i < MaxHeads; i++)
        {
            courseHeads[i] = NewImage("Head" + i, coursePivot, new Vector2(HeadWidth, HeadHeight), arrowHeadSprite);
            // Head i is centred at 52 - 10·(i + 0.5): head 0 at 47, head 4 at 7, whose bottom edge
            // is at the base, 2.
            courseHeads[i].rectTransform.anchoredPosition = new Vector2(0f, ArrowTip - HeadHeight * (i + 0.5f));
        }

        // Parented to boardedRoot because its placement uses that root's local space.
        shift = NewImage("Seamanship_WindShift", boardedRoot, new Vector2(11f, 11f), triangleSprite);

        speedPlate = NewPlate("Seamanship_Speed", root);
        speedText = NewText("Value", speedPlate, template, 15f);
        speedText.color = textColor;
        trend = NewImage("Trend", speedPlate, new Vector2(TrendSize, TrendSize), triangleSprite);

        windPlate = NewPlate("Seamanship_WindSpeed", root);
        windName = NewText("Value", windPlate, template, 14f);
        return true;
    }

    private static RectTransform NewRect(string name, Transform parent, Vector2 size)
    {
        var rt = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer }.transform as RectTransform;
        // False keeps the local values, so sizes are in the parent's units.
        rt.SetParent(parent, false);
        rt.sizeDelta = size;
        return rt;
    }

    private static Image NewImage(string name, Transform parent, Vector2 size, Sprite sprite)
    {
        var image = NewRect(name, parent, size).gameObject.AddComponent<Image>();
        image.sprite = sprite;
        // Overlay pieces never catch pointer clicks.
        image.raycastTarget = false;
        return image;
    }

    private static RectTransform NewPlate(string name, Transform parent)
    {
        var image = NewImage(name, parent, new Vector2(40f, PlateHeight), pillSprite);
        // Sliced with an 11 px border, the round ends keep their shape at any width.
        image.type = Image.Type.Sliced;
        image.color = plateColor;
        return image.rectTransform;
    }

    /// <summary>
    /// A text that takes its font and material from Valheim's own health readout.
    /// The object is inactive while the component is added and the font is set.
    /// </summary>
    private static TMP_Text NewText(string name, Transform parent, TMP_Text template, float size)
    {
        var go = NewRect(name, parent, new Vector2(120f, 24f)).gameObject;
        go.SetActive(false);
        var text = go.AddComponent<TextMeshProUGUI>();
        if (template != null)
        {
            text.font = template.font;
            text.fontSharedMaterial = template.fontSharedMaterial;
        }
        go.SetActive(true);

        text.fontSize = size;
        text.fontStyle = FontStyles.Bold;
        text.alignment = TextAlignmentOptions.Center;
        // No wrapping, so preferredWidth measures a single line for plate sizing.
        text.textWrappingMode = TextWrappingModes.NoWrap;
        text.raycastTarget = false;
        text.text = "";
        return text;
    }

    private static Sprite ToSprite(Color32[] pixels, int width, int height, Vector4 border)
    {
        var tex = new Texture2D(width, height, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp,
            hideFlags = HideFlags.HideAndDontSave
        };
        tex.SetPixels32(pixels);
        // This frees the CPU copy, so the pixels cannot be read back afterwards.
        tex.Apply(false, true);

        var sprite = Sprite.Create(tex, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, border);
        sprite.hideFlags = HideFlags.HideAndDontSave;
        return sprite;
    }

    /// <summary>
    /// A white triangle pointing up, with an antialiased edge.
    /// </summary>
    private static Sprite MakeTriangle()
    {
        const int width = 32, height = 32;
        var px = new Color32[width * height];
        const float half = 15f; // half width of the base row
        for (var y = 0; y < height; y++)
        {
            // y == 0 is the base, y == height - 1 the apex.
            var cap = half * (1f - y / (float)(height - 1));
            for (var x = 0; x < width; x++)
            {
                // Coverage is full half a pixel inside the edge and fades to zero over one pixel.
                var cover = Mathf.Clamp01(cap - Mathf.Abs(x + 0.5f - width * 0.5f) + 0.5f);
                px[y * width + x] = new Color32(255, 255, 255, (byte)(cover * 255f));
            }
        }

        return ToSprite(px, width, height, Vector4.zero);
    }

    /// <summary>
    /// A white antialiased disc, used sliced as the plates' rounded background.
    /// </summary>
    private static Sprite MakePill()
    {
        const int size = 24;
        const float radius = 12f;
        var px = new Color32[size * size];
        for (var y = 0; y < size; y++)
        for (var x = 0; x < size; x++)
        {
            var distance = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(radius, radius));
            px[y * size + x] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(radius - distance) * 255f));
        }

        // An 11 px border on a 24 px disc leaves a 2 px middle to stretch.
        const float border = 11f;
        return ToSprite(px, size, size, new Vector4(border, border, border, border));
    }

    /// <summary>
    /// An arrowhead drawn at four times its on-screen size, white with a dark rim.
    /// </summary>
    private static Sprite MakeArrowHead()
    {
        // 68 × 40 texture pixels, scaled down on screen for a smoother outline.
        var width = Mathf.RoundToInt(HeadWidth * 4f);
        var height = Mathf.RoundToInt(HeadHeight * 4f);
        const float edge = ArrowEdge * 4f; // rim in texture pixels

        // Length of the slanted side's normal, used to turn the line equation into a distance:
        // sqrt(40² + 34²), about 52.5.
        var hypot = Mathf.Sqrt(height * height + width * width / 4f);
        var px = new Color32[width * height];
        for (var y = 0; y < height; y++)
        for (var x = 0; x < width; x++)
        {
            var dx = Mathf.Abs(x + 0.5f - width * 0.5f);
            var by = y + 0.5f;
            // inside = min(distance to the base, distance to the slanted side)
            var inside = Mathf.Min(by, (height * (width * 0.5f - dx) - width * 0.5f * by) / hypot);
            px[y * width + x] = EdgedPixel(inside, edge);
        }

        return ToSprite(px, width, height, Vector4.zero);
    }

    /// <summary>A short strip for the arrow's shaft, white with a dark rim on both sides.</summary>
    private static Sprite MakeArrowShaft()
    {
        var width = Mathf.RoundToInt(ShaftWidth * 4f);
        const int height = 4;
        const float edge = ArrowEdge * 4f;

        var px = new Color32[width * height];
        for (var y = 0; y < height; y++)
        for (var x = 0; x < width; x++)
            px[y * width + x] = EdgedPixel(width * 0.5f - Mathf.Abs(x + 0.5f - width * 0.5f), edge);

        return ToSprite(px, width, height, Vector4.zero);
    }

    /// <summary>
    /// Rim colour near the outline, fill colour further in; alpha fades over the
    /// outline itself.
    /// </summary>
    private static Color32 EdgedPixel(float inside, float edge)
    {
        // Rim blends into fill over one pixel at depth edge. Alpha fades over one pixel at the
        // outline.
        var px = Color32.Lerp(arrowEdge, arrowFill, Mathf.Clamp01(inside - edge + 0.5f));
        px.a = (byte)(Mathf.Clamp01(inside + 0.5f) * 255f);
        return px;
    }
}
