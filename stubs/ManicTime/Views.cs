// Stand-in for ManicTime's view base types.
using System.Windows.Controls;

namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : UserControl
    {
    }
}
