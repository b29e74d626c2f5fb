using System.Windows.Forms;

/// <summary>
/// Tree node of a category, sorted by CategoryComparer
/// </summary>
public sealed class CategoryNode : TreeNode
{
    public string GetSortKey()
    {
        return Text;
    }
}
