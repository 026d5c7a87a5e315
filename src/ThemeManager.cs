/*
 * Keeps a list of named color palettes and tracks which one is current, raising OnThemeChange with
 * the theme name each time the current theme is set. Theme holds a name and a palette, and a new
 * palette defaults to twelve colors ramping from black to white. Lookups scan the list by exact
 * name and take the first match. On a bad name or index they log and return a fallback (null, -1
 * or magenta) instead of throwing. ADD_A_THEME is the name that stands for an empty database.
 */
using QuickEngine.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using QuickEngine.Common;

[System.Serializable]
public class Theme
{
    public const string DEFAULT_THEME_NAME = "Unnamed Theme";
    public const int DEFAULT_PALETTE_SIZE = 12;

    /// <summary>
    /// Field initializers run before either constructor, so these defaults stay in place when the
    /// two-argument constructor returns early.
    /// </summary>
    public string Name = DEFAULT_THEME_NAME;

    public List<Color> Palette = new List<Color>();

    public Theme()
    {
        Name = DEFAULT_THEME_NAME;
        ResetPalette();
    }

    public Theme(string themeName, List<Color> palette)
    {
        // With an empty name the theme keeps "Unnamed Theme" and the empty palette from the field
        // initializers.
        if (string.IsNullOrEmpty(themeName))
        {
            UnityEngine.Debug.Log("The theme name cannot be empty.");
            return;
        }

        Name = themeName;
        // A non-null palette is kept as the same list object rather than copied, so later changes
        // the caller makes to that list show up in the theme.
        if (palette != null)
            Palette = palette;
        else
            ResetPalette();
    }

    public void ResetPalette()
    {
        // Replaces the list instead of clearing it, so a list shared with a caller is left as it
        // was.
        Palette = new List<Color>();
        Palette.Add(ColorExtensions.ColorFrom256(0, 0, 0, 256));
        Palette.Add(ColorExtensions.ColorFrom256(26, 26, 26, 256));
        Palette.Add(ColorExtensions.ColorFrom256(51, 51, 51, 256));
        Palette.Add(ColorExtensions.ColorFrom256(77, 77, 77, 256));
        Palette.Add(ColorExtensions.ColorFrom256(102, 102, 102, 256));
        Palette.Add(ColorExtensions.ColorFrom256(128, 128, 128, 256));
        Palette.Add(ColorExtensions.ColorFrom256(153, 153, 153, 256));
        Palette.Add(ColorExtensions.ColorFrom256(178, 179, 179, 256));
        Palette.Add(ColorExtensions.ColorFrom256(204, 204, 204, 256));
        Palette.Add(ColorExtensions.ColorFrom256(230, 230, 230, 256));
        Palette.Add(ColorExtensions.ColorFrom256(242, 242, 242, 256));
        Palette.Add(ColorExtensions.ColorFrom256(255, 255, 255, 256));
    }
}

public class ThemeManager : Singleton<ThemeManager>
{
    public const string ADD_A_THEME = "Add a Theme";

    [System.Serializable]
    public class ThemeChangeEvent : UnityEvent<string> { }
    public ThemeChangeEvent OnThemeChange = new ThemeChangeEvent();

    public string CurrentThemeName = "Unnamed Theme";

    public List<Theme> Themes = new List<Theme>();

    void Awake()
    {
        // On startup the stored name is applied through SetTheme, which checks that it exists and
        // broadcasts it to listeners already registered.
        if (CurrentThemeName.Equals(ADD_A_THEME))
        {
            Debug.Log("No theme has been added to the Theme Manager.");
            return;
        }

        SetTheme(CurrentThemeName);
    }

    public void SetTheme(string themeName)
    {
        if (string.IsNullOrEmpty(themeName))
        {
            Debug.Log("The theme name cannot be empty.");
            return;
        }

        if (!ContainsTheme(themeName))
        {
            Debug.Log("The them name '" + themeName + "' was not found in the database.");
            return;
        }

        CurrentThemeName = themeName;
        // The event fires even when the name equals the current one.
        OnThemeChange.Invoke(CurrentThemeName);
    }

