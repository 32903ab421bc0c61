/*
 * Builds small square textures pixel by pixel from shape functions and wraps them as sprites. Bake
 * is the shared loop that every shape calls with a per-pixel lambda. The alpha masks return white
 * with varying alpha, while FilledCircle returns its given colors directly. Most masks soften
 * their edges by clamping a distance plus 0.5 into [0,1], giving a ramp about one pixel wide.
 * Textures are linear, have no mipmaps, and are made unreadable after upload.
 */
using UnityEngine;

namespace OpenMinimap.Util
{
    /// <summary>Procedural white-with-alpha textures. Tint via Image.color so marker colors follow the config.</summary>
    public static class TextureGen
    {
        /// <summary>
        /// The y * size + x index fills rows bottom-up in the order SetPixels expects. The final
        /// true makes the texture linear rather than sRGB.
        /// </summary>
        public static Texture2D Bake(int size, System.Func<int, int, Color> pixel)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false, true);
            var pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    pixels[y * size + x] = pixel(x, y);
                }
            }
            tex.SetPixels(pixels);
            // Dropping the CPU-side copy means GetPixels cannot be used on the result afterwards.
            tex.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            return tex;
        }

        /// <summary>Filled circle with a contrasting ring - readable on every biome background.</summary>
        public static Texture2D FilledCircle(int size, Color fill, Color ring, float ringWidth)
        {
            // The center is in pixel-index coordinates, e.g. size 32 gives c = 15.5.
            float c = (size - 1) / 2f;
            return Bake(size, (x, y) =>
            {
                float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                // A hard edge with no alpha ramp: pixels within ringWidth of the radius get the
                // ring color, the rest the fill.
                if (d > c) return Color.clear;
                return d >= c - ringWidth ? ring : fill;
            });
        }

        public static Texture2D CircleAlpha(int size)
        {
            float c = (size - 1) / 2f;
            return Bake(size, (x, y) =>
            {
                float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                // At d = c alpha is 0.5; it reaches 1 at d ≤ c - 0.5 and 0 at d ≥ c + 0.5.
                float a = Mathf.Clamp01(c - d + 0.5f);
                return new Color(1f, 1f, 1f, a);
            });
        }

        public static Texture2D RingAlpha(int size, float width)
        {
            float c = (size - 1) / 2f;
            return Bake(size, (x, y) =>
            {
                float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                float outer = Mathf.Clamp01(c - d + 0.5f);
                // The inner factor rises across radius c - width, and the product leaves a band.
                // For size 32 and width 3, the band runs roughly from d 12.5 to 15.5.
                float inner = Mathf.Clamp01(d - (c - width) + 0.5f);
                return new Color(1f, 1f, 1f, outer * inner);
            });
        }

        public static Texture2D RectRingAlpha(int size, float width)
        {
            return Bake(size, (x, y) =>
            {
                // d is the distance in pixels to the nearest border. With width 2, border rows 0
                // and 1 are opaque, row 2 is at 0.5 and row 3 onward is clear.
                float d = Mathf.Min(Mathf.Min(x, size - 1 - x), Mathf.Min(y, size - 1 - y));
                return new Color(1f, 1f, 1f, Mathf.Clamp01(width - d + 0.5f));
            });
        }

        public static Texture2D SolidAlpha(int size)
        {
            return Bake(size, (x, y) => Color.white);
        }

        /// <summary>Isosceles triangle with its apex at the top. Smoothed edges.</summary>
        public static Texture2D TriangleAlpha(int size)
        {
            // Vertices apex, left, right wind counterclockwise, so interior points give
            // non-negative cross products.
            Vector2 apex = new Vector2(size * 0.5f, size * 0.92f);
            Vector2 left = new Vector2(size * 0.08f, size * 0.10f);
            Vector2 right = new Vector2(size * 0.92f, size * 0.10f);
            return Bake(size, (x, y) =>
            {
                var p = new Vector2(x + 0.5f, y + 0.5f);
                float d1 = Sign(p, apex, left);
                float d2 = Sign(p, left, right);
                float d3 = Sign(p, right, apex);
                bool inside = d1 >= 0f && d2 >= 0f && d3 >= 0f;
                // The cross products are distance times edge length, not pixel distances, so the
                // edge ramp spans far less than one pixel.
                float dist = Mathf.Min(Mathf.Min(Mathf.Abs(d1), Mathf.Abs(d2)), Mathf.Abs(d3));
                float a = inside ? Mathf.Clamp01(dist + 0.5f) : 0f;
                return new Color(1f, 1f, 1f, a);
            });
        }

        /// <summary>Soft wedge widening upward from an apex near the bottom. Intensity falls off from tip to base.</summary>
        public static Texture2D ConeAlpha(int size)
        {
            // Apex, left, right wind clockwise here, which is why the inside test uses ≤ 0.
            Vector2 apex = new Vector2(size * 0.5f, size * 0.12f);
            Vector2 left = new Vector2(size * 0.02f, size * 0.98f);
            Vector2 right = new Vector2(size * 0.98f, size * 0.98f);
            return Bake(size, (x, y) =>
            {
                var p = new Vector2(x + 0.5f, y + 0.5f);
                float d1 = Sign(p, apex, left);
                float d2 = Sign(p, left, right);
                float d3 = Sign(p, right, apex);
                bool inside = d1 <= 0f && d2 <= 0f && d3 <= 0f;
                if (!inside) return Color.clear;
                float t = Mathf.Clamp01((p.y - apex.y) / (left.y - apex.y));   // 0 at tip, 1 at base
                // Alpha falls linearly from 0.45 at the tip to 0.08 at the base; halfway up it is
                // 0.265.
                float intensity = Mathf.Lerp(0.45f, 0.08f, t);
                return new Color(1f, 1f, 1f, intensity);
            });
        }

        /// <summary>Regular pointy-top hexagon alpha mask using a sign-of-edge point-in-convex-polygon test; clear outside.</summary>
        public static Texture2D HexAlpha(int size)
        {
            Vector2[] verts = new Vector2[6];
            for (int i = 0; i < 6; i++)
            {
                // Starting at 90° puts a vertex straight up, giving the pointy top; the radius is
                // 45% of size.
                float a = (60f * i + 90f) * Mathf.Deg2Rad;
                verts[i] = new Vector2(size * (0.5f + 0.45f * Mathf.Cos(a)), size * (0.5f + 0.45f * Mathf.Sin(a)));
            }
            return Bake(size, (x, y) =>
            {
                var p = new Vector2(x + 0.5f, y + 0.5f);
                int sign = 0;
                float minDist = float.MaxValue;
                for (int i = 0; i < 6; i++)
                {
                    Vector2 a = verts[i];
                    Vector2 b = verts[(i + 1) % 6];
                    float d = Sign(p, a, b);
                    // A zero result (on an edge line) does not decide anything. Any sign
                    // disagreeing with the first nonzero one means outside, so the test works for
                    // either winding.
                    int s = d > 0f ? 1 : (d < 0f ? -1 : 0);
                    if (s != 0)
                    {
                        if (sign == 0) sign = s;
                        else if (s != sign) return Color.clear;
                    }
                    minDist = Mathf.Min(minDist, Mathf.Abs(d));
                }
                float alpha = Mathf.Clamp01(minDist + 0.5f);
                return new Color(1f, 1f, 1f, alpha);
            });
        }

        private static float Sign(Vector2 p, Vector2 a, Vector2 b)
        {
            // 2D cross product of (b - a) and (p - a); positive when p lies left of the directed
            // edge a→b.
            return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
        }

        public static Sprite MakeSprite(Texture2D tex)
        {
            // Uses the whole texture with a centered pivot.
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }
}
