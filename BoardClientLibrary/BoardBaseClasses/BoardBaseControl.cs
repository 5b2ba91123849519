// Stand-in for the screen renderer's controls (see BoardPageDesigner.cs): the base of the controls
// put on screens, their settings, and the controls that edit those settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using BoardSharedStructures.BoardBaseClasses;
using BoardUtilities;

namespace BoardBaseClasses
{
    /// <summary>A control on a screen: its identity, the screen it is on, and its settings.</summary>
    public class BoardBaseControl : ContentControl, IBoardToolboxControl, IBoardConfigurableControl, IDisposable
    {
        public static readonly DependencyProperty ConfigurationPropertiesProperty = DependencyProperty.Register("ConfigurationProperties", typeof(ControlConfigurationProperties), typeof(BoardBaseControl));

        public BoardBaseControl()
        {
            ConfigurationProperties = new ControlConfigurationProperties();
            SetBinding(BackgroundProperty, new Binding("ConfigurationProperties.Background") { Source = this });
            SetBinding(ForegroundProperty, new Binding("ConfigurationProperties.Foreground") { Source = this });
            SetBinding(FontSizeProperty, new Binding("ConfigurationProperties.FontSize") { Source = this });
        }

        public Guid ID { get; set; } = Guid.NewGuid();

        /// <summary>The Guid of the screen the control is on.</summary>
        public Guid OwnerScreen { get; set; }

        public ControlConfigurationProperties ConfigurationProperties
        {
            get { return (ControlConfigurationProperties)GetValue(ConfigurationPropertiesProperty); }
            set { SetValue(ConfigurationPropertiesProperty, value); }
        }

        // Its look follows ConfigurationProperties, so only the settings are kept in its XAML.
        protected override bool ShouldSerializeProperty(DependencyProperty dp)
        {
            return dp != BackgroundProperty && dp != ForegroundProperty && dp != FontSizeProperty && dp != ContentProperty && base.ShouldSerializeProperty(dp);
        }

        /// <summary>Lets go of the content.</summary>
        public virtual void Dispose()
        {
            Content = null;
        }
    }

    /// <summary>The settings of a control; those marked IsFormattingSetting are its format.</summary>
    public partial class ControlConfigurationProperties : INotifyPropertyChanged
    {
        private Brush _background = Brushes.Transparent;
        private Brush _foreground = Brushes.Black;
        private double _fontSize = 12;

        public event PropertyChangedEventHandler PropertyChanged;

        [IsFormattingSetting]
        public Brush Background
        {
            get { return _background; }
            set { _background = value; Changed("Background"); }
        }

        [IsFormattingSetting]
        public Brush Foreground
        {
            get { return _foreground; }
            set { _foreground = value; Changed("Foreground"); }
        }

        [IsFormattingSetting]
        public double FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; Changed("FontSize"); }
        }

        protected void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>A control or page with settings.</summary>
    public interface IBoardConfigurableControl
    {
        ControlConfigurationProperties ConfigurationProperties { get; }
    }

    /// <summary>A control that holds other controls.</summary>
    public interface IBoardBaseContainerControl
    {
        /// <summary>The Guid of the screen the container is on.</summary>
        Guid OwnerScreen { get; set; }

        void AddControl(BoardBaseControl control);

        IList GetControlList();
    }

    /// <summary>Builds the controls that edit the settings the given controls have in common.</summary>
    public static class ConfigurationControlUtilities
    {
        /// <summary>An editor for each formatting setting, when all the controls have it.</summary>
        public static List<IConfigurationControl> GetCommonWindowsConfigurationControls(List<BoardBaseControl> controls)
        {
            var settings = controls.Select(c => c.ConfigurationProperties.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetCustomAttributes(typeof(IsFormattingSettingAttribute), true).Length > 0)
                .Select(p => p.Name)).ToList();
            var common = settings.Count == 0 ? Enumerable.Empty<string>() : settings.Aggregate((a, b) => a.Intersect(b).ToList());
            return common.Select(name => (IConfigurationControl)new SettingConfigurationControl(name)).ToList();
        }
    }
}

