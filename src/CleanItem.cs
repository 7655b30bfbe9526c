/*
 * Plain data holder for one cleanup entry; it has no methods of its own, so its behavior comes
 * from the delegates assigned to it.
 */
using System;
using System.Windows.Media;
namespace EvsaFen
{
    internal class CleanItem
    {
        public string Key;
        public string Glyph;
        public Color Tint;
        public bool DefaultOn;
        public bool Warn;
        /// <summary>
        /// Null until assigned, and invoking an unset delegate throws NullReferenceException.
        /// </summary>
        public Func<long> Measure;
        public Action<bool> Clean;
        public long Size;       // measured bytes
    }
}
