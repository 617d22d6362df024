// Stand-in for ReactiveUI.Fody.Helpers (the package is not served here): the marker attribute
// that the ReactiveUI.Fody stand-in weaver looks for.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>Marks an auto-property whose setter the weaver turns into RaiseAndSetIfChanged.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
