using Xunit;

// 設定、プロキシ設定、LiveManager などの static な状態を共有するため、並列に走らせない
[assembly: CollectionBehavior(DisableTestParallelization = true)]
