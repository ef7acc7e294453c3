namespace LanvaVo.MVVM
{
    /// <summary>
    /// A page shown as a document in the "main" region; told when its document becomes or stops
    /// being the active one.
    /// </summary>
    public interface IViewPage : IView
    {
        void OnActivate();
        void OnDeactivate();
    }
}
