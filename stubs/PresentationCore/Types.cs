// Stand-in for PresentationCore under Mono (tests only): the types the non-view code names, without behaviour.
namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource { }
}

namespace System.Windows.Media
{
    public abstract class DrawingContext { }
}
