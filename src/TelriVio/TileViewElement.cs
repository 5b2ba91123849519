/*
 * A headered content control subclass that adds no members of its own.
 */
using System.Windows.Controls;
using System.Windows;
using BoardClientLibrary;
using BoardSharedStructures;

namespace TelriVio
{
    public class TileViewElement : HeaderedContentControl
    {
    }
}
