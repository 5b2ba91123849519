using System.Windows.Controls;
using System.Windows;
using BoardClientLibrary.ClientDataService;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardClientLibrary.StatusDataService;

namespace TelriVio
{
    /// <summary>
    /// Adds no members. Its look and behaviour come from HeaderedContentControl and the applied
    /// style.
    /// </summary>
    public class TileViewElement : HeaderedContentControl
    {
    }
}