namespace BoardSharedStructures.BoardBaseClasses
{
    /// <summary>A control that edits a setting of the controls it refers to.</summary>
    public interface IConfigurationControl
    {
        /// <summary>The tab the control goes in; empty for the format tab.</summary>
        string GroupName { get; set; }

        ReadOnlyCollection<global::BoardBaseClasses.BoardBaseControl> ReferenceObjs { get; set; }

        /// <summary>Whether the edited value waits for Apply (a dialog's OK) instead of going into the controls as soon as the field is left.</summary>
        bool ApplyOnOk { get; set; }

        /// <summary>Writes the edited value into the controls.</summary>
        void Apply();
    }

    /// <summary>An editor that edits a setting of a screen's controls, shown in a column.</summary>
    public class EvvaRexConfigurationControl : UserControl
    {
    }

    /// <summary>An editor in the ribbon style, shown side by side.</summary>
    public class BoardRibbonConfigurationControl : UserControl
    {
    }

    /// <summary>An editor of the settings every control has (its edition tab).</summary>
    public interface IDefaultConfigWindow
    {
    }

    /// <summary>An editor of a chart's extra axes.</summary>
    public interface INewChartExtendedAxes
    {
    }

    /// <summary>Edits one setting of the controls it refers to as text (a number, or a colour such as #FF426899).</summary>
    public class SettingConfigurationControl : EvvaRexConfigurationControl, IConfigurationControl
    {
        private readonly string _setting;
        private readonly TextBox _value = new TextBox { MinWidth = 120 };
        private ReadOnlyCollection<global::BoardBaseClasses.BoardBaseControl> _referenceObjs;
        private string _text;

        public SettingConfigurationControl(string setting)
        {
            _setting = setting;
            var panel = new DockPanel();
            panel.Children.Add(new TextBlock { Text = setting, Width = 120, VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(_value);
            Content = panel;
            // The field edits Text: a text that Text refuses shows the field as invalid, which CheckSettings reports.
            _value.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, ValidatesOnExceptions = true });
        }

        public string GroupName { get; set; }

        public bool ApplyOnOk { get; set; }

        public ReadOnlyCollection<global::BoardBaseClasses.BoardBaseControl> ReferenceObjs
        {
            get { return _referenceObjs; }
            set
            {
                _referenceObjs = value;
                _text = null;
                _value.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
        }

        /// <summary>The field's text: the first control's value until the user edits it. A text that is not a value of the setting (for every control) is refused.</summary>
        public string Text
        {
            get
            {
                var first = _referenceObjs == null ? null : _referenceObjs.FirstOrDefault();
                return _text ?? (first == null ? null : Convert.ToString(Property(first).GetValue(first.ConfigurationProperties, null)));
            }
            set
            {
                if (_referenceObjs != null && _referenceObjs.Any(c => !TypeDescriptor.GetConverter(Property(c).PropertyType).IsValid(value)))
                    throw new FormatException(string.Format(BoardUtilities.Globalization.Localize.Me("'{0}' is not a value of {1}."), value, _setting));
                _text = value;
                if (!ApplyOnOk)
                    Apply();
            }
        }

        private PropertyInfo Property(global::BoardBaseClasses.BoardBaseControl control)
        {
            return control.ConfigurationProperties.GetType().GetProperty(_setting);
        }

        /// <summary>Sets the typed value the user entered on every control; without an edit nothing changes.</summary>
        public void Apply()
        {
            if (_referenceObjs == null || _text == null)
                return;
            foreach (var control in _referenceObjs)
            {
                var property = Property(control);
                property.SetValue(control.ConfigurationProperties, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(_text), null);
            }
        }
    }
}
