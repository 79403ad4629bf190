/*
 * Builds and animates a small ribbon mesh on each masted ship that streams downwind from just
 * below the top of the mast. Attach finds a material and a mast-top anchor, then creates a child
 * object, and Init builds a fixed layout of 13 stations once. Each LateUpdate eases the gust
 * strength, and Shape rewrites only positions, normals and tangents along a centre line from
 * Telltale.CentreLine. Config, a missing EnvMan or camera distance switch rendering off, and
 * reshaping is skipped while the renderer is not visible.
 */
using System;
using System.Collections.Generic;
using Seamanship.Core;
using Seamanship.Wind;
using UnityEngine;
using UnityEngine.Rendering;

namespace Seamanship.UI
{
    /// <summary>
    /// A masthead wind pennant: a strip cut from the ship's own sail material, pinned just
    /// below the top of the mast and streaming downwind. It is hidden while the mod or the
    /// option is off, and when the camera is out of range.
    /// </summary>
    internal sealed class TelltaleRibbon : MonoBehaviour
    {
        private Ship m_ship;
        private Mesh m_mesh;
        private MeshRenderer m_renderer;
        /// <summary>
        /// Random start offset passed to the centre-line motion, so ribbons on different ships do
        /// not flap in step.
        /// </summary>
        private float m_phase;
        /// <summary>
        /// A negative value means not yet sampled, so the first shown frame takes the gust value
        /// directly instead of easing towards it.
        /// </summary>
        private float m_strength = -1f;
        /// <summary>
        /// Shape rewrites these each frame, while the uvs, colours and triangles are set only once
        /// in Init.
        /// </summary>
        private Vector3[] m_vertices;
        private Vector3[] m_normals;
        private Vector4[] m_tangents;
        /// <summary>
        /// Per-station offsets, indexed 0..12: distance downwind, drop below the pin, and sideways
        /// drift.
        /// </summary>
        private readonly float[] m_along = new float[13];
        private readonly float[] m_down = new float[13];
        private readonly float[] m_side = new float[13];
        private readonly Vector3[] m_centre = new Vector3[13];

        private static readonly HashSet<string> s_logged = new HashSet<string>();

        /// <summary>
        /// Compared with the squared camera distance, so 80 becomes 6400.
        /// </summary>
        private const float DrawDistance = 80f;

        /// <summary>How far below the top of the mast the pennant is pinned.</summary>
        private const float BelowMastTop = 0.15f;

        private const float StrengthEase = 2f;

        /// <summary>Texture window cut from the sail material.</summary>
        private const float U0 = 0.45f, U1 = 0.55f, V0 = 0.05f, V1 = 0.35f;

