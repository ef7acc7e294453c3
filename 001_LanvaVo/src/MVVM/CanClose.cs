namespace LanvaVo.MVVM
{
    /// <summary>
    /// Answer of a child view to a button click: close the window or keep it open.
    /// </summary>
    public enum CanClose
    {
        Yes,
        No
    }
}
