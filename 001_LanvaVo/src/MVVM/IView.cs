namespace LanvaVo.MVVM
{
    /// <summary>
    /// A view with a title; the docking region and child windows show it as their caption.
    /// </summary>
    public interface IView
    {
        string Title { get; }
    }
}
