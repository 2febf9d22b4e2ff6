namespace Symbian
{
    using System;

    /// <summary>
    /// Symbian's CBase: the root of objects that own resources and are deleted through Dispose.
    /// </summary>
    internal abstract class CBase : IDisposable
    {
        public abstract void Dispose();
    }
}
