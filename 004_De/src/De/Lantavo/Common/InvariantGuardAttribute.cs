namespace De.Lantavo.Common
{
    using System;

    /// <summary>
    /// A marker that code analysis reads on a method; it changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class InvariantGuardAttribute : Attribute
    {
    }
}
