using System.Windows;
using BoardUtilities.Globalization;

namespace TelriVio
{
	/// <summary>
	/// Abstract Dockable Window for the DockManager class
	/// </summary>

	public abstract class ManagedContent : Window
	{
		/// <summary>
		/// Set only through SetContainerPane.
		/// </summary>
		protected Pane _containerPane;
		public DockManager DockManager;

		public ManagedContent(DockManager manager)
		{
			this.DockManager = manager;
		}

		public ManagedContent()
		{
		}

		/// <summary>
		/// Hides Window.Show and does nothing here, so a call through this type does not show the
		/// window unless a subclass overrides it.
		/// </summary>
		public virtual void Show()
		{

		}

		/// <summary>
		/// Hides Window.Close and calls the base Close, so subclasses can add work around closing.
		/// </summary>
		public virtual void Close()
		{
			base.Close();
		}

		#region Properties
		/// <summary>
		/// The Pane in which this content is existing in
		/// </summary>
		public Pane ContainerPane
		{
			get
			{
				return _containerPane;
			}
		} // ContainerPane
		#endregion // Properties

		/// <summary>
		/// Sets the Pane which is container of this Content. This method should not be called directly by
		/// the users, but only from ContainerPane property of the Pane class
		/// </summary>
		internal void SetContainerPane(Pane pane)
		{
			_containerPane = pane;
		} // SetContainerPane
	}
}
