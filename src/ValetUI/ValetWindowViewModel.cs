/*
 * The Valet wizard has four steps: source, data model, analyze and load. They share one ValetModel
 * and move through the Messenger's next and back messages. The file also holds the template
 * selectors and converters for the wizard's lists, the empty message types, and a static slot for
 * the IServerCallService implementation, such as DefaultValetServerService.
 */
using BoardApiContract;
using BoardSharedStructures;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using System.Linq;
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using BoardClientLibrary;
using BoardClientLibrary.Valet;
using BoardSharedStructures.DBManagement;
using BoardSharedStructures.Infracubes.MetaData;
using BoardServerInterface;
using BoardBaseClasses;
using BoardUtilities;

namespace ValetUI
{
	public class Step : ObservableObject
	{
		int m_Position;
		public string Label { get; set; }
		/// <summary>
		/// Setting m_Control directly raises no change notification; Control does.
		/// </summary>
		public object m_Control { get; set; }
		public object Control
		{
			set
			{
				m_Control = value;
				RaisePropertyChanged(() => Control);
			}
			get { return m_Control; }
		}
		/// <summary>
		/// Positions are 1-based and must match the step's index plus one, because navigation
		/// indexes Steps with them.
		/// </summary>
		public int Position
		{
			get { return m_Position; }
			set
			{
				m_Position = value;
				RaisePropertyChanged(() => Position);
			}
		}
	}

	public class MainWindowViewModel : ViewModelBase
	{
		Step m_currentStep;
		public Step CurrentStep
		{
			get { return m_currentStep; }
			set
			{
				m_currentStep = value;
				RaisePropertyChanged(() => CurrentStep);
			}
		}

		List<Step> m_steps;
		public List<Step> Steps
		{
			get { return m_steps; }
			set
			{
				m_steps = value;
				RaisePropertyChanged(() => Steps);
			}
		}

		ValetModel _model;
		public ValetModel Model
		{
			get { return _model; }
			private set
			{
				_model = value;
				RaisePropertyChanged(() => Model);
			}
		}

		public MainWindowViewModel()
		{
			Model = new ValetModel();
			Messenger.Default.Register<NavigateNextMessage>(this, (mess) =>
			{
				NextTab();
			});
			Messenger.Default.Register<NavigateBackMessage>(this, (mess) =>
			{
				PrevTab();
			});

			InitializeSteps();
			// ServerCallService.Service must be assigned before this constructor runs, or reading
			// RemoteFiles throws.
			var remoteFiles = ServerCallService.Service.RemoteFiles;
		}

		public void NextTab()
		{
			// Position is 1-based, so Steps[Position] is the next step. From position 2 this moves
			// to Steps[2], the "Analyze" step; on the last step nothing happens.
			if (CurrentStep.Position < Steps.Count)
			{
				CurrentStep = Steps[(CurrentStep.Position)];
			}
		}

		public void PrevTab()
		{
			// From position 2 this moves to Steps[0]. On step 1 nothing happens.
			if (CurrentStep.Position >= 2)
			{
				CurrentStep = Steps[(CurrentStep.Position - 2)];
			}
		}

		public override void Cleanup()
		{
			base.Cleanup();
			Messenger.Default.Unregister<NavigateNextMessage>(this);
			Messenger.Default.Unregister<NavigateBackMessage>(this);
			// Each step's Control must implement IDisposable, or the cast throws.
			Steps.ForEach((Step s) =>
			{
				((IDisposable)s.Control).Dispose();
			});
			Steps.Clear();
			Steps = null;
		}

		private void InitializeSteps()
		{
			Steps = new List<Step>();

			Step step1 = new Step()
			{
				Label = Localize.Me("Data Source"),
				Control = new SourceSelection(Model),
				Position = 1
			};

			Steps.Add(step1);
			Steps.Add(new Step()
			{
				Label = Localize.Me("Data Model"),
				Control = new DataBaseSelection(Model),
				Position = 2
			});
			Steps.Add(new Step()
			{
				Label = Localize.Me("Analyze"),
				Control = new Analyze(Model),
				Position = 3
			});
			Steps.Add(new Step()
			{
				Label = Localize.Me("Load"),
				Control = new Load(Model),
				Position = 4
			});

			CurrentStep = step1;
		}


	}

	public class EntitiesTreeTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement element = container as FrameworkElement;
			return ConverterUtils.GetTemplateBasedOnMergeType(element, item, "NewEntity", "MergedEntity", "NoneEntity");
		}
	}

	public class CubeListTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement element = container as FrameworkElement;
			return ConverterUtils.GetTemplateBasedOnMergeType(element, item, "NewCube", "MergedCube", "NoneCube");
		}
	}

	public class CubeListItemConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CubeClass cubeClass = (CubeClass)value;
			return cubeClass.MergeType;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The conversion is one-way, from a CubeClass to its MergeType.
			throw new NotSupportedException();
		}
	}

	[ValueConversion(typeof(bool), typeof(bool))]
	public class ReverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Negation is its own inverse, so converting back negates as well.
			return Convert(value, targetType, parameter, culture);
		}
	}

	class ConverterUtils
	{
		public static DataTemplate GetTemplateBasedOnMergeType(FrameworkElement element, object item, string NewTemplate, string MergedTemplate, string NoneTemplate)
		{
			// The result is null when the element or item is null, or when the merge type matches
			// none of the three values.
			if (element != null && item != null)
			{
				Type type = item.GetType();
				if (item is CubeClass)
				{
					CubeClass cc = (CubeClass)item;
					// Excluded cubes and entities always get the None template, whatever their
					// merge type.
					if (!cc.Include) {
						return element.FindResource(NoneTemplate) as DataTemplate;
					}
				}
				else if (item is LoadEnt)
				{
					LoadEnt el = (LoadEnt)item;
					if (!el.EntityClass.Include) {
						return element.FindResource(NoneTemplate) as DataTemplate;
					}
				}

				// Every other item must have a public MergeType property of MergeTypeEnum. If it
				// does not, GetProperty returns null and the call throws.
				var mergetype = (MergeTypeEnum)type.GetProperty("MergeType").GetValue(item);
				if (mergetype == MergeTypeEnum.New)
				{
					// FindResource throws if the key is not found in the element's resources.
					return element.FindResource(NewTemplate) as DataTemplate;
				}
				else if (mergetype == MergeTypeEnum.Merged)
				{
					return element.FindResource(MergedTemplate) as DataTemplate;
				}
				else if (mergetype == MergeTypeEnum.None)
				{
					return element.FindResource(NoneTemplate) as DataTemplate;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// These empty classes only identify the Messenger channel they are sent on.
	/// </summary>
	public class NavigateNextMessage
	{ }

	public class NavigateBackMessage
	{ }

	public class RefreshValetModelMessage
	{ }

	public class CloseValetMessage
	{ }

	public class ValetRefreshConnectorListViewMessage
	{}

	public class ServerCallService
	{
		/// <summary>
		/// One shared slot for the whole process, read by MainWindowViewModel.
		/// </summary>
		public static IServerCallService Service { get; set; }
	}
}
