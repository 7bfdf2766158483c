namespace De.Lantavo.Common.Annotations
{
    using System;

    /// <summary>
    /// Marks a parameter, field or return value that must never be null (a note for readers and code
    /// analysis; it checks nothing at run time).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
