/*
 * Declares two empty classes that implement IEPGGetter.
 */
using System.Windows;

namespace NicoHeehaw.Framework.Manager.TV
{
    class SpinelEPGGetter
         : IEPGGetter
    { }

    class 王国EPGGetter
         : IEPGGetter
    { }
}
