/*
 * Paints one theme color onto sprites, UI images, texts, particle systems, lights and trail
 * renderers. UpdateTargetColor takes the color at SelectedColorIndex from either the manager's
 * current theme or a named theme, stores it in TargetColor, and UpdateAll then applies it to every
 * non-null entry of each array. The component repaints once on enable, and while enabled it
 * repaints on each theme change.
 */
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;
using UnityEngine.UI;

public class ThemeColorSetter : MonoBehaviour {

    /// <summary>
    /// When true the color follows the manager's current theme and is refreshed on theme changes;
    /// when false it comes from SelectedThemeName and theme changes are ignored.
    /// </summary>
    public bool useCurrentTheme = true;
    public string SelectedThemeName = "Unnamed Theme";
    public int SelectedColorIndex;
    /// <summary>
    /// When false each target keeps its own alpha and only red, green and blue are replaced.
    /// </summary>
    public bool overrideAlpha;

    public SpriteRenderer[] SpriteRenderers;
    public Image[] Images;
    public Text[] Texts;
    public ParticleSystem[] ParticleSystems;
    public Light[] Lights;
    public TrailRenderer_Base[] TrailRenderers;

    /// <summary>
    /// The last color resolved by UpdateTargetColor or stored by SetTargetColor; every Update
    /// method reads it.
    /// </summary>
    private Color TargetColor;


    void OnEnable()
    {
        QuickEngine.Common.Singleton<ThemeManager>.Instance.OnThemeChange.AddListener(OnPaletteChange);
        UpdateTargetColor();
    }

    void OnDisable()
    {
        // Removing the listener is skipped when the manager instance or its event is null, so
        // disabling does not throw in that case.
        if (QuickEngine.Common.Singleton<ThemeManager>.Instance == null || QuickEngine.Common.Singleton<ThemeManager>.Instance.OnThemeChange == null)
            return;

        QuickEngine.Common.Singleton<ThemeManager>.Instance.OnThemeChange.RemoveListener(OnPaletteChange);
    }

    /// <summary>
    /// The theme name passed by the event is not used; the color is read again from the manager.
    /// </summary>
    void OnPaletteChange(string pName)
    {
        if (!useCurrentTheme)
            return;

        UpdateTargetColor();
    }

    public void UpdateTargetColor()
    {
        if (useCurrentTheme)
        {
            // The manager uses ADD_A_THEME as the name for an empty database; the method then
            // returns before UpdateAll, so the targets keep their previous colors.
            if (QuickEngine.Common.Singleton<ThemeManager>.Instance.CurrentThemeName.Equals(ThemeManager.ADD_A_THEME))
            {
                Debug.Log("Theme Color Setter on '" + name + "' cannot set a color because there are no themes in the Theme Manager database.");
                return;
            }

            // An index outside the palette makes GetColor return magenta, so the targets are
            // painted magenta rather than skipped.
            SetTargetColor(QuickEngine.Common.Singleton<ThemeManager>.Instance.GetCurrentThemeColor(SelectedColorIndex));
        }      
        else
        {
            if (SelectedThemeName.Equals(ThemeManager.ADD_A_THEME))
            {
                Debug.Log("Theme Color Setter on '" + name + "' cannot set a color because you need to select a theme name.");
                return;
            }

            if (!QuickEngine.Common.Singleton<ThemeManager>.Instance.ContainsTheme(SelectedThemeName))
            {
                Debug.Log("Theme Color Setter on '" + name + "' cannot set a color because there is not theme named '" + SelectedThemeName + "' in the Theme Manager database.");
                return;
            }

            SetTargetColor(QuickEngine.Common.Singleton<ThemeManager>.Instance.GetColor(SelectedThemeName, SelectedColorIndex));
        }

        UpdateAll();
    }

    /// <summary>
    /// Only stores the color; call UpdateAll or a single Update method afterwards to apply it.
    /// </summary>
    public void SetTargetColor(Color color)
    {
        TargetColor = color;
    }