        public static void Attach(Ship ship)
        {
            // Nothing to draw without a graphics device.
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return;
            // A hull without a mast gets no ribbon.
            if (ship.m_mastObject == null) return;

            // Any exception while building is logged as a warning and leaves that ship without a
            // ribbon.
            try
            {
                Material material = SailMaterial(ship);
                Vector3 anchor;
                if (material == null || !MastTop(ship, out anchor)) return;

                GameObject vane = new GameObject("Seamanship_Telltale");
                vane.layer = ship.m_mastObject.layer;
                // Parented without keeping its world position, so the local position below is in
                // hull space and the ribbon moves with the hull.
                vane.transform.SetParent(ship.transform, false);

                // Hull space, at the top of the mast.
                vane.transform.localPosition = anchor;
                vane.transform.localRotation = Quaternion.identity;
                vane.AddComponent<TelltaleRibbon>().Init(ship, material);

                // Logs once per prefab name, not once per ship.
                string prefab = Utils.GetPrefabName(ship.gameObject);
                if (s_logged.Add(prefab))
                    Plugin.Log.LogInfo($"Masthead ribbon on {prefab} at {anchor} (hull space), cut from {material.name}.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("No masthead ribbon on " + ship.name + ": " + e.Message);
            }
        }

        /// <summary>
        /// The cloth's own material, so the pennant carries that hull's colour and pattern.
        /// </summary>
        private static Material SailMaterial(Ship ship)
        {
            if (ship.m_sailCloth != null)
            {
                Renderer r = ship.m_sailCloth.GetComponent<Renderer>();
                // The shared material is used as is, so no new material is created for each ship.
                if (r != null && r.sharedMaterial != null) return r.sharedMaterial;
            }

            // Otherwise the first skinned mesh under the sail or the mast.
            foreach (GameObject root in new[] { ship.m_sailObject, ship.m_mastObject })
            {
                if (root == null) continue;
                // Inactive children are searched too.
                foreach (SkinnedMeshRenderer r in root.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                    if (r.sharedMaterial != null) return r.sharedMaterial;
            }

            return null;
        }

        private static bool MastTop(Ship ship, out Vector3 anchor)
        {
            Transform hull = ship.transform;
            float height = float.NegativeInfinity;

            // Only meshes whose own object is active and whose renderer is enabled count towards
            // the height.
            foreach (MeshFilter filter in ship.m_mastObject.GetComponentsInChildren<MeshFilter>(true))
            {
                if (filter.sharedMesh == null || !filter.gameObject.activeSelf) continue;
                MeshRenderer mr = filter.GetComponent<MeshRenderer>();
                if (mr == null || !mr.enabled) continue;

                Bounds b = filter.sharedMesh.bounds;
                // Bits 0, 1 and 2 of i choose min or max on x, y and z, giving the eight corners
                // of the local bounds, and each corner is taken into hull space to keep the
                // highest y.
                for (int i = 0; i < 8; i++)
                {
                    Vector3 local = new Vector3(
                        (i & 1) == 0 ? b.min.x : b.max.x,
                        (i & 2) == 0 ? b.min.y : b.max.y,
                        (i & 4) == 0 ? b.min.z : b.max.z);
                    height = Mathf.Max(height, hull.InverseTransformPoint(filter.transform.TransformPoint(local)).y);
                }
            }

            Vector3 mast = hull.InverseTransformPoint(ship.m_mastObject.transform.position);
            // Fore-and-aft and sideways position come from the mast pivot, and height comes from
            // the highest corner less BelowMastTop.
            anchor = new Vector3(mast.x, height - BelowMastTop, mast.z);
            // A height still at negative infinity means no mesh qualified, and Attach then builds
            // nothing.
            return !float.IsNegativeInfinity(height);
        }

        private void Init(Ship ship, Material material)
        {
            m_ship = ship;
            m_phase = UnityEngine.Random.value * 2f * Mathf.PI;

            const int stations = 13;
            const int rounds = stations * 2;         // two vertices per station on each face

            // Four strips of two vertices per station (4 x 26 = 104) plus four tip-cap vertices
            // make 108, and separate strips keep the normals sharp at the edges.
            int vertexCount = stations * 8 + 4;
            m_vertices = new Vector3[vertexCount];
            m_normals = new Vector3[vertexCount];
            m_tangents = new Vector4[vertexCount];
            var uvs = new Vector2[vertexCount];
            var colours = new Color32[vertexCount];

            // Eight triangles per gap between stations (12 gaps x 24 indices) plus two for the tip
            // cap make 294 indices.
            var triangles = new int[(stations - 1) * 24 + 6];

            const int aft = 0;
            // Start index of each strip, with the tip cap after all four.
            int starboard = rounds, port = rounds * 2, top = rounds * 3, edges = rounds * 4;
            for (int z = 0; z < stations; z++)
            {
                // v runs from V0 at the pin to V1 at the tip in steps of 0.025, so z = 6 gives
                // 0.2, and u is U0 or U1 by side.
                float v = Mathf.Lerp(V0, V1, z / 12f);
                int s = z * 2;
                uvs[aft + s] = uvs[starboard + s] = uvs[port + s] = uvs[port + s + 1] = new Vector2(U0, v);
                uvs[aft + s + 1] = uvs[starboard + s + 1] = uvs[top + s] = uvs[top + s + 1] = new Vector2(U1, v);
            }
            uvs[edges] = uvs[edges + 2] = new Vector2(U0, V1);
            uvs[edges + 1] = uvs[edges + 3] = new Vector2(U1, V1);

            for (int i = 0; i < vertexCount; i++)
                colours[i] = new Color32(255, 255, 255, 255);

            int t = 0;
            void Tri(int a, int b, int c)
            {
                triangles[t++] = a;
                triangles[t++] = b;
                triangles[t++] = c;
            }

            // Two triangles per strip for each gap, wound so each strip faces along the normal
            // Shape gives it.
            for (int z = 0; z < stations - 1; z++)
            {
                int o = z * 2;
                Tri(aft + o, aft + o + 2, aft + o + 1);
                Tri(aft + o + 1, aft + o + 2, aft + o + 3);
                Tri(starboard + o, starboard + o + 1, starboard + o + 2);
                Tri(starboard + o + 1, starboard + o + 3, starboard + o + 2);
                Tri(port + o, port + o + 1, port + o + 2);
                Tri(port + o + 1, port + o + 3, port + o + 2);
                Tri(top + o, top + o + 2, top + o + 1);
                Tri(top + o + 1, top + o + 2, top + o + 3);
            }
            Tri(edges, edges + 2, edges + 1);
            Tri(edges + 2, edges + 3, edges + 1);

            m_mesh = new Mesh { name = "Seamanship_Telltale" };
            // Marked dynamic because the vertex data is rewritten on every visible frame.
            m_mesh.MarkDynamic();
            // Fills the arrays before they are handed over, and vertices are set before triangles
            // because the mesh rejects indices beyond its vertex count.
            Shape(0.3f, 0f);
            m_mesh.vertices = m_vertices;
            m_mesh.normals = m_normals;
            m_mesh.tangents = m_tangents;
            m_mesh.uv = uvs;
            m_mesh.colors32 = colours;
            m_mesh.triangles = triangles;
            // Hull-local and independent of heading, so the wind can swing around it.
            m_mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1.6500001f);

            gameObject.AddComponent<MeshFilter>().sharedMesh = m_mesh;
            m_renderer = gameObject.AddComponent<MeshRenderer>();
            m_renderer.sharedMaterial = material;
            m_renderer.shadowCastingMode = ShadowCastingMode.Off;
        }

        private void LateUpdate()
        {
            if (m_ship == null || m_renderer == null) return;

            bool wanted = ModConfig.Enabled.Value && ModConfig.ShowTelltale.Value && EnvMan.instance != null;
            if (wanted)
            {
                Camera cam = Utils.GetMainCamera();
                // The distance is measured to the ribbon itself, not to the ship.
                wanted = cam != null && (cam.transform.position - transform.position).sqrMagnitude < DrawDistance * DrawDistance;
            }

            if (m_renderer.enabled != wanted) m_renderer.enabled = wanted;
            if (!wanted) return;

            float gust = Mathf.Clamp01(WindSystem.Local.WGust);
            // Eases by 1 - e^(-2 dt), so at dt = 0.02 s the strength moves about 3.9% of the way
            // to the gust value.
            m_strength = m_strength < 0f ? gust : Mathf.Lerp(m_strength, gust, 1f - Mathf.Exp(-StrengthEase * Time.deltaTime));

            // While culled the strength keeps easing, but the mesh is not rebuilt.
            if (!m_renderer.isVisible) return;
            Shape(m_strength, Time.time);
            m_mesh.vertices = m_vertices;
            m_mesh.normals = m_normals;
            m_mesh.tangents = m_tangents;
        }

        private void Shape(float strength, float time)
        {
            // Downwind, flattened onto the horizon.
            Vector3 wind = EnvMan.instance != null ? EnvMan.instance.GetWindDir() : -m_ship.transform.forward;
            wind.y = 0f;
            if (wind.sqrMagnitude < 1e-4f) wind = -m_ship.transform.forward;
            wind.Normalize();

            // Both directions are taken into the ribbon's local space, where the mesh lives, and
            // lee is the horizontal across-wind axis.
            Vector3 toLee = transform.InverseTransformDirection(wind);
            Vector3 up = transform.InverseTransformDirection(Vector3.up);
            Vector3 lee = Vector3.Cross(up, toLee).normalized;

            const int stations = 12;
            Telltale.CentreLine(strength, time, m_phase, m_along, m_down, m_side);
            for (int i = 0; i <= stations; i++)
                m_centre[i] = toLee * m_along[i] - up * m_down[i] + lee * m_side[i];

            // 2 x 12 + 2 = 26, the same strip size as Init's 13 stations x 2.
            int rounds = stations * 2 + 2;

            const int aft = 0;
            int starboard = rounds, port = rounds * 2, top = rounds * 3, edges = rounds * 4;

            // Half the thickness, so the two faces sit 0.004 either side of the centre line.
            float lift = 0.004f;
            for (int i = 0; i <= stations; i++)
            {
                // A central difference along the centre line, one-sided at the two ends.
                Vector3 tangent = (m_centre[Mathf.Min(i + 1, stations)] - m_centre[Mathf.Max(i - 1, 0)]).normalized;
                Vector3 binormal = Vector3.Cross(tangent, lee);
                // If the tangent runs along lee the cross product vanishes, so up stands in.
                binormal = binormal.sqrMagnitude < 1e-6f ? up : binormal.normalized;
                Vector3 normal = Vector3.Cross(tangent, binormal).normalized;
                // The half-width tapers from 0.0375 at the pin to 0.024375 at the tip (i = 12).
                float radius = 0.0375f * (1f - 0.35f * i / stations);
                Vector3 liftOffset = normal * lift;

                // a and b lie on the front face and c and d on the back, while a with c and b with
                // d form the two long edges.
                Vector3 a = m_centre[i] - binormal * radius + liftOffset;
                Vector3 b = m_centre[i] + binormal * radius + liftOffset;
                Vector3 c = m_centre[i] - binormal * radius - liftOffset;
                Vector3 d = m_centre[i] + binormal * radius - liftOffset;

                Vector4 withGrain = new Vector4(tangent.x, tangent.y, tangent.z, 1f);
                int o = i * 2;
                Set(aft + o, a, normal, withGrain);
                Set(aft + o + 1, b, normal, withGrain);
                Set(starboard + o, c, -normal, withGrain);
                Set(starboard + o + 1, d, -normal, withGrain);
                Set(port + o, a, -binormal, withGrain);
                Set(port + o + 1, c, -binormal, withGrain);
                Set(top + o, b, binormal, withGrain);
                Set(top + o + 1, d, binormal, withGrain);

                // Only the tip gets a cap, facing along the tangent with its texture tangent
                // across the width.
                if (i == stations)
                {
                    Vector4 spanwise = new Vector4(binormal.x, binormal.y, binormal.z, 1f);
                    Set(edges, a, tangent, spanwise);
                    Set(edges + 1, b, tangent, spanwise);
                    Set(edges + 2, c, tangent, spanwise);
                    Set(edges + 3, d, tangent, spanwise);
                }
            }
        }

        private void Set(int index, Vector3 position, Vector3 normal, Vector4 tangent)
        {
            m_vertices[index] = position;
            m_normals[index] = normal;
            m_tangents[index] = tangent;
        }

        private void OnDestroy()
        {
            // A mesh made with new Mesh is not freed with its GameObject, so it is destroyed here.
            if (m_mesh != null) UnityEngine.Object.Destroy(m_mesh);
        }
    }
}
