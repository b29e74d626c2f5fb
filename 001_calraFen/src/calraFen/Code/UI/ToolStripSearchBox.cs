/*
 * A ToolStripTextBox subclass that adds nothing of its own.
 */
using System.Windows.Forms;

internal sealed class ToolStripSearchBox : ToolStripTextBox
{
    public ToolStripSearchBox()
    {
    }
}