    public void UpdateAll()
    {
        UpdateSpriteRenderers();
        UpdateImages();
        UpdateTexts();
        UpdateParticleSystems();
        UpdateLights();
        UpdateTrailRenderers();
    }

    public void UpdateSpriteRenderers()
    {
        if (SpriteRenderers != null && SpriteRenderers.Length > 0)
        {
            for (int i = 0; i < SpriteRenderers.Length; i++)
            {
                if (SpriteRenderers[i] == null)
                    continue;

                // With overrideAlpha off, a TargetColor of (1, 0, 0, 1) on a sprite with alpha 0.5
                // gives (1, 0, 0, 0.5).
                SpriteRenderers[i].color = overrideAlpha? TargetColor : new Color(TargetColor.r, TargetColor.g, TargetColor.b, SpriteRenderers[i].color.a);
            }
        }
    }

    public void UpdateImages()
    {
        if (Images != null && Images.Length > 0)
        {
            for (int i = 0; i < Images.Length; i++)
            {
                if (Images[i] == null)
                    continue;

                Images[i].color = overrideAlpha? TargetColor : new Color(TargetColor.r, TargetColor.g, TargetColor.b, Images[i].color.a);
            }
        }
    }

    public void UpdateTexts()
    {
        if (Texts != null && Texts.Length > 0)
        {
            for (int i = 0; i < Texts.Length; i++)
            {
                if (Texts[i] == null)
                    continue;

                Texts[i].color = overrideAlpha? TargetColor : new Color(TargetColor.r, TargetColor.g, TargetColor.b, Texts[i].color.a);
            }
        }
    }

    public void UpdateParticleSystems()
    {
        if (ParticleSystems != null && ParticleSystems.Length > 0)
        {
            for (int i = 0; i < ParticleSystems.Length; i++)
            {
                if (ParticleSystems[i] == null)
                    continue;

                // The main module is a struct, but setting its properties writes through to the
                // particle system, so it need not be assigned back.
                var main = ParticleSystems[i].main;
                main.startColor = overrideAlpha? TargetColor : new Color(TargetColor.r, TargetColor.g, TargetColor.b, main.startColor.color.a);
            }
        }
    }

    public void UpdateLights()
    {
        if (Lights != null && Lights.Length > 0)
        {
            for (int i = 0; i < Lights.Length; i++)
            {
                if (Lights[i] == null)
                    continue;

                Lights[i].color = overrideAlpha? TargetColor : new Color(TargetColor.r, TargetColor.g, TargetColor.b, Lights[i].color.a);
            }
        }
    }

    public void UpdateTrailRenderers()
    {
        if (TrailRenderers != null && TrailRenderers.Length > 0)
        {
            for (int i = 0; i < TrailRenderers.Length; i++)
            {
                if (TrailRenderers[i] == null)
                    continue;

                // Both the simple start and end colors and every key of the color-over-life
                // gradient are set, so each color setting on the trail data carries TargetColor.
                TrailRenderers[i].TrailData.SimpleColorOverLifeStart = overrideAlpha? TargetColor : new Color(TargetColor.r, TargetColor.g, TargetColor.b, TrailRenderers[i].TrailData.SimpleColorOverLifeStart.a);
                TrailRenderers[i].TrailData.SimpleColorOverLifeEnd = overrideAlpha? TargetColor : new Color(TargetColor.r, TargetColor.g, TargetColor.b, TrailRenderers[i].TrailData.SimpleColorOverLifeEnd.a);

                var colorKeys = TrailRenderers[i].TrailData.ColorOverLife.colorKeys;
                for (int k = 0; k < colorKeys.Length; k++)
                {
                    colorKeys[k].color = overrideAlpha ? TargetColor : new Color(TargetColor.r, TargetColor.g, TargetColor.b, colorKeys[k].color.a);
                }
                // The keys are edited in a local array and then assigned back as a whole; the
                // gradient's alpha keys are left unchanged.
                TrailRenderers[i].TrailData.ColorOverLife.colorKeys = colorKeys;
            }
        }
    }
}
