/*
 * Gives a shop or roof prefab's Piece an icon, unless the process runs without a graphics device.
 * A drawn silhouette goes in first. Then Jotunn's RenderManager renders the prefab at 256×256 from
 * a fixed angle, and the result replaces the silhouette only when it is not null. Any exception is
 * logged as a warning and leaves whatever icon was set.
 */
using System;
using Jotunn.Managers;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper
{
    internal static class ShopIcons
    {
        internal static void Assign(GameObject prefab, bool roof)
        {
            // With no graphics device (headless), icon setup is skipped entirely.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return;
            }
            // A prefab without a Piece throws at the first assignment inside the try, which logs
            // it as a warning.
            Piece piece = prefab.GetComponent<Piece>();
            try
            {
                // The drawn silhouette is assigned first, so a failed or empty render still leaves
                // an icon.
                piece.m_icon = Fallback(roof);
                // UseCache off makes each call render anew.
                RenderManager.RenderRequest request = new RenderManager.RenderRequest(prefab)
                {
                    Width = 256,
                    Height = 256,
                    Rotation = Quaternion.Euler(15f, -35f, 0f),
                    UseCache = false,
                };
                Sprite rendered = RenderManager.Instance.Render(request);
                if (rendered != null)
                {
                    piece.m_icon = rendered;
                }
                else
                {
                    NamekeeperPlugin.Log.LogWarning("Workshop icon render unavailable; keeping custom silhouette");
                }
            }
            catch (Exception ex)
            {
                NamekeeperPlugin.Log.LogWarning("Workshop icon fallback: " + ex.Message);
            }
        }

        private static Sprite Fallback(bool roofOnly)
        {
            // Draws a 128×128 silhouette into a row-major buffer with y from the bottom. Rect
            // clips to the texture bounds.
            const int size = 128;
            Color[] pixels = new Color[size * size];
            void Rect(int x, int y, int width, int height, Color color)
            {
                for (int py = Mathf.Max(0, y); py < Mathf.Min(size, y + height); py++)
                {
                    for (int px = Mathf.Max(0, x); px < Mathf.Min(size, x + width); px++)
                    {
                        // Row-major index: pixel (3, 2) lands at 2 × 128 + 3 = 259.
                        pixels[py * size + px] = color;
                    }
                }
            }
            Color brown = new Color(0.58f, 0.36f, 0.18f);
            Color dark = new Color(0.27f, 0.16f, 0.09f);
            Color gold = new Color(0.91f, 0.66f, 0.27f);
            // The roof-only icon skips the stall body and keeps just the ridge below.
            if (!roofOnly)
            {
                Rect(20, 16, 88, 7, dark);
                Rect(26, 23, 8, 63, dark);
                Rect(94, 23, 8, 63, dark);
                Rect(34, 25, 60, 32, brown);
                Rect(20, 55, 88, 7, gold);
                Rect(44, 70, 40, 12, brown);
                Rect(30, 65, 5, 10, gold);
                Rect(93, 65, 5, 10, gold);
            }
            // Roof ridge: y = 110 − |x − 64| / 2 with integer division. It peaks at 110 at x = 64
            // and falls to 84 at x = 12.
            for (int x = 12; x < 116; x++)
            {
                int y = 110 - Mathf.Abs(x - 64) / 2;
                // Each column gets 10 brown pixels under the ridge and a 3-pixel dark band whose
                // top row overwrites the lowest brown one: at x = 64 brown spans 100–109 and dark
                // 98–100.
                Rect(x, y - 10, 1, 10, brown);
                Rect(x, y - 12, 1, 3, dark);
            }
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = roofOnly ? "NamekeeperRoofIcon" : "NamekeeperShopIcon",
            };
            texture.SetPixels(pixels);
            texture.Apply();
            // Pixels never drawn keep the default Color, transparent black, so the background
            // shows through. The pivot is centred at 100 pixels per unit.
            return Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
