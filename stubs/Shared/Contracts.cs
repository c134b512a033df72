// Stand-in for the maker's activity contracts: how a package names the entry point of its automation tools.
using System;

namespace UiPath.Activities.Contracts;

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class AutomationToolsAttribute(Type entryPoint) : Attribute
{
    public Type EntryPoint { get; } = entryPoint;
}

public abstract class AutomationTools
{
    public abstract void LaunchUiExplorer();
}
