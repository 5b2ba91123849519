namespace TelriVio
{
    public partial class MainWindow
    {
    }
}
