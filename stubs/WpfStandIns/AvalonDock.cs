// Stand-in for the AvalonDock layout panel (Xceed.Wpf.AvalonDock), which the registry does not
// serve: only the members the script editor calls. It is WPF and cannot run under Mono.
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Controls
{
    public class LayoutPanelControl : Grid
    {
        public LayoutPanel Model { get; set; }
    }
}

namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutPanel
    {
        public LayoutRoot Root { get; set; }
    }

    public class LayoutRoot
    {
        public LayoutContent ActiveContent { get; set; }
    }

    /// <summary>
    /// A document or tool pane; Float takes it out of the layout into a window at the floating
    /// bounds.
    /// </summary>
    public class LayoutContent
    {
        public double FloatingTop { get; set; }
        public double FloatingLeft { get; set; }
        public double FloatingWidth { get; set; }
        public double FloatingHeight { get; set; }

        public void Float()
        {
        }
    }
}
