/*
 * A row-header control for the entity/dimension grid. It exposes Cube and Entity as dependency
 * properties for binding, and raises its own PropertyChanged event, whose subscriber list changes
 * through a lock-free compare-and-swap loop.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BoardSharedStructures;
using System.ComponentModel;

namespace EvvaRex.DB_Manager
{
	/// <summary>
	/// Interaction logic for EntityDimensionRowHeader.xaml
	/// </summary>
	public partial class EntityDimensionRowHeader: Control, INotifyPropertyChanged
	{
		public Cube Cube
		{
			get { return (Cube)GetValue(CubeProperty); }
			set { SetValue(CubeProperty, value); }
		}

		// Using a DependencyProperty as the backing store for Cube.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty CubeProperty =
			DependencyProperty.Register("Cube", typeof(Cube), typeof(EntityDimensionRowHeader), new PropertyMetadata(null, new PropertyChangedCallback(OnCubeChanged)));

		private static void OnCubeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Cube oldValue = (Cube) e.OldValue;
			Cube newValue = (Cube)e.NewValue;
		}


		public Entity Entity
		{
			get { return (Entity)GetValue(EntityProperty); }
			set { SetValue(EntityProperty, value); }
		}

		// Using a DependencyProperty as the backing store for Entity.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty EntityProperty =
			DependencyProperty.Register("Entity", typeof(Entity), typeof(EntityDimensionRowHeader), new PropertyMetadata(null));


		public EntityDimensionRowHeader()
		{
			this.InitializeComponent();
		}

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Keeps the subscriber list out of any serialized state.
		/// </summary>
		[NonSerialized]
		private PropertyChangedEventHandler _propertyChanged;
		public event PropertyChangedEventHandler PropertyChanged
		{
			// Takes a snapshot, builds the combined delegate, and stores it only if the field
			// still equals the snapshot. Otherwise it retries with the value CompareExchange
			// returned, so a concurrent add or remove is never lost.
			add
			{
				PropertyChangedEventHandler handler = _propertyChanged;
				PropertyChangedEventHandler newHandler;

				do
				{
					newHandler = (PropertyChangedEventHandler)Delegate.Combine(handler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newHandler, handler);
				}
				while (handler != newHandler);
			}

			// Mirrors add. Removing a handler that is not subscribed leaves the list as it was,
			// and the loop ends after one pass.
			remove
			{
				PropertyChangedEventHandler handler = _propertyChanged;
				PropertyChangedEventHandler newHandler;

				do
				{
					newHandler = (PropertyChangedEventHandler)Delegate.Remove(handler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newHandler, handler);
				}
				while (handler != newHandler);
			}
		}

		/// <summary>
		/// Raises PropertyChanged with the given property name, and does nothing when there are no
		/// subscribers.
		/// </summary>
		protected virtual void NotifyPropertyChanged(String info)
		{
			if (_propertyChanged != null)
			{
				_propertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		#endregion
	}
}
