using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ColorPickerGallery = ActiproSoftware.Windows.Controls.Ribbon.Controls.ColorPickerGallery;
using TextBox = ActiproSoftware.Windows.Controls.Ribbon.Controls.TextBox;

namespace TelriVio
{
	/// <summary>
	/// Interaction logic for ColorPickerControl.xaml
	/// </summary>
	public partial class ColorPickerControl : UserControl, System.Windows.Markup.IComponentConnector
	{
		internal TelriVio.ColorPickerControl This;

		internal ActiproSoftware.Windows.Controls.Ribbon.Controls.ColorPickerGallery picker;

		internal System.Windows.Markup.ArrayExtension DefaultColors;

		internal System.Windows.Controls.Grid HexColorGrid;

		internal ActiproSoftware.Windows.Controls.Ribbon.Controls.TextBox _solidColorBrushTextBox;

		internal ActiproSoftware.Windows.Controls.Ribbon.Controls.Button ResetDefault;

		internal ActiproSoftware.Windows.Controls.Ribbon.Controls.Button MoreOptionsBtn;

		private bool _contentLoaded;
		
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/TelriVio;component/colorpickercontrol/colorpickercontrol.xaml", System.UriKind.Relative);
			
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}
		
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
			this.This = ((TelriVio.ColorPickerControl)(target));
			return;
			case 2:
			this.picker = ((ActiproSoftware.Windows.Controls.Ribbon.Controls.ColorPickerGallery)(target));
			return;
			case 3:
			this.DefaultColors = ((System.Windows.Markup.ArrayExtension)(target));
			return;
			case 4:
			this.HexColorGrid = ((System.Windows.Controls.Grid)(target));
			return;
			case 5:
			this._solidColorBrushTextBox = ((ActiproSoftware.Windows.Controls.Ribbon.Controls.TextBox)(target));
			return;
			case 6:
			this.ResetDefault = ((ActiproSoftware.Windows.Controls.Ribbon.Controls.Button)(target));
			return;
			case 7:
			this.MoreOptionsBtn = ((ActiproSoftware.Windows.Controls.Ribbon.Controls.Button)(target));
			this.MoreOptionsBtn.Click += new System.EventHandler<ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs>(this.MoreOptions_Click);
			return;
			}
			this._contentLoaded = true;
		}
	}
}
