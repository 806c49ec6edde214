/*
 * Declares a module interface whose single Run method takes one BbsResItem and returns a bool.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Bbs;
using NicoHeehaw.Framework;

namespace NicoHeehaw.View.Niconico.ResView
{
    public interface IResView
        : NicoHeehaw.Framework.IModule
    {
        bool Run(BbsResItem item);
    }
}
