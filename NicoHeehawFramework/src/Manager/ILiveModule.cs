/*
 * Two callbacks: Tick receives a list of LiveThreadItem, and NewRes receives one item with its new
 * BbsResItem list.
 */
using System.Collections.Generic;
using Bbs;

namespace NicoHeehaw.Framework.Manager {
    public interface ILiveModule {
        void Tick(List<LiveThreadItem> items);
        void NewRes(LiveThreadItem item, List<BbsResItem> resItems);
    }
}
