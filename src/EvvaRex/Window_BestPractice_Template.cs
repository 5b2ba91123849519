using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvvaRex
{
  /// <summary>
  /// This windows is an example that shows the best pratice to create a BoardWPF window that edits an object,
  /// modifiable with buttons.
  /// This windows provides basses buttons like OK / APPLY / CANCEL / UNDO.
  /// Each control inside this window are binded to MyClass
  /// The window creates a clone of the object and binds it on each control.
  /// This allows the button APPLY to actualise the object (using the clone)
  /// This allows the button CANCEL to do nothing
  /// This allows the button OK to both
  /// This allows the button UNDO to restore yours datas (put again the clone)
  /// </summary>
  public partial class Window_BestPractice_Template : UserControl
  {
    // A clone member, we ll work only with the clone
    MyClass m_tempObject;

    // Member of the persistent object we ll use for fill back when ok / cancel or apply
    MyClass m_persistentObject;
    /// <summary>
    /// Fetched lazily from the MyObjectDataSource resource in the XAML. FindResource throws if that
    /// resource is missing.
    /// </summary>
    System.Windows.Data.ObjectDataProvider m_myObjectProvider;

    public MyClass TempObject
    {
      get
      {
        return m_tempObject;
      }
      set
      {
        m_tempObject = value;
        // Setting the working object also hands it to the provider, so bound controls switch to
        // it.
        this.MyObjectProvider.ObjectInstance = this.TempObject;
      }
    }

    public MyClass PersistentObject
    {
      get
      {
        return m_persistentObject;
      }
      set
      {
        m_persistentObject = value;
      }
    }

    public System.Windows.Data.ObjectDataProvider MyObjectProvider
    {
      get
      {
        if (this.m_myObjectProvider == null)
        {
          m_myObjectProvider = (System.Windows.Data.ObjectDataProvider)this.FindResource("MyObjectDataSource");
        }
        return m_myObjectProvider;
      }
    }

    public Window_BestPractice_Template() : this(new MyClass())
    {
    }

    public Window_BestPractice_Template(MyClass existingLayout)
    {
      // InitializeComponent must run first, because the TempObject setter looks up the provider
      // resource.
      InitializeComponent();

      this.PersistentObject = existingLayout;
      this.TempObject = this.PersistentObject.Clone() as MyClass;
    }

    // Any click on OK is overriden to feed the object with the clone
    void ButtonOk_Click(object sender, RoutedEventArgs e)
    {
      // After OK, PersistentObject and TempObject are the same instance until Undo clones
      // again.
      this.PersistentObject = TempObject;
    }

    // Any click on APPLY is overriden to feed the object with the clone
    void ButtonApply_Click(object sender, RoutedEventArgs e)
    {
      this.PersistentObject = TempObject.Clone() as MyClass;
    }

    // Any click on CANCEL is overriden to do nothing
    void ButtonCancel_Click(object sender, RoutedEventArgs e)
    {

    }

    // Any click on UNDO is overriden to put a clone of the persistent object into the work clone
    void ButtonUndo_Click(object sender, RoutedEventArgs e)
    {
      // Replaces the working object with a fresh shallow clone and rebinds the controls to it.
      this.TempObject = this.PersistentObject.Clone() as MyClass;
    }
  }
}
