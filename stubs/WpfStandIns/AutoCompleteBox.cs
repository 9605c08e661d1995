// Stand-in for the WPF Toolkit's AutoCompleteBox, which the registry does not serve: a text box
// with the member the project calls. It is WPF and cannot run under Mono.
namespace System.Windows.Controls
{
    public class AutoCompleteBox : TextBox
    {
    }
}
