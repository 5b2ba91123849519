using System.Windows;

namespace BoardClientLibrary
{
    /// <summary>The application of the full client (as against the Office add-in, which hosts the same views).</summary>
    public class BoardBaseApplication : Application
    {
    }
}
