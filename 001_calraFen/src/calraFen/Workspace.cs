using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// Colours an entry can be marked with
/// </summary>
internal sealed class Workspace : List<ColorItem>
{
    internal Workspace()
    {
        Add(new ColorItem(Color.FromArgb(0), "Keine"));
        Add(new ColorItem(Color.Red, "Rot"));
        Add(new ColorItem(Color.Orange, "Orange"));
        Add(new ColorItem(Color.Gold, "Gelb"));
        Add(new ColorItem(Color.Green, "Grün"));
        Add(new ColorItem(Color.Blue, "Blau"));
        Add(new ColorItem(Color.Purple, "Violett"));
        Add(new ColorItem(Color.Gray, "Grau"));
    }

    /// <summary>
    /// Colour with the ARGB value <paramref name="argb"/>; the first ("none") if there is none
    /// </summary>
    internal ColorItem FindColor(int argb)
    {
        foreach (ColorItem item in this)
        {
            if (item.GetColor().ToArgb() == argb)
                return item;
        }
        return this[0];
    }
}

/// <summary>
/// A named colour (kept by its ARGB value, so that it equals Color.FromArgb of a stored colour)
/// </summary>
internal sealed class ColorItem
{
    private readonly Color color;

    internal ColorItem(Color color, string name)
    {
        this.color = Color.FromArgb(color.ToArgb());
        Name = name;
    }

    public string Name { get; private set; }

    internal Color GetColor()
    {
        return color;
    }

    public override string ToString()
    {
        return Name;
    }
}
