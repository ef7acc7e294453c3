/*
 * The elements are the main context menu, its eight language items and user registration, plus the
 * update check and product serial number.
 */
namespace LanvaVo.Services.UIAccess
{
    /// <summary>
    /// UI elements a brand can show or hide.
    /// </summary>
    public enum UIElementType
    {
        /// <summary>
        /// Values are implicit, counting from 0 in declaration order, so inserting a member
        /// renumbers every later one.
        /// </summary>
        MainContextMenu,
        MainContextMenu_Lang_POL,
        MainContextMenu_Lang_CZE,
        MainContextMenu_Lang_DEU,
        MainContextMenu_Lang_ENG,
        MainContextMenu_Lang_ROU,
        MainContextMenu_Lang_RUS,
        MainContextMenu_Lang_SLO,
        MainContextMenu_Lang_UKR,
        MainContextMenu_UserRegistration,
        CheckForUpdatesFunctionality,
        ProductSerialNumber
    }
}