    public void SetTheme(int index)
    {
        if (index < 0)
        {
            Debug.Log("The theme index cannot be less than zero.");
            return;
        }

        // With three themes, index 3 fails because 2 < 3, while index 2 passes.
        if (Themes.Count - 1 < index)
        {
            Debug.Log("The theme index does not exist.");
            return;
        }

        CurrentThemeName = Themes[index].Name;
        OnThemeChange.Invoke(CurrentThemeName);
    }

    public Color GetColor(string themeName, int colorIndex)
    {
        if (string.IsNullOrEmpty(themeName))
        {
            Debug.Log("The theme name cannot be empty.");
            return Color.magenta;
        }

        if (!ContainsTheme(themeName))
        {
            Debug.Log("The theme name '" + themeName + "' was not found in the database.");
            return Color.magenta;
        }

        // Valid indexes run from 0 to Count-1; with the default 12-color palette, 11 passes and 12
        // returns magenta.
        if (colorIndex < 0 || colorIndex > GetTheme(themeName).Palette.Count-1)
        {
            Debug.Log("Color Index '" + colorIndex + "' out of bounds. The theme '" + themeName + "' has a size of '" + GetTheme(themeName).Palette.Count + "'.");
            return Color.magenta;
        }

        return GetTheme(themeName).Palette[colorIndex];
    }

    public Color GetCurrentThemeColor(int colorIndex)
    {
        return GetColor(CurrentThemeName, colorIndex);
    }

    /// <summary>
    /// Linear search by exact, case-sensitive name; with duplicate names only the first is
    /// returned.
    /// </summary>
    public Theme GetTheme(string themeName)
    {
        if (string.IsNullOrEmpty(themeName))
        {
            Debug.Log("The theme name cannot be empty.");
            return null;
        }

        for (int i = 0; i < Themes.Count; i++)
        {
            if (Themes[i].Name.Equals(themeName))
                return Themes[i];
        }

        Debug.Log("The theme name '" + themeName + "' was not found in the database.");
        return null;
    }

    public Theme GetCurrentTheme()
    {
        return GetTheme(CurrentThemeName);
    }

    public int GetCurrentThemeIndex()
    {
        return GetThemeIndex(CurrentThemeName);
    }

    public int GetThemeIndex(string themeName)
    {
        for (int i = 0; i < Themes.Count; i++)
        {
            if (Themes[i].Name.Equals(themeName))
                return i;
        }
        // -1 means not found; unlike GetTheme, nothing is logged.
        return -1;
    }

    public void AddTheme(string themeName, List<Color> colors = null)
    {
        if (ContainsTheme(themeName))
        {
            Debug.Log("The theme name '" + themeName + "' already exists in the database.");
            return;
        }

        // A null colors list gets the default palette. An empty name is not rejected here; the
        // Theme constructor then leaves the new theme named "Unnamed Theme" with an empty palette.
        Themes.Add(new Theme(themeName, colors));
    }

    public void ResetThemePalette(string themeName, bool createNewThemeIfItDoesNotExist = true)
    {
        if (!ContainsTheme(themeName))
        {
            Debug.Log("The them name '" + themeName + "' was not found in the database.");

            if (createNewThemeIfItDoesNotExist)
                AddTheme(themeName, null);

            return;
        }

        // The loop has no break, so every theme with this name is reset, including duplicates.
        for (int i = 0; i < Themes.Count; i++)
        {
            if (Themes[i].Name.Equals(themeName))
            {
                Themes[i].ResetPalette();
            }
        }
    }

    public bool ContainsTheme(string themeName)
    {
        for (int i = 0; i < Themes.Count; i++)
        {
            if (Themes[i].Name.Equals(themeName))
                return true;
        }
        return false;
    }

    public List<string> GetThemesNames()
    {
        var themeNames = new List<string>();

        // The result is never empty: with no themes it holds the single ADD_A_THEME entry.
        if (Themes == null || Themes.Count == 0)
            themeNames.Add(ADD_A_THEME);
        else
        {
            for (int i = 0; i < Themes.Count; i++)
            {
                themeNames.Add(Themes[i].Name);
            }
        }

        return themeNames;
    }
}
