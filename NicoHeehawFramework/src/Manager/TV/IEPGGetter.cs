namespace NicoHeehaw.Framework.Manager.TV
{
    /// <summary>
    /// 番組表の取得元
    /// </summary>
    interface IEPGGetter
    { }
}
