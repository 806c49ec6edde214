/*
 * An enumeration of four input unit kinds, each member named in Japanese.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NicoHeehaw.ViewModel.IView;
using NicoHeehaw.Framework;

namespace NicoHeehaw.View.Controls
{
    public enum InputCommonType
    {
        秒,
        ミリ秒,
        パーセント,
        文字,
    }
}
