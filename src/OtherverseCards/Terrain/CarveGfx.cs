/*
 * Supports terrain carving with a lazily built white square sprite and with SpriteMask access
 * through reflection, so no compile-time reference to the mask type is needed. MasksAvailable
 * resolves the type and its property handles once and caches the result. GetMask,
 * GetMasksInChildren and CloneMask check it first and return null or an empty array when masks are
 * missing. MaskSprite does not check it; it relies on pSprite having been filled by an earlier
 * lookup. CloneMask copies a source mask's settings onto a new component and can force a custom
 * sorting range.
 */
using System;
using UnityEngine;

namespace OtherverseCards.Terrain
{
    /// <summary>
    /// Shared art for carve masks. UnityEngine.SpriteMask is read and written
    /// through reflection, and each accessor degrades to a no-op when the type
    /// cannot be found.
    /// </summary>
    internal static class CarveGfx
    {
        // One shared opaque white square for every carve mask sprite.
        private static Sprite square;

        /// <summary>
        /// maskType stays null both before the lookup and after a failed one. The looked flag makes
        /// the search and its warning run only once, even when the search fails.
        /// </summary>
        private static Type maskType;
        private static bool looked;

        /// <summary>
        /// Any of these handles can be null if the property was not found. Copy and Set skip null
        /// handles.
        /// </summary>
        private static System.Reflection.PropertyInfo pSprite, pCutoff, pCustom, pFrontLayer,
            pFrontOrder, pBackLayer, pBackOrder, pSortPoint;

        internal static Sprite Square
        {
            get
            {
                if (square == null)
                {
                    // Sixteen pixels fill the 4 by 4 texture.
                    var px = new Color32[16];
                    for (var i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
                    var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false)
                    {
                        name = "lel-carve-square",
                        wrapMode = TextureWrapMode.Clamp,
                        filterMode = FilterMode.Bilinear,
                        hideFlags = HideFlags.HideAndDontSave,
                    };
                    tex.SetPixels32(px);
                    // Uploads without mipmaps and sets makeNoLongerReadable, which frees the CPU
                    // copy. The pixels cannot be read or changed afterwards.
                    tex.Apply(false, true);
                    // Four pixels wide at 4 pixels per unit makes the sprite exactly one world
                    // unit square, with a centered pivot.
                    square = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f),
                        4f, 0, SpriteMeshType.FullRect);
                    square.name = "lel-carve-square";
                    // Hidden and never saved, so it stays out of the hierarchy. Unity's null check
                    // also reports a destroyed sprite as null, so a destroyed sprite is rebuilt on
                    // the next access.
                    square.hideFlags = HideFlags.HideAndDontSave;
                }
                return square;
            }
        }

        /// <summary>True when SpriteMask is available to the engine at runtime.</summary>
        internal static bool MasksAvailable
        {
            get
            {
                if (!looked)
                {
                    looked = true;
                    try
                    {
                        // Assembly qualified name first, then every loaded assembly.
                        maskType = Type.GetType("UnityEngine.SpriteMask, UnityEngine.SpriteMaskModule", false);
                        if (maskType == null)
                            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                            {
                                var t = asm.GetType("UnityEngine.SpriteMask", false);
                                if (t != null) { maskType = t; break; }
                            }
                        if (maskType != null)
                        {
                            pSprite       = maskType.GetProperty("sprite");
                            pCutoff       = maskType.GetProperty("alphaCutoff");
                            pCustom       = maskType.GetProperty("isCustomRangeActive");
                            pFrontLayer   = maskType.GetProperty("frontSortingLayerID");
                            pFrontOrder   = maskType.GetProperty("frontSortingOrder");
                            pBackLayer    = maskType.GetProperty("backSortingLayerID");
                            pBackOrder    = maskType.GetProperty("backSortingOrder");
                            pSortPoint    = maskType.GetProperty("spriteSortPoint");
                            // Without a sprite property the type counts as unavailable, so every
                            // accessor falls back to its no-op result.
                            if (pSprite == null) maskType = null;
                        }
                    }
                    catch (Exception ex) { maskType = null; Debug.LogWarning("[lel-carve] SpriteMask lookup failed: " + ex.Message); }
                    // This warning is logged at most once, because looked is already set.
                    if (maskType == null)
                        Debug.LogWarning("[lel-carve] UnityEngine.SpriteMask not found; carved tiles get no mask (ground fill may look flat).");
                }
                return maskType != null;
            }
        }

        /// <summary>The SpriteMask on <paramref name="go"/> itself.</summary>
        internal static Component GetMask(GameObject go)
        {
            if (!MasksAvailable) return null;
            return go.GetComponent(maskType);
        }

        internal static Component[] GetMasksInChildren(GameObject go)
        {
            if (!MasksAvailable) return new Component[0];
            // The true argument includes inactive children.
            return go.GetComponentsInChildren(maskType, true);
        }

        internal static Sprite MaskSprite(Component mask)
        {
            // Returns null until MasksAvailable has run, because pSprite is filled only by that
            // lookup.
            if (mask == null || pSprite == null) return null;
            return pSprite.GetValue(mask, null) as Sprite;
        }

        /// <summary>
        /// Add a SpriteMask to <paramref name="dst"/> with the given sprite, copying the
        /// mask properties of <paramref name="src"/>. With <paramref name="mapRange"/>,
        /// a mask without a custom range gets one on the MapParticle sorting layer.
        /// </summary>
        internal static Component CloneMask(Component src, GameObject dst, Sprite sprite, bool mapRange)
        {
            if (!MasksAvailable || src == null) return null;
            var m = dst.AddComponent(maskType);
            // The sprite comes from the argument, not from src.
            Set(pSprite, m, sprite);
            Copy(pCutoff, src, m);
            Copy(pCustom, src, m);
            Copy(pFrontLayer, src, m);
            Copy(pFrontOrder, src, m);
            Copy(pBackLayer, src, m);
            Copy(pBackOrder, src, m);
            Copy(pSortPoint, src, m);

            // SpriteMask derives from Renderer, so this copies the mask's own sorting layer and
            // order. When either cast fails, the copy is skipped.
            var src2d = src as Renderer;
            var dst2d = m as Renderer;
            if (src2d != null && dst2d != null)
            {
                dst2d.sortingLayerID = src2d.sortingLayerID;
                dst2d.sortingOrder   = src2d.sortingOrder;
            }

            // Reads the flag from the new mask after copying, so it reflects src's setting. For
            // example, if src has no custom range and mapRange is true, the clone gets a custom
            // range on MapParticle with front order 1 and back order 0.
            var custom = pCustom != null ? pCustom.GetValue(m, null) : null;
            if (mapRange && custom is bool && !(bool)custom)
            {
                var layer = SortingLayer.NameToID("MapParticle");
                Set(pCustom, m, true);
                Set(pFrontLayer, m, layer); Set(pFrontOrder, m, 1);
                Set(pBackLayer, m, layer);  Set(pBackOrder, m, 0);
            }
            return m;
        }

        private static void Copy(System.Reflection.PropertyInfo p, object from, object to)
        {
            // Missing, read-only or write-only properties are skipped. An exception is swallowed
            // for each property, so one failure does not stop the remaining copies.
            if (p == null || !p.CanRead || !p.CanWrite) return;
            try { p.SetValue(to, p.GetValue(from, null), null); } catch { }
        }

        private static void Set(System.Reflection.PropertyInfo p, object target, object value)
        {
            // Unlike Copy, Set does not catch, so an exception from a setter reaches CloneMask's
            // caller.
            if (p != null && p.CanWrite) p.SetValue(target, value, null);
        }
    }
}
