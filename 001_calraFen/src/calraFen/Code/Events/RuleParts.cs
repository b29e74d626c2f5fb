using System;
using calraFen;

/// <summary>
/// Occasion the rules are applied for
/// </summary>
public enum RuleScope
{
    AfterRecurringInstance,
    AfterImport,
    AfterEdit
}

/// <summary>
/// Condition of a rule: tests an entry
/// </summary>
public abstract class ComparisonFilter : FormattedValue
{
    public CompareType Comparison;
    public bool Negate;

    public abstract bool Matches(object item);
}

/// <summary>
/// Action of a rule: changes a matching entry
/// </summary>
public abstract class ActionBase : FormattedValue
{
    public abstract void ApplyToEntry(object item);

    /// <summary>
    /// Asks for the action's value (the link of the rule editor calls MatchesValue); false: unchanged
    /// </summary>
    public virtual bool Edit(object owner)
    {
        return false;
    }

    public override bool MatchesValue(object owner)
    {
        return Edit(owner);
    }

    public bool IsString()
    {
        return value is string;
    }
}

/// <summary>
/// Actions of a rule
/// </summary>
public sealed class DraftCollection : NamedItemList<ActionBase>
{
    /// <summary>
    /// Applies every action to the accepted entry
    /// </summary>
    public void AddItem(object item)
    {
        foreach (ActionBase action in this)
            action.ApplyToEntry(item);
    }

    public override object Clone()
    {
        DraftCollection list = new DraftCollection();
        foreach (ActionBase action in this)
            list.Add((ActionBase)action.Clone());
        return list;
    }
}
