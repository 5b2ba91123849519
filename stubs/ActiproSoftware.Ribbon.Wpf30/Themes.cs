// Stand-in for the Actipro theme manager and ribbon theme dictionary (vendor library not served by any registry): per-theme ribbon brushes merged into the application resources.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Themes;
using ActiproSoftware.Windows.Themes;

namespace ActiproSoftware.Windows.Controls.Ribbon.Themes
{
    public class RibbonCommonDictionary : ResourceDictionary
    {
        public static readonly ComponentResourceKey RibbonBackgroundBrushKey = new ComponentResourceKey(typeof(RibbonCommonDictionary), "RibbonBackgroundBrush");
        public static readonly ComponentResourceKey CheckBoxOuterBackgroundHoverBrushKey = new ComponentResourceKey(typeof(RibbonCommonDictionary), "CheckBoxOuterBackgroundHoverBrush");

        internal RibbonCommonDictionary(string themeName)
        {
            Color background, hover;
            CommonThemeName theme;
            Enum.TryParse(themeName, out theme);
            switch (theme)
            {
                case CommonThemeName.Office2007Black:
                    background = Color.FromRgb(0x53, 0x53, 0x53); hover = Color.FromRgb(0xFF, 0xE7, 0xA2); break;
                case CommonThemeName.Office2007Silver:
                case CommonThemeName.Gray:
                    background = Color.FromRgb(0xD6, 0xDB, 0xE4); hover = Color.FromRgb(0xFF, 0xE7, 0xA2); break;
                case CommonThemeName.Classic:
                case CommonThemeName.HighContrast:
                    background = SystemColors.ControlColor; hover = SystemColors.HighlightColor; break;
                case CommonThemeName.AeroNormalColor:
                    background = Color.FromRgb(0xF0, 0xF0, 0xF0); hover = Color.FromRgb(0xE5, 0xF3, 0xFB); break;
                case CommonThemeName.LunaNormalColor:
                    background = Color.FromRgb(0xEC, 0xE9, 0xD8); hover = Color.FromRgb(0xC1, 0xD2, 0xEE); break;
                case CommonThemeName.LunaHomestead:
                    background = Color.FromRgb(0xE5, 0xE5, 0xD0); hover = Color.FromRgb(0xDF, 0xE7, 0xCB); break;
                case CommonThemeName.LunaMetallic:
                    background = Color.FromRgb(0xE0, 0xDF, 0xE3); hover = Color.FromRgb(0xDD, 0xDE, 0xE8); break;
                case CommonThemeName.RoyaleNormalColor:
                    background = Color.FromRgb(0xEB, 0xE9, 0xED); hover = Color.FromRgb(0xC2, 0xD3, 0xFC); break;
                default:
                    background = Color.FromRgb(0xBF, 0xDB, 0xFF); hover = Color.FromRgb(0xFF, 0xE7, 0xA2); break;
            }
            // A theme dictionary in this stub holds only these two brushes, whereas the Actipro
            // ribbon theme dictionaries hold the full set of ribbon resources and styles.
            Add(RibbonBackgroundBrushKey, Frozen(background));
            Add(CheckBoxOuterBackgroundHoverBrushKey, Frozen(hover));
        }

        private static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}

namespace ActiproSoftware.Windows.Themes
{
    public enum CommonThemeName
    {
        Office2007Blue,
        Office2007Black,
        Office2007Silver,
        Blue,
        Gray,
        Classic,
        AeroNormalColor,
        HighContrast,
        LunaHomestead,
        LunaMetallic,
        LunaNormalColor,
        RoyaleNormalColor
    }

    public static class ThemeManager
    {
        private static readonly Dictionary<string, ResourceDictionary> ribbonDictionaries = new Dictionary<string, ResourceDictionary>();
        private static string currentTheme;
        private static ResourceDictionary applied;

        // Setting a theme swaps its ribbon brushes into the application resources.
        public static string CurrentTheme
        {
            get { return currentTheme; }
            set
            {
                currentTheme = value;
                if (Application.Current != null)
                {
                    Apply(Application.Current.Resources);
                }
            }
        }

        // Only the "Ribbon" part has theme resources; a null theme gives the default theme.
        public static ResourceDictionary GetResourceDictionary(string themeName, string part)
        {
            if (part != "Ribbon")
            {
                return null;
            }
            string key = themeName ?? string.Empty;
            ResourceDictionary dictionary;
            if (!ribbonDictionaries.TryGetValue(key, out dictionary))
            {
                dictionary = new RibbonCommonDictionary(themeName);
                ribbonDictionaries.Add(key, dictionary);
            }
            return dictionary;
        }

        // Ribbon windows need the theme brushes even when no theme was ever set or no Application exists.
        internal static void MakeReachable(FrameworkElement element)
        {
            if (Application.Current == null)
            {
                element.Resources.MergedDictionaries.Add(GetResourceDictionary(currentTheme, "Ribbon"));
            }
            else if (applied == null)
            {
                Apply(Application.Current.Resources);
            }
        }

        private static void Apply(ResourceDictionary resources)
        {
            if (applied != null)
            {
                resources.MergedDictionaries.Remove(applied);
            }
            applied = GetResourceDictionary(currentTheme, "Ribbon");
            resources.MergedDictionaries.Add(applied);
        }
    }
}
